using System.Xml;
using System.Configuration;
using System.Collections;

namespace ZenneVo.Provider 

{ 
  /// <summary> 
  /// Base class that loads provider settings from a configuration XML node. 
  /// </summary> 
  public abstract class ProviderConfiguration 
  { 
    /// <summary>
    /// Initialization of the ProviderConfiguration class 
    /// </summary>
    public ProviderConfiguration()
    {
      providers_ = new ProviderCollection(); 
      cache_ = new Hashtable();
    }

    /// <summary>
    /// Name of the default provider 
    /// </summary>
    public string DefaultProvider 
    { 
      get 
      { 
        return defaultProvider_; 
      } 
    } 

    /// <summary>
    /// Collection of providers 
    /// </summary>
    public ProviderCollection Providers 
    { 
      get 
      { 
        return providers_; 
      } 
    } 
  
    /// <summary> 
    /// Default config file node load logic. Can be overriden. 
    /// </summary> 
		public virtual void LoadFromXml(XmlNode node)
		{
			XmlAttribute appSettingAttribute = node.Attributes["defaultProviderAppSettingName"];
			if(appSettingAttribute != null)
			{
				// defaultProvider is specified via appSetting
				string appSetting = ConfigurationSettings.AppSettings[appSettingAttribute.Value];
				if(appSetting != null) defaultProvider_ = appSetting;
			}
			// The direct attribute is read after the appSetting, so it wins when both are present.
			// An appSetting that is not defined leaves the earlier value.
			XmlAttribute defaultAttribute = node.Attributes["defaultProvider"];
			if(defaultAttribute != null)
			{
				// defaultProvider is specified directly
				defaultProvider_ = defaultAttribute.Value;
			}
			// Each providers node is read in document order and may replace defaultProvider_
			// again.
			foreach(XmlNode tnode in node.ChildNodes)
			{
				if(tnode.Name == "providers")
				{
					GetProviders(tnode);
				}
			}
			// An unknown name gives null here, so Default falls back to the first provider.
			providers_.Default = providers_[defaultProvider_];
		}

    /// <summary>
    /// Default provider reader. Can be overriden. 
    /// </summary>
    /// <param name="node">XmlNode</param> 
    protected virtual void GetProviders(XmlNode node)
    {
			XmlAttribute appSettingAttribute = node.Attributes["defaultProviderAppSettingName"];
			if(appSettingAttribute != null)
			{
				// defaultProvider is specified via appSetting
				string appSetting = ConfigurationSettings.AppSettings[appSettingAttribute.Value];
				if(appSetting != null) defaultProvider_ = appSetting;
			}
			XmlAttribute defaultAttribute = node.Attributes["defaultProvider"];
			if(defaultAttribute != null)
			{
				// defaultProvider is specified directly
				defaultProvider_ = defaultAttribute.Value;
			}
			Provider provider = null;
			// Entries apply in document order, so a later remove or clear undoes earlier adds. A
			// duplicate add throws and aborts loading. A remove of an unknown name is skipped.
			// Other node names are ignored.
			foreach(XmlNode tnode in node.ChildNodes)
			{
				switch(tnode.Name)
				{
					case "add":
						provider = new Provider(tnode.Attributes);
						providers_.Add(provider);
						break;
					case "remove":
						XmlAttribute nameAttribute = tnode.Attributes["name"];
						if(nameAttribute != null)
						{
							provider = providers_[nameAttribute.Value];
							if(provider != null)
								providers_.Remove(provider.Name);
						}
						break;
					case "clear":
						providers_.Clear();
						break;
				}
			}
    }

    private string           defaultProvider_ = string.Empty; 
    private ProviderCollection providers_ = null; 
    private Hashtable        cache_ = null; 
  }    //class ProviderConfiguration 
}    //namespace ZenneVo.Provider
