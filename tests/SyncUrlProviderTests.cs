/*
 * Checks how the URL provider joins the base host, port, path and query parameters into one
 * absolute http URI.
 */
using System.Collections.Specialized;
using Xunit;

namespace midaRex.Pos.Synchronization.Tests
{
	public class SyncUrlProviderTests
	{
		[Fact]
		public void GetUriLeavesOutNullParameters()
		{
			var provider = new SyncUrlProvider();
			provider.UpdateBaseUri("main.local", 8081);

			var uri = provider.GetUri("synchronizeRaw", new NameValueCollection { { "login", "pos1" }, { "posId", null }, { "password", "a%2Bb" } });

			// posId is left out because its value is null, and the already escaped a%2Bb is not
			// escaped again.
			Assert.Equal("http://main.local:8081/synchronizeRaw?login=pos1&password=a%2Bb", uri.AbsoluteUri);
		}
	}
}
