/*
 * Sends synchronization requests from the POS to the main server and returns the decoded result.
 * Each public sync method sets ThroughCorrelationId, picks timeouts and queue settings, then calls
 * one shared routine. That routine goes over AMQP only, or, when HTTP sync is on, tries HTTP first
 * and retries over AMQP on a timeout, an HTTP request error or a cancellation. Both transports
 * send the request as MessagePack together with the login, POS id, contract version and a reply
 * deadline in main-server time. The reply envelope is checked for error and maintenance status
 * before its body is decoded into the result type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RabbitMqClient;
using RabbitMqClient.Interfaces;
using midaRex.Pos.Synchronization.Helpers;
using braratroNet.Common;
using braratroNet.Common.Http;
using braratroNet.Common.Logging;
using braratroNet.Common.Cache;
using braratroNet.Common.TimeSyncer;
using braratroNet.Common.Enums;
using Quarimex.Pos.Domain;
using Quarimex.Pos.Domain.BO;
using Quarimex.Server.Contracts;
using Quarimex.Server.Contracts.Data;
using Quarimex.Server.Contracts.Data.Consts;
using Quarimex.Server.Contracts.Data.Synchronize;
using Quarimex.Server.Contracts.Data.Synchronize.Guests;
using Quarimex.Server.Contracts.Data.Synchronize.PosToMain;
using Quarimex.Server.Contracts.Data.Synchronize.ServerCommands;
using Quarimex.Server.Contracts.Versioning;
using Newtonsoft.Json;

namespace midaRex.Pos.Synchronization.Clients
{
	public class QuarimexApiAsyncClient : IQuarimexApiClient
	{
		/// <summary>
		/// HTTP action names per sync method. Any other MethodType makes DataSyncHttp throw
		/// KeyNotFoundException, and that exception is not one of those that trigger an AMQP retry.
		/// </summary>
		private static readonly Dictionary<MethodType, string> SyncMethodActionNames = new Dictionary<MethodType, string>
		{
			{ MethodType.Synchronize, "synchronizeRaw" },
			{ MethodType.GetServerCommands, "synchronizeServerCommandsRaw" },
			{ MethodType.SynchronizeSingleGuest, "getSingleGuestRaw" }
		};
		
		private static readonly ILog Log = BraratroBizLogManager.GetLogger(typeof(QuarimexApiAsyncClient));
		/// <summary>
		/// Content type of the MessagePack request body; replies are read as plain bytes through
		/// RawRequestBodyFormatter, which registers this same type.
		/// </summary>
		private const string MessagePackContentType = "application/rawbytes";

		private readonly PosServerState posServerState;
		private readonly BaseTimeSynchronizer timeSynchronizer;
		private readonly ISyncUriProvider syncUrlProvider;
		private readonly PosSettingsManager posSettingsManager;
		/// <summary>
		/// Not readonly: OnPosSettingsChanged replaces it, and CreateAsyncRequest reads the login
		/// and password from whichever instance is current when each request is built.
		/// </summary>
		private PosSettings posSettings;
		private readonly IRabbitMqSender sender;

		public QuarimexApiAsyncClient(PosSettings posSettings,
			RabbitMqConnectionContainer rabbitMqConnectionContainer,
			PosServerState posServerState,
			BaseTimeSynchronizer timeSynchronizer,
			ISyncUriProvider syncUrlProvider,
			PosSettingsManager posSettingsManager)
		{
			this.posSettings = posSettings;
			this.posServerState = posServerState;
			this.timeSynchronizer = timeSynchronizer;
			this.syncUrlProvider = syncUrlProvider;
			this.posSettingsManager = posSettingsManager;

			// One sender per client instance, reused by every AMQP request and by SendMessage.
			sender = new RabbitMqSender(rabbitMqConnectionContainer, (IMemoryCacheWrapper<DateTime?>)null, new SharedSettings<int>(-1));

			Log.Debug($"PosSettingsManager.SynchronizeTimeout: {this.posSettingsManager.SynchronizeTimeout}." +
				$"PosSettingsManager.SingleGuestSynchronizeTimeout: {this.posSettingsManager.SingleGuestSynchronizeTimeout}");
		}
		
		///<inheritdoc />
		public BatchedSynchronizeResponse SynchronizeSingleGuest(AuthData request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			ThroughCorrelationId.CorrelationId = request.CorrelationId;

			// With SingleGuestSynchronizeTimeout = 20000 ms the whole call gets 20 s and HTTP gets
			// max(10, 5) = 10 s; with 6000 ms HTTP gets max(3, 5) = 5 s, still inside the 6 s
			// total.
			TimeSpan requestTimeout = TimeSpan.FromMilliseconds(posSettingsManager.SingleGuestSynchronizeTimeout);
			// Уменьшаем таймаут для целой очереди: даём двойное время на обработку.
			TimeSpan httpTimeout = TimeSpan.FromSeconds(Math.Max(requestTimeout.TotalSeconds / 2, 5));
			// One deadline, in main-server time, for the whole call. An AMQP retry gets only what
			// is left of it: after 10 s spent on HTTP out of 20 s, about 10 s remain; none, once passed.
			DateTimeOffset overallDeadline = GetResponseValidTill(requestTimeout);

			var syncGuestRequest = new SyncGuestRequest(request, posServerState.PosId);
			// The AMQP timeout is a lambda, so it is worked out only when the AMQP attempt starts,
			// after any HTTP attempt has used part of the budget; clamping at zero keeps a passed
			// deadline from giving a negative TimeSpan.
			return RequestCommandAndReceiveResult<SyncGuestRequest, BatchedSynchronizeResponse>(
				syncGuestRequest,
				command: MethodType.SynchronizeSingleGuest,
				uploadQueueName: RabbitMq.SingleGuestSynchronizeQueueName,
				timeToLive: posSettingsManager.SingleGuestSynchronizeTtl,
				uploadQueueDurable: RabbitMq.SynchronizeQueueDurable,
				responseQueueArgs: RabbitMqUtils.ResponseQueueArgs(RabbitMq.DefaultSynchronizeResponseQueueExpires),
				httpTimeout: httpTimeout,
				calculateRmqTimeout: () => TimeSpan.FromTicks(Math.Max((overallDeadline - GetCardServerUtcNow()).Ticks, 0)));
		}
		
		///<inheritdoc />
		public UniformSynchronizeResponse Synchronize(UniformSynchronizeRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			ThroughCorrelationId.CorrelationId = request.CorrelationId;

			// HTTP and AMQP share the same full timeout here, so an HTTP failure followed by the
			// AMQP retry can take up to twice SynchronizeTimeout.
			var rabbitMqTimeout = TimeSpan.FromMilliseconds(posSettingsManager.SynchronizeTimeout);
			return RequestCommandAndReceiveResult<UniformSynchronizeRequest, UniformSynchronizeResponse>(
				request,
				command: MethodType.Synchronize,
				uploadQueueName: RabbitMq.UniformSynchronizeQueueName,
				timeToLive: posSettingsManager.SynchronizeTtl,
				uploadQueueDurable: RabbitMq.SynchronizeQueueDurable,
				responseQueueArgs: RabbitMqUtils.ResponseQueueArgs(RabbitMq.DefaultSynchronizeResponseQueueExpires),
				httpTimeout: rabbitMqTimeout,
				calculateRmqTimeout: () => rabbitMqTimeout);
		}

		///<inheritdoc />
		public ServerCommandsResponse GetServerCommands(ServerCommandsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			ThroughCorrelationId.CorrelationId = request.CorrelationId;

			// A GetCommandsTimeout setting of zero or less, e.g. 0, falls back to
			// RabbitMq.DefaultGetCommandsTimeout; the TTL below is always the default and is not
			// read from settings.
			var rabbitMqTimeout = TimeSpan.FromMilliseconds(posSettingsManager.GetCommandsTimeout > 0 ?
				posSettingsManager.GetCommandsTimeout : RabbitMq.DefaultGetCommandsTimeout);
			return RequestCommandAndReceiveResult<ServerCommandsRequest, ServerCommandsResponse>(
				request,
				command: MethodType.GetServerCommands,
				uploadQueueName: RabbitMq.GetCommandsQueueName,
				timeToLive: RabbitMq.DefaultGetCommandsTtl,
				uploadQueueDurable: RabbitMq.GetCommandsQueueDurable,
				responseQueueArgs: RabbitMqUtils.ResponseQueueArgs(RabbitMq.DefaultGetCommandsResponseQueueExpires),
				httpTimeout: rabbitMqTimeout,
				calculateRmqTimeout: () => rabbitMqTimeout
			);
		}

		/// <summary>
		/// Publishes a server-command reply over RabbitMQ without waiting for an answer, using the
		/// command TTL and a non-durable upload queue.
		/// </summary>
		public void SendCommandsResponse(CommandsResponse response, string queueName, string xUniqueId, Guid correlationId)
		{
			SendMessage(response, queueName, RabbitMq.DefaultGetCommandsTtl, xUniqueId, correlationId);
		}
		
		public string Password { get; set; }
		
		/// <summary>
		/// Only swaps the settings reference; a request whose envelope is already built keeps the
		/// credentials it was created with.
		/// </summary>
		public void OnPosSettingsChanged(PosSettings newPosSettings)
		{
			posSettings = newPosSettings;
		}

		/// <summary>
		/// Posts one MessagePack request to the HTTP action for syncType and decodes the reply
		/// envelope. The contract version goes in a header, while the login, password, POS id and
		/// deadline go as query parameters.
		/// </summary>
		private async Task<ServerToPosResponse> DataSyncHttp(byte[] requestContent, string correlationId, MethodType syncType, PosToServerRequest request, TimeSpan requestTimeout)
		{
			var content = new ByteArrayContent(requestContent);
			content.Headers.ContentType = MediaTypeHeaderValue.Parse(MessagePackContentType);
			content.Headers.Add(Quarimex.Server.Contracts.Data.Consts.Http.HeaderKeyPosContractsVersion, request.Version.ToString());
			try
			{
				var uri = syncUrlProvider.GetUri(controllerMethodName: SyncMethodActionNames[syncType], parameters: GetUriParameters(correlationId, request));
				HttpResponseMessage response;
				// The token bounds only PostAsync; the source is disposed before the body is read.
				using (var cancellationTokenSource = new CancellationTokenSource(requestTimeout))
				{
					response = await HttpClientHolder.HttpClient.PostAsync(uri, content, cancellationTokenSource.Token);
				}

				//Размер данных может быть очень большой и BytesArrayFormatter работает очень не быстро
				var result = await response.Content.ReadAsAsync<byte[]>(new[]{ new RawRequestBodyFormatter() });
				response.EnsureSuccessStatusCode();
				
				return result.FromMessagePackData<ServerToPosResponse>();
			}
			catch (OperationCanceledException ex)
			{
				// A cancellation from this method's own token is turned into TimeoutException,
				// which the caller retries over AMQP; other cancellations are logged and rethrown
				// unchanged.
				if (ex.CancellationToken.IsCancellationRequested)
				{
					throw new TimeoutException($"Async http request failed (correlationId: {correlationId}): Timeout {HttpClientHolder.HttpClient.Timeout} has expired.");
				}

				Log.Error($"Async http request failed (correlationId: {correlationId}): {ex.Message}.", ex);
				throw;
			}
			catch (Exception ex)
			{
				Log.Error($"Async http request failed (correlationId: {correlationId}): {ex.Message}.", ex);
				throw;
			}
		}

		/// <summary>
		/// The password is URL-encoded before it is added; a missing POS id or deadline becomes a
		/// null value.
		/// </summary>
		private static NameValueCollection GetUriParameters(string correlationId, PosToServerRequest request)
		{
			return new NameValueCollection
			{
				{ SyncUrlProvider.CorrelationIdParam, correlationId },
				{ SyncUrlProvider.LoginParam, request.LoginInfo.Login },
				{ SyncUrlProvider.PasswordParam, WebUtility.UrlEncode(request.LoginInfo.Password) },
				{ SyncUrlProvider.PosIdParam, request.PosServerId?.ToString() },
				{ SyncUrlProvider.ResponseValidTillParam, request.ResponseValidTill?.UtcDateTime.ToString("yyy-MM-ddTHH:mm:ss.fffZ") }
			};
		}

		/// <summary>
		/// Reply deadline in main-server time: for example, a server time of 12:00:00 plus a 20 s
		/// timeout gives 12:00:20.
		/// </summary>
		private DateTimeOffset GetResponseValidTill(TimeSpan requestTimeout)
		{
			return GetCardServerUtcNow() + requestTimeout;
		}

		/// <summary>
		/// Uses the main-server clock from the time synchronizer when it has one and falls back to
		/// local time, so deadlines match the server's clock whenever the offset is known.
		/// </summary>
		private DateTimeOffset GetCardServerUtcNow() {
			return timeSynchronizer.GetRemoteHostUtcNow() ?? SystemTime.NowOffset;
		}
		
		/// <summary>
		/// Shared transport routine for all three sync calls. It returns the decoded TResult or
		/// throws, logs transport failures before they propagate, and refreshes the maintenance
		/// flag on posServerState from any reply that arrives.
		/// </summary>
		private TResult RequestCommandAndReceiveResult<TRequest, TResult>(
			TRequest request,
			MethodType command,
			string uploadQueueName,
			long? timeToLive,
			bool uploadQueueDurable,
			IDictionary<string, object> responseQueueArgs,
			TimeSpan httpTimeout,
			Func<TimeSpan> calculateRmqTimeout
		) where TRequest : ICorrelationId
		{
			Log.Debug($"Pos request creating (correlationId: {request.CorrelationId}) at cardServerUtcNow: {timeSynchronizer.GetRemoteHostUtcNow()?.ToString("O")}");

			ServerToPosResponse result;

			// UseHttpSync is read on every call, so the transport choice follows the setting's
			// current value.
			if (!posSettingsManager.UseHttpSync) {
				//Идём через AMQP и только через amqp
				try
				{
					// The deadline in the envelope comes from the same timeout the call will wait
					// for, so ResponseValidTill matches how long this side listens.
					var rabbitMqTimeout = calculateRmqTimeout.Invoke();
					var amqpRequest = CreateAsyncRequest(command, rabbitMqTimeout);
					result = AmqpRequestCommandAndReceiveResult(
						request,
						command,
						uploadQueueName,
						rabbitMqTimeout,
						timeToLive,
						uploadQueueDurable,
						responseQueueArgs,
						amqpRequest,
						data: request.ToMessagePackData());
					// Marks RabbitMQ as reachable after a successful AMQP-only round trip; on
					// failure the flag is left as it was.
					posServerState.IsRabbitMqAvailable = true;
				}
				catch (Exception ex)
				{
					Log.Error($"Amqp request ({request.CorrelationId}) failed with exception: {ex}");
					throw;
				}
			} else {
				// Пробуем сначала http, если не получилось - даём вторую попытку по amqp, возвращаем результат запроса
				try
				{
					// The HTTP envelope's deadline uses httpTimeout, so it is shorter than the
					// deadline a later AMQP retry carries.
					var httpRequest = CreateAsyncRequest(command, httpTimeout);
					result = HttpRequestCommandAndReceiveResult(
						request,
						command,
						httpRequest,
						data: request.ToMessagePackData(),
						requestTimeout: httpTimeout);
				}
				catch (AggregateException aggregateException)
				{
					// HttpRequestCommandAndReceiveResult blocks on Task.Result, so HTTP failures
					// arrive wrapped in AggregateException and the inner exception decides whether
					// to retry.
					Log.Error($"Http request ({request.CorrelationId}) failed with aggregated exception: {aggregateException.InnerException}");

					// Retries only on a timeout, an HTTP transport or status failure
					// (EnsureSuccessStatusCode throws HttpRequestException) or a cancelled task;
					// anything else, e.g. a MessagePack decoding error, is rethrown without a
					// retry.
					if (aggregateException.InnerException is TimeoutException ||
						aggregateException.InnerException is HttpRequestException ||
						aggregateException.InnerException is TaskCanceledException)
					{
						// Only logged for diagnosis; it does not change the retry decision.
						var socketException = aggregateException.InnerExceptions.FirstOrDefault(innerEx => innerEx is SocketException) as SocketException;
						if (socketException != null)
						{
							Log.Warn($"Aggregated exception contains SocketException - ErrorCode: {socketException.ErrorCode}");
						}

						try
						{
							var previousCorrelationId = request.CorrelationId;
							// The retry payload is serialized after this reset, so the AMQP
							// message carries the new id, which is logged next to the old one.
							request.ResetCorrelationId();
							Log.Info($"CorrelationId {previousCorrelationId} was changed to {request.CorrelationId} for request retry via AMPQ.");
							
							//Время на ретрай AMQP запроса будет равно основному таймауту для AMQP запросов
							//не учитывая сколько мы потратили для запроса по HTTP, мы всё равно не знаем предусловий
							//по которым был TimeoutException, например это могло быть из-за отвалившейся базы на
							//сервере и в этом случае обработка AMQP запроса не имеет смысла
							//но запрос кажется всё-таки нужно отправить
							var rabbitMqTimeout = calculateRmqTimeout.Invoke();
							var amqpRequest = CreateAsyncRequest(command, rabbitMqTimeout);
							Log.Warn($"Retry request ({request.CorrelationId}) via AMQP");

							result = AmqpRequestCommandAndReceiveResult(
								request,
								command,
								uploadQueueName,
								rabbitMqTimeout,
								timeToLive,
								uploadQueueDurable,
								responseQueueArgs,
								amqpRequest,
								data: request.ToMessagePackData());
						}
						catch (Exception ex)
						{
							Log.Error($"RabbitMQ request failed (after http request): {ex.Message}.", ex);
							throw;
						}
					}
					else
					{
						// A throw from one catch clause is not handled by the sibling clauses
						// below, so this rethrow skips the SocketException and general handlers.
						throw;
					}
				}
				catch (SocketException socketException)
				{
					// Exceptions that are not AggregateException come from outside the awaited
					// HTTP task, e.g. building the envelope or serializing the request; they are
					// logged and rethrown with no AMQP retry.
					Log.Warn($"Http request ({request.CorrelationId}) failed with SocketException - ErrorCode: {socketException.ErrorCode}");
					throw;
				}
				catch (Exception ex)
				{
					Log.Warn($"Http request ({request.CorrelationId}) failed with exception: {ex}");
					throw;
				}
			}

			// Set before validation, so the flag reflects this reply even though
			// CheckResponseAndGetResult then throws MaintenanceOnServerException for it; a null
			// reply clears the flag.
			posServerState.MaintenanceOnMain = result?.Status == ResponseStatus.Maintenance;
			return CheckResponseAndGetResult<TResult>(result);
		}

		/// <summary>
		/// Builds the envelope from the current settings and POS id; its ResponseValidTill is
		/// main-server now plus the timeout.
		/// </summary>
		private PosToServerRequest CreateAsyncRequest(MethodType command, TimeSpan timeout)
		{
			return new PosToServerRequest(
				posSettings.Login,
				posSettings.Password,
				command,
				EnumUtils.GetLast<GlobalContractsVersion>(), // PosServer всегда самая новая версия
				posServerState.PosId,
				GetResponseValidTill(timeout));
		}

		/// <summary>
		/// Checks in a fixed order: a null reply, then Error status (carrying ErrorText), then
		/// Maintenance status, then the body. A JSON Body takes precedence, and BodyRaw is decoded
		/// as MessagePack only when Body is null.
		/// </summary>
		public static TResult CheckResponseAndGetResult<TResult>(ServerToPosResponse response)
		{
			if (response is null)
			{
				var ex = new ProcessRequestOnMainException("result is null");
				Log.Error("Async request failed with the following message: result is null.", ex);
				throw ex;
			}

			if (response.Status == ResponseStatus.Error)
			{
				var ex = new ProcessRequestOnMainException(response.ErrorText);
				Log.Error($"Async request failed with the following message: {response.ErrorText}.", ex);
				throw ex;
			}

			if (response.Status == ResponseStatus.Maintenance)
				throw new MaintenanceOnServerException();

			// If both Body and BodyRaw are null, this throws InvalidOperationException.
			if (response.Body == null)
				return (response.BodyRaw ?? throw new InvalidOperationException("Both result.Body and result.BodyRaw is null")).FromMessagePackData<TResult>();

			// Decompression or JSON failures are wrapped so callers can tell a bad body from a
			// failed request; BodyRaw decoding above is not wrapped.
			try
			{
				var uncompressed = response.Body.UncompressJsonIfNeeded();
				return uncompressed.FromJson<TResult>();
			}
			catch (Exception ex)
			{
				throw new ObtainSyncResponseBodyException(ex);
			}
		}

		/// <summary>
		/// Sends the payload to uploadQueueName and blocks until a reply comes on a per-call
		/// response queue or requestTimeout elapses. The contract version, POS id, login, password,
		/// method type and deadline travel as message headers.
		/// </summary>
		private ServerToPosResponse AmqpRequestCommandAndReceiveResult<TRequest>(
			TRequest request,
			MethodType command,
			string uploadQueueName,
			TimeSpan requestTimeout,
			long? timeToLive,
			bool uploadQueueDurable,
			IDictionary<string, object> responseQueueArgs,
			PosToServerRequest asyncRequest,
			byte[] data) where TRequest : ICorrelationId
		{
			Log.DebugFormat($"{command} executed via AMQP (correlationId: {request.CorrelationId})");

			// A fresh queue per call, named <uploadQueueName>.<new guid>, keeps the replies of
			// concurrent requests apart.
			var responseQueueName = $"{uploadQueueName}.{Guid.NewGuid()}";

			// PosServerId and ResponseValidTill are read with .Value, so an envelope with either
			// one null throws InvalidOperationException before anything is sent.
			return sender
				.RequestCommandAndReceiveResultRaw(
						requestQueueName: uploadQueueName,
						data,
						timeout: requestTimeout,
						timeToLive: timeToLive,
						null,
						responseQueueName: responseQueueName,
						responseQueueArgs,
						logger: new RmqSimpleLogger(Log, command.ToString(), ThroughXUniqueId.XUniqueId, request.CorrelationId),
						uploadQueueDurable: uploadQueueDurable,
						responseQueueDurable: true,
						enableConfirms: false,
						new Dictionary<string, object>
						{
							{ RabbitMqConsts.HeaderKeyPosContractsVersion, (int) asyncRequest.Version },
							{ RabbitMqConsts.HeaderKeyPosId, asyncRequest.PosServerId.Value.ToString() },
							{ RabbitMqConsts.HeaderKeyPosLogin, asyncRequest.LoginInfo.Login },
							{ RabbitMqConsts.HeaderKeyPosPassword, asyncRequest.LoginInfo.Password },
							{ RabbitMqConsts.HeaderKeyPosMethodType, (int) asyncRequest.Type },
							{ RabbitMqConsts.HeaderKeyPosResponseValidTill, asyncRequest.ResponseValidTill.Value.ToString("dd.MM.yyyy HH:mm:ss zzz") }
						})
					.FromMessagePackData<ServerToPosResponse>();
		}

		/// <summary>
		/// Blocking wrapper over DataSyncHttp; because it waits on .Result, any failure reaches the
		/// caller as AggregateException.
		/// </summary>
		private ServerToPosResponse HttpRequestCommandAndReceiveResult<TRequest>(
			TRequest request,
			MethodType command,
			PosToServerRequest asyncRequest,
			byte[] data,
			TimeSpan requestTimeout) where TRequest : ICorrelationId
		{
			Log.DebugFormat($"{command} executed via http (correlationId: {request.CorrelationId})");

			return DataSyncHttp(
					requestContent: data,
					correlationId: request.CorrelationId.ToString(),
					syncType: command,
					request: asyncRequest,
					requestTimeout: requestTimeout)
				.Result;
		}

		/// <summary>
		/// One-way publish. It sets IsRabbitMqAvailable to false on a connection failure and to
		/// true on success, and leaves it unchanged for any other exception.
		/// </summary>
		private void SendMessage<TRequest>(TRequest request, string uploadQueueName, long? timeToLive, string xUniqueId, Guid correlationId)
		{
			try
			{
				sender.Send(
					requestQueueName: uploadQueueName,
					data: request,
					timeToLive: timeToLive,
					logger: new RmqSimpleLogger(Log, $"{nameof(SendMessage)}.{typeof(TRequest).Name}", xUniqueId, correlationId),
					uploadQueueDurable: false);
			}
			catch (RabbitMqConnectionException)
			{
				posServerState.IsRabbitMqAvailable = false;
				throw;
			}
			posServerState.IsRabbitMqAvailable = true;
		}
		
		/// <summary>
		/// Posts data as JSON to the named controller method with no query parameters and blocks
		/// for the reply. No per-call token is used, so only the shared HttpClient's timeout bounds
		/// it, and a non-success status throws HttpRequestException.
		/// </summary>
		public void SendData<T>(T data, string controllerMethodName)
		{
			var httpContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			try
			{
				var uri = syncUrlProvider.GetUri(controllerMethodName);
				var response = HttpClientHolder.HttpClient.PostAsync(uri, httpContent).Result;
				response.EnsureSuccessStatusCode();
			}
			catch (TimeoutException)
			{
				Log.Error("Async http request failed: TimeoutException.");
				throw;
			}
			catch (Exception ex)
			{
				Log.Error($"Async http request failed: {ex.Message}.", ex);
				throw;
			}
		}
	}
}
