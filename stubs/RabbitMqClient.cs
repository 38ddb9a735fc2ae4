// Stand-in for the maker's RabbitMQ wrapper (RabbitMqClient), handing on to RabbitMQ.Client.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using braratroNet.Common;
using braratroNet.Common.Cache;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using RabbitMqClient.Interfaces;

namespace RabbitMqClient.Interfaces
{
	public interface IRabbitMqLogger
	{
		void Debug(string message);

		void Error(string message);
	}

	public interface IRabbitMqSender
	{
		/// <summary>
		/// Publishes data with ReplyTo set to the response queue and returns the body of the first reply.
		/// </summary>
		byte[] RequestCommandAndReceiveResultRaw(string requestQueueName, byte[] data, TimeSpan timeout, long? timeToLive,
			IDictionary<string, object> uploadQueueArgs, string responseQueueName, IDictionary<string, object> responseQueueArgs,
			IRabbitMqLogger logger, bool uploadQueueDurable, bool responseQueueDurable, bool enableConfirms, IDictionary<string, object> headers);

		void Send<T>(string requestQueueName, T data, long? timeToLive, IRabbitMqLogger logger, bool uploadQueueDurable);
	}
}

namespace RabbitMqClient
{
	public class RabbitMqConnectionException : Exception
	{
		public RabbitMqConnectionException(Exception innerException)
			: base($"RabbitMQ broker is unreachable: {innerException.Message}", innerException)
		{
		}
	}

	/// <summary>
	/// Holds one connection to the broker, opened on first use.
	/// </summary>
	public class RabbitMqConnectionContainer
	{
		private readonly ConnectionFactory factory;
		private readonly object syncObj = new object();
		private IConnection connection;

		public RabbitMqConnectionContainer(string hostName, int port = 5672)
		{
			this.factory = new ConnectionFactory { HostName = hostName, Port = port };
		}

		public IConnection GetConnection()
		{
			lock (syncObj)
			{
				try
				{
					return connection ??= factory.CreateConnection();
				}
				catch (BrokerUnreachableException ex)
				{
					throw new RabbitMqConnectionException(ex);
				}
			}
		}
	}

	public static class RabbitMqUtils
	{
		public static IDictionary<string, object> ResponseQueueArgs(int expiresMs)
		{
			return new Dictionary<string, object> { { "x-expires", expiresMs } };
		}
	}

	/// <summary>
	/// Publisher confirms are not used here: every caller turns them off.
	/// </summary>
	public class RabbitMqSender : IRabbitMqSender
	{
		private readonly RabbitMqConnectionContainer connectionContainer;

		public RabbitMqSender(RabbitMqConnectionContainer connectionContainer, IMemoryCacheWrapper<DateTime?> cache, SharedSettings<int> settings)
		{
			this.connectionContainer = connectionContainer;
		}

		public byte[] RequestCommandAndReceiveResultRaw(string requestQueueName, byte[] data, TimeSpan timeout, long? timeToLive,
			IDictionary<string, object> uploadQueueArgs, string responseQueueName, IDictionary<string, object> responseQueueArgs,
			IRabbitMqLogger logger, bool uploadQueueDurable, bool responseQueueDurable, bool enableConfirms, IDictionary<string, object> headers)
		{
			using (var channel = connectionContainer.GetConnection().CreateModel())
			{
				channel.QueueDeclare(requestQueueName, uploadQueueDurable, false, false, uploadQueueArgs);
				channel.QueueDeclare(responseQueueName, responseQueueDurable, false, false, responseQueueArgs);
				var reply = new TaskCompletionSource<byte[]>();
				var consumer = new EventingBasicConsumer(channel);
				consumer.Received += (sender, args) => reply.TrySetResult(args.Body.ToArray());
				channel.BasicConsume(responseQueueName, true, consumer);

				var properties = CreateProperties(channel, timeToLive);
				properties.ReplyTo = responseQueueName;
				properties.Headers = headers;
				channel.BasicPublish("", requestQueueName, properties, data);
				logger.Debug($"Published to {requestQueueName}, waiting {timeout} for a reply on {responseQueueName}");

				if (!reply.Task.Wait(timeout))
				{
					logger.Error($"No reply on {responseQueueName} within {timeout}");
					throw new TimeoutException($"No reply on {responseQueueName} within {timeout}");
				}
				logger.Debug($"Reply received on {responseQueueName}");
				return reply.Task.Result;
			}
		}

		public void Send<T>(string requestQueueName, T data, long? timeToLive, IRabbitMqLogger logger, bool uploadQueueDurable)
		{
			using (var channel = connectionContainer.GetConnection().CreateModel())
			{
				channel.QueueDeclare(requestQueueName, uploadQueueDurable, false, false, null);
				channel.BasicPublish("", requestQueueName, CreateProperties(channel, timeToLive), data.ToMessagePackData());
				logger.Debug($"Published to {requestQueueName}");
			}
		}

		private static IBasicProperties CreateProperties(IModel channel, long? timeToLive)
		{
			var properties = channel.CreateBasicProperties();
			properties.Expiration = timeToLive?.ToString();
			return properties;
		}
	}
}
