using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Text.RegularExpressions;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Filters log events by matching one of their properties against a regular expression.
	/// </summary>
	public class ExpressionFilter:FilterProvider
	{
		#region Attributes

		private string propertyName_=string.Empty;
		private string expression_=string.Empty;
		/// <summary>
		/// An empty pattern matches any input. Until Expression is set, every event counts as
		/// matched and the result depends only on IsInclusive.
		/// </summary>
		private Regex regex_=new Regex(string.Empty,RegexOptions.Compiled);

		#endregion


		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionFilter" /> class.
		/// </summary>
		public ExpressionFilter(){}


		#region Properties

		/// <summary>
		/// Gets or sets the name of the property to evaluate.
		/// </summary>
		/// <value>
		/// String value corresponding to a LogEvent property name.
		/// <code>
		/// Level = evaluate the log event level.
		/// Source = evaluate the log event source.
		/// Category = evaluate the log event category.
		/// Message = evaluate the log event message.
		/// Details = evaluate the log event details.
		/// Timestamp = evaluate the log event timestamp.
		/// </code>
		/// </value>
		public string PropertyName
		{
			get{return propertyName_;}
			set
			{
				if(value==null)
				{
					propertyName_=string.Empty;
				}
				else
				{
					propertyName_=value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the regular expression to match.
		/// </summary>
		/// <remarks>
		/// Setting this property will automatically rebuild the internal regex
		/// pattern object.
		/// </remarks>
		/// <value>
		/// String containing a regular expression to match.
		/// </value>
		public string Expression
		{
			get{return expression_;}
			set
			{
				// Null is stored as empty and the regex is rebuilt on every set. An invalid
				// pattern makes the Regex constructor throw ArgumentException.
				if(value==null)
				{
					expression_=string.Empty;
				}
				else
				{
					expression_=value;
				}
				
				//rebuild regex
				regex_=new Regex(expression_,RegexOptions.Compiled);
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Initializes the specified provider instance with the specified name and configuration parameters.
		/// </summary>
		/// <param name="name">The friendly name for this instance of the provider.</param>
		/// <param name="configValue">Provider specific configuration values.</param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			//Initialize base
			base.Initialize(name, configValue);

			//Get property name...
			string value=configValue["PropertyName"];
			if(value!=null && value.Length > 0)
			{
				PropertyName=value.Trim();
			}

			//Get regular expression...
			value=configValue["Expression"];
			if(value!=null && value.Length > 0)
			{
				// The pattern is trimmed, so leading or trailing spaces in the configured
				// expression never take part in a match.
				Expression=value.Trim();
			}
		} // End of Initialize()




		/// <summary>
		/// Returns true if the log event property named by PropertyName
		/// matches the regular expression, false otherwise.
		/// </summary>
		/// <param name="item">
		/// The log event to check.
		/// </param>
		/// <returns>
		/// bool
		/// </returns>
		public override bool Accept(LogEvent item)
		{
			//assume no match
			bool matched=false;

			//determine which to match
			switch(this.PropertyName.ToUpper())
			{
				// The level is tested both as a number and as its name. A level of 300 can match
				// "300" or "Warning".
				case "LEVEL":
					string levelName=Level.GetName(item.Level);
					matched=regex_.IsMatch(item.Level.ToString()) ||
						(levelName!=null && regex_.IsMatch(levelName));
					break;
				case "SOURCE":
					matched=regex_.IsMatch(item.Source);
					break;
				case "CATEGORY":
					matched=regex_.IsMatch(item.Category);
					break;
				case "MESSAGE":
					matched=regex_.IsMatch(item.Message);
					break;
				case "DETAILS":
					matched=regex_.IsMatch(item.Details);
					break;
				case "TIMESTAMP":
					// Timestamps are matched in the form yyyyMMdd:HHmmss. For example, the pattern
					// ":23" matches events logged in the 23:00 hour.
					string timestamp=item.Timestamp.ToString("yyyyMMdd:HHmmss");
					matched=regex_.IsMatch(timestamp);
					break;
			}
			// An unrecognised PropertyName leaves matched false. An inclusive filter then rejects
			// every event and an exclusive filter accepts every event.
			if(matched)
				return this.IsInclusive;
			else
				return (!this.IsInclusive);
		} // End of Accept()

		#endregion // Methods
	}// End of ExpressionFilter
}
