using System;

namespace ZenneVo.Provider
{
	/// <summary>
	/// This attribute is attached to classes with providers to store installation information.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ProviderInstallerAttribute:Attribute
	{
		/// <summary>
		/// Kept only when the one-argument constructor is used.
		/// </summary>
		private string providerMember_ = "Providers";
		private string name_ = string.Empty;
		/// <summary>
		/// Initialization of the ProviderInstallerAttribute class
		/// </summary>
		/// <param name="name">Value of the Name property</param>
		public ProviderInstallerAttribute(string name)
		{
			// A null name leaves Name as the empty string; otherwise surrounding whitespace is
			// dropped.
			if(name != null) name_ = name.Trim();
		}

		/// <summary>
		/// Initialization of the ProviderInstallerAttribute class
		/// </summary>
		/// <param name="name">Value of the Name property</param>
		/// <param name="providerMember">Value of the ProviderMember property</param>
		public ProviderInstallerAttribute(string name, string providerMember):this(name)
		{
			// The chained constructor sets the name first. A null here yields an empty
			// ProviderMember, not the "Providers" default that the one-argument constructor keeps.
			if(providerMember != null) providerMember_ = providerMember.Trim();
			else providerMember_ = "";
		}
    
		/// <summary>
		/// Class name of the configuration handler. It can then be retrieved using
		/// System.Configuration.ConfigurationSettings.GetConfig("sectionName")
		/// </summary>
		/// <remarks>
		/// Think of this as the name that we provide in our web.config file, 
		/// e.g. the node name in the web.config within the configuration/configSections
		/// section (see Web.config sample for more detail)
		/// </remarks> 
		public string Name
		{
			get{return name_;}
		}
		/// <summary>
		/// Name of the ProviderCollection member holding the providers.
		/// </summary>
		/// <remarks>Default value is "Providers"</remarks>
		public string ProviderMember
		{
			get{return providerMember_;}
		}
	}
}
