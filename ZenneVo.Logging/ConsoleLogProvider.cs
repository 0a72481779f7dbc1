using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Writes log events to the console.
	/// </summary>
	public class ConsoleLogProvider:LogProvider
	{
		#region Attributes

		/// <summary>
		/// Text after the colon in the Timestamp macro is a DateTime format string.
		/// </summary>
		private string itemFormat_="[{Timestamp:yyyyMMdd HHmmss}] {LevelName}: {Source} {Category} {Message} {Details}";
		/// <summary>
		/// Matches "{Timestamp:fmt}" with optional spaces around its parts. The lazy group stops at
		/// the first closing brace, so a format cannot contain "}".
		/// </summary>
		private Regex timestampRegex_=null;
		private object writelock_=new object();

		#endregion


		/// <summary>
		/// Initializes a new instance of the <see cref="ConsoleLogProvider" /> class.
		/// </summary>
		public ConsoleLogProvider()
		{
			//create the regex that finds the timestamp macro
			timestampRegex_=new Regex(@"{\s*Timestamp\s*:\s*(?<val>.*?)\s*}",RegexOptions.Compiled);
		}


		#region Properties

		/// <summary>
		/// The custom format string for outputting log messages to the console.
		/// </summary>
		/// <value>
		/// The value can contain the following place holders:
		/// 
		/// {Level} - Integer value of the log event level.
		/// {LevelName} - The friendly name of the log event level.
		/// {Source} - The source of the log event.
		/// {Category} - The category of the log event.
		/// {Message} - The message of the log event.
		/// {Details} - Additional details about the log event.
		/// {Timestamp:DateTime Format} - The date and time when the log event arrived. Must specify a .Net DateTime formatting string e.g. : {Timestamp:yyyyMMdd}.
		///
		/// e.g. : "[{Timestamp:yyyyMMdd HHmmss}] {LevelName}: {Source} {Category} {Message} {Details}".
		/// </value>
		public string ItemFormat
		{
			get{return itemFormat_;}
			set
			{
				if(value==null)
				{
					// Null becomes empty, so FormatEvent never works on a null format.
					itemFormat_=string.Empty;
				}
				else
				{
					itemFormat_=value;
				}
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Initializes the specified provider instance with the
		/// specified name and configuration values.
		/// </summary>
		/// <param name="name">A friendly name for this provider.</param>
		/// <param name="configValue">
		/// The provider specific configuration values to use when
		/// initializing the provider instance.
		/// </param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			//call base
			base.Initialize(name,configValue);

			//get item format
			string val=configValue["ItemFormat"];
			if(val!=null && val.Length>0)
			{
				ItemFormat=val.Trim();
			}
		}


		/// <summary>
		/// Sends the log event to the console.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public override void Write(LogEvent item)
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
						if(!filter.Accept(item))
							return;
					}
					finally
					{
						//return filter so it can be reused by another thread
						filter.ReturnToPool();
					}
				}

				//enter lock
				lock(writelock_)
				{
					//output item
					Console.WriteLine(FormatEvent(item));
				}
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Formats the log event using the ItemFormat property.
		/// </summary>
		/// <param name="item">
		/// The log event to format.
		/// </param>
		/// <returns>
		/// The output string or null on error.
		/// </returns>
		protected string FormatEvent(LogEvent item)
		{
			try
			{
				//use default
				return FormatEvent(item,this.itemFormat_);
			}
			catch(Exception ex)
			{
				//handle exception
				HandleException(ex);

				//return default
				return null;
			}
		}


		/// <summary>
		/// Formats the log event using the specified format.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="format"></param>
		/// <returns>
		/// The output string or null on error.
		/// </returns>
		protected string FormatEvent(LogEvent item,string format)
		{
			try
			{
				//create vars
				string s=format;


				//replace non-timestamp related fields
				string levelnum=item.Level.ToString();
				string level=Level.GetName(item.Level);
				s=s.Replace("{Level}",levelnum);
				s=s.Replace("{LevelName}",level);
				// A null field removes its placeholder, because string.Replace treats a null
				// replacement as empty.
				s=s.Replace("{Source}",item.Source);
				s=s.Replace("{Category}",item.Category);
				s=s.Replace("{Message}",item.Message);
				s=s.Replace("{Details}",item.Details);
				// A plain "{Timestamp}" has no colon and is not matched by the regex, so it gets
				// this fixed format.
				s=s.Replace("{Timestamp}",item.Timestamp.ToString("yyyyMMdd:HHmmss"));

				
				//timestamp
				Match match=timestampRegex_.Match(s);
				// Only the first match's format is checked; if it is empty, no macro is replaced.
				// This runs after the fields are inserted, so a "{Timestamp:...}" inside a message
				// is expanded too. An invalid format throws, the method returns null, and
				// Console.WriteLine then prints an empty line.
				if(match!=null && match.Length > 0 && match.Groups["val"].Value.Length>0)
				{
					//get timestamp value
					DateTime timestamp=item.Timestamp;

					//replace each macro with the timestamp in its own format
					s = timestampRegex_.Replace(s, m => timestamp.ToString(m.Groups["val"].Value));
				}
				
				
				//return result
				return s;
			}
			catch(Exception ex)
			{
				//handle exception
				HandleException(ex);

				//return null to caller
				return null;
			}
		}

		#endregion
	}
}
