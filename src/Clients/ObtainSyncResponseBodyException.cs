/*
 * Wraps any failure to decompress or parse a JSON reply body, keeping the cause as the inner
 * exception and in the message.
 */
using System;

namespace midaRex.Pos.Synchronization.Clients
{
	public class ObtainSyncResponseBodyException : Exception
	{
		public ObtainSyncResponseBodyException(Exception innerException)
			: base($"Handle sync response body failed with exception: {innerException}", innerException)
		{
			
		}
	}
}
