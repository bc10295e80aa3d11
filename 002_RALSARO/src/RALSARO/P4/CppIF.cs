/*
 * Exposes the Perforce client to the request dispatcher as static methods that take string
 * arguments and return JSON text. One static Client is shared by all requests. P4_Connect creates
 * it, and the other calls use it, throwing P4NotConnected if no connect has happened. Missing
 * arguments fall back to defaults, and each file operation answers {"fileList":[...]}, with an
 * empty array when the client returned null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RALSARO.P4
{
    public class CppIF
    {
        /// <summary>
        /// Shared by every request in the process; each P4_Connect replaces it with a new instance.
        /// </summary>
        static Client? p4Client;
        public static string P4_Connect(Dictionary<string, string> args)
        {
            string uri = args.GetValueOrDefault("uri") ?? "";
            string userName = args.GetValueOrDefault("userName") ?? "";
            string password = args.GetValueOrDefault("password") ?? "";
            p4Client = new Client(uri, userName, password);
            bool isConnected = p4Client.Connect();
            // The reply is {"isConnected":true} or false, taken from Connect's result.
            return new JsonObject { ["isConnected"] = isConnected }.ToString();
        }
        public static void P4_Disconnect(Dictionary<string, string> args)
        {
            p4Client?.Dispose();
        }
        public static string P4_SyncFiles(Dictionary<string, string> args)
        {
            string workspace = args.GetValueOrDefault("workspace") ?? "";
            string depotPath = args.GetValueOrDefault("depotPath") ?? "";
            // An absent revision becomes an empty string, which Client.SyncFiles treats as no
            // revision, so head is synced; an absent extension adds no filter.
            string revision = args.GetValueOrDefault("revision") ?? "";
            string extension = args.GetValueOrDefault("extension") ?? "";
            if (p4Client == null) throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
            var workSpacePathList =  p4Client.SyncFiles(workspace, depotPath, revision, extension);
            var ret = new JsonObject();
            var fileListObj = new JsonArray();
            if (workSpacePathList != null) {
                workSpacePathList.ForEach(x => fileListObj.Add(x));
            }
            ret["fileList"] = fileListObj;
            return ret.ToString();

        }
        public static string P4_ExportToDirectory(Dictionary<string, string> args) {
			string workspace = args.GetValueOrDefault("workspace") ?? "";
            string toDir = args.GetValueOrDefault("toDir") ?? "";
            string depotPath = args.GetValueOrDefault("depotPath") ?? "";
            // int.Parse and bool.Parse throw FormatException on malformed text, which Exec reports
            // with the unknown error code. Absent keys use mode 0 (Overwrite) and revision -1
            // (head).
            int fileWriteMode = int.Parse(args.GetValueOrDefault("fileWriteMode") ?? "0");
            int revision = int.Parse(args.GetValueOrDefault("revision") ?? "-1");
            // exclusionList arrives as JSON array text inside the string argument, e.g.
            // '["a.tmp","b.tmp"]'; a JSON null yields an empty list.
            string exclusionListStr = args.GetValueOrDefault("exclusionList") ?? "";
			List<string> exclusionList;
			if (!string.IsNullOrEmpty(exclusionListStr)) {
				exclusionList = JsonSerializer.Deserialize<List<string>>(exclusionListStr) ?? new List<string>();
			}else {
				exclusionList = new List<string>();
			}
			bool isRegex = bool.Parse(args.GetValueOrDefault("isRegex") ?? "false");
			// Parsing above runs first, so malformed arguments are reported before a missing
			// connection.
			if (p4Client == null) throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
			var fileList = p4Client.ExportToDirectory(workspace, toDir, depotPath, fileWriteMode, revision, exclusionList, isRegex);
			var ret = new JsonObject();
			var fileListObj = new JsonArray();
			if (fileList != null) {
				fileList.ForEach(x => fileListObj.Add(x));
			}
			ret["fileList"] = fileListObj;
			var options = new JsonSerializerOptions { WriteIndented = false };
			return JsonSerializer.Serialize(ret, options);
		}

        /// <summary>
        /// 指定されたデポパスのファイル(wav)を、ユーザーのworkspaceと同期する
        /// </summary>
        /// <param name="args"> 
        /// workspace	: Perforceのワークスペース名（各ユーザー固有）
        /// depotPath	: Perforce内に指定されたディレクトリのパス
        /// toDir       : 出力ディレクトリのパス
        /// revision	: 指定されたリビジョン
        /// extension	: 拡張子が指定されていれば、取り出すファイルの拡張子を指定する
        /// toProjectDir: プロジェクトパスの直下に置くか
        /// projectPath : プロジェクトパス</param>
        /// <returns>
        /// 出力した音声ファイルのパスの一覧を`fileList`に入れたJSONを返す
        /// </returns>

        public static string P4_ExportAudioToProject(Dictionary<string, string> args) {
            string workspace = args.GetValueOrDefault("workspace") ?? "";
            string depotPath = args.GetValueOrDefault("depotPath") ?? "";
            string toDir = args.GetValueOrDefault("toDir") ?? "";
            int revision = int.Parse(args.GetValueOrDefault("revision") ?? "-1");
            // Defaults to 'wav' only when the key is absent; an empty value turns off the
            // extension filter in ExportAudioToProject.
            string extension = args.GetValueOrDefault("extension") ?? "wav";
            // Defaults to false here, so without the key toDir is used as given, and a relative
            // path resolves against the process working directory.
            bool toProjectDir = bool.Parse(args.GetValueOrDefault("toProjectDir") ?? "false");
            string projectPath = args.GetValueOrDefault("projectPath") ?? "";
            if (p4Client == null) throw new CsCommon.CommonExeption(Common.ErrorCode.P4NotConnected);
            var fileList = p4Client.ExportAudioToProject(workspace, depotPath,toDir,revision, extension, toProjectDir,projectPath);
            var ret = new JsonObject();
            var fileListObj = new JsonArray();
            if (fileList != null) {
                fileList.ForEach(x => fileListObj.Add(x));
            }
            ret["fileList"] = fileListObj;
            var options = new JsonSerializerOptions { WriteIndented = false }; // 改行を消したいので
            return JsonSerializer.Serialize(ret, options); 
        }
    }
}
