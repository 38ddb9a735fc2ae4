/*
 * Builds main-server URIs for controller methods from a base address that can be changed at run
 * time.
 */
using System;
using System.Collections.Specialized;

namespace midaRex.Pos.Synchronization
{
	public interface ISyncUriProvider
	{
		void UpdateBaseUri(string host, int port);

		Uri GetUri(string controllerMethodName, NameValueCollection parameters = null);
		
		Uri BaseUri { get; }
	}
}
