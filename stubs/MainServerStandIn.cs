// Stand-in for the main server (a server that commands the POS machines): answers the sync client over HTTP and RabbitMQ from what it is sent and what its caller fills in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using braratroNet.Common;
using Newtonsoft.Json;
using Quarimex.Server.Contracts.Data;
using Quarimex.Server.Contracts.Data.Consts;
using Quarimex.Server.Contracts.Data.Synchronize;
using Quarimex.Server.Contracts.Data.Synchronize.Guests;
using Quarimex.Server.Contracts.Data.Synchronize.PosToMain;
using Quarimex.Server.Contracts.Data.Synchronize.ServerCommands;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMqClient;

namespace Quarimex.Server
{
	/// <summary>
	/// Accepts one POS login; Start() begins serving, Dispose() stops.
	/// </summary>
	public class MainServerStandIn : IDisposable
	{
		public const string CommandsResponseQueueName = "pos.server-commands.responses";

		private static readonly Dictionary<string, MethodType> HttpMethodTypes = new Dictionary<string, MethodType>
		{
			{ "synchronizeRaw", MethodType.Synchronize },
			{ "synchronizeServerCommandsRaw", MethodType.GetServerCommands },
			{ "getSingleGuestRaw", MethodType.SynchronizeSingleGuest }
		};

		private readonly HttpListener listener = new HttpListener();
		private readonly RabbitMqConnectionContainer rabbitMqConnectionContainer;
		private readonly string login;
		private readonly string password;
		private readonly object syncObj = new object();
		private IModel channel;

		public MainServerStandIn(int httpPort, RabbitMqConnectionContainer rabbitMqConnectionContainer, string login, string password)
		{
			this.listener.Prefixes.Add($"http://localhost:{httpPort}/");
			this.rabbitMqConnectionContainer = rabbitMqConnectionContainer;
			this.login = login;
			this.password = password;
		}

		public bool Maintenance { get; set; }

		public Dictionary<string, List<string>> GuestsByCardNumber { get; } = new Dictionary<string, List<string>>();

		/// <summary>
		/// A change's revision is its position + 1.
		/// </summary>
		public List<string> Changes { get; } = new List<string>();

		public Dictionary<Guid, List<string>> CommandsByPosId { get; } = new Dictionary<Guid, List<string>>();

		public BlockingCollection<CommandsResponse> ReceivedCommandsResponses { get; } = new BlockingCollection<CommandsResponse>();

		/// <summary>
		/// JSON bodies posted to methods other than the sync ones, by method name.
		/// </summary>
		public Dictionary<string, List<string>> PostedJson { get; } = new Dictionary<string, List<string>>();

		public void Start()
		{
			listener.Start();
			Task.Run(ServeHttpAsync);

			channel = rabbitMqConnectionContainer.GetConnection().CreateModel();
			Consume(RabbitMq.UniformSynchronizeQueueName, RabbitMq.SynchronizeQueueDurable, AnswerAmqp);
			Consume(RabbitMq.SingleGuestSynchronizeQueueName, RabbitMq.SynchronizeQueueDurable, AnswerAmqp);
			Consume(RabbitMq.GetCommandsQueueName, RabbitMq.GetCommandsQueueDurable, AnswerAmqp);
			Consume(CommandsResponseQueueName, false,
				args => ReceivedCommandsResponses.Add(args.Body.ToArray().FromMessagePackData<CommandsResponse>()));
		}

		public void Dispose()
		{
			listener.Close();
			channel?.Close();
		}

		private void Consume(string queueName, bool durable, Action<BasicDeliverEventArgs> handle)
		{
			channel.QueueDeclare(queueName, durable, false, false, null);
			var consumer = new EventingBasicConsumer(channel);
			consumer.Received += (sender, args) => handle(args);
			channel.BasicConsume(queueName, true, consumer);
		}

		private void AnswerAmqp(BasicDeliverEventArgs args)
		{
			var headers = args.BasicProperties.Headers;
			string Header(string key) => Encoding.UTF8.GetString((byte[])headers[key]);

			var response = Answer((MethodType)(int)headers[RabbitMqConsts.HeaderKeyPosMethodType],
				Header(RabbitMqConsts.HeaderKeyPosLogin),
				Header(RabbitMqConsts.HeaderKeyPosPassword),
				Header(RabbitMqConsts.HeaderKeyPosId),
				args.Body.ToArray());
			channel.BasicPublish("", args.BasicProperties.ReplyTo, channel.CreateBasicProperties(), response.ToMessagePackData());
		}

		private async Task ServeHttpAsync()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}

				var methodName = context.Request.Url.AbsolutePath.Trim('/');
				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				if (HttpMethodTypes.TryGetValue(methodName, out var methodType))
				{
					var query = context.Request.QueryString;
					var response = Answer(methodType, query["login"], query["password"], query["posId"], body.ToArray());
					context.Response.ContentType = "application/rawbytes";
					context.Response.OutputStream.Write(response.ToMessagePackData());
				}
				else
				{
					lock (syncObj)
					{
						if (!PostedJson.TryGetValue(methodName, out var bodies))
						{
							PostedJson[methodName] = bodies = new List<string>();
						}
						bodies.Add(Encoding.UTF8.GetString(body.ToArray()));
					}
				}
				context.Response.Close();
			}
		}

		private ServerToPosResponse Answer(MethodType methodType, string requestLogin, string requestPassword, string posId, byte[] body)
		{
			lock (syncObj)
			{
				if (Maintenance)
				{
					return new ServerToPosResponse { Status = ResponseStatus.Maintenance };
				}
				if (requestLogin != login || requestPassword != password)
				{
					return new ServerToPosResponse { Status = ResponseStatus.Error, ErrorText = $"Wrong login or password for '{requestLogin}'" };
				}

				switch (methodType)
				{
					case MethodType.Synchronize:
						var revision = (int)body.FromMessagePackData<UniformSynchronizeRequest>().Revision;
						var changes = new UniformSynchronizeResponse { Revision = Changes.Count, Changes = Changes.Skip(revision).ToList() };
						return new ServerToPosResponse { BodyRaw = changes.ToMessagePackData() };
					case MethodType.SynchronizeSingleGuest:
						GuestsByCardNumber.TryGetValue(body.FromMessagePackData<SyncGuestRequest>().AuthData.CardNumber, out var guests);
						return new ServerToPosResponse { BodyRaw = new BatchedSynchronizeResponse { Guests = guests ?? new List<string>() }.ToMessagePackData() };
					default:
						CommandsByPosId.Remove(Guid.Parse(posId), out var commands);
						var commandsResponse = new ServerCommandsResponse { Commands = commands ?? new List<string>(), ResponseQueueName = CommandsResponseQueueName };
						return new ServerToPosResponse { Body = JsonConvert.SerializeObject(commandsResponse) };
				}
			}
		}
	}
}
