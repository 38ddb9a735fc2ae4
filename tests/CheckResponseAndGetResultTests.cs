/*
 * Checks how QuarimexApiAsyncClient.CheckResponseAndGetResult turns hand-built main-server replies
 * into a result or an exception, with no network. A null reply or an Error status is expected to
 * give ProcessRequestOnMainException carrying ErrorText. Maintenance gives
 * MaintenanceOnServerException even when there is a body, and an empty reply gives
 * InvalidOperationException. BodyRaw alone is read as MessagePack, a Body, even Base64 of GZip, is
 * read as JSON ahead of BodyRaw, and a body that is not JSON gives
 * ObtainSyncResponseBodyException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using braratroNet.Common;
using midaRex.Pos.Synchronization.Clients;
using Quarimex.Server.Contracts.Data;
using Quarimex.Server.Contracts.Data.Synchronize;
using Xunit;

namespace midaRex.Pos.Synchronization.Tests
{
	public class CheckResponseAndGetResultTests
	{
		private static UniformSynchronizeResponse Check(ServerToPosResponse response)
		{
			return QuarimexApiAsyncClient.CheckResponseAndGetResult<UniformSynchronizeResponse>(response);
		}

		[Fact]
		public void DeclinedRepliesThrow()
		{
			Assert.Throws<ProcessRequestOnMainException>(() => Check(null));
			var error = Assert.Throws<ProcessRequestOnMainException>(() => Check(new ServerToPosResponse { Status = ResponseStatus.Error, ErrorText = "db is down" }));
			Assert.Contains("db is down", error.Message);
			Assert.Throws<MaintenanceOnServerException>(() => Check(new ServerToPosResponse { Status = ResponseStatus.Maintenance, Body = "{}" }));
			Assert.Throws<InvalidOperationException>(() => Check(new ServerToPosResponse()));
		}

		[Fact]
		public void BodyRawAloneIsMessagePack()
		{
			var raw = new UniformSynchronizeResponse { Revision = 4, Changes = new List<string> { "d" } }.ToMessagePackData();

			var result = Check(new ServerToPosResponse { BodyRaw = raw });

			Assert.Equal(4, result.Revision);
			Assert.Equal(new[] { "d" }, result.Changes);
		}

		[Fact]
		public void CompressedJsonBodyWinsOverBodyRaw()
		{
			var compressed = new MemoryStream();
			// The GZip stream must be disposed before ToArray, or the compressed bytes are
			// incomplete.
			using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
			{
				gzip.Write(Encoding.UTF8.GetBytes("{\"Revision\":7,\"Changes\":[\"g\"]}"));
			}
			var raw = new UniformSynchronizeResponse { Revision = 1 }.ToMessagePackData();

			var result = Check(new ServerToPosResponse { Body = Convert.ToBase64String(compressed.ToArray()), BodyRaw = raw });

			Assert.Equal(7, result.Revision);
			Assert.Equal(new[] { "g" }, result.Changes);
		}

		[Fact]
		public void BodyThatIsNotJsonThrows()
		{
			Assert.Throws<ObtainSyncResponseBodyException>(() => Check(new ServerToPosResponse { Body = "<html>busy</html>" }));
		}
	}
}
