using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using ZenneVo.Data;
using ZenneVo.Logging;
using ZenneVo.Logging.Data;
using ZenneVo.Provider;

namespace ZenneVo.Tests
{
	public class InstallerTests
	{
		static InstallProviderInfo Select(InstallComponentInfoCollection components)
		{
			InstallComponentInfo logger = components.Find("ZenneVo Database Logger");
			Assert.NotNull(logger);
			InstallProviderInfo info = logger.Providers.Find("DbLogProvider");
			info.Selected = true;
			return info;
		}

		static DataProvider Data()
		{
			return (DataProvider)DataManager.Providers.Default.GetNextInstance();
		}

		// Reads the stored log rows of one source: level, source, category, message, details, date.
		class LogRowFactory : IDataFactory
		{
			public void CreateItem(IList target, IDataRecord record)
			{
				target.Add(new object[] { record.GetInt32(0), record.GetString(1), record.GetString(2), record.GetString(3), record.GetString(4), record.GetDateTime(5) });
			}
		}

		static ArrayList Rows(string source)
		{
			// Drops before creating, so calling Rows more than once doesn't fail on an existing
			// procedure.
			Data().ExecuteNonQuery("DROP PROCEDURE IF EXISTS Test_ReadLog\r\nGO\r\n" +
				"CREATE PROCEDURE Test_ReadLog @Source varchar(100) AS SELECT LogLevel, LogSource, LogCategory, LogMessage, LogDetails, LogDate FROM Logger_Log WHERE LogSource = @Source\r\nGO");
			Procedure read = new Procedure("Test_ReadLog");
			read.Parameters.Add(new Parameter("Source", DbType.AnsiString, 100) { Value = source });
			ArrayList rows = new ArrayList();
			Data().Execute(read, new LogRowFactory(), rows);
			return rows;
		}

		[Fact]
		public void InstallLogAndUnInstallTheDatabaseLogger()
		{
			InstallComponentInfoCollection components = Installer.GetComponents(AppDomain.CurrentDomain.BaseDirectory);
			InstallProviderInfo info = Select(components);
			Assert.Equal(typeof(DbLogProvider).FullName, info.TypeName);
			Assert.Equal("1.0.0.0", info.ComponentVersion);
			// DatasourceVersion "" after uninstalling is the sign that nothing is installed in the
			// database.
			Installer.UnInstallSelected(components);
			Assert.Equal("", info.DatasourceVersion);

			Installer.InstallSelected(components);
			Assert.True(info.Messages.Contains("Completed Successfully!"), string.Join("\n", info.Messages.Cast<string>()));
			Assert.Equal("1.0.0.0", info.DatasourceVersion);

			string source = "Db" + Guid.NewGuid().ToString("N");
			Log.Write(Level.Error, source, "Storage", "stored", "all fields");
			// The Info entry is expected to be filtered out, so only the Error entry is stored, as
			// Assert.Single checks. The same call also checks that pooled instances are returned.
			LoggingTests.CallsReturnPooledInstances(() => Log.Write(Level.Info, source, "Storage", "filtered out"));
			ArrayList rows = Rows(source);
			Assert.Single(rows);
			object[] row = (object[])rows[0];
			Assert.Equal(new object[] { Level.Error, source, "Storage", "stored", "all fields" }, new ArrayList(row).GetRange(0, 5).ToArray());
			Assert.InRange((DateTime)row[5], DateTime.Now.AddMinutes(-1), DateTime.Now);
			// LogFactory writes straight to the table, so the Info entry that Log.Write filtered
			// out is stored here, making the count 2.
			Assert.True(new LogFactory(Data()).WriteLogEntry(new LogEvent(Level.Info, source, "direct")));
			Assert.Equal(2, Rows(source).Count);

			Installer.UnInstallSelected(components);
			Assert.True(info.Messages.Contains("Completed Successfully!"), string.Join("\n", info.Messages.Cast<string>()));
			Assert.Equal("", info.DatasourceVersion);
			// After the uninstall, both the table and the save procedure must be gone, so each
			// call throws SqlException.
			Assert.Throws<SqlException>(() => Data().ExecuteScalar("SELECT COUNT(*) FROM Logger_Log"));
			Procedure save = LogDbMap.Default.SaveLogProcedure.Clone();
			Assert.Throws<SqlException>(() => Data().ExecuteNonQuery(save));
		}
	}
}
