/*
 * Writes log events to a database through a pool of data provider instances, and installs, removes
 * and reports the version of the log schema using SQL scripts embedded as resources. Initialize
 * must run before any other member, because it picks the pool that every other member draws from.
 * Write checks the configured filter first, then passes the event and a borrowed provider to
 * LogFactory. Each method gives borrowed instances back to their pool in a finally block. The
 * version string is cached until Install or UnInstall clears it.
 */
using System;
using System.Collections.Specialized;

using ZenneVo.Data;
using ZenneVo.Provider;
using ZenneVo.Reflection;

namespace ZenneVo.Logging.Data
{
	public class DbLogProvider : LogProvider
	{
		private string connectionName_ = string.Empty;

		private string cachedDataSourceVersion_ = null;

		private Provider.Provider pool_ = null;

		/// <summary>Ctor</summary>
		public DbLogProvider()
		{
		}

		/// <summary>Gets the Database connection string name to use.</summary>
		public virtual string ConnectionName
		{
			get { return connectionName_; }
		}

		/// <summary>Gets the version of the Data Source Installer.</summary>
		public override string DataSourceVersion
		{
			get
			{
				// The cached value stays until Install or UnInstall resets it, so the version
				// check script runs at most once between those calls.
				if (cachedDataSourceVersion_ != null) return cachedDataSourceVersion_;

				DataProvider provider = (DataProvider)pool_.GetNextInstance();
				try
				{

					string resource = InternalResource.GetResourceString(this,
						"ZenneVo.Logging.Data.Scripts.SQL.Installer.VersionCheck.sql",
						true);

					string version = provider.ExecuteScalar(resource).ToString().Trim();
					// A leading "*" is replaced by the component version; if ComponentVersion were
					// "2.1", a result of "*.3" would become "2.1.3".
					if (version.StartsWith("*")) version = ComponentVersion + version.Substring(1);
					cachedDataSourceVersion_ = version;
					return version;
				}
				finally { provider.ReturnToPool(); }
			}
		}

		/// <summary>Initialize provider from configuration value.</summary>
		/// <param name="name">Name</param>
		/// <param name="configValue">Configuration value collection.</param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			base.Initialize(name, configValue);

			connectionName_ = configValue["connectionName"];
			// A name that is empty or only whitespace falls back to the default pool.
			if ((connectionName_ != null) && (connectionName_.Trim().Length > 0))
			{
				pool_ = DataManager.Providers[connectionName_];
			}
			else
			{
				pool_ = DataManager.Providers.Default;
			}
			// This check covers both branches, so an unknown name or a missing default pool both
			// fail here.
			if (pool_ == null) throw new ArgumentException("ConnectionName does not exist in the configuration.");
		}
		
		/// <summary>Write log item.</summary>
		/// <param name="item">Item to write</param>
		public override void Write(LogEvent item)
		{
			// Check the filter.
			Provider.Provider filterProvider = FilterManager.Providers[FilterName];
			// When no filter is registered under FilterName, every item is written.
			if (filterProvider != null)
			{
				FilterProvider filter = (FilterProvider)filterProvider.GetNextInstance();
				try
				{
					// Returning here still runs the finally block, so a rejected item releases the
					// filter instance.
					if (!filter.Accept(item)) return;
				}
				finally { filter.ReturnToPool(); }
			}

			// Write the log item.
			DataProvider provider = (DataProvider)pool_.GetNextInstance();
			try
			{
				LogFactory factory = new LogFactory(provider);
				factory.WriteLogEntry(item);
			}
			finally { provider.ReturnToPool(); } 

		}

		/// <summary>Install the Log Data Source.</summary>
		public override StringCollection Install()
		{
			// Clearing the cache makes the next DataSourceVersion read run the check script
			// against the changed schema.
			cachedDataSourceVersion_ = null;

			StringCollection output = new StringCollection();
			DataProvider provider = (DataProvider)pool_.GetNextInstance();
			try 
			{
				// The table script runs before the procedure script; an exception stops the
				// remaining steps and its text is added to the output instead of being thrown.
				output.Add("Updating tables.");
				provider.ExecuteNonQuery(
					InternalResource.GetResourceString(this,
						"ZenneVo.Logging.Data.Scripts.SQL.Tables.Log.sql")
					);
				output.Add("  Log OK");

				output.Add("Updating procedures.");
				provider.ExecuteNonQuery(
					InternalResource.GetResourceString(this,
						"ZenneVo.Logging.Data.Scripts.SQL.Procs.SaveLog.sql")
					);
				output.Add("  SaveLog OK");

				output.Add("Completed Successfully!");
			}
			catch (Exception ex) { output.Add(ex.ToString()); }
			finally { provider.ReturnToPool(); }
			// Without "Completed Successfully!" as the last line, a step failed.
			return output;
		}

		/// <summary>Uninstall the Log Data Source.</summary>
		public override StringCollection UnInstall()
		{
			cachedDataSourceVersion_ = null;

			StringCollection output = new StringCollection();
			DataProvider provider = (DataProvider)pool_.GetNextInstance();
			try
			{

				output.Add("Uninstall started.");
				provider.ExecuteNonQuery(
					InternalResource.GetResourceString(this,
						"ZenneVo.Logging.Data.Scripts.SQL.Installer.UnInstall.sql")
					);
				output.Add("Completed Successfully!");
			}
			catch (Exception ex) { output.Add(ex.ToString()); }
			finally { provider.ReturnToPool(); }
			return output;
		}
	}
}
