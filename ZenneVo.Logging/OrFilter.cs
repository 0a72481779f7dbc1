using System;
using System.Collections.Specialized;
using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Evaluates whether each item passes or fails a series of filters.
	/// When each filter is processed if the item passes the filter then
	/// the processing ceases and a positive response is returned (depending on your settings),
	/// if the item does not pass the filter, the next filter is processed.  If all filters fail
	/// a negative response is returned all passing is determined by your settings.
	/// </summary>
	public class OrFilter : FilterProvider
	{
		/// <summary>
		/// Null means no filter names were configured, and Accept then answers IsInclusive for
		/// every event.
		/// </summary>
		private string[] filters_;
		private string filterNames_ = string.Empty;

		/// <summary>
		/// Constructs an OrFilter object. This constructor is used internally.
		/// </summary>
		public OrFilter() {}

		/// <summary>
		/// A comma, semi-colon, pipe (,;|) delimited set of filter names.
		/// </summary>
		public string FilterNames
		{
			get {return filterNames_;}
			set 
			{
				if (value == null)
				{
					filterNames_ = string.Empty;
					filters_ = null;
				}
				else
				{
					filterNames_ = value;
					// Names are split on any of ; , | and trimmed, e.g. "a; b|c" gives a, b and c.
					// Empty segments remain as empty names.
					filters_ = value.Split(new char[]{';',',','|'});	
					for (int i = 0; i < filters_.Length; i++)
					{
						filters_[i] = filters_[i].Trim();
					}
				}
			}
		}

		/// <summary>
		/// Initializes the OrFilter
		/// </summary>
		/// <param name="name">The name of the OrFilter.</param>
		/// <param name="configValue">The configuration settings to set.</param>
		public override void Initialize(string name, NameValueCollection configValue)
		{
			base.Initialize (name, configValue);

			//FilterName
			string filterNames = configValue["FilterNames"]; 
			if (filterNames != null)
			{
				if (filterNames.Length > 0) {FilterNames = filterNames.Trim();}
			}	
		}

		/// <summary>
		/// Evaluates whether or not a log event passes or fails the filter.
		/// </summary>
		/// <param name="item">The log event to evaluate.</param>
		/// <returns>True if the log event passes, false otherwise (depending on the settings of filter).</returns>
		public override bool Accept(LogEvent item)
		{
			if (filters_ == null) return (IsInclusive); //default to match all if no filters are specified;
			// Stays true when no listed name resolves to an instance, so unknown names alone yield
			// IsInclusive. Otherwise it holds the last filter's false.
			bool accept = true;
			for (int i = 0; i < filters_.Length; i++)
			{
				// Names missing from FilterManager are skipped and are not counted as rejections.
				Provider.Provider provider = FilterManager.Providers[filters_[i]];
				if (provider != null)
				{
					FilterProvider filter = (FilterProvider) provider.GetNextInstance();
					if (filter != null)
					{
						try
						{
							accept = filter.Accept(item);
							if (accept == true)
							{
								// The first accepting filter ends the loop, and later filters are
								// not evaluated.
								return IsInclusive;
							}
						}
						finally
						{
							// Runs on the early return too, so each borrowed filter goes back to
							// its pool.
							filter.ReturnToPool();
						}
					}
				}
			}
			if (accept == true) {return IsInclusive;}
			return !IsInclusive;
		}
	}
}
