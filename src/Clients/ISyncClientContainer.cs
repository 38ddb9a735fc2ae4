/*
 * Supplies the shared main-server API client, which may be null before POS settings exist.
 */
namespace midaRex.Pos.Synchronization.Clients
{
	public interface ISyncClientContainer
	{
		IQuarimexApiClient GetApiAsyncClient();
	}
}
