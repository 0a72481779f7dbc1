using System;
using System.Collections;
using System.Reflection;
using System.IO;

using ZenneVo.Reflection;

namespace ZenneVo.Provider
{
	/// <summary>
	/// Finds providers exposed by types marked with ProviderInstallerAttribute, and runs Install or
	/// UnInstall on them by name.
	/// </summary>
	public class Installer
	{
		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private Installer()
		{
		}

		/// <summary>
		/// Retrieves all installable providers from any assembly located at the specified path.
		/// </summary>
		public static InstallComponentInfoCollection GetComponents(string path)
		{
			InstallComponentInfoCollection col = new InstallComponentInfoCollection();

			//Retrieve all DLLs from the path specified
			string[] files = Directory.GetFiles(path, "*.dll");

			// Only *.dll files directly in the folder are scanned, and subfolders are not
			// searched.
			foreach(string file in files)
			{
				//Attempt to load the DLL as an assembly
				Assembly assem = ZenneVo.Reflection.Reflector.GetAssembly(file, true);
				// A file that does not load becomes an entry with the file path as AssemblyName
				// and a message as Name. One bad file therefore does not stop the scan.
				if (assem == null)
				{
					InstallComponentInfo comp = new InstallComponentInfo();
					comp.AssemblyName = file;
					comp.Name = "Assembly could not be loaded for file.";
					col.Add(comp);
				} 
				else
				{
					//Retrieve all providers from the assembly.
					col.AddRange(GetComponents(assem));
				}
			}
			return col;
		}

		/// <summary>
		/// Retrieves all installable providers from the defined assembly.
		/// </summary>
		/// <param name="assem">Loaded Assembly object</param>
		public static InstallComponentInfoCollection GetComponents(Assembly assem)
		{
			InstallComponentInfoCollection col = new InstallComponentInfoCollection();
			Type[] types = null;
			string asmName = assem.FullName;
			
			// Only public types are examined. A failure here is wrapped with the assembly name and
			// also stops GetComponents(path).
			try
			{
				//Retrieve all exported types
				types = assem.GetExportedTypes();
			}
			catch(Exception e)
			{
				throw new ApplicationException(
					string.Format("Could not get types from assembly {0}.",asmName),
					e);
			}

			//Iterate through each type and check for the ProviderInstaller attribute
			for(int i = 0; i < types.Length; i++)
			{
				Type type = types[i];
				//Retrieve the ProviderInstaller attribute
				object[] attrs = type.GetCustomAttributes(typeof(ProviderInstallerAttribute), false);
				// The attribute is looked up without inheritance, so subclasses of a marked type
				// are not components. Only the first attribute is used.
				if (attrs != null && attrs.Length > 0)
				{
					//We found out top-level component
					ProviderInstallerAttribute attr = attrs[0] as ProviderInstallerAttribute;
					InstallComponentInfo comp = new InstallComponentInfo();
					comp.AssemblyName = assem.FullName;
					comp.TypeName = type.FullName;
					comp.ProviderMember = attr.ProviderMember;
					// This is the assembly's version, shared by every component in it.
					comp.Version = assem.GetName().Version.ToString();
					comp.Name = attr.Name;

					//Retrieve the defined providers
					object oMem = Reflector.GetPropertyValue(type, attr.ProviderMember, true);
					
					//Test for the known collection objects.
					ProviderCollection oPCol = oMem as ProviderCollection;
					// ProviderCollection is tested first, so it wins if the member's value is
					// both.
					IList oIList = oMem as IList;

					//Add each defined provider.
					if (oPCol != null)
					{
						//It's a provider collection.
						for (int j = 0; j < oPCol.Count; j++)
						{
							InstallProviderInfo prov = new InstallProviderInfo();
							// An instance is borrowed only to read its details and is always
							// returned.
							ProviderBase instance = oPCol[j].GetNextInstance();
							try
							{
								prov.AssemblyName = instance.GetType().Assembly.FullName;
								prov.TypeName = instance.GetType().FullName;
								prov.ComponentVersion = instance.ComponentVersion;
								prov.DatasourceVersion = instance.DataSourceVersion;
								prov.Name = instance.Name;
								comp.Providers.Add(prov);
							} 
							finally
							{
								instance.ReturnToPool();
							}
						}
					} 
					else if (oIList != null)
					{
						for (int j = 0; j < oIList.Count; j++)
						{
							InstallProviderInfo prov = new InstallProviderInfo();
							object o = oIList[j];

							// List entries that are not ProviderBase are skipped.
							ProviderBase instance = o as ProviderBase;
							if (instance != null)
							{
								prov.AssemblyName = instance.GetType().Assembly.FullName;
								prov.TypeName = instance.GetType().FullName;
								prov.ComponentVersion = instance.ComponentVersion;
								prov.DatasourceVersion = instance.DataSourceVersion;
								prov.Name = instance.Name;
								comp.Providers.Add(prov);
							}
						}
					}

					//We've gathered the top-level component and it's abilities.
					col.Add(comp);
				}
			}

			return col;
		}



