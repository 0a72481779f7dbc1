using System.Xml;
using System.Configuration;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Configures the Log class.
	/// </summary>
	public class LogConfigurationHandler : IConfigurationSectionHandler
	{
		/// <summary>
		/// Creates a LogConfiguration object from the provided XML node.
		/// </summary>
		/// <param name="parent">The parent configuration object.</param>
		/// <param name="context">The context for the configuration.</param>
		/// <param name="node">The XML node containing the configuration settings for the Log class.</param>
		/// <returns>Returns a LogConfiguration object.</returns>
		public virtual object Create(object parent, object context, XmlNode node)
		{
			// parent and context are ignored, so each call builds a fresh configuration from this
			// node alone and inherits nothing from a parent config file.
			LogConfiguration cfg = new LogConfiguration();
			cfg.LoadFromXml(node);
			return cfg;
		}
	}
}
