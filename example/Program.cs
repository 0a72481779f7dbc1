using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using ZenneVo.Logging;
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
			HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example",
				new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
				HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			session.Write(Level.Info, "Session", "Kept in the session");
			session.Write(Level.Error, "Session", "Error flushes the session");
			HttpContext.Current = null;

			Evaluator evaluator = new Evaluator();
			evaluator.ReturnType = typeof(int);
			evaluator.Parameters = new ParameterInfo[] { new ParameterInfo(typeof(int), "x") };
			evaluator.Expression = "return x * x";
			Console.WriteLine("Evaluator: 7 * 7 = " + evaluator.Evaluate(7).Result);

			// Gives BufferedLogProvider time to forward its events.
			Thread.Sleep(1500);
		}
	}
}
