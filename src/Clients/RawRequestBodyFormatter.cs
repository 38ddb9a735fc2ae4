using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace midaRex.Pos.Synchronization.Clients
{

	/// <summary>
	/// MediaTypeFormatter который конвертирует любые данные в массив байт
	/// Только для типа byte[] и mime type "application/rawbytes"
	/// Обычные middleware не к чему им такие данные
	/// </summary>
	public class RawRequestBodyFormatter : MediaTypeFormatter
	{
		/// <summary>
		/// This media type must match MessagePackContentType in QuarimexApiAsyncClient, or the
		/// response body cannot be read.
		/// </summary>
		public RawRequestBodyFormatter()
		{
			SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/rawbytes"));
		}

		public override async Task<object> ReadFromStreamAsync(Type type,
			Stream stream, HttpContent content, IFormatterLogger formatterLogger)
		{
			// Buffers the whole body in memory. Large sync payloads are held twice, once in the
			// stream and once in the array.
			using (var memoryStream = new MemoryStream())
			{
				await stream.CopyToAsync(memoryStream);
				return memoryStream.ToArray();
			}
		}

		public override Task WriteToStreamAsync(Type type, object value,
			Stream stream, HttpContent content, TransportContext transportContext)
		{
			if (value ==null)
				throw new ArgumentNullException(nameof(value));
			// byte[] is serializable, and CanWriteType admits nothing else, so this check passes
			// for every accepted value.
			if (!type.IsSerializable)
				throw new SerializationException($"Type {type} is not marked as serializable");
			var data = (byte[]) value;
			stream.Write(data, 0, data.Length);
			return Task.FromResult(true);
		}

		public override bool CanReadType(Type type)
		{
			return type == typeof(byte[]);
		}

		public override bool CanWriteType(Type type)
		{
			return type == typeof(byte[]);
		}
	}
}
