using System.Configuration;
using System.Xml;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Provides a configuration section handler for FilterManager.
	/// </summary>
	public class FilterConfigurationHandler : IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members

		/// <summary>
		/// Creates a configuration section handler.
		/// </summary>
		/// <param name="parent">Parent object.</param>
		/// <param name="context">Configuration context object.</param>
		/// <param name="node">Section XML node.</param>
		/// <returns></returns>
		public virtual object Create(object parent, object context, XmlNode node)
		{
			// The configuration system calls this once for the section and hands back the returned
			// object. parent and context are ignored, so values are not inherited from a parent
			// configuration file.
			FilterConfiguration config=new FilterConfiguration();

			//load from xml
			config.LoadFromXml(node);
			
			//return config
			return config; 
		} // End of Create()

		#endregion
	}
}
