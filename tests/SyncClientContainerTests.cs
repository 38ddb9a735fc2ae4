/*
 * Tests how the sync client container creates its API client from settings and how a send reacts
 * to an unreachable broker. xUnit makes a new instance for each test, so the settings provider,
 * server state and container are never shared between tests.
 */
using System;
using midaRex.Pos.Synchronization.Clients;
using Quarimex.Pos.Domain;
using Quarimex.Pos.Domain.BO;
using Quarimex.Server.Contracts.Data.Synchronize.PosToMain;
using braratroNet.Common.TimeSyncer;
using RabbitMqClient;
using Xunit;

namespace midaRex.Pos.Synchronization.Tests
{
	public class SyncClientContainerTests
	{
		private readonly PosSettingsProvider settingsProvider = new PosSettingsProvider();
		/// <summary>
		/// IsRabbitMqAvailable starts as true so that the second test can see it change to false.
		/// </summary>
		private readonly PosServerState posServerState = new PosServerState { PosId = Guid.NewGuid(), IsRabbitMqAvailable = true };
		private readonly SyncClientContainer container;

		public SyncClientContainerTests()
		{
			// Nothing listens on port 1, so the broker is unreachable.
			this.container = new SyncClientContainer(settingsProvider, new RabbitMqConnectionContainer("localhost", 1), posServerState,
				new BaseTimeSynchronizer(), new SyncUrlProvider(), new PosSettingsManager());
		}

		[Fact]
		public void ClientIsCreatedOnceSettingsExist()
		{
			// No settings have been set yet, so no client is expected.
			Assert.Null(container.GetApiAsyncClient());

			settingsProvider.PosSettings = new PosSettings { Login = "pos1", Password = "secret" };
			var client = container.GetApiAsyncClient();

			Assert.NotNull(client);
			// A second call must return the same cached instance, not build a new client.
			Assert.Same(client, container.GetApiAsyncClient());
		}

		[Fact]
		public void SendCommandsResponseWithBrokerUnreachableMarksRabbitMqUnavailable()
		{
			settingsProvider.PosSettings = new PosSettings { Login = "pos1", Password = "secret" };

			Assert.Throws<RabbitMqConnectionException>(() => container.GetApiAsyncClient()
				.SendCommandsResponse(new CommandsResponse(), "pos.commands.response", "x1", Guid.NewGuid()));
			// The failed send is expected to clear the availability flag on the shared server
			// state.
			Assert.False(posServerState.IsRabbitMqAvailable);
		}
	}
}
