using System;
using System.Collections.Generic;
using System.Linq;
using braratroNet.Common.TimeSyncer;
using midaRex.Pos.Synchronization.Clients;
using Quarimex.Pos.Domain;
using Quarimex.Pos.Domain.BO;
using Quarimex.Server;
using Quarimex.Server.Contracts.Data.Synchronize;
using Quarimex.Server.Contracts.Data.Synchronize.Guests;
using Quarimex.Server.Contracts.Data.Synchronize.PosToMain;
using Quarimex.Server.Contracts.Data.Synchronize.ServerCommands;
using RabbitMqClient;
using Xunit;

namespace midaRex.Pos.Synchronization.Tests
{
	/// <summary>
	/// One main-server stand-in on the real broker, shared by the tests of each job.
	/// </summary>
	public class MainServerFixture : IDisposable
	{
		public const int HttpPort = 5190;

		public MainServerFixture()
		{
			MainServer = new MainServerStandIn(HttpPort, RabbitMqConnectionContainer, "pos1", "secret");
			MainServer.Changes.AddRange(new[] { "a", "b", "c" });
			MainServer.Start();
		}

		public RabbitMqConnectionContainer RabbitMqConnectionContainer { get; } = new RabbitMqConnectionContainer("localhost");

		public MainServerStandIn MainServer { get; }

		public void Dispose()
		{
			MainServer.Dispose();
		}
	}

	public class MainServerJobsTests : IClassFixture<MainServerFixture>
	{
		private readonly MainServerStandIn mainServer;
		private readonly PosSettingsProvider settingsProvider = new PosSettingsProvider { PosSettings = new PosSettings { Login = "pos1", Password = "secret" } };
		private readonly PosServerState posServerState = new PosServerState { PosId = Guid.NewGuid() };
		private readonly PosSettingsManager posSettingsManager = new PosSettingsManager { SynchronizeTimeout = 10000, SingleGuestSynchronizeTimeout = 10000, UseHttpSync = true };
		private readonly SyncUrlProvider syncUrlProvider = new SyncUrlProvider();
		private readonly SyncClientContainer container;

		public MainServerJobsTests(MainServerFixture fixture)
		{
			this.mainServer = fixture.MainServer;
			this.syncUrlProvider.UpdateBaseUri("localhost", MainServerFixture.HttpPort);
			this.container = new SyncClientContainer(settingsProvider, fixture.RabbitMqConnectionContainer, posServerState,
				new BaseTimeSynchronizer(), syncUrlProvider, posSettingsManager);
		}

		/// <summary>
		/// Asks the container again on each access rather than holding one client.
		/// </summary>
		private IQuarimexApiClient Client => container.GetApiAsyncClient();

		[Fact]
		public void SynchronizeOverHttp()
		{
			var response = Client.Synchronize(new UniformSynchronizeRequest { Revision = 1 });

			Assert.Equal(3, response.Revision);
			Assert.Equal(new[] { "b", "c" }, response.Changes);
		}

		[Fact]
		public void SynchronizeOverAmqpOnly()
		{
			posSettingsManager.UseHttpSync = false;

			var response = Client.Synchronize(new UniformSynchronizeRequest { Revision = 2 });

			// Revision 2 skips "a" and "b", leaving "c", and the AMQP reply is expected to mark
			// the broker as available.
			Assert.Equal(new[] { "c" }, response.Changes);
			Assert.True(posServerState.IsRabbitMqAvailable);
		}

		[Fact]
		public void HttpThatCannotConnectIsRetriedOverAmqp()
		{
			// Nothing listens on port 1, so the HTTP request cannot connect. The test expects the
			// AMQP retry to return all three changes for the default revision 0, and expects the
			// request to carry a new correlation id afterwards.
			syncUrlProvider.UpdateBaseUri("localhost", 1);
			var request = new UniformSynchronizeRequest();
			var httpCorrelationId = request.CorrelationId;

			var response = Client.Synchronize(request);

			Assert.Equal(new[] { "a", "b", "c" }, response.Changes);
			Assert.NotEqual(httpCorrelationId, request.CorrelationId);
		}

		[Fact]
		public void SynchronizeSingleGuest()
		{
			mainServer.GuestsByCardNumber["4711"] = new List<string> { "Anna Berg" };

			var response = Client.SynchronizeSingleGuest(new AuthData { CardNumber = "4711" });

			Assert.Equal(new[] { "Anna Berg" }, response.Guests);
		}

		[Fact]
		public void ServerCommandsAreFetchedAndAnswered()
		{
			mainServer.CommandsByPosId[posServerState.PosId.Value] = new List<string> { "reload-menu" };

			var commands = Client.GetServerCommands(new ServerCommandsRequest());
			Client.SendCommandsResponse(new CommandsResponse { Results = new List<string> { "menu reloaded" } }, commands.ResponseQueueName, "x1", Guid.NewGuid());

			Assert.Equal(new[] { "reload-menu" }, commands.Commands);
			Assert.True(mainServer.ReceivedCommandsResponses.TryTake(out var received, TimeSpan.FromSeconds(10)));
			Assert.Equal(new[] { "menu reloaded" }, received.Results);
		}

		[Fact]
		public void SendDataPostsJson()
		{
			Client.SendData(new { OpenChecks = 3 }, "posStatus");

			Assert.Equal("{\"OpenChecks\":3}", mainServer.PostedJson["posStatus"].Last());
		}

		[Fact]
		public void PasswordPushedWithOnPosSettingsUpdatedIsUsed()
		{
			// The client is taken before the new password is pushed. This shows that an existing
			// client picks up settings passed through OnPosSettingsUpdated.
			var client = Client;
			settingsProvider.PosSettings = new PosSettings { Login = "pos1", Password = "wrong" };
			container.OnPosSettingsUpdated();

			var error = Assert.Throws<ProcessRequestOnMainException>(() => client.Synchronize(new UniformSynchronizeRequest()));
			Assert.Contains("Wrong login or password", error.Message);

			settingsProvider.PosSettings = new PosSettings { Login = "pos1", Password = "secret" };
			container.OnPosSettingsUpdated();
			Assert.Equal(3, client.Synchronize(new UniformSynchronizeRequest()).Revision);
		}

		[Fact]
		public void MaintenanceIsFlaggedUntilTheNextGoodReply()
		{
			mainServer.Maintenance = true;
			try
			{
				Assert.Throws<MaintenanceOnServerException>(() => Client.Synchronize(new UniformSynchronizeRequest()));
				Assert.True(posServerState.MaintenanceOnMain);
			}
			finally
			{
				mainServer.Maintenance = false;
			}

			// The next successful reply is expected to clear the flag that the maintenance reply
			// set.
			Client.Synchronize(new UniformSynchronizeRequest());
			Assert.False(posServerState.MaintenanceOnMain);
		}
	}
}
