using System;
using braratroNet.Common.Logging;
using RabbitMqClient.Interfaces;

namespace midaRex.Pos.Synchronization.Helpers
{
	/// <summary>
	/// Writes the RabbitMQ sender's lines to a log, tagged with the operation and the request's ids.
	/// </summary>
	public class RmqSimpleLogger : IRabbitMqLogger
	{
		private readonly ILog log;
		private readonly string operation;
		private readonly string xUniqueId;
		private readonly Guid correlationId;

		public RmqSimpleLogger(ILog log, string operation, string xUniqueId, Guid correlationId)
		{
			this.log = log;
			this.operation = operation;
			this.xUniqueId = xUniqueId;
			this.correlationId = correlationId;
		}

		public void Debug(string message)
		{
			log.Debug(Format(message));
		}

		public void Error(string message)
		{
			log.Error(Format(message));
		}

		private string Format(string message)
		{
			return $"{operation} (xUniqueId: {xUniqueId}, correlationId: {correlationId}): {message}";
		}
	}
}
