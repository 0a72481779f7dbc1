using System.Configuration;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Configuration settings for the Log class.
	/// </summary>
	public class LogConfiguration : ProviderConfiguration
	{
		/// <summary>
		/// Constructs a LogConfiguration object.
		/// </summary>
		public LogConfiguration()
		{
		}
		
		/// <summary>
		/// Gets the LogConfiguration from the application's config file.
		/// </summary>
		/// <returns>The LogConfiguration object.</returns>
		public static LogConfiguration GetConfig()
		{
			// Returns null when the section is absent. A handler returning any other type makes
			// this cast throw.
			return (LogConfiguration) ConfigurationSettings.GetConfig("ZenneVo.Logging/Log");
		}
	}
}
