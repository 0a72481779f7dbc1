/*
 * Tests for the logging providers, taken by name from Log.Providers and configured outside this
 * code. Most of them write under logs/ and check the files, the console, the Trace output or the
 * mail folder. The assembly attribute turns off parallel tests because they share Console.Out,
 * Trace listeners, HttpContext.Current, the log files and the static creation counters.
 * CallsReturnPooledInstances uses those counters to check that calls hand pooled instances back.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using Xunit;
using ZenneVo.Logging;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneVo.Tests
{
	public class LoggingTests
	{
		// Read before the session test: once HttpContext.Current is set, Mono reads appSettings through the web host.
		static readonly string MailDirectory;
		static LoggingTests() { MailDirectory = ConfigurationManager.AppSettings["MailDirectory"]; }

		static LogProvider Get(string name)
		{
			return (LogProvider)Log.Providers[name].GetNextInstance();
		}

		static string Unique(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N");
		}

		// Reads a log file until it holds the text or the time runs out.
		static string WaitFor(string path, string text, int seconds)
		{
			string content = string.Empty;
			// Polls every 100 ms. If the text never shows up, the last content read is returned,
			// so the caller's Contains assertion is what reports the failure.
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
			{
				content = Read(path);
				if (content.Contains(text)) break;
			}
			return content;
		}

		static string Read(string path)
		{
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		// The pooled filters and providers (poolSize 1) must get back what the calls borrow: after one call, five more make them create next to nothing.
		internal static void CallsReturnPooledInstances(Action call)
		{
			call();
			// Counts are compared as differences because the static counters keep growing across
			// tests. A call that created an instance each time would add 5 or more over the five
			// calls and fall outside 0..2.
			int created = CountedFilter.Created + CountedLog.Created;
			for (int i = 0; i < 5; i++) call();
			Assert.InRange(CountedFilter.Created + CountedLog.Created - created, 0, 2);
		}

		[Fact]
		public void WriteAndFailReachActiveRootProvidersOnly()
		{
			string message = Unique("write");
			StringWriter console = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(console);
			try
			{
				Log.Write(Level.Warning, "Tests", "Root", message, "more");
				Log.Fail(new InvalidOperationException("failed " + message), "FailSource");
				LogEvent evening = new LogEvent(Level.Info, "Tests", "evening");
				evening.Timestamp = new DateTime(2024, 1, 2, 21, 5, 0);
				new ConsoleLogProvider().Write(evening);
			}
			finally { Console.SetOut(old); }

			string year = DateTime.Now.ToString("yyyy");
			// The fields appear in the order they were passed to Write. Only the year of the
			// trailing timestamp is matched, since the rest depends on the moment of writing.
			Assert.Contains("512|Warning|Tests|Root|" + message + "|more|" + year, console.ToString());
			// Fail gives an empty category, and the exception's type name follows its message.
			Assert.Contains("256|Error|FailSource||failed " + message + "|System.InvalidOperationException", console.ToString());
			Assert.Contains("[20240102 210500] Info: Tests", console.ToString());
			string file = Read("logs/" + DateTime.Now.ToString("yyyyMMdd") + "/all.log");
			Assert.Contains("Warning: Tests " + message, file);
			Assert.Contains("Error: FailSource failed " + message, file);
			// The message must not reach the file behind logs/inactive.log.
			Assert.DoesNotContain(message, Read("logs/inactive.log"));
		}

		[Fact]
		public void FileProviderRollsOverByTimestampAndCreatesFolder()
		{
			string dir = Path.Combine("logs", "roll" + Guid.NewGuid().ToString("N"));
			FileLogProvider file = new FileLogProvider();
			file.FilePath = dir + "/{Timestamp:yyyyMMdd}.log";
			file.ItemFormat = "{Timestamp:HH} {Message}";
			LogEvent first = new LogEvent(Level.Info, "Tests", "first");
			first.Timestamp = new DateTime(2024, 1, 2, 13, 0, 0);
			LogEvent second = new LogEvent(Level.Info, "Tests", "second");
			second.Timestamp = new DateTime(2024, 1, 3, 9, 0, 0);
			// A single Write of two events goes to two files, because the path is formatted from
			// each event's own timestamp.
			file.Write(new LogEvent[] { first, second });

			Assert.Equal("13 first" + Environment.NewLine, Read(dir + "/20240102.log"));
			Assert.Equal("09 second" + Environment.NewLine, Read(dir + "/20240103.log"));
		}

		[Fact]
		public void DebugProviderWritesMessageAndCategoryToTrace()
		{
			StringWriter output = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(output);
			Trace.Listeners.Add(listener);
			try
			{
				Get("Debug").Write(Level.Info, "DebugSource", "Cat", "traced", "details");
				Get("Debug").Fail(new Exception("boom"), "FailSource", null, null);
				// Flushing before the listener is removed makes sure the StringWriter holds the
				// traced text.
				listener.Flush();
			}
			finally { Trace.Listeners.Remove(listener); }

			Assert.Contains("DebugSource:Cat: traced:details", output.ToString());
			Assert.Contains("FailSource: boom", output.ToString());
		}

		[Fact]
		public void EmailProviderSendsMailWithPriorityByLevel()
		{
			string source = Unique("mail");
			Get("Mail").Write(Level.Error, source, "Urgent", "disk full", "details here");
			Get("Mail").Write(Level.Verbose, source, "Chatty", "all fine");

			// An Error entry is expected to carry high importance and a Verbose one low. Both
			// mails are found by their subject, which is source and category.
			string error = WaitForMail(source + " : Urgent");
			Assert.Contains("From: <app@example.com>", error);
			Assert.Contains("To: <ops@example.com>", error);
			Assert.Contains("Message: disk full", error);
			Assert.Contains("Details: details here", error);
			Assert.Contains("-- ZenneVo", error);
			Assert.Contains("Importance: high", error);
			Assert.Contains("Importance: low", WaitForMail(source + " : Chatty"));
			CallsReturnPooledInstances(() => Get("Mail").Write(Level.Verbose, source, "Pooled", "all fine"));
		}

		static string WaitForMail(string subject)
		{
			string folder = Path.Combine(MailDirectory, "new");
			// Up to 100 tries, 100 ms apart, about ten seconds, waiting for a file in
			// MailDirectory/new. After that it throws, naming the missing subject.
			for (int i = 0; i < 100; i++, Thread.Sleep(100))
			{
				if (!Directory.Exists(folder)) continue;
				string found = Directory.GetFiles(folder).Select(File.ReadAllText)
					.FirstOrDefault(m => m.Contains("Subject: " + subject));
				if (found != null) return found;
			}
			throw new Xunit.Sdk.XunitException("No mail with subject " + subject);
		}

		[Fact]
		public void BufferedProviderForwardsOnItsIntervalOrAtOnce()
		{
			string now = Unique("now");
			CallsReturnPooledInstances(() => Get("Immediate").Write(Level.Info, "Tests", now));
			Assert.Contains(now, Read("logs/immediate.log"));

			string later = Unique("later");
			Get("Buffered").Write(Level.Info, "Tests", later);
			Assert.Contains(later, WaitFor("logs/buffered.log", later, 4));
			int created = CountedLog.Created;
			Thread.Sleep(2500);
			// No new CountedLog instances during 2.5 s of later intervals means the forwarding
			// creates nothing per interval.
			Assert.Equal(created, CountedLog.Created);

			BufferedLogProvider disposed = new BufferedLogProvider();
			// The 600-second interval is far longer than the test, so the text can reach the file
			// only through Dispose.
			disposed.Initialize("Disposed", new NameValueCollection { { "TargetProviderNames", "BufferTarget" }, { "OutputInterval", "600" } });
			Thread.Sleep(200);
			string last = Unique("last");
			disposed.Write(Level.Info, "Tests", last);
			disposed.Dispose();
			Assert.Contains(last, Read("logs/buffered.log"));
		}

		[Fact]
		public void SessionProviderBuffersUntilAnErrorOrAFullBuffer()
		{
			// Mono reads configuration through the web host once HttpContext.Current is set: read it first.
			Assert.NotNull(Log.Providers["Session"]);
			Assert.NotNull(FilterManager.Providers["Counted"]);
			Assert.NotNull(ZenneVo.Data.DataManager.Providers.Default);
			string outside = Unique("o");
			CallsReturnPooledInstances(() => Get("Session").Write(Level.Info, "Tests", outside));
			Assert.Contains(outside, Read("logs/session.log"));
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(
				"session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
				HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			try
			{
				string run = Unique("s");
				LogProvider session = Get("Session");
				// With a session present, the first 16 of the 20 writes reach the file and the
				// last 4 (16 to 19) stay in the session buffer.
				for (int i = 0; i < 20; i++)
					session.Write(Level.Info, "Tests", run + "-" + i + ";");
				string written = Read("logs/session.log");
				Assert.Contains(run + "-0;", written);
				Assert.Contains(run + "-15;", written);
				Assert.DoesNotContain(run + "-16;", written);
				Assert.Equal(4, ((System.Collections.ArrayList)context.Session["ZenneVo.Logging.Web.SessionLogBuffer"]).Count);

				// The Error write flushes the held entries 16 to 19 along with itself and empties
				// the buffer.
				session.Write(Level.Error, "Tests", run + "-error;");
				written = Read("logs/session.log");
				Assert.Contains(run + "-19;", written);
				Assert.Contains(run + "-error;", written);
				Assert.Empty((System.Collections.ArrayList)context.Session["ZenneVo.Logging.Web.SessionLogBuffer"]);
			}
			finally { HttpContext.Current = null; }
		}

		[Fact]
		public void ProviderFilterNameDecidesWhatIsWritten()
		{
			string run = Unique("f");
			Get("ErrorsOnly").Write(Level.Error, "Tests", run + "-kept");
			Get("ErrorsOnly").Write(Level.Warning, "Tests", run + "-dropped");
			string written = Read("logs/errors.log");
			Assert.Contains(run + "-kept", written);
			Assert.DoesNotContain(run + "-dropped", written);
		}

		[Fact]
		public void ProviderFailureIsWrittenToTheExceptionProvider()
		{
			// The file is deleted first, so the assertion sees only this run's output. The Broken
			// provider's failure is expected there, written by the exception provider.
			File.Delete("logs/broken.log");
			CallsReturnPooledInstances(() => Get("Broken").Write(Level.Info, "Tests", "lost"));
			Assert.Contains("ZenneVo.Logging.LogProvider.HandleException()|", Read("logs/broken.log"));
		}
	}

	// A filter and a log provider that count the instances their pools create.
	public class CountedFilter : LevelFilter
	{
		/// <summary>
		/// This static count of constructions is read by CallsReturnPooledInstances.
		/// </summary>
		public static int Created;
		public CountedFilter() { Interlocked.Increment(ref Created); }
	}

	public class CountedLog : FileLogProvider
	{
		public static int Created;
		public CountedLog() { Interlocked.Increment(ref Created); }
	}
}
