using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// This log provider writes log events to other log providers.
	/// </summary>
	public class BufferedLogProvider:LogProvider
	{
		private string targetProviderNames_=string.Empty;
		private string[] targetProviders_=new string[0];
		private int outputInterval_=60;
		private Timer timer_=null;
		private int initialBufferSize_=512;
		private ArrayList activeBuffer_=null;
		private object targetsLock_=new object();
		

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BufferedLogProvider" /> class.
		/// </summary>
		public BufferedLogProvider(){}

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets the names of log providers that this provider reports logged
		/// events to delimited by a semicolon ';' | comma ',' | or pipe '|' character(s).
		/// </summary>
		/// <value>
		/// Provider names delimited by a semicolon ';' | comma ',' | or pipe '|' character(s).
		/// </value>
		/// <remarks>
		/// <para>This provider does not change the log event message content in any way
		/// when writing it to the specified log providers.</para>
		/// </remarks>
		public string TargetProviderNames
		{
			get{return targetProviderNames_;}
			set
			{
				//make sure object is not disposed
				if(IsDisposed)
					throw new ObjectDisposedException(Name,"This log has been disposed.");


				
				//enter lock to be thread safe
				lock(targetsLock_)
				{
					//check value
					if(value==null)
					{
						// A null value clears all targets.
						targetProviderNames_=string.Empty;
					}
					else
					{
						targetProviderNames_=value;
					}
					
					//set target providers
					targetProviders_=targetProviderNames_.Split(';',',','|');
					// For example, "a; b,,c|d" gives "a", "b", "", "c", "d" after trimming. Empty
					// entries are kept here and skipped when writing.
					for(int index=0;index<targetProviders_.Length;index++)
					{
						targetProviders_[index]=targetProviders_[index].Trim();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets how often (in seconds) should the provider write the buffered
		/// log events to the target providers.
		/// </summary>
		/// <value>
		/// The number of seconds to wait before outputting buffered
		/// log events to other providers.
		/// </value>
		public int OutputInterval
		{
			get{return outputInterval_;}
			set
			{
				//make sure object is not disposed
				if(IsDisposed)
					throw new ObjectDisposedException(Name,"This log has been disposed.");

				//make sure value is 0+ in range
				outputInterval_=Math.Max(0,value);

				//reset timer
				if(timer_!=null)
				{
					// The old timer is stopped and replaced. The new one starts with due time 0,
					// so it fires at once and then every outputInterval_*1000 ms (60 gives 60000).
					// With 0 it fires only once.
					timer_.Change(Timeout.Infinite,Timeout.Infinite);
					timer_.Dispose();
				}
				
				//create timer
				timer_ = new Timer(new TimerCallback(this.TimeoutCallback),null,0,outputInterval_*1000);
			}
		}


		/// <summary>
		/// Gets or sets the number of log events that the internal
		/// storage buffer can store before needing to resize internally.
		/// </summary>
		/// <remarks>
		/// <para>Setting this value too high will use more memory but will
		/// reduce resizing operations and copying of the buffer.
		/// </para>
		/// Should the number of log events arriving to the provider exceed
		/// this amount, it will resize the storage buffer. This will cause
		/// a temporary increase in memory usage because it will have to create
		/// a new buffer before copying the existing buffers content to it, then throwing away
		/// the original too small buffer.
		/// </remarks>
		/// <value>Value must be an integer, preferrably 16+.</value>
		public int InitialBufferSize
		{
			get{return initialBufferSize_;}
			// Only the buffer created in Initialize uses this value; changing it later does not
			// resize the existing buffer.
			set
			{
				//make sure object is not disposed
				if(IsDisposed)
					throw new ObjectDisposedException(Name,"This log has been disposed.");

				//make sure value is 16+
				initialBufferSize_=Math.Max(16,value);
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
		public override void 
			Initialize(string name, NameValueCollection configValue)
		{
			//call base
			base.Initialize(name,configValue);

			//get target provider names
			string val=configValue["TargetProviderNames"];
			// Trimmed here before the setter, which then splits the value and trims each name.
			if(val!=null && val.Length>0)
			{
				TargetProviderNames=val.Trim();
			}

			//set output interval
			val=configValue["OutputInterval"];
			if(val!=null && val.Length>0)
			{
				try
				{
					// Assigned to the field directly, bypassing the setter, so no timer is created
					// yet and a negative value is not clamped. Any value of 0 or less makes Write
					// deliver events immediately.
					outputInterval_=int.Parse(val);
				}
				catch(Exception ex)
				{
					throw new ConfigurationException("Could not parse the " +
						"'OutputInterval' setting value into an integer.",ex);
				}
			}

			//set max output buffer size
			val=configValue["InitialBufferSize"];
			if(val!=null && val.Length>0)
			{
				try
				{
					// Goes through the setter, so values below 16 become 16.
					InitialBufferSize=int.Parse(val);
				}
				catch(Exception ex)
				{
					throw new ConfigurationException("Could not parse the " +
						"'InitialBufferSize' setting value into an integer.",ex);
				}
			}

			//create active buffer
			this.activeBuffer_=new ArrayList(initialBufferSize_);

			//create timer
			if(outputInterval_>0)
				timer_ = new Timer(new TimerCallback(this.TimeoutCallback),null,0,outputInterval_*1000);
		}


		/// <summary>
		/// Adds a log event to this log provider.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public override void Write(LogEvent item)
		{
			//make sure object is not disposed
			if(IsDisposed)
				throw new ObjectDisposedException(Name,"This log has been disposed.");

			// Apart from the disposed check above, failures are passed to HandleException and
			// never reach the caller.
			try
			{
				//check filter
				FilterProvider filter=null;
				
				//get provider
				Provider.Provider provider=FilterManager.Providers[this.FilterName];
				if(provider!=null)
				{
					//borrow instance
					filter=(FilterProvider)provider.GetNextInstance();
					try
					{
						// Rejected events are never buffered.
						if(!filter.Accept(item))
							return;
					}
					finally
					{
						//return filter so it can be reused by another thread
						filter.ReturnToPool();
					}
				}
				
				//handle delay?
				if(outputInterval_<=0)
				{
					//write log event now
					WriteToTargets(item);
				}
				else
				{
					//enter lock
					lock(activeBuffer_.SyncRoot)
					{
						//store log event
						activeBuffer_.Add(item);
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
		/// Writes a log event to all the target log providers.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		protected virtual void WriteToTargets(LogEvent item)
		{
			//make sure object is not disposed
			if(IsDisposed)
				throw new ObjectDisposedException(Name,"This log has been disposed.");

			// One try covers the whole loop, so an exception from one target stops delivery to the
			// targets after it.
			try
			{
				//iterate thru all provider names
				for(int index=0;index<this.targetProviders_.Length;index++)
				{
					//get provider name
					string name=targetProviders_[index];
					// Blank entries from the split are skipped. Unknown names and null instances
					// are skipped silently.
					if(name!=null && name.Trim().Length!=0)
					{
						//get provider
						Provider.Provider provider=Log.Providers[name];
						if(provider!=null)
						{
							//get provider instance
							LogProvider log=(LogProvider)provider.GetNextInstance();
							if(log!=null)
							{
								try
								{
									log.Write(item);
								}
								finally
								{
									//return provider so it can be reused by another thread
									log.ReturnToPool();
								}
							}
						}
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
		/// Writes log events to all the target log providers.
		/// </summary>
		/// <param name="items">
		/// The log events to write.
		/// </param>
		protected virtual void WriteToTargets(LogEvent[] items)
		{
			//make sure object is not disposed
			if(IsDisposed)
				throw new ObjectDisposedException(Name,"This log has been disposed.");

			try
			{
				//iterate thru all provider names
				for(int index=0;index<this.targetProviders_.Length;index++)
				{
					//get provider name
					string name=targetProviders_[index];
					if(name!=null && name.Trim().Length!=0)
					{
						//get provider
						Provider.Provider provider=Log.Providers[name];
						if(provider!=null)
						{
							//get provider instance
							LogProvider log=(LogProvider)provider.GetNextInstance();
							if(log!=null)
							{
								try
								{
									log.Write(items);
								}
								finally
								{
									//return provider so it can be reused by another thread
									log.ReturnToPool();
								}
							}
						}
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
		/// This locks activeBuffer_, so the buffer must exist before any timer starts. Initialize
		/// creates it first because the timer's first tick is immediate.
		/// </summary>
		private void TimeoutCallback(object state)
		{
			//a callback already queued when the object was disposed has nothing left to do
			if(IsDisposed)
				return;

			// Events are copied and cleared under the lock and delivered after it is released, so
			// Write is not blocked while targets run. An empty buffer still leads to a call with
			// an empty array.
			try
			{
				//write any stored log events
				LogEvent[] items;

				//enter lock
				lock(activeBuffer_.SyncRoot)
				{
					//get active buffer
					items=(LogEvent[])activeBuffer_.ToArray(typeof(LogEvent));

					//reset active buffer
					activeBuffer_.Clear();
				}

				//report log events
				WriteToTargets(items);
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Frees, releases or resets all managed and
		/// unmanaged resources used by this object.
		/// </summary>
		/// <param name="disposing">
		/// Indicates whether you are disposing or
		/// finalizing the object.  Pass a value of
		/// true if disposing, false if finalizing.
		/// If you are disposing the object then you
		/// can free, release and/or reset both managed
		/// and unmanaged resources.  If you are
		/// finalizing the object then you must only
		/// free, release and/or reset unmanaged
		/// resources as all managed resources will
		/// perform garbage collection on their own.
		/// Care should be taken if referencing other
		/// objects when finalizing.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			//if not already disposed...
			if(!IsDisposed)
			{
				//are we disposing?
				if(disposing)
				{
					//dispose timer
					if(timer_!=null)
					{
						//enter lock
						lock(timer_)
						{
							// The timer is stopped before the final flush below, so no further
							// ticks are scheduled. That flush runs before base.Dispose.
							timer_.Change(Timeout.Infinite,Timeout.Infinite);
							timer_.Dispose();
						}
					}

					//write the log events still buffered
					TimeoutCallback(null);
				}
			}
			//call base
			base.Dispose(disposing);
		}

		#endregion
	}
}
