using System;

namespace ZenneVo.Provider
{
	/// <summary>
	/// Serializable, so every field type must be serializable too; the provider collection is
	/// marked the same way.
	/// </summary>
	[Serializable]
	public class InstallComponentInfo
	{
		/// <summary>
		/// String fields start empty rather than null, but the setters accept null.
		/// </summary>
		private string		name_					= string.Empty;
		private string		assemblyName_			= string.Empty;
		private string		typeName_				= string.Empty;
		private string		providerMember_			= string.Empty;
		private string		version_				= string.Empty;
		private InstallProviderInfoCollection providers_	= null;

		public InstallComponentInfo()
		{
			// Created here and exposed without a setter, so Providers is never null and callers
			// fill it in place.
			providers_ = new InstallProviderInfoCollection();
		}

		/// <summary>
		/// Friendly name for the component.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name_;
			}

			set
			{
				this.name_ = value;
			}
		}

		/// <summary>
		/// The .NET assembly full name.
		/// </summary>
		public string AssemblyName
		{
			get
			{
				return this.assemblyName_;
			}

			set
			{
				this.assemblyName_ = value;
			}
		}

		/// <summary>
		/// The .NET type name.
		/// </summary>
		public string TypeName
		{
			get
			{
				return this.typeName_;
			}

			set
			{
				this.typeName_ = value;
			}
		}

		/// <summary>
		/// The name of the member that returns the component's providers.
		/// </summary>
		public string ProviderMember
		{
			get
			{
				return this.providerMember_;
			}

			set
			{
				this.providerMember_ = value;
			}
		}

		/// <summary>
		/// The current assembly version
		/// </summary>
		public string Version
		{
			get
			{
				return this.version_;
			}

			set
			{
				this.version_ = value;
			}
		}

		/// <summary>
		/// Returns the InstallProviderInfoCollection within this object.
		/// </summary>
		public InstallProviderInfoCollection Providers
		{
			get
			{
				return this.providers_;
			}
		}

	}
}
