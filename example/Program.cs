using System;
using System.Collections.Generic;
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

namespace midaRex.Pos.Synchronization.Example
{
	/// <summary>
	/// Joins the sync client as a POS program does and runs each of its jobs against the main-server stand-in.
	/// </summary>
	public static class Program
	{
		private const int HttpPort = 5180;

		public static void Main()
		{
			var rabbitMqConnectionContainer = new RabbitMqConnectionContainer("localhost");
			var posServerState = new PosServerState { PosId = Guid.NewGuid() };
			using var mainServer = new MainServerStandIn(HttpPort, rabbitMqConnectionContainer, "pos-7", "s3cret&more");
			mainServer.Changes.AddRange(new[] { "menu: soup 4.50", "table 12 added", "tax 7%" });
			mainServer.GuestsByCardNumber["4711"] = new List<string> { "Anna Berg", "Jon Berg" };
			mainServer.CommandsByPosId[posServerState.PosId.Value] = new List<string> { "reload-menu", "print-x-report" };
			mainServer.Start();

			var syncUrlProvider = new SyncUrlProvider();
			syncUrlProvider.UpdateBaseUri("localhost", HttpPort);
			// The timeouts are in milliseconds, so each is 10 seconds.
			var posSettingsManager = new PosSettingsManager { SynchronizeTimeout = 10000, SingleGuestSynchronizeTimeout = 10000, UseHttpSync = true };
			var settingsProvider = new ExamplePosSettingsProvider();
			var container = new SyncClientContainer(settingsProvider, rabbitMqConnectionContainer, posServerState,
				new BaseTimeSynchronizer(), syncUrlProvider, posSettingsManager);

			// The ?. and ?? keep this print from failing if the container gives null while the
			// provider still returns no settings.
			Print($"GetApiAsyncClient before settings exist: {container.GetApiAsyncClient()?.ToString() ?? "null"}");
			settingsProvider.PosSettings = new PosSettings { Login = "pos-7", Password = "s3cret&more" };
			var client = container.GetApiAsyncClient();

			var sync = client.Synchronize(new UniformSynchronizeRequest { Revision = 1 });
			Print($"Synchronize over HTTP from revision 1: revision {sync.Revision}, changes [{string.Join(", ", sync.Changes)}]");

			var guests = client.SynchronizeSingleGuest(new AuthData { CardNumber = "4711" });
			Print($"SynchronizeSingleGuest for card 4711: [{string.Join(", ", guests.Guests)}]");

			var commands = client.GetServerCommands(new ServerCommandsRequest());
			Print($"GetServerCommands: [{string.Join(", ", commands.Commands)}], answer to {commands.ResponseQueueName}");
			client.SendCommandsResponse(new CommandsResponse { Results = commands.Commands.ConvertAll(command => $"{command}: done") },
				commands.ResponseQueueName, "example", Guid.NewGuid());
			mainServer.ReceivedCommandsResponses.TryTake(out var received, TimeSpan.FromSeconds(10));
			Print($"SendCommandsResponse, main server received: [{string.Join(", ", received?.Results ?? new List<string>())}]");

			client.SendData(new { PosId = posServerState.PosId, OpenChecks = 3 }, "posStatus");
			Print($"SendData to posStatus, main server received: {string.Join(", ", mainServer.PostedJson["posStatus"])}");

			posSettingsManager.UseHttpSync = false;
			sync = client.Synchronize(new UniformSynchronizeRequest { Revision = 2 });
			Print($"Synchronize over AMQP only from revision 2: revision {sync.Revision}, changes [{string.Join(", ", sync.Changes)}], " +
				$"IsRabbitMqAvailable {posServerState.IsRabbitMqAvailable}");
			posSettingsManager.UseHttpSync = true;

			settingsProvider.PosSettings = new PosSettings { Login = "pos-7", Password = "wrong" };
			// Changing the provider's object alone is not used here; each change is followed by
			// OnPosSettingsUpdated so the already created client sends the new password.
			container.OnPosSettingsUpdated();
			Try("Synchronize after a wrong password was pushed", () => client.Synchronize(new UniformSynchronizeRequest()));
			settingsProvider.PosSettings = new PosSettings { Login = "pos-7", Password = "s3cret&more" };
			container.OnPosSettingsUpdated();

			mainServer.Maintenance = true;
			Try("Synchronize during maintenance", () => client.Synchronize(new UniformSynchronizeRequest()));
			Print($"PosServerState.MaintenanceOnMain: {posServerState.MaintenanceOnMain}");
		}

		/// <summary>
		/// Catches any exception and prints its type name and message, so one failing step does not
		/// end the run.
		/// </summary>
		private static void Try(string step, Action action)
		{
			try
			{
				action();
				Print($"{step}: no error");
			}
			catch (Exception ex)
			{
				Print($"{step}: {ex.GetType().Name}: {ex.Message}");
			}
		}

		private static void Print(string line)
		{
			Console.WriteLine($"==> {line}");
		}

		/// <summary>
		/// Returns whatever PosSettings currently holds, which is null until Main assigns it.
		/// </summary>
		private class ExamplePosSettingsProvider : IPosSettingsProvider
		{
			public PosSettings PosSettings { get; set; }

			public PosSettings TryGetPosSettings()
			{
				return PosSettings;
			}
		}
	}
}
