using System;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.Web;

namespace ZenneVo.Logging
{
	/// <summary>
	/// A Log target that stores log events to the session until the max buffer count is reached or an event
	/// that exceeds (is less than) the LevelCaptureThreshold is encountered and forwards log events to a 
	/// preconfigured (by the TargetProviderName property) collection of LogProviders. Only provides buffering if 
	/// the log event is within the session context.  Otherwise passes log events through to the target log providers
	/// unchanged.
	/// </summary>
	public class SessionLogProvider : LogProvider
	{
		private string targetProviderNames_ = string.Empty;
		/// <summary>
		/// Starts empty, so WriteToTargets writes nowhere until TargetProviderNames is set.
		/// </summary>
		private string[] targetProviders_ = new string[0];
		private int bufferSize_ = 32;
		private object writelock_ = new object();
		private object targetsLock_ = new object();
		
		/// <summary>
		/// Constructs a new SessionLogProvider instance. This constructor is used internally.
		/// </summary>
		public SessionLogProvider() {}


		/// <summary>
		/// The targetted providers LogEvents are sent to when the buffer is flushed. A
		/// comma, semi-colon, pipe (,;|) delimited set of LogProvider names. Default string.Empty
		/// </summary>
		public string TargetProviderNames
		{
			get {return targetProviderNames_;}
			set 
			{
				if (IsDisposed) {throw new ObjectDisposedException(this.Name, "This log has been disposed.");}
				// The names and the split array are replaced together under targetsLock_.
				lock(targetsLock_)
				{
					if (value == null) 
					{
						targetProviderNames_ = string.Empty;
					}
					else
					{
						targetProviderNames_ = value;
					}
					// Split and trimmed as in OrFilter. Empty segments remain, and WriteToTargets
					// skips them.
					targetProviders_ = targetProviderNames_.Split(new char[]{';',',','|'});
					for (int i = 0; i < targetProviders_.Length; i++)
					{
						targetProviders_[i] = targetProviders_[i].Trim();
					}
				}
			}
		}

		/// <summary>
		/// The maximum number of log events to buffer before writing to the target providers. Default is 32, minimum is 16.
		/// </summary>
		public int BufferSize
		{
			get {return bufferSize_;}
			set 
			{
				if (IsDisposed) {throw new ObjectDisposedException(this.Name, "This log has been disposed.");}
				bufferSize_ = Math.Max(16, value);
			}
		}


		/// <summary>
		/// A SessionLogProvider instance with the configuration settings for the ProviderName provided.
		/// </summary>
		/// <param name="name">The name identifying this instance.</param>
		/// <param name="configValue">The configuration settings for the provider.</param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			base.Initialize (name, configValue);

			//Provider Names
			string providerNames = configValue["TargetProviderNames"]; 
			if (providerNames != null)
			{
				if (providerNames.Length > 0) {this.TargetProviderNames = providerNames.Trim();}
			}	

			//Buffer Size
			string bufferSize = configValue["BufferSize"]; 
			if (bufferSize != null)
			{
				if (bufferSize.Length > 0) 
				{
					try
					{
						// Goes through the property, so a configured value below 16 also becomes
						// 16, e.g. 4 gives 16.
						this.BufferSize = int.Parse(bufferSize);
					}
					catch (Exception ex)
					{
						throw new ConfigurationException("Could not parse the 'BufferSize' setting value into an integer.",ex);
					}
				}
			}	

		}

		/// <summary>
		/// Writes a LogEvent to the session buffer if it exists.
		/// When the session is not buffering all LogProvider instances 
		/// listed by TargetProviderNames will be called to Write.
		/// When the event declares it's the end of the session this provider will
		/// stop buffering and all cached events will be flushed to the provider
		/// </summary>
		/// <param name="item">The LogEvent to be logged.</param>
		public override void Write(LogEvent item)
		{
			if (IsDisposed) {throw new ObjectDisposedException(this.Name, "This log has been disposed.");}
			try
			{
				// Buffering needs both a current request and a session. Outside them, events go
				// straight to the targets.
				bool buffering = HttpContext.Current != null && HttpContext.Current.Session != null;
				Provider.Provider provider = FilterManager.Providers[FilterName];
				FilterProvider filter;
				// With no filter registered under FilterName, every event is taken.
				if (provider != null)
				{
					filter = (FilterProvider) provider.GetNextInstance();
					try
					{
						// A rejected event is neither buffered nor forwarded.
						if (!filter.Accept(item)) return;
					}
					finally
					{
						filter.ReturnToPool();
					}
				}
				if (!buffering)
				{
					WriteToTargets(new LogEvent[] {item});
					return;
				}

				
				ArrayList events;
				lock (writelock_)
				{
					events = GetSessionBuffer();
					events.Add(item);
					// Lower levels are more severe. An event at Level.Error or below flushes at
					// once, together with everything queued before it, and so does reaching
					// BufferSize.
					if (item.Level <= Level.Error || events.Count >= bufferSize_)
					{
						// The events are copied out and the list is cleared before writing. The
						// targets get a fixed array, and the session keeps an empty buffer.
						LogEvent[] items = new LogEvent[events.Count];
						events.CopyTo(items, 0);
						events.Clear();
						WriteToTargets(items);
					}
					// Stored back on every write because GetSessionBuffer returns a new list when
					// the session has none yet.
					SetSessionBuffer(events);
				}

			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Writes to the LogProviders listed by TargetProviderNames.
		/// </summary>
		/// <param name="items">The LogEvents to be logged in the target LogProviders.</param>
		protected virtual void WriteToTargets(LogEvent[] items)
		{
			if (IsDisposed) {throw new ObjectDisposedException(this.Name, "This log has been disposed.");}
			try
			{
				// Each target is borrowed for one batched Write and returned even if that Write
				// throws. Blank or unknown names are skipped.
				for (int i = 0; i < targetProviders_.Length; i++)
				{
					string name = targetProviders_[i];
					if (name != null) 
					{
						if (name.Trim().Length != 0)
						{
							Provider.Provider provider = Log.Providers[name];
							LogProvider log;
							if (provider != null)
							{
								log = (LogProvider) provider.GetNextInstance();
								if (log != null)
								{
									try
									{
										log.Write(items);
									}
									finally
									{
										log.ReturnToPool();
									}
								}
							}
	
						}
					}
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		private void SetSessionBuffer(ArrayList items)
		{
			HttpContext.Current.Session["ZenneVo.Logging.Web.SessionLogBuffer"] = items;
		}

		private ArrayList GetSessionBuffer()
		{
			ArrayList buffer = HttpContext.Current.Session["ZenneVo.Logging.Web.SessionLogBuffer"] as ArrayList;
			if (buffer == null)
			{
				buffer = new ArrayList(bufferSize_);
			}
			return buffer;
		}
	}
}
