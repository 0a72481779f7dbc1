/*
 * Runs the ZenneVo components from a console process. It writes log events through the static Log,
 * then writes two events through the Session provider inside a hand-built HttpContext, and
 * evaluates a one-parameter expression. Last, it installs the database logger, logs one warning to
 * it, reads the row back through a temporary stored procedure and uninstalls the logger. The
 * read-back needs this order: install, write, create the procedure, execute, drop it, uninstall.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using ZenneVo.Data;
using ZenneVo.Logging;
using ZenneVo.Provider;
using ZenneVo.Reflection;

namespace ZenneVo.Example
{
	class Program
	{
		static void Main()
		{
			Log.Write(Level.Info, "Example", "Started");
			Log.Fail(new InvalidOperationException("Something failed"), "Example");

			// SessionLogProvider keeps events in the request's session until an error arrives.
			LogProvider session = (LogProvider)Log.Providers["Session"].GetNextInstance();
			// A console process has no HttpContext, so one is built by hand with an empty request
			// and response, and the session container is attached to it next.
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example",
				new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
				HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			session.Write(Level.Info, "Session", "Kept in the session");
			session.Write(Level.Error, "Session", "Error flushes the session");
			// Cleared right after the two session writes, so the built context is current only for
			// them.
			HttpContext.Current = null;

			Evaluator evaluator = new Evaluator();
			evaluator.ReturnType = typeof(int);
			// With one int parameter named x, Evaluate(7) binds 7 to x, so the printed result is 7
			// * 7 = 49.
			evaluator.Parameters = new ParameterInfo[] { new ParameterInfo(typeof(int), "x") };
			evaluator.Expression = "return x * x";
			Console.WriteLine("Evaluator: 7 * 7 = " + evaluator.Evaluate(7).Result);

			// The database logger: install it, log to it, read the row back, uninstall it.
			InstallComponentInfoCollection components = Installer.GetComponents(AppDomain.CurrentDomain.BaseDirectory);
			InstallProviderInfo logger = components.Find("ZenneVo Database Logger").Providers.Find("DbLogProvider");
			Console.WriteLine("Installer: {0} {1}, data source {2}", logger.Name, logger.ComponentVersion, logger.DatasourceVersion);
			logger.Selected = true;
			Installer.InstallSelected(components);
			// The last message is the newest one recorded for the logger, and the data source
			// version is printed again to set beside the one shown before installing.
			Console.WriteLine("Install: {0}, data source {1}", logger.Messages[logger.Messages.Count - 1], logger.DatasourceVersion);

			((LogProvider)Log.Providers["Database"].GetNextInstance()).Write(Level.Warning, "Example", "Database", "Stored in Logger_Log");
			DataProvider data = (DataProvider)DataManager.Providers.Default.GetNextInstance();
			// The procedure exists only so the rows can be read through Execute with a Procedure;
			// it is dropped before UnInstallSelected runs.
			data.ExecuteNonQuery("CREATE PROCEDURE Example_ReadLog AS SELECT LogLevel, LogSource, LogMessage, LogDate FROM Logger_Log");
			ArrayList rows = new ArrayList();
			data.Execute(new Procedure("Example_ReadLog"), new LogRowFactory(data), rows);
			// Each element can be cast to string because LogRowFactory adds only strings to the
			// list.
			foreach (string row in rows) Console.WriteLine("Database: " + row);
			data.ExecuteNonQuery("DROP PROCEDURE Example_ReadLog");
			Installer.UnInstallSelected(components);

			// Gives BufferedLogProvider time to forward its events.
			Thread.Sleep(1500);
		}

		/// <summary>
		/// Formats each result record as one line of text, reading columns by the names that
		/// Example_ReadLog selects, so renaming a column there breaks this factory.
		/// </summary>
		class LogRowFactory : IDataFactory
		{
			/// <summary>
			/// The same provider that ran the query supplies the typed getters that read each
			/// record.
			/// </summary>
			private DataProvider data_;

			public LogRowFactory(DataProvider data)
			{
				data_ = data;
			}

			public void CreateItem(IList target, IDataRecord record)
			{
				// The level is stored as an integer and turned back into a name by Level.GetName;
				// the date is shown as time of day only.
				target.Add(string.Format("[{0:HH:mm:ss}] {1} {2} {3}", data_.GetDateTime(record, "LogDate"),
					Level.GetName(data_.GetInt32(record, "LogLevel")), data_.GetString(record, "LogSource"), data_.GetString(record, "LogMessage")));
			}
		}
	}
}
