using System;
using System.Collections.Specialized;
using System.Configuration;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Base class for providers that store log events.
	/// </summary>
	public abstract class LogProvider:ProviderBase
	{
		#region Attributes

		/// <summary>
		/// Name is set only by Initialize and stays empty until then.
		/// </summary>
		private string name_=string.Empty;
		private string exceptionProviderName_=string.Empty;
		private string filterName_=string.Empty;
		private bool activeRoot_=true;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LogProvider" /> class.
		/// </summary>
		public LogProvider(){}

		#endregion


		#region Properties

		/// <summary>
		/// Gets the name of this provider.
		/// </summary>
		/// <value>
		/// The name of this provider.
		/// </value>
		public override string Name
		{
			get{return name_;}
		}

		/// <summary>
		/// Gets or sets the name of another log provider that errors
		/// encountered in this provider will automatically be written
		/// to.
		/// </summary>
		/// <remarks>
		/// Setting this property to null or empty string disables the
		/// feature, ie. no exception log will be written anywhere.
		/// <para>This is the recommended way to ensure logging works
		/// in different configurations and environments.</para>
		/// </remarks>
		/// <value>
		/// The value defaults to empty string, disabling exception log
		/// writing.
		/// </value>
		public virtual string ExceptionProviderName
		{
			get{return exceptionProviderName_;}
			set
			{
				// Null is stored as empty so HandleException can test Length without a null check.
				if(value==null)
				{
					exceptionProviderName_=string.Empty;
				}
				else
				{
					exceptionProviderName_=value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the filter that should be applied
		/// to messages arriving to this log provider.
		/// </summary>
		/// <remarks>
		/// Only the messages that are inclusive of the filter will be
		/// forwarded to this log provider.
		/// <para>Set this property to string.Empty or null to disable
		/// log event filtering (this is the default).</para>
		/// </remarks>
		/// <value>
		/// string
		/// </value>
		public virtual string FilterName
		{
			get{return filterName_;}
			set
			{
				// Null becomes empty so the field is never null when it is used as a filter lookup
				// key.
				if(value==null)
				{
					filterName_=string.Empty;
				}
				else
				{
					filterName_=value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this log provider should be the root
		/// log target.
		/// </summary>
		/// <remarks>
		/// When there are multiple instances of a LogProvider type configured, the Log.Write method will target all those that have the
		/// _ActiveRoot_ value set to true, the default value.
		/// </remarks>
		/// <value>
		/// bool
		/// </value>
		public virtual bool ActiveRoot
		{
			get{return activeRoot_;}
			set{activeRoot_=value;}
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
			//save name
			name_=name;

			//set exception provider name
			string val=configValue["ExceptionProviderName"];
			// A missing or empty setting keeps the current value, and a present one is trimmed.
			// These assign the fields directly, bypassing any override of the virtual setters.
			if(val!=null && val.Length>0)
			{
				exceptionProviderName_=val.Trim();
			}

			//set filter name
			val=configValue["FilterName"];
			if(val!=null && val.Length>0)
			{
				filterName_=val.Trim();
			}

			//set isRoot
			val=configValue["ActiveRoot"];
			if(val!=null && val.Length>0)
			{
				try
				{
					// bool.Parse accepts only true or false in any letter case. Anything else,
					// such as 1 or yes, fails configuration loading.
					this.activeRoot_=bool.Parse(val);
				}
				catch(Exception ex)
				{
					throw new ConfigurationException("Could not parse the " +
						"'ActiveRoot' setting value into a boolean.",ex);
				}
			}
		}


		/// <summary>
		/// Adds a log item to this log provider.
		/// </summary>
		/// <param name="ex">
		/// The exception to log.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		public virtual void Fail(Exception ex,string source)
		{
			// Building the event is inside the try as well, so a failing LogEvent constructor is
			// also routed to HandleException.
			try
			{
				//write log event
				Write(new LogEvent(ex,source));
			}
			catch(Exception exInner)
			{
				//handle error
				HandleException(exInner);
			}
		}
		

		/// <summary>
		/// Adds a log item to this log provider.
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
		public virtual void Fail(Exception ex,string source,string category)
		{
			try
			{
				//write log event
				Write(new LogEvent(ex,source,category));
			}
			catch(Exception exInner)
			{
				//handle error
				HandleException(exInner);
			}
		}


		/// <summary>
		/// Adds a log item to this log provider.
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
		public virtual void Fail(Exception ex,string source,string category,string details)
		{
			try
			{
				//write log event
				Write(new LogEvent(ex,source,category,details));
			}
			catch(Exception exInner)
			{
				//handle error
				HandleException(exInner);
			}
		}


		/// <summary>
		/// Adds a log item to this log provider.
		/// </summary>
		/// <param name="level">
		/// The log event level.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="message">
		/// The log event message.
		/// </param>
		public virtual void Write(int level,string source,string message)
		{
			// As with Fail, creating the event is covered, so bad arguments end in HandleException
			// rather than at the caller.
			try
			{
				//write log event
				Write(new LogEvent(level,source,message));
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}
		

		/// <summary>
		/// Adds a log item to this log provider.
		/// </summary>
		/// <param name="level">
		/// The log event level.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="category">
		/// A grouping category for the log event or null for the default
		/// category.
		/// </param>
		/// <param name="message">
		/// The log event message.
		/// </param>
		public virtual void Write(int level,string source,string category,string message)
		{
			try
			{
				//write log event
				Write(new LogEvent(level,source,category,message));
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Adds a log item to this log provider.
		/// </summary>
		/// <param name="level">
		/// The log event level.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="category">
		/// A grouping category for the log event or null for the default
		/// category.
		/// </param>
		/// <param name="message">
		/// The log event message.
		/// </param>
		/// <param name="details">
		/// Additional log event details or null for none.
		/// </param>
		public virtual void Write(int level,string source,string category,string message,string details)
		{
			try
			{
				//write log event
				Write(new LogEvent(level,source,category,message,details));
			}
			catch(Exception ex)
			{
				//handle error
				HandleException(ex);
			}
		}


		/// <summary>
		/// Adds log items to this log provider.
		/// </summary>
		/// <param name="items">
		/// The log events to write.
		/// </param>
		public virtual void Write(LogEvent[] items)
		{
			//make sure input exists
			if(items==null || items.Length==0)
				return;

			//iterate thru all items
			for(int index=0;index<items.Length;index++)
			{
				//write log event item
				Write(items[index]);
			}
		}


		/// <summary>
		/// Adds a log item to this log provider.
		/// </summary>
		/// <param name="item">
		/// The log event to write.
		/// </param>
		public abstract void Write(LogEvent item);


		/// <summary>
		/// Writes the specified exception to the log provider.
		/// </summary>
		/// <remarks>
		/// This method will write to the log provider configured by
		/// the ExceptionProviderName property.
		/// </remarks>
		/// <param name="ex">
		/// The exception to log.
		/// </param>
		protected virtual void HandleException(Exception ex)
		{
			//make sure info exists
			if(exceptionProviderName_.Length==0)
				return;

			// Everything here is swallowed, because a failure while reporting a failure must not
			// escape into the logging call.
			try
			{
				//get provider
				Provider.Provider provider=Log.Providers[exceptionProviderName_];
				// An unknown provider name or a pool that yields no instance silently drops the
				// exception.
				if(provider==null)
					return;

				//get provider instance
				LogProvider log=(LogProvider)provider.GetNextInstance();
				if(log==null)
					return;

				//write log event
				try
				{
					// The exception provider's Fail catches its own errors and hands them to its
					// own HandleException. Reporting can therefore continue along a chain of
					// ExceptionProviderName settings.
					log.Fail(ex,"ZenneVo.Logging.LogProvider.HandleException()");
				}
				finally
				{
					//return provider so it can be reused by another thread
					log.ReturnToPool();
				}
			}
			catch
			{}
		}

		#endregion
	}
}