		/// <summary>
		/// Installs the components that were selected in the InstallComponentInfoCollection
		/// </summary>
		public static void InstallSelected(InstallComponentInfoCollection components)
		{
			for (int i = 0; i < components.Count; i++)
			{
				InstallComponentInfo comp = components[i];

				for (int j = 0; j < comp.Providers.Count; j++)
				{
					InstallProviderInfo prov = comp.Providers[j];
					// Only selected providers are acted on. An exception from one stops the rest
					// of the run.
					if (prov.Selected == true)
					{
						//Perform action.
						InstallProvider(comp, prov.Name);
					}
				}
			}
		}

		/// <summary>
		/// UnInstalls the components that were selected in the InstallComponentInfoCollection
		/// </summary>
		public static void UnInstallSelected(InstallComponentInfoCollection components)
		{
			for (int i = 0; i < components.Count; i++)
			{
				InstallComponentInfo comp = components[i];

				for (int j = 0; j < comp.Providers.Count; j++)
				{
					InstallProviderInfo prov = comp.Providers[j];
					if (prov.Selected == true)
					{
						//Perform action.
						UnInstallProvider(comp, prov.Name);
					}
				}
			}
		}

		public static void InstallProvider(InstallComponentInfo component, string name)
		{
			// The type and member are resolved again from the stored names, so the component info
			// needs only AssemblyName, TypeName and ProviderMember.
			Type type = Reflector.GetType(component.AssemblyName, component.TypeName);
			object o = Reflector.GetPropertyValue(type, component.ProviderMember, true);

			//Test for the known collection objects.
			ProviderCollection oPCol = o as ProviderCollection;
			IList oIList = o as IList;

			InstallProviderInfo prov = component.Providers.Find(name);
 
			//Install the named provider.
			if (oPCol != null)
			{
				Provider pool = oPCol[name];

				// In a ProviderCollection an unknown name throws. In the IList branch an unknown
				// name is ignored without error.
				if (pool == null)
					throw new ArgumentException("The specified provider name does not exist.");

				ProviderBase instance = pool.GetNextInstance();
				try
				{
					// Messages and both versions are written back to the matching provider info so
					// the caller can show the outcome.
					prov.Messages = instance.Install();

					prov.ComponentVersion = instance.ComponentVersion;
					prov.DatasourceVersion = instance.DataSourceVersion;
				}
				finally
				{
					instance.ReturnToPool();
				}

				//It's a pre-defined collection.
			} 
			else if (oIList != null)
			{
				for (int j = 0; j < oIList.Count; j++)
				{
					object obj = oIList[j];

					ProviderBase instance = obj as ProviderBase;
					// Only the first list entry with this name is installed.
					if (instance != null && instance.Name == name)
					{
						prov.Messages = instance.Install();
						prov.ComponentVersion = instance.ComponentVersion;
						prov.DatasourceVersion = instance.DataSourceVersion;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Mirrors InstallProvider, calling UnInstall instead, with the same unknown-name behaviour
		/// in each branch.
		/// </summary>
		public static void UnInstallProvider(InstallComponentInfo component, string name)
		{
			Type type = Reflector.GetType(component.AssemblyName, component.TypeName);
			object o = Reflector.GetPropertyValue(type, component.ProviderMember, true);

			//Test for the known collection objects.
			ProviderCollection oPCol = o as ProviderCollection;
			IList oIList = o as IList;

			InstallProviderInfo prov = component.Providers.Find(name);
 
			//Uninstall the named provider.
			if (oPCol != null)
			{
				Provider pool = oPCol[name];

				if (pool == null)
					throw new ArgumentException("The specified provider name does not exist.");

				ProviderBase instance = pool.GetNextInstance();
				try
				{
					prov.Messages = instance.UnInstall();

					prov.ComponentVersion = instance.ComponentVersion;
					prov.DatasourceVersion = instance.DataSourceVersion;
				}
				finally
				{
					instance.ReturnToPool();
				}

				//It's a pre-defined collection.
			} 
			else if (oIList != null)
			{
				for (int j = 0; j < oIList.Count; j++)
				{
					object obj = oIList[j];

					ProviderBase instance = obj as ProviderBase;
					if (instance != null && instance.Name == name)
					{
						prov.Messages = instance.UnInstall();
						prov.ComponentVersion = instance.ComponentVersion;
						prov.DatasourceVersion = instance.DataSourceVersion;
						return;
					}
				}
			}
		}
	}
}
