using System;
using System.Collections.Specialized;
using System.Linq;

namespace midaRex.Pos.Synchronization
{
	/// <summary>
	/// Builds the main server's sync URIs from its host, port and a method name.
	/// </summary>
	public class SyncUrlProvider : ISyncUriProvider
	{
		public const string CorrelationIdParam = "correlationId";
		public const string LoginParam = "login";
		public const string PasswordParam = "password";
		public const string PosIdParam = "posId";
		public const string ResponseValidTillParam = "responseValidTill";

		public Uri BaseUri { get; private set; }

		public void UpdateBaseUri(string host, int port)
		{
			BaseUri = new UriBuilder(Uri.UriSchemeHttp, host, port).Uri;
		}

		/// <summary>
		/// Leaves out parameters whose value is null; the others are taken as given, unencoded.
		/// </summary>
		public Uri GetUri(string controllerMethodName, NameValueCollection parameters = null)
		{
			var query = parameters?.AllKeys
				.Where(name => parameters[name] != null)
				.Select(name => $"{name}={parameters[name]}")
				.ToList();
			return new Uri(query?.Count > 0
				? $"{BaseUri}{controllerMethodName}?{string.Join("&", query)}"
				: $"{BaseUri}{controllerMethodName}");
		}
	}
}
