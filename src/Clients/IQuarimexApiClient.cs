/*
 * Declares the client the POS uses to reach the main server: three request-reply synchronization
 * calls, a one-way publish of server-command replies, a JSON upload to a named controller method,
 * and hooks to change the POS settings and the password at run time.
 */
using Quarimex.Server.Contracts.Data;
using Quarimex.Server.Contracts.Data.Synchronize;
using Quarimex.Server.Contracts.Data.Synchronize.Guests;
using Quarimex.Server.Contracts.Data.Synchronize.PosToMain;
using Quarimex.Server.Contracts.Data.Synchronize.ServerCommands;
using Quarimex.Pos.Domain.BO;

namespace midaRex.Pos.Synchronization.Clients
{
	public interface IQuarimexApiClient
	{
		BatchedSynchronizeResponse SynchronizeSingleGuest(AuthData request);
		
		UniformSynchronizeResponse Synchronize(UniformSynchronizeRequest request);
		
		ServerCommandsResponse GetServerCommands(ServerCommandsRequest request);

		void SendCommandsResponse(CommandsResponse response, string queueName, string xUniqueId, System.Guid correlationId);

		string Password { set; }

		void OnPosSettingsChanged(PosSettings newPosSettings);

		void SendData<T>(T data, string controllerMethodName);
	}
}
