using System.Collections.Specialized;
using ZenneVo.Provider;

namespace ZenneVo.Logging.Data
{
	/// <summary>Support class.</summary>
	[ProviderInstaller("ZenneVo Database Logger", "Providers")]
	public class InstallSupport
	{
		private static ProviderBaseCollection controllers_ = null;

		static InstallSupport()
		{
			controllers_ = new ProviderBaseCollection();
			DbLogProvider provider = new DbLogProvider();
			provider.Initialize("DbLogProvider", new NameValueCollection());
			controllers_.Add(provider);
		}

		/// <summary>Ctor</summary>
		private InstallSupport()
		{
		}

		/// <summary>The providers for the base.</summary>
		public static ProviderBaseCollection Providers
		{
			get { return controllers_; }
		}
	}
}
