// Stand-in for the contracts shared with the main server (Quarimex.Server.Contracts): the members this library uses.
using System;
using System.Collections.Generic;

namespace Quarimex.Server.Contracts
{
	public interface ICorrelationId
	{
		Guid CorrelationId { get; }

		void ResetCorrelationId();
	}
}

namespace Quarimex.Server.Contracts.Versioning
{
	public enum GlobalContractsVersion
	{
		V1 = 1,
		V2 = 2,
		V3 = 3
	}
}

namespace Quarimex.Server.Contracts.Data
{
	using Quarimex.Server.Contracts.Versioning;

	public enum MethodType
	{
		Synchronize,
		GetServerCommands,
		SynchronizeSingleGuest
	}

	public enum ResponseStatus
	{
		Ok,
		Error,
		Maintenance
	}

	public class LoginInfo
	{
		public string Login { get; set; }

		public string Password { get; set; }
	}

	/// <summary>
	/// What the POS sends beside each request body: login, method, contracts version and deadline.
	/// </summary>
	public class PosToServerRequest
	{
		public PosToServerRequest(string login, string password, MethodType type, GlobalContractsVersion version, Guid? posServerId, DateTimeOffset? responseValidTill)
		{
			this.LoginInfo = new LoginInfo { Login = login, Password = password };
			this.Type = type;
			this.Version = version;
			this.PosServerId = posServerId;
			this.ResponseValidTill = responseValidTill;
		}

		public LoginInfo LoginInfo { get; }

		public MethodType Type { get; }

		public GlobalContractsVersion Version { get; }

		public Guid? PosServerId { get; }

		public DateTimeOffset? ResponseValidTill { get; }
	}

	/// <summary>
	/// The main server's reply: Body holds JSON, maybe compressed; BodyRaw holds MessagePack.
	/// </summary>
	public class ServerToPosResponse
	{
		public ResponseStatus Status { get; set; }

		public string ErrorText { get; set; }

		public string Body { get; set; }

		public byte[] BodyRaw { get; set; }
	}
}

namespace Quarimex.Server.Contracts.Data.Consts
{
	public static class RabbitMq
	{
		public const string SingleGuestSynchronizeQueueName = "pos.synchronize.single-guest";
		public const string UniformSynchronizeQueueName = "pos.synchronize.uniform";
		public const string GetCommandsQueueName = "pos.server-commands";
		public const bool SynchronizeQueueDurable = true;
		public const bool GetCommandsQueueDurable = false;
		public const int DefaultSynchronizeResponseQueueExpires = 60000;
		public const int DefaultGetCommandsResponseQueueExpires = 60000;
		public const int DefaultGetCommandsTimeout = 10000;
		public const long DefaultGetCommandsTtl = 60000;
	}

	public static class Http
	{
		public const string HeaderKeyPosContractsVersion = "X-Pos-Contracts-Version";
	}

	public static class RabbitMqConsts
	{
		public const string HeaderKeyPosContractsVersion = "pos-contracts-version";
		public const string HeaderKeyPosId = "pos-id";
		public const string HeaderKeyPosLogin = "pos-login";
		public const string HeaderKeyPosPassword = "pos-password";
		public const string HeaderKeyPosMethodType = "pos-method-type";
		public const string HeaderKeyPosResponseValidTill = "pos-response-valid-till";
	}
}

namespace Quarimex.Server.Contracts.Data.Synchronize
{
	public class UniformSynchronizeRequest : ICorrelationId
	{
		public Guid CorrelationId { get; set; } = Guid.NewGuid();

		public long Revision { get; set; }

		public void ResetCorrelationId()
		{
			CorrelationId = Guid.NewGuid();
		}
	}

	public class UniformSynchronizeResponse
	{
		public long Revision { get; set; }

		public List<string> Changes { get; set; }
	}
}

namespace Quarimex.Server.Contracts.Data.Synchronize.Guests
{
	public class AuthData
	{
		public Guid CorrelationId { get; set; } = Guid.NewGuid();

		public string CardNumber { get; set; }
	}

	public class SyncGuestRequest : ICorrelationId
	{
		public SyncGuestRequest(AuthData authData, Guid? posId)
		{
			this.AuthData = authData;
			this.PosId = posId;
			this.CorrelationId = authData.CorrelationId;
		}

		public AuthData AuthData { get; set; }

		public Guid? PosId { get; set; }

		public Guid CorrelationId { get; set; }

		public void ResetCorrelationId()
		{
			CorrelationId = Guid.NewGuid();
		}
	}

	public class BatchedSynchronizeResponse
	{
		public List<string> Guests { get; set; }
	}
}

namespace Quarimex.Server.Contracts.Data.Synchronize.ServerCommands
{
	public class ServerCommandsRequest : ICorrelationId
	{
		public Guid CorrelationId { get; set; } = Guid.NewGuid();

		public void ResetCorrelationId()
		{
			CorrelationId = Guid.NewGuid();
		}
	}

	public class ServerCommandsResponse
	{
		public List<string> Commands { get; set; }

		public string ResponseQueueName { get; set; }
	}
}

namespace Quarimex.Server.Contracts.Data.Synchronize.PosToMain
{
	public class CommandsResponse
	{
		public List<string> Results { get; set; }
	}
}
