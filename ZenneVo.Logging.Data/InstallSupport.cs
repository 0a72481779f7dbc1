/*
 * Exposes a static collection holding one DbLogProvider, created the first time the class is used,
 * for installer tooling that finds the class through its ProviderInstaller attribute.
 */
using System.Collections.Specialized;
using ZenneVo.Provider;

namespace ZenneVo.Logging.Data
{
	/// <summary>Support class.</summary>
	[ProviderInstaller("ZenneVo Database Logger", "Providers")]
	public class InstallSupport
	{
		private static ProviderBaseCollection providers_ = null;

		static InstallSupport()
		{
			providers_ = new ProviderBaseCollection();
			DbLogProvider provider = new DbLogProvider();
			// An empty configuration leaves connectionName unset, so the default pool is used. If
			// none exists, the exception surfaces as a TypeInitializationException.
			provider.Initialize("DbLogProvider", new NameValueCollection());
			providers_.Add(provider);
		}

		/// <summary>Ctor</summary>
		private InstallSupport()
		{
		}

		/// <summary>The providers for the base.</summary>
		public static ProviderBaseCollection Providers
		{
			get { return providers_; }
		}
	}
}
