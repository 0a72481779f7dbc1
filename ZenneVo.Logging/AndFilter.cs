using System;
using System.Collections.Specialized;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Accepts a log event only when all the named filters accept it.
	/// </summary>
	public class AndFilter : FilterProvider
	{
		/// <summary>
		/// Trimmed names split from FilterNames. It is null when no names are set, and Accept then
		/// returns IsInclusive.
		/// </summary>
		private string[] filters_;
		private string filterNames_ = string.Empty;

		public AndFilter()
		{
		}

		#region Properties

		/// <summary>
		/// Gets or sets a string containing the filter names delimited
		/// by a semicolon ';', comma ',' or bar '|' character.
		/// </summary>
		/// <value>
		/// String containing filter names.
		/// </value>
		public string FilterNames
		{
			get { return filterNames_; }
			set
			{
				if (value == null)
				{
					filterNames_ = string.Empty;
					// Clearing the array as well as the text makes Accept behave as if no filters
					// were set.
					filters_ = null;
					return;
				}

				filterNames_ = value;
				// Any of the three delimiters splits and empty entries are kept, e.g. "a, b|c"
				// gives {"a","b","c"} and "a;;b" gives {"a","","b"}.
				filters_ = value.Split(';', ',', '|');

				for (int index = 0; index < filters_.Length; index++)
				{
					// Trimming lets " b" match a provider named "b".
					filters_[index] = filters_[index].Trim();
				}
			}
		}

		#endregion // Properties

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

			//Get filter names...
			string value = configValue["FilterNames"];
			// A missing or empty setting leaves the current names in place.
			if (value != null && value.Length > 0)
			{
				FilterNames = value.Trim();
			}
		} // End of Initialize()





		/// <summary>
		/// Returns true if all the filters accept the item,
		/// false otherwise.
		/// </summary>
		/// <param name="item">
		/// The log event to check.
		/// </param>
		/// <returns>
		/// Boolean indicating whether all the filters have accepted the message.
		/// </returns>
		/// <remarks>
		/// This function will also honor the IsInclusive property setting depending on whether or not
		/// all the filters have accepted the message or not. Default is true. If false, then this
		/// function will reverse the logic. Ie. it will return true should any of the filters reject the
		/// message.
		/// </remarks>
		public override bool Accept(LogEvent item)
		{
			//Make sure we have some filters
			if (filters_ == null)
			{
				// With no filter names, the event counts as accepted by all.
				return this.IsInclusive;
			}

			//Start off with always accepts the message
			bool accept = true;

			//Go thru all the filters
			for (int index = 0; index < filters_.Length; index++)
			{
				//Get the filter...
				Provider.Provider provider = FilterManager.Providers[filters_[index]];
				// A name with no provider, or a provider with no free instance, is skipped and
				// never rejects the event.
				if (provider != null)
				{
					//Borrow the filter
					FilterProvider filter = (FilterProvider)provider.GetNextInstance();
					// The borrowed instance goes back to the pool in the finally block, even when
					// its Accept throws.
					if (filter != null)
					{
						//Try using the filter
						try
						{
							//Match the pattern
							accept = filter.Accept(item);
							if (accept == false)
							{
								// The first rejection ends the loop, so later filters are not
								// consulted.
								return (!this.IsInclusive);
							}
						}
						finally
						{
							//Return the filter
							filter.ReturnToPool();
						}
					}
				}
			}



			//Return result
			if (accept == true)
			{
				// Also reached when every name was skipped.
				return this.IsInclusive;
			}
			else
			{
				return (!this.IsInclusive);
			}
		} // End of Accept()








		#endregion // Methods
	}
}
