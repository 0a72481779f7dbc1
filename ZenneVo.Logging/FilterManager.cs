using ZenneVo.Provider;

namespace ZenneVo.Logging
{
	/// <summary>
	/// The FilterManager configures and provides access to the FilterProvider implementations
	/// used provide log event filterings.
	/// </summary>
	/// <remarks>
	/// This class is just a wrapper around the ProviderManager class that provides us easy
	/// access to FilterProvider instances without messing with any casts and such. You can still
	/// use the ProviderManager if you have a reason to, just don't mix and match the usage between the
	/// two.
	/// </remarks>
	public class FilterManager
	{
		#region Attributes

		/// <summary>
		/// Read once, when the class is first used, and shared by every caller.
		/// </summary>
		private static FilterConfiguration config_;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterManager" /> class.
		/// </summary>
		private FilterManager(){}

		/// <summary>
		/// Initializes static properties of the <see cref="FilterManager" /> class.
		/// </summary>
		static FilterManager()
		{
			//init
			config_=null;

			//get config
			config_=FilterConfiguration.GetConfig();
			// A missing config section gives an empty configuration, so Providers can be read
			// without a null check.
			if(config_==null)
				config_=new FilterConfiguration();
		}

		#endregion


		#region Properties

		/// <summary>
		/// The FilterProvider collection.
		/// </summary>
		public static ProviderCollection Providers
		{
			// Every call returns the collection of that one configuration.
			get{return FilterManager.config_.Providers;}
		}

		#endregion
	}
}
