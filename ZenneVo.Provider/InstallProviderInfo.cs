using System;
using System.Collections.Specialized;

namespace ZenneVo.Provider
{
	[Serializable]
	public class InstallProviderInfo
	{
		private string		name_				= string.Empty;
		private string		assemblyName_		= string.Empty;
		private string		typeName_			= string.Empty;
		private string		componentVersion_	= string.Empty;
		private string		datasourceVersion_	= string.Empty;
		private StringCollection messages_		= null;
		/// <summary>
		/// Providers start unselected until a caller marks them.
		/// </summary>
		private bool		selected_			= false;

		public InstallProviderInfo()
		{
			// Created here so Messages is non-null from the start.
			messages_ = new StringCollection();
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
		/// Returns the ComponentVersion assigned from the provider.
		/// </summary>
		public string ComponentVersion
		{
			get
			{
				return this.componentVersion_;
			}

			set
			{
				this.componentVersion_ = value;
			}
		}

		/// <summary>
		/// Returns the DatasourceVersion assigned from the provider.
		/// </summary>
		public string DatasourceVersion
		{
			get
			{
				return this.datasourceVersion_;
			}

			set
			{
				this.datasourceVersion_ = value;
			}
		}

		/// <summary>
		/// Gets/Sets the Selected value for the next InstallProvider() or UnInstallProvider() action.
		/// </summary>
		public bool Selected
		{
			get
			{
				return this.selected_;
			}

			set
			{
				this.selected_ = value;
			}
		}

		/// <summary>
		/// Gets/Sets the messages after InstallProvider() or UnInstallProvider() has been completed.
		/// </summary>
		public StringCollection Messages
		{
			get
			{
				return this.messages_;
			}

			set
			{
				// Assigning null clears the current messages in place, so the getter never returns
				// null.
				if (value == null)
				{
					this.messages_.Clear();
				}
				else
				{
					// Keeps the caller's instance rather than a copy, so later changes on either
					// side are shared.
					this.messages_ = value;
				}
			}
		}

	}
}
