/*
 * Tests check the provider registry that FilterManager loads from configuration, the
 * ProviderCollection and LogConfigurationHandler that build it, and instance pooling. The results
 * depend on the test application's configuration defining the Errors, FromDb and Pooled providers,
 * and on a performance counter category already existing.
 */
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using Xunit;
using ZenneVo.Logging;
using ZenneVo.Provider;

namespace ZenneVo.Tests
{
	public class ProviderTests
	{
		[Fact]
		public void ConfiguredProvidersHonourDefaultClearAndRemove()
		{
			Assert.Equal("Errors", FilterManager.Providers.Default.Name);
			Assert.Null(FilterManager.Providers["Dropped"]);
			Assert.Null(FilterManager.Providers["Removed"]);
			Assert.IsType<LevelFilter>(FilterManager.Providers["Errors"].GetNextInstance());

			ProviderCollection providers = new ProviderCollection();
			providers.Add(FilterManager.Providers["Errors"]);
			providers.Add(FilterManager.Providers["FromDb"]);
			providers.Remove("Errors");
			Assert.Same(FilterManager.Providers["FromDb"], providers["FromDb"]);
			// With Errors removed, Default is expected to fall back to the first remaining entry,
			// here FromDb.
			Assert.Same(providers[0], providers.Default);

			XmlDocument doc = new XmlDocument();
			// Neither the nameless remove nor the remove of an unknown name may throw or drop the
			// Kept entry added before them.
			doc.LoadXml("<Log><providers><add name='Kept' type='ZenneVo.Logging.LevelFilter, ZenneVo.Logging' /><remove /><remove name='Missing' /></providers></Log>");
			LogConfiguration config = (LogConfiguration)new LogConfigurationHandler().Create(null, null, doc.DocumentElement);
			Assert.NotNull(config.Providers["Kept"]);
		}

		[Fact]
		public void PooledProviderLoansAndTakesBackInstances()
		{
			Provider.Provider pool = FilterManager.Providers["Pooled"];
			Assert.True(pool.Pooled);
			ProviderBase first = pool.GetNextInstance();
			first.ReturnToPool();
			ProviderBase second = pool.GetNextInstance();
			ProviderBase third = pool.GetNextInstance();
			Assert.NotSame(second, third);
			// First was returned before the two loans, so it must be handed out again; second and
			// third are out at the same time, so they must be different instances.
			Assert.True(first == second || first == third);
			Assert.Equal("Pooled", third.Name);
			Assert.True(PerformanceCounterCategory.Exists("ZenneVo Tests"));
		}

		[Fact]
		public void BadAttributeValueRaisesConfigurationException()
		{
			XmlDocument doc = new XmlDocument();
			// poolSize must parse as a number, so 'many' has to fail the whole section rather than
			// being ignored.
			doc.LoadXml("<Log><providers><add name='Bad' type='ZenneVo.Logging.LevelFilter, ZenneVo.Logging' poolSize='many' /></providers></Log>");
			Assert.Throws<ConfigurationException>(() => new LogConfigurationHandler().Create(null, null, doc.DocumentElement));
		}
	}
}
