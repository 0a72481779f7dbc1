using System;
using System.Collections.Specialized;
using System.Configuration;


namespace ZenneVo.Logging
{
	/// <summary>
	/// Filters log events by their level.
	/// </summary>
	public class LevelFilter : FilterProvider
	{
		/// <summary>
		/// The default of int.MaxValue lets every level pass, so an unconfigured filter matches all
		/// events.
		/// </summary>
		private int maxLevel_ = int.MaxValue;
		private string range_ = string.Empty;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LevelFilter" />
		/// class.
		/// </summary>
		public LevelFilter(){}

		#endregion


		#region Properties

		/// <summary>
		/// Gets or sets the maximum log event level that will be accepted by this
		/// provider.
		/// </summary>
		/// <value>
		/// This property specifies the upper inclusive limit of log event levels
		/// that this provider will accept. So if you set this to 512, then log
		/// event 512 and the ones that are lower than 512 will be included
		/// and all others excluded.
		/// </value>
		public int MaxLevel
		{
			get{return maxLevel_;}
			// No range check is made, so zero and negative limits are allowed.
			set{maxLevel_=value;}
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

			//Get max level...
			string value=configValue["MaxLevel"];
			// A missing or empty MaxLevel setting keeps the current limit.
			if(value!=null && value.Length > 0)
			{
				// int.Parse throws on text that is not a number or is outside the Int32 range.
				// Either error is rethrown as a ConfigurationException.
				try
				{
					//Set...
					maxLevel_=int.Parse(value);
				}
				catch(Exception ex)
				{
					throw new ConfigurationException(
						"Could not parse the 'MaxLevel' setting value into a boolean.",ex);
				}
			}
		} // End of Initialize()








		/// <summary>
		/// Returns a true if the log event's Level value is lower than or equal
		/// to this filter's MaxLevel property value, false otherwise.
		/// </summary>
		/// <param name="item">
		/// The log event to check.
		/// </param>
		/// <returns>
		/// Boolean indicating whether the message has been accepted.
		/// </returns>
		/// <remarks>
		/// This function will also honor the IsInclusive property setting
		/// depending on whether or not the message checks against the filter.
		/// Default is true. If false, then this function will reverse the
		/// logic. Ie. it will return true should the message not be within
		/// the MaxLevel threshold.
		/// </remarks>
		public override bool Accept(LogEvent item)
		{
			// The limit is inclusive: with MaxLevel 512, level 512 returns IsInclusive and level
			// 513 returns its opposite.
			if(item.Level <= this.MaxLevel)
				return this.IsInclusive;
			else
				return (!this.IsInclusive);
		} // End of Accept()





		#endregion // Methods
	}
}
