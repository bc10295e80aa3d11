using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using RALSARO.GOLD;
using Xunit;

// CppIF keeps one static client, so the tests that go through it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALSARO.Tests {
	/// <summary>
	/// Gives each test its own stand-in server folder, holding //depot/se/a.wav (revisions 1 and 2),
	/// //depot/se/sub/b.wav (1), //depot/se/note.txt (3 only) and workspace W.
	/// </summary>
	public abstract class ServerFolderTest : IDisposable {
		protected readonly string Dir = Directory.CreateTempSubdirectory("ralsaro").FullName;
		protected string Server => Path.Combine(Dir, "server");
		protected string Workspace => Path.Combine(Dir, "ws");

		protected ServerFolderTest() {
			Write("depot/se/a.wav#1", "a1");
			Write("depot/se/a.wav#2", "a2");
			Write("depot/se/sub/b.wav#1", "b1");
			Write("depot/se/note.txt#3", "n3");
			Write("clients/W", Workspace);
		}

		private void Write(string path, string text) {
			var file = Path.Combine(Server, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file)!);
			File.WriteAllText(file, text);
		}

		public void Dispose() {
			Directory.Delete(Dir, true);
		}

		/// <summary>Sends one request, whose args are all strings, through GoldFunctions.Exec.</summary>
		protected static JsonElement Exec(string functionName, object args) {
			var profile = JsonSerializer.Serialize(new { FunctionName = functionName, Args = args });
			return JsonDocument.Parse(new GoldFunctions().Exec(profile)).RootElement;
		}

		protected static int ErrorCode(JsonElement result) {
			return result.GetProperty("ErrorCode").GetInt32();
		}

		/// <summary>The fileList of a request that must succeed.</summary>
		protected static List<string> FileList(string functionName, object args) {
			var result = Exec(functionName, args);
			Assert.Equal(0, ErrorCode(result));
			var resultJson = JsonDocument.Parse(result.GetProperty("ResultJson").GetString()!).RootElement;
			return resultJson.GetProperty("fileList").EnumerateArray().Select(x => x.GetString()!).Order().ToList();
		}
	}
}
