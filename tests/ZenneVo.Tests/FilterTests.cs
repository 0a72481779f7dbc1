/*
 * Tests for the log filters, each looked up by name from FilterManager.Providers, so their
 * settings come from configuration. Accept borrows one pooled instance, asks it about a single
 * LogEvent, and hands it back in a finally block. The assertions state each named filter's
 * expected answers across levels and sources.
 */
using Xunit;
using ZenneVo.Logging;

namespace ZenneVo.Tests
{
	public class FilterTests
	{
		static bool Accept(string filter, int level, string source)
		{
			FilterProvider provider = (FilterProvider)FilterManager.Providers[filter].GetNextInstance();
			// Returning the instance in finally puts it back in the pool even when Accept throws.
			try { return provider.Accept(new LogEvent(level, source, "message")); }
			finally { provider.ReturnToPool(); }
		}

		[Fact]
		public void LevelFilterAcceptsUpToMaxLevelAndIsInclusiveInvertsIt()
		{
			Assert.True(Accept("Errors", Level.Error, "App"));
			Assert.False(Accept("Errors", Level.Warning, "App"));
			Assert.False(Accept("NotErrors", Level.Error, "App"));
			Assert.True(Accept("NotErrors", Level.Warning, "App"));
		}

		[Fact]
		public void ExpressionFilterMatchesTheNamedProperty()
		{
			Assert.True(Accept("FromDb", Level.Info, "DbLayer"));
			Assert.False(Accept("FromDb", Level.Info, "WebDb"));
			Assert.True(Accept("Warnings", Level.Warning, "App"));
			Assert.False(Accept("Warnings", Level.Error, "App"));
		}

		[Fact]
		public void AndFilterNeedsAllAndOrFilterAny()
		{
			Assert.True(Accept("DbErrors", Level.Error, "DbLayer"));
			Assert.False(Accept("DbErrors", Level.Error, "App"));
			Assert.False(Accept("DbErrors", Level.Info, "DbLayer"));
			Assert.True(Accept("DbOrErrors", Level.Error, "App"));
			Assert.True(Accept("DbOrErrors", Level.Info, "DbLayer"));
			Assert.False(Accept("DbOrErrors", Level.Info, "App"));
		}
	}
}
