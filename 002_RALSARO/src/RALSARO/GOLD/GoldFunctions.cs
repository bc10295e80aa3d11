/*
 * Dispatches one JSON request to a Perforce operation on CppIF and returns a serialized Result.
 * The request names the function and carries string arguments. Any thrown error becomes ErrorCode
 * and ErrorMessage in the reply instead of escaping to the server loop.
 */
using RALSARO.P4;
using System;
using System.Text.Json;
using static RALSARO.Common.Functions;

namespace RALSARO.GOLD { 
	/// <summary>
	/// サーバー経由で実行することが可能な処理をまとめたクラス
	/// </summary>
	public class GoldFunctions : RALSARO.Common.Functions {
		public override string Exec(string funcProfileJson) {
			RALSARO.Common.Result result = new();
			try {
				FunctionProfile? funcProfile = JsonSerializer.Deserialize<FunctionProfile>(funcProfileJson);
				switch(funcProfile?.FunctionName) {
					case "P4_Connect":
						result.ResultJson = CppIF.P4_Connect(funcProfile.Args);
						break;
					case "P4_Disconnect":
						CppIF.P4_Disconnect(funcProfile.Args);
						break;
					case "P4_SyncFiles":
						result.ResultJson = CppIF.P4_SyncFiles(funcProfile.Args);
						break;
					case "P4_ExportToDirectory":
						result.ResultJson = CppIF.P4_ExportToDirectory(funcProfile.Args);
						break;
					case "P4_ExportAudioToProject":
						result.ResultJson = CppIF.P4_ExportAudioToProject(funcProfile.Args);
						break;
					// Unknown names and a request that deserializes to null both land here and are
					// reported with the unknown error code.
					default:
						throw new Exception();
				}
			}
			catch (CsCommon.CommonExeption ex) {
				result.ErrorCode = ex.ErrorCode;
				result.ErrorMessage = ex.Message;
			}
			catch (Exception ex) {
				result.ErrorCode = (int)RALSARO.Common.ErrorCode.UnkownError;
				result.ErrorMessage = ex.Message;
			}
			return JsonSerializer.Serialize(result);
		}
	}
}
