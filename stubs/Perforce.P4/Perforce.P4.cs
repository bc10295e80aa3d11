// Stand-in for Perforce's .NET client library (namespace Perforce.P4) and for a Perforce server,
// neither of which can be had here. It holds only the members that the two P4/Client.cs files call.
// The server address names a folder on this machine, the stand-in server:
//   revision N of //depot/se/a.wav is the file <folder>/depot/se/a.wav#N;
//   workspace W is the one-line text file <folder>/clients/W, which names W's root folder.
// In depot paths "..." matches any characters, '/' included, and "*" any but '/'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Perforce.P4 {
	public enum ConnectionStatus { Offline, Online }

	public enum SyncFilesCmdFlags { None = 0, Force = 1 }

	public class ServerAddress {
		public string Uri { get; }
		public ServerAddress(string uri) { Uri = uri; }
	}

	public class Server {
		public ServerAddress Address { get; }
		public Server(ServerAddress address) { Address = address; }
	}

	public class Repository {
		public Connection Connection { get; }
		public Repository(Server server, bool withConnection) { Connection = new Connection(server); }
	}

	public class Options : Dictionary<string, string> {
		public Options() { }
		/// <summary>Every sync of the stand-in is a forced one, so the flags and limits change nothing.</summary>
		public Options(SyncFilesCmdFlags flags, params int[] limits) { }
	}

	public class Connection : IDisposable {
		private Client client = new Client();
		internal string Root { get; }
		public string UserName { get; set; } = "";
		public ConnectionStatus Status { get; private set; } = ConnectionStatus.Offline;
		public Client Client {
			get => client;
			set { client = value; client.Connection = this; }
		}

		internal Connection(Server server) {
			Root = server.Address.Uri;
			client.Connection = this;
		}

		public bool Connect(Options? options) {
			if (!Directory.Exists(Root)) throw new DirectoryNotFoundException($"Perforce server '{Root}' not found");
			Status = ConnectionStatus.Online;
			return true;
		}

		public void Disconnect() { Status = ConnectionStatus.Offline; }

		public void Dispose() { Disconnect(); }

		/// <summary>The stand-in server keeps no passwords.</summary>
		public void Login(string password, Options? options, string userName) { CheckOnline(); }

		public P4Command CreateCommand(string command, bool tagged, params string[] args) {
			return new P4Command(this, command, args);
		}

		internal void CheckOnline() {
			if (Status != ConnectionStatus.Online) throw new InvalidOperationException("Not connected to the Perforce server");
		}

		/// <summary>Every revision of every depot file whose path matches the pattern.</summary>
		internal IEnumerable<(string depotPath, int rev, string file)> Revisions(string pattern) {
			var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\.\.\.", ".*").Replace(@"\*", "[^/]*") + "$");
			foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories)) {
				var match = Regex.Match(file, @"#(\d+)$");
				if (!match.Success) continue;
				var depotPath = "//" + Path.GetRelativePath(Root, file[..match.Index]).Replace(Path.DirectorySeparatorChar, '/');
				if (regex.IsMatch(depotPath)) yield return (depotPath, int.Parse(match.Groups[1].Value), file);
			}
		}
	}

	public class P4Command {
		private readonly Connection connection;
		private readonly string command;
		private readonly string[] args;

		internal P4Command(Connection connection, string command, string[] args) {
			this.connection = connection;
			this.command = command;
			this.args = args;
		}

		/// <summary>"files": one record per matching depot file, with its newest revision.</summary>
		public P4CommandResult Run() {
			connection.CheckOnline();
			if (command != "files") throw new NotSupportedException($"The stand-in server has no command '{command}'");
			var result = new P4CommandResult();
			foreach (var file in args.SelectMany(connection.Revisions).GroupBy(r => r.depotPath).OrderBy(g => g.Key)) {
				result.TaggedOutput.Add(new Dictionary<string, string> { ["depotFile"] = file.Key, ["rev"] = file.Max(r => r.rev).ToString() });
			}
			return result;
		}
	}

	public class P4CommandResult {
		public List<Dictionary<string, string>> TaggedOutput { get; } = new List<Dictionary<string, string>>();
	}

	public class Client {
		public string Name { get; set; } = "";
		internal Connection? Connection { get; set; }

		/// <summary>
		/// Copies the newest revision, not above the spec's, of each matching depot file to
		/// &lt;workspace root&gt;/&lt;depot path without the leading //&gt;.
		/// </summary>
		public IList<FileSpec> SyncFiles(Options options, params FileSpec[] files) {
			if (Connection == null) throw new InvalidOperationException("Not connected to the Perforce server");
			Connection.CheckOnline();
			var clientFile = Path.Combine(Connection.Root, "clients", Name);
			if (!File.Exists(clientFile)) throw new InvalidOperationException($"Workspace '{Name}' does not exist");
			var root = File.ReadAllText(clientFile).Trim();
			var synced = new List<FileSpec>();
			foreach (var spec in files) {
				var maxRev = spec.Version?.Revision ?? int.MaxValue;
				foreach (var revisions in Connection.Revisions(spec.DepotPath.ToString()).Where(r => r.rev <= maxRev).GroupBy(r => r.depotPath)) {
					var newest = revisions.MaxBy(r => r.rev);
					var localPath = Path.Combine(root, newest.depotPath[2..].Replace('/', Path.DirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
					File.Copy(newest.file, localPath, true);
					synced.Add(new FileSpec(new DepotPath(newest.depotPath), null) { ClientPath = new ClientPath(localPath), LocalPath = new LocalPath(localPath) });
				}
			}
			return synced;
		}
	}

	public class VersionSpec {
		public int Revision { get; }
		private VersionSpec(int revision) { Revision = revision; }
		public static VersionSpec CreateVersionInstance(string revision) { return new VersionSpec(int.Parse(revision)); }
	}

	public class FileSpec {
		public DepotPath DepotPath { get; }
		public VersionSpec? Version { get; }
		public ClientPath ClientPath { get; init; }
		public LocalPath LocalPath { get; init; }

		public FileSpec(DepotPath depotPath, VersionSpec? version) {
			DepotPath = depotPath;
			Version = version;
			ClientPath = new ClientPath("");
			LocalPath = new LocalPath("");
		}
	}

	public class PathSpec {
		private readonly string path;
		public PathSpec(string path) { this.path = path; }
		public string GetFileName() { return path[(path.LastIndexOfAny(new[] { '/', '\\' }) + 1)..]; }
		public override string ToString() { return path; }
	}

	public class DepotPath : PathSpec { public DepotPath(string path) : base(path) { } }

	public class ClientPath : PathSpec { public ClientPath(string path) : base(path) { } }

	public class LocalPath : PathSpec { public LocalPath(string path) : base(path) { } }
}
