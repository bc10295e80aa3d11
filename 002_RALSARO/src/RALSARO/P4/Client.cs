/*
 * Wraps a Perforce connection for syncing depot files into a named workspace and copying them to
 * an output folder. Connect must run first: it creates the connection and the password options
 * that later calls reuse for Login and for reconnecting. Each operation classifies the depot path
 * with 'p4 files', reconnects with the workspace as client so the forced sync lands there, and
 * works from the synced paths. ExportAudioToProject picks a folder name and an extension filter,
 * then delegates to ExportToDirectory.
 */
using Perforce.P4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALSARO.P4 {
	/// <summary>
	/// Perforceクライアント操作用のクラス
	/// </summary>
	public class Client:IDisposable {
		public enum PathType {
			File = 0,		// ファイルへのパス
			Directory = 1,	// ディレクトリへのパス
			NotExists = -1	// 存在しない
		}

		private Connection _connection;
		private string Uri { get; set; }
		private string UserName { get; set; }
		private string Password { get; set; }
		/// <summary>
		/// Built by Connect and reused by every Login and reconnect; null before Connect.
		/// </summary>
		private Options? options;
		/// <summary>
		/// Callers pass the mode as an int, and only Overwrite is tested, so Numbering, Append or
		/// any other value takes the numbering branch.
		/// </summary>
		enum FileWriteMode {
			Overwrite,
			Numbering,
			Append
		}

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
			Dispose();
		}

		/// <summary>
		/// Perforceサーバーとの接続を破棄
		/// </summary>
		public void Dispose() {
			Disconnect();
		}
		/// <summary>
		/// Perforceサーバーに接続
		/// </summary>
		/// <returns>接続できたらtrue</returns>
		public bool Connect() {
			// The connection starts with an empty client; the sync methods later reconnect with a
			// workspace name.
			var server = new Perforce.P4.Server(new ServerAddress(Uri));
			var repo = new Repository(server, true);
			_connection = repo.Connection;
			_connection.UserName = UserName;
			_connection.Client = new Perforce.P4.Client();
			options = new Options();
			options["Password"] = Password;                     
			try {
				return _connection.Connect(options);
			}
			catch (Exception ex) {
				// Exec turns this into the reply's error code and message.
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4CommandFailed, ex.Message);
			}
		}
		/// <summary>
		/// Perforceサーバーへの接続を切る
		/// </summary>
		public void Disconnect() { 
			if (_connection != null) _connection.Dispose();
		}
		public List<string>? SyncFiles(string workspace,string depotPath, string? revision = null, string? extension = null) {
			if (_connection == null || _connection.Status != ConnectionStatus.Online) {
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
			}
			// Turns '//depot/sound/' into '//depot/sound', so the '/...' and extension appends
			// below stay well formed.
			depotPath = depotPath.TrimEnd('/');
			_connection.Login(Password, options, UserName);
			var syncOptions = new Options(SyncFilesCmdFlags.Force, -1, 0, 0, 0, 0, 0);
			VersionSpec? versionSpec = null;
			FileSpec fileSpec;
			// Only a positive revision pins the sync. Null, empty, zero or negative means head,
			// and non-numeric text throws FormatException.
			if (!string.IsNullOrEmpty(revision) && int.Parse(revision) > 0) versionSpec = VersionSpec.CreateVersionInstance(revision);
			// No connection (null) and NotExists both return null before anything is synced.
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
			// With 'wav', '//depot/sound/...' becomes '//depot/sound/...wav', which matches files
			// whose names end in wav.
			if (pathType == PathType.Directory && !string.IsNullOrEmpty(extension)) depotPath += extension;
			// The sync writes into the connection's current client, so the connection is reopened
			// with the workspace set.
			_connection.Disconnect();
			_connection.Client = new Perforce.P4.Client();
			_connection.Client.Name = workspace;
			_connection.Connect(options);

			// 指定したバージョンの wav ファイルをワークスペースと同期する (正常に同期された場合、同期された wav ファイルの一覧が得られる)
			fileSpec = new FileSpec(new DepotPath(depotPath), versionSpec);
			try {
				var syncResult = _connection.Client.SyncFiles(syncOptions, fileSpec);
				if(syncResult == null) return null;
				return syncResult.Select(x => x.LocalPath.ToString()).ToList();
			}
			catch (Exception ex) {
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4CommandFailed, ex.Message);
			}
		}
		/// <summary>
		/// Each exclusionList entry is compared, exactly or as a regex, with both the full depot
		/// path and the file name of each synced file; a match on either skips that file.
		/// </summary>
		public List<string>? ExportToDirectory(string workspace, string toDir,string depotPath, int fileWriteMode = (int)FileWriteMode.Overwrite, int revision = -1, List<string>? exclusionList = null , bool isRegex = false) {
			if (_connection == null || _connection.Status != ConnectionStatus.Online) {
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
			}
			exclusionList ??= new List<string>();
			depotPath = depotPath.TrimEnd('/');
			_connection.Login(Password, options, UserName);
			VersionSpec? versionSpec = null;
			FileSpec fileSpec;

			if (revision > 0) versionSpec = VersionSpec.CreateVersionInstance(revision.ToString());
			var pathType = GetPathType(depotPath);
			if (pathType != null) {
				switch (pathType) {
					case PathType.File:
						break;
					case PathType.Directory:
						// Keeps only the last segment: '//depot/sound/voice' with toDir 'out'
						// gives 'out/voice'.
						toDir = Path.Combine(toDir, System.Text.RegularExpressions.Regex.Replace(depotPath, @"/.*/(?<parentName>[^/]+)/*", "${parentName}"));
						// Overwrite deletes and recreates the folder; other modes get a
						// destination from NumberingNewFile.
						if (fileWriteMode == (int)FileWriteMode.Overwrite) {
							if (Path.Exists(toDir)) { Directory.Delete(toDir, true); }
							Directory.CreateDirectory(toDir);
						}
						else {
							toDir = Common.Utility.NumberingNewFile(toDir);
							Directory.CreateDirectory(toDir);
						}
						depotPath += "/...";
						break;
					default:
						return null;
				}
			}
			else{
				return null;
			}
			_connection.Disconnect();
			_connection.Client = new Perforce.P4.Client();
			_connection.Client.Name = workspace;
			_connection.Connect(options);

			// 指定したバージョンの wav ファイルをワークスペースと同期する (正常に同期された場合、同期された wav ファイルの一覧が得られる)
			fileSpec = new FileSpec(new DepotPath(depotPath), versionSpec);
			var syncOptions = new Options(SyncFilesCmdFlags.Force, -1, 0, 0, 0, 0, 0);
			IList<FileSpec>? syncResult;
			try {
				syncResult = _connection.Client.SyncFiles(syncOptions, fileSpec);
			}
			catch (Exception ex) {
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4CommandFailed, ex.Message);
			}
			if (syncResult == null) return null;
			var fileList = new List<string>();
			foreach (var s in syncResult) {
				// exclusionList で指定された文字列が含まれているものはスキップ
				if (MatchInList(s.DepotPath.ToString(), exclusionList, isRegex)){ continue; }
				if (MatchInList(s.DepotPath.GetFileName(), exclusionList, isRegex)) { continue; }
				string toPath;
				if (pathType == PathType.Directory) {
					// The regex cuts '//depot/sound/voice/...' to '//depot/sound/voice', so
					// '//depot/sound/voice/a/b.wav' yields 'a/b.wav' and lands at
					// 'out/voice/a/b.wav'.
					string relativePath = s.DepotPath.ToString().Substring(System.Text.RegularExpressions.Regex.Replace(depotPath, @"(?<parent>.+)/.*", "${parent}").Length + 1);
					relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
					toPath = Path.Combine(toDir, relativePath);
				}
				else {
					// A single file goes straight into toDir under its file name.
					string relativePath = s.ClientPath.GetFileName();
					toPath = Path.Combine(toDir, relativePath);
				}
				// 必要に応じて、ディレクトリを作成
				if (!Directory.Exists(Path.GetDirectoryName(toPath))) Directory.CreateDirectory(Path.GetDirectoryName(toPath)!);

				// 指定されたディレクトリにファイルをコピー
				System.IO.File.Copy(s.ClientPath.ToString(), toPath, true);
				fileList.Add(toPath);

			}

			// ユーザーによる読み取り専用属性なし
			foreach (var filePath in Directory.GetFiles(toDir, "*", SearchOption.AllDirectories)) {
				// Clears read-only on every file under toDir, including files left there by
				// earlier exports.
				FileInfo fileInfo = new FileInfo(filePath);
				if (fileInfo.IsReadOnly) { fileInfo.IsReadOnly = false; }
			}

			// フォルダ属性から読み取り専用属性を削除
			foreach (var dirPath in Directory.GetDirectories(toDir, "*", SearchOption.AllDirectories)) {
				DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
				if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					dirInfo.Attributes &= ~FileAttributes.ReadOnly;  // 読み取り専用属性を解除
				}
			}
			return fileList;
		}

		/// <summary>
		/// Stops at the first matching pattern, and an empty list matches nothing. Regex mode
		/// searches anywhere in the string, so an unanchored 'tmp' excludes every path containing
		/// it.
		/// </summary>
		private bool MatchInList(string str, List<string> patternList, bool isRegex) {
			foreach (var pattern in patternList) { 
				if (isRegex) {
					if (!System.Text.RegularExpressions.Regex.IsMatch(str, pattern)) continue;
					return true;
				}
				else {
					if (str == pattern) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定したデポパスがファイルかディレクトリを示しているか取得する
		/// </summary>
		/// <param name="depotPath">デポパス</param>
		/// <returns>ファイルの場合は`File`、ディレクトリにマッチした場合は`Directory`、どちらにもマッチしなかった場合`NotExists`を返す</returns>
		public PathType? GetPathType(string depotPath) {
			if (_connection == null) return null;
			depotPath = depotPath.TrimEnd('/');
			_connection.Login(Password, options, UserName);
			// The exact path is tried first, so a file wins over a directory of the same name; the
			// '/...' query then finds any file below the path.
			P4CommandResult result = _connection.CreateCommand("files", true, depotPath).Run();
			if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) return PathType.File;
			result = _connection.CreateCommand("files", true, depotPath+"/...").Run();
			if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) return PathType.Directory;
			return PathType.NotExists;
		}

		/// <summary>
		/// 指定されたパスの音声データ(wav)を、プロジェクトのディレクトリへ出力する
		/// </summary>
		/// <param name="workspace">Perforceのワークスペース名（各ユーザー固有）</param>
		/// <param name="depotPath">Perforce内に指定されたディレクトリのパス</param>
		/// <param name="toDir">出力ディレクトリのパス</param>
		/// <param name="extension">出力する音声データファイルの拡張子</param>
		/// <param name="revision">指定されたリビジョン</param>
		/// <param name="toProjectDir">プロジェクトパスの直下に置くか</param>
		/// <param name="projectPath">プロジェクトパス</param>
		/// <returns>出力した音声ファイルのパスの一覧を返す。<br />パスが存在しない場合は`null`</returns>
		public List<string>? ExportAudioToProject(string workspace, string depotPath, string toDir = "",int revision = -1, string extension = "wav", bool toProjectDir = true,string projectPath = "") {
			if (_connection == null || _connection.Status != ConnectionStatus.Online) {
				throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
			}
			depotPath = depotPath.TrimEnd('/');
			_connection.Login(Password, options, UserName);
			// syncRevision keeps the caller's value for the sync; revision may change below, but
			// only to name the folder.
			var syncRevision = revision; // 指定がなければ各ファイルの最新リビジョンを同期する
			// An unset revision becomes the highest per-file 'rev' under the path, e.g. revs 3 and
			// 7 give 'Perforce_rev_7'. With no match it stays as passed, e.g. 'Perforce_rev_-1'.
			if (revision <= 0) {
				P4CommandResult result = _connection.CreateCommand("files", true, depotPath).Run();
				if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) {
					foreach (KeyValuePair<string, string> rec in result.TaggedOutput[0]) {
						if (rec.Key == "rev") revision = int.Parse(rec.Value);
					}
				}
				result = _connection.CreateCommand("files", true, depotPath + "/...").Run();
				if (result.TaggedOutput != null && result.TaggedOutput.Count() > 0) {
					foreach (var v in result.TaggedOutput) {
						foreach(KeyValuePair<string,string> rec in v) {
							if (rec.Key == "rev") if (revision < int.Parse(rec.Value)) revision = int.Parse(rec.Value);
						}
					}
				}
			}
			if (toDir == "") toDir = $"Perforce_rev_{revision}"; //指定がなかったら、リビジョン名で置く
			// Path.Combine returns toDir itself when toDir is rooted, ignoring projectPath.
			if (toProjectDir) toDir = Path.Combine(projectPath, toDir);
			var exclusionList = new List<string>();
			if (!string.IsNullOrEmpty(extension)) {
				// 拡張子が存在する場合、正規表現パターンを生成
				string regexPattern = @"^(?!.*\." + extension + ").*$";
				exclusionList.Add(regexPattern);

			}

			// Overwrite is fixed here, and passing syncRevision means an unset revision syncs each
			// file's head revision.
			return ExportToDirectory(workspace, toDir, depotPath, (int)FileWriteMode.Overwrite, syncRevision, exclusionList, true);
		}

	}
}
