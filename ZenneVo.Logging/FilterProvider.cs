using System;
using System.Collections.Specialized;
using System.Configuration;
using ZenneVo.Provider;
namespace ZenneVo.Logging
{
	/// <summary>
	/// Base class used to filter log events.
	/// </summary>
	public abstract class FilterProvider:ProviderBase
	{
		private string name_=string.Empty;
		/// <summary>
		/// True by default, so a filter passes events that match it unless IsInclusive is set to
		/// false.
		/// </summary>
		private bool isInclusive_=true;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterProvider" /> class.
		/// </summary>
		public FilterProvider(){}


		#region Properties

		/// <summary>
		/// Gets the name of this provider.
		/// </summary>
		/// <value>
		/// The name of this provider.
		/// </value>
		public override string Name
		{
			// Empty until Initialize stores the configured name.
			get{return name_;}
		}

		/// <summary>
		/// Gets or sets whether this filter's Accept() function should
		/// return true (inclusive) or false (exclusive) when it would
		/// normally return false to indicate that the item should be
		/// added.
		/// </summary>
		/// <value>
		/// bool
		/// </value>
		public virtual bool IsInclusive
		{
			get{return isInclusive_;}
			// A value set here after Initialize replaces the configured one.
			set{isInclusive_=value;}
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

			//set isInclusive
			string val=configValue["IsInclusive"];
			// A missing or empty IsInclusive setting keeps the current value, which is true by
			// default.
			if(val!=null && val.Length>0)
			{
				try
				{
					// bool.Parse takes "true" or "false" in any case, with surrounding spaces
					// allowed. Values such as "yes" or "1" throw a FormatException.
					isInclusive_=bool.Parse(val);
				}
				catch(Exception ex)
				{
					// Wrapping the parse error keeps it as the inner exception and reports it as a
					// configuration error.
					throw new ConfigurationException("Could not parse the " +
						"'IsInclusive' setting value into a boolean.",ex);
				}
			}
		}


		/// <summary>
		/// Returns true when the exception conditions match this
		/// filter, false otherwise.
		/// </summary>
		/// <param name="ex">
		/// The exception to check.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="category">
		/// The log event category.
		/// </param>
		/// <param name="details">
		/// Additional log event details.
		/// </param>
		/// <returns>
		/// bool
		/// </returns>
		public virtual bool Accept(Exception ex,string source,string category,string details)
		{
			//create log event
			LogEvent item=new LogEvent(ex,source,category,details);

			//return result
			return Accept(item);
		}


		/// <summary>
		/// Returns true when the log event conditions match this
		/// filter, false otherwise.
		/// </summary>
		/// <param name="level">
		/// The log event level.
		/// </param>
		/// <param name="source">
		/// The log event source.
		/// </param>
		/// <param name="category">
		/// The log event category.
		/// </param>
		/// <param name="message">
		/// The log event message.
		/// </param>
		/// <param name="details">
		/// Additional log event details.
		/// </param>
		/// <returns>
		/// bool
		/// </returns>
		public virtual bool Accept(int level,string source,string category,string message,
			string details)
		{
			//create log event
			LogEvent item=new LogEvent(level,source,category,message,details);

			//return result
			return Accept(item);
		}


		/// <summary>
		/// Returns true when the specified log item matches the conditions
		/// for this filter, false otherwise.
		/// </summary>
		/// <param name="item">The log event to check.</param>
		public abstract bool Accept(LogEvent item);

		#endregion
	}
}
