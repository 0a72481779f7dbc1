using System;
using System.Diagnostics;
using System.Web;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Writes log events to the trace output.
	/// </summary>
	public class DebugLogProvider:LogProvider
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DebugLogProvider" /> class.
		/// </summary>
		public DebugLogProvider(){}

		#endregion


		#region Methods

		/// <summary>
		/// Writes the specified log event as text into System.Diagnostics.Trace.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public override void Write(LogEvent item)
		{
			// Any failure, including one from the filter or a trace listener, goes to
			// HandleException instead of reaching the caller. The event is then not written.
			try
			{
				//check filter
				Provider.Provider provider=FilterManager.Providers[this.FilterName];
				// A null lookup means no filter applies to this provider, so every event is
				// written.
				if(provider!=null)
				{
					//borrow instance
					FilterProvider filter=(FilterProvider)provider.GetNextInstance();
					// The borrowed filter goes back to the pool in the finally block, whether
					// Accept accepts, rejects or throws.
					try
					{
						if(!filter.Accept(item))
							return;
					}
					finally
					{
						//return filter so it can be reused by another thread
						filter.ReturnToPool();
					}
				}

				//create message
				string message=item.Message;
				// Details is never null on a LogEvent, so the check only decides whether a
				// separator is added. For example, Message "Saved" and Details "id=7" give
				// "Saved:id=7".
				if(item.Details.Length>0)
					message+=":"+item.Details;

				//create category
				string category=item.Source;
				// Source "Db" with Category "Sql" gives "Db:Sql". An empty category leaves just
				// "Db".
				if(item.Category.Length>0)
					category+=":"+item.Category;
				

				//write log event to trace
				Trace.WriteLine(message,category);

				//are we running under web?
				if(HttpContext.Current!=null)
				{
					//write to trace level stat
					HttpContext.Current.Trace.Write(category,message);
				}
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}

		
		/// <summary>
		/// Adds a log event to the Trace log.
		/// </summary>
		/// <param name="ex">
		/// The exception to log.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="category">
		/// A grouping category for the log event or null for the default
		/// category.
		/// </param>
		/// <param name="details">
		/// Additional log event details or null for none.
		/// </param>
		public override void Fail(Exception ex,string source,string category,string details)
		{
			try
			{
				//check filter
				Provider.Provider provider=FilterManager.Providers[this.FilterName];
				if(provider!=null)
				{
					//borrow instance
					FilterProvider filter=(FilterProvider)provider.GetNextInstance();
					try
					{
						if(!filter.Accept(ex,source,category,details))
							return;
					}
					finally
					{
						//return filter so it can be reused by another thread
						filter.ReturnToPool();
					}
				}

				//create message
				string message=null;
				// Fail receives raw strings that may be null, so they are checked here. Non-empty
				// details take precedence over the exception message.
				if(details!=null && details.Length>0)
					message=details;
				else
					message=ex.Message;

				//create category
				string cat=null;
				// Unlike Write, source and category are not joined. Source is used only when
				// category is null or empty.
				if(category!=null && category.Length>0)
					cat=category;
				else
					cat=source;
				
				//write log event to trace
				Trace.WriteLine(message,cat);

				//are we running under web?
				if(HttpContext.Current!=null)
				{
					//write to trace level stat
					HttpContext.Current.Trace.Warn(cat,message,ex);
				}
			}
			catch(Exception exInner)
			{
				//handle error
				HandleException(exInner);
			}
		} // End of Fail()

		#endregion
	}
}
