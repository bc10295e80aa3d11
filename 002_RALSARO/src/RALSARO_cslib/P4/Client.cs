/*
 * Wraps a Perforce connection for syncing a depot file or directory into a named workspace and
 * copying the synced files into one folder. Connect creates the connection and reports failure as
 * false instead of throwing. SyncFiles classifies the path with GetPathType, reconnects with the
 * workspace as client, and forces the sync. CopyToDirectory runs SyncFiles and copies each result.
 */
using Perforce.P4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALSARO_cslib.P4
{
	public class Client {
		public enum PathType {
			File = 0, 
			Directory = 1,
			NotExists = -1
		}

		private Connection _connection;
		private string Uri { get; set; }
		private string UserName { get; set; }
		private string Password { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="uri">Perforceサーバーのアドレス</param>
		/// <param name="userName">ユーザー名</param>
		/// <param name="password">パスワード</param>
		public Client(string uri, string userName, string password) {
			Uri = uri;
			UserName = userName;
			Password = password;
		}

		~Client() {
			Disconnect();
		}
		/// <summary>
		/// Perforceサーバーに接続
		/// </summary>
		/// <returns>接続できたらtrue</returns>
		public bool Connect() {
			// Any exception thrown while connecting yields false rather than an error.
			var server = new Server(new ServerAddress(Uri));
			var repo = new Repository(server, true);
			_connection = repo.Connection;
			_connection.UserName = UserName;
			_connection.Client = new Perforce.P4.Client();
			Options options = new Options();
			options["Password"] = Password;
			try {
				return _connection.Connect(options);
			}
			catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// Perforceサーバーへの接続を切る
		/// </summary>
		public void Disconnect() { 
			if (_connection != null)_connection.Dispose();
		}
		public List<string>? SyncFiles(string workspace,string depotPath, string? revision = null, string? extension = null) {
			// Returns null without a connection, when the path matches nothing, or when the sync
			// gives no result.
			if (_connection == null) return null;
			try {
				
				Options syncOptions = new Options(
				SyncFilesCmdFlags.Force, -1, 0, 0, 0, 0, 0);
				VersionSpec? versionSpec=null;
				FileSpec fileSpec;
				// Any non-empty revision is passed to CreateVersionInstance as given.
				if(!string.IsNullOrEmpty(revision)) versionSpec = VersionSpec.CreateVersionInstance(revision);
				var pathType = GetPathType(depotPath);
				if (pathType != null) {
					switch (pathType) {
						case PathType.File:
							break;
						case PathType.Directory:
							depotPath += "/...";
							break;
						default:
							return null;
					}
				}
				else {
					return null;
				}
				// The extension follows the wildcard directly, e.g. '//depot/sound/...' plus 'wav'
				// gives '//depot/sound/...wav'.
				if (pathType == PathType.Directory && !string.IsNullOrEmpty(extension)) depotPath += extension;
				_connection.Disconnect();
				_connection.Client = new Perforce.P4.Client();
				_connection.Client.Name = workspace;
				// Reconnects with the workspace as client and null options, so the sync writes
				// into that workspace.
				_connection.Connect(null);
				// 指定したバージョンの wav ファイルをワークスペースと同期する (正常に同期された場合、同期された wav ファイルの一覧が得られる)
				fileSpec = new FileSpec(new DepotPath(depotPath), versionSpec);
				var syncResult = _connection.Client.SyncFiles(syncOptions, fileSpec);


				if(syncResult == null) return null;
				return syncResult.Select(x => x.LocalPath.ToString()).ToList();
			}
			catch(Exception) {
				throw;
			}
		}
		/// <summary>
		/// Copies flat: each file goes to folderPath under its bare name and File.Copy overwrites,
		/// so 'a/x.wav' and 'b/x.wav' leave only the x.wav copied last. folderPath must already
		/// exist.
		/// </summary>
		public void CopyToDirectory(string folderPath, string workspace, string depotPath, string? revision = null, string extension = "wav") {
			if (_connection == null || _connection.Status != ConnectionStatus.Online) {
				return;
			}
			var wavePathList = SyncFiles(workspace, depotPath, revision, extension);
			if (wavePathList != null){ 
				foreach (var wavePath in wavePathList) {
					var fileName = Path.GetFileName(wavePath);
					System.IO.File.Copy(wavePath, Path.Combine(folderPath, fileName), true);
				}
			}

		}

		/// <summary>
		/// 指定したデポパスがファイルかディレクトリを示しているか取得する
		/// </summary>
		/// <param name="depotPath">デポパス</param>
		/// <returns>ファイルの場合は`File`、ディレクトリにマッチした場合は`Directory`、どちらにもマッチしなかった場合`NotExists`を返す</returns>
		public PathType? GetPathType(string depotPath) {
			P4CommandResult result;
			if (_connection == null) return null;
			// An exact file match is checked first and wins over a directory below the same path.
			result = _connection.CreateCommand("files", true, depotPath).Run();
			if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) return PathType.File;
			result = _connection.CreateCommand("files", true, depotPath+"/...").Run();
			if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) return PathType.Directory;
			return PathType.NotExists;
		}

	}
}
