using System.Configuration;
using System.Xml.Serialization;
using ZenneVo.Provider;


namespace ZenneVo.Logging
{
	/// <summary>
	/// Configuration handler for FilterManager.
	/// </summary>
	public class FilterConfiguration : ProviderConfiguration
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterConfiguration" /> class.
		/// </summary>
		public FilterConfiguration(){}

		#endregion


		/// <summary>
		/// Returns an instance of the FilterManager configuration settings.
		/// </summary>
		/// <returns>
		/// The FilterManager configuration settings.
		/// </returns>
		/// <remarks>
		/// This function is just a simple wrapper to ensure proper casting.
		/// </remarks>
		public static FilterConfiguration GetConfig()
		{
			//return config
			return (FilterConfiguration)ConfigurationSettings.GetConfig(
				"ZenneVo.Logging/FilterManager");
		}
	} // End of FilterConfiguration
}
