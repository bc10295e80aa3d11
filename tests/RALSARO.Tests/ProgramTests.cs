/*
 * Runs the GOLD entry point as a TCP server tied to a parent process. Too few arguments answer -1.
 * One request over the socket gets its result back, and killing the parent makes Main return 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using RALSARO.GOLD;
using Xunit;

namespace RALSARO.Tests {
	public class ProgramTests : ServerFolderTest {
		[Fact]
		public async Task Main_AnswersOverTcpWhileTheParentLives() {
			Assert.Equal(-1, Program.Main(new[] { "1" }));

			using var parent = Process.Start("sleep", "60");
			// Binding port 0 and stopping again finds a port that is free for Main to listen on.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var main = Task.Run(() => Program.Main(new[] { parent.Id.ToString(), port.ToString() }));

			TcpClient? tcp = null;
			// The server starts on its own task, so connecting is retried every 50 ms, and the
			// 101st failure throws.
			for (var i = 0; tcp == null; i++) {
				try { tcp = new TcpClient("127.0.0.1", port); }
				catch (SocketException) when (i < 100) { await Task.Delay(50); }
			}
			using (tcp) {
				// A request of a whole number of the server's 50-byte reads, with the sending side left open.
				var userName = new string('u', 50 - JsonSerializer.Serialize(new { FunctionName = "P4_Connect", Args = new { uri = Server, userName = "", password = "p" } }).Length % 50);
				var request = JsonSerializer.Serialize(new { FunctionName = "P4_Connect", Args = new { uri = Server, userName, password = "p" } });
				Assert.Equal(0, request.Length % 50);
				var stream = tcp.GetStream();
				tcp.ReceiveTimeout = 10000;
				stream.Write(Encoding.UTF8.GetBytes(request));
				var reply = JsonDocument.Parse(new StreamReader(stream).ReadToEnd()).RootElement;
				Assert.Equal(0, ErrorCode(reply));
				Assert.True(JsonDocument.Parse(reply.GetProperty("ResultJson").GetString()!).RootElement.GetProperty("isConnected").GetBoolean());
			}

			parent.Kill();
			parent.WaitForExit();
			Assert.Equal(0, await main.WaitAsync(TimeSpan.FromSeconds(10)));
		}
	}
}
