using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Writes log events into files.
	/// </summary>
	public class FileLogProvider:LogProvider
	{
		#region Attributes

		private string filePath_=string.Empty;
		/// <summary>
		/// The default ItemFormat, used when none is configured. Placeholders are replaced by
		/// FormatEvent.
		/// </summary>
		private string itemFormat_="[{Timestamp:yyyyMMdd HHmmss}] {LevelName}: {Source} {Category} {Message} {Details}";
		/// <summary>
		/// The lazy capture plus the trailing \s* strips the spaces around the format, so "{
		/// Timestamp : yyyyMMdd }" yields "yyyyMMdd".
		/// </summary>
		private Regex timestampRegex_=null;
		/// <summary>
		/// All writes on this instance run under this lock, so batches from different threads never
		/// interleave lines or open the same file twice at once.
		/// </summary>
		private object writelock_=new object();

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLogProvider" /> class.
		/// </summary>
		public FileLogProvider()
		{
			//create the regex that finds the timestamp macro
			timestampRegex_=new Regex(@"{\s*Timestamp\s*:\s*(?<val>.*?)\s*}",RegexOptions.Compiled);
		}

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets the file path to output log events to.
		/// </summary>
		/// <remarks>
		/// <para>When this value contains the macro '{Timestamp: date format...}'
		/// then the output file will be rolled over at whatever interval the date
		/// format sets it to. This allows daily, hourly, monthly log files to be
		/// written using the same FileLogProvider.</para>
		/// 
		/// <para>The date inside the macro must use the standard .Net date formatting
		/// strings.</para>
		/// 
		/// <para>If used under a web application, all ~ values or .\ values will
		/// be substituted for HttpContext.Request.PhysicalApplicationPath.</para>
		/// </remarks>
		/// <value>
		/// For example, a value of :
		/// <code>c:\Logs\Log_{Timestamp:yyyyMMdd}</code><code>.txt</code>
		/// would output to a file named Log_20030401.txt, then Log_20030402.txt,
		/// and so on.
		/// </value>
		public string FilePath
		{
			get{return filePath_;}
			set
			{
				if(value==null)
				{
					filePath_=string.Empty;
				}
				else
				{
					filePath_=value;
				}
				
				//are we running under web?
				if(HttpContext.Current!=null)
				{
					HttpRequest request=HttpContext.Current.Request;
					string basepath=request.PhysicalApplicationPath;
					// Prefixes are expanded only when the property is set during a web request,
					// and otherwise stay relative. "~" drops one character and ".\" drops two, and
					// the remainder is appended directly to the base path.
					if(filePath_.StartsWith("~"))
					{
						filePath_=basepath+filePath_.Substring(1);
					}
					else if(filePath_.StartsWith(@".\"))
					{
						filePath_=basepath+filePath_.Substring(2);
					}
				}
			}
		}

		
		/// <summary>
		/// The custom format string for outputting log messages to file.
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

			//get file path
			string val=configValue["FilePath"];
			if(val!=null && val.Length>0)
			{
				FilePath=val.Trim();
			}

			//get item format
			val=configValue["ItemFormat"];
			if(val!=null && val.Length>0)
			{
				ItemFormat=val.Trim();
			}
		}


		/// <summary>
		/// Writes log events to file.
		/// </summary>
		/// <param name="items">
		/// The log events to write.
		/// </param>
		public override void Write(LogEvent[] items)
		{
			// Each batch is filtered and written under a single lock, keeping its events together
			// in the file.
			try
			{
				//write to file
				WriteToFile(items);
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Writes a log event to file.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public override void Write(LogEvent item)
		{
			try
			{
				//create array
				LogEvent[] items=new LogEvent[1];
				// A single event takes the same path as a batch of one.
				items[0]=item;

				//write to file
				WriteToFile(items);
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Writes log events to file.
		/// </summary>
		/// <param name="items">
		/// The log events to write.
		/// </param>
		private void WriteToFile(LogEvent[] items)
		{
			try
			{
				//check filter
				Provider.Provider provider=FilterManager.Providers[this.FilterName];
				// One filter instance is borrowed for the whole batch. It is returned in the outer
				// finally, after the lock has been released.
				FilterProvider filter=null;
				if(provider!=null)
				{
					//borrow instance
					filter=(FilterProvider)provider.GetNextInstance();
				}

				//use try block to ensure filter is properly
				//returned to pool
				try
				{
					//enter lock
					lock(writelock_)
					{
						//create writer
						TextWriter writer=null;

						// currentFile starts empty, so the first accepted event always opens a
						// writer. The file path passes through FormatEvent, so a batch that
						// crosses a timestamp boundary switches files partway through. An
						// exception stops the rest of the batch, but the finally block still
						// closes the writer.
						try
						{
							//used to track the current output file
							//so we know when it rolls over
							string currentFile=string.Empty;

							//write all items
							for(int index=0;index<items.Length;index++)
							{
								//get item
								LogEvent item=items[index];

								//only log when filter doesn't exist,
								//implies accept all messages
								if(filter==null || filter.Accept(item))
								{
									//get file path
									string evalFile=FormatEvent(item,filePath_);

									//should we create new writer?
									if(evalFile!=currentFile)
									{
										//create dir if required
										string dir=Path.GetDirectoryName(evalFile);
										// GetDirectoryName returns null for a root path and empty
										// for a bare file name, and both skip directory creation.
										if(dir!=null && dir.Length>0 && !Directory.Exists(dir))
											Directory.CreateDirectory(dir);

										//close current file if open
										if(writer!=null)
											writer.Close();

										//create new writer
										writer=TextWriter.Synchronized(
											new StreamWriter(evalFile,true));

										//update current file info
										currentFile=evalFile;
									}

									//format item
									string outputLine=FormatEvent(item);

									//output line
									writer.WriteLine(outputLine);
									// Flushing after every line keeps the events written so far on
									// disk even if a later event in the batch fails.
									writer.Flush();
								}
							}
						}
						finally
						{
							//done outputting
							if(writer!=null)
								writer.Close();
						}
					}
				}
				finally
				{
					//return filter so it can be reused by another thread
					if(filter!=null)
					{
						// Only a borrowed instance is returned. filter stays null when no filter
						// is registered.
						filter.ReturnToPool();
					}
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
			// Both overloads return null instead of throwing. A null line is written as an empty
			// line.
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
			// A bad DateTime format in a macro throws FormatException. It is caught here, and the
			// caller gets null.
			try
			{
				//create vars
				string s=format;


				//replace non-timestamp related fields
				string levelnum=item.Level.ToString();
				// GetName never returns null, so {LevelName} is always replaced.
				string level=Level.GetName(item.Level);
				s=s.Replace("{Level}",levelnum);
				s=s.Replace("{LevelName}",level);
				s=s.Replace("{Source}",item.Source);
				s=s.Replace("{Category}",item.Category);
				s=s.Replace("{Message}",item.Message);
				s=s.Replace("{Details}",item.Details);
				// Fields are substituted before the macro pass, so text such as "{Timestamp:HH}"
				// inside a message or detail is expanded as well.
				s=s.Replace("{Timestamp}",item.Timestamp.ToString("yyyyMMdd:HHmmss"));

				
				//timestamp
				Match match=timestampRegex_.Match(s);
				// Only the first macro's format is checked, and if it is empty no macro is
				// replaced. Otherwise each macro is formatted on its own, so
				// "Log_{Timestamp:yyyyMMdd}.txt" becomes "Log_" plus eight digits plus ".txt".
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
