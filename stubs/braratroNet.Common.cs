// Stand-in for the maker's common library (braratroNet.Common): ambient ids, time, serialization, logging and HTTP helpers.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json;

namespace braratroNet.Common
{
	/// <summary>
	/// The correlation id of the current async flow.
	/// </summary>
	public static class ThroughCorrelationId
	{
		private static readonly AsyncLocal<Guid> Current = new AsyncLocal<Guid>();

		public static Guid CorrelationId
		{
			get => Current.Value;
			set => Current.Value = value;
		}
	}

	/// <summary>
	/// The x-unique-id of the current async flow.
	/// </summary>
	public static class ThroughXUniqueId
	{
		private static readonly AsyncLocal<string> Current = new AsyncLocal<string>();

		public static string XUniqueId
		{
			get => Current.Value;
			set => Current.Value = value;
		}
	}

	public static class SystemTime
	{
		public static DateTimeOffset NowOffset => DateTimeOffset.Now;
	}

	/// <summary>
	/// A setting shared between components; nothing in this library reads it.
	/// </summary>
	public class SharedSettings<T>
	{
		public SharedSettings(T value)
		{
		}
	}

	public static class SerializationExtensions
	{
		public static byte[] ToMessagePackData<T>(this T data)
		{
			return MessagePackSerializer.Serialize(data, ContractlessStandardResolver.Options);
		}

		public static T FromMessagePackData<T>(this byte[] data)
		{
			return MessagePackSerializer.Deserialize<T>(data, ContractlessStandardResolver.Options);
		}

		/// <summary>
		/// Returns plain JSON as is and unpacks Base64 of GZip.
		/// </summary>
		public static string UncompressJsonIfNeeded(this string json)
		{
			var buffer = new byte[json.Length];
			if (!Convert.TryFromBase64String(json, buffer, out var length) || length < 2 || buffer[0] != 0x1f || buffer[1] != 0x8b)
			{
				return json;
			}

			using (var gzip = new GZipStream(new MemoryStream(buffer, 0, length), CompressionMode.Decompress))
			using (var reader = new StreamReader(gzip))
			{
				return reader.ReadToEnd();
			}
		}

		public static T FromJson<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}

namespace braratroNet.Common.Enums
{
	public static class EnumUtils
	{
		public static T GetLast<T>() where T : struct, Enum
		{
			return Enum.GetValues<T>().Max();
		}
	}
}

namespace braratroNet.Common.Http
{
	using System.Net.Http;

	public static class HttpClientHolder
	{
		public static readonly HttpClient HttpClient = new HttpClient();
	}
}

namespace braratroNet.Common.Logging
{
	using log4net.Config;

	public interface ILog
	{
		void Debug(string message);

		void DebugFormat(string format, params object[] args);

		void Info(string message);

		void Warn(string message);

		void Error(string message);

		void Error(string message, Exception exception);
	}

	/// <summary>
	/// Hands loggers on to log4net, writing to the console.
	/// </summary>
	public static class BraratroBizLogManager
	{
		static BraratroBizLogManager()
		{
			BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(BraratroBizLogManager).Assembly));
		}

		public static ILog GetLogger(Type type)
		{
			return new Log4NetLog(log4net.LogManager.GetLogger(type));
		}

		private class Log4NetLog : ILog
		{
			private readonly log4net.ILog log;

			public Log4NetLog(log4net.ILog log)
			{
				this.log = log;
			}

			public void Debug(string message)
			{
				log.Debug(message);
			}

			public void DebugFormat(string format, params object[] args)
			{
				log.DebugFormat(format, args);
			}

			public void Info(string message)
			{
				log.Info(message);
			}

			public void Warn(string message)
			{
				log.Warn(message);
			}

			public void Error(string message)
			{
				log.Error(message);
			}

			public void Error(string message, Exception exception)
			{
				log.Error(message, exception);
			}
		}
	}
}

namespace braratroNet.Common.Cache
{
	public interface IMemoryCacheWrapper<T>
	{
	}
}

namespace braratroNet.Common.TimeSyncer
{
	/// <summary>
	/// Has no time protocol with the server here, so it never knows the remote time and answers null.
	/// </summary>
	public class BaseTimeSynchronizer
	{
		public virtual DateTimeOffset? GetRemoteHostUtcNow()
		{
			return null;
		}
	}
}
