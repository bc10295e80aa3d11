/*
 * Serves one JSON request per loopback TCP connection, one connection at a time, until
 * IsParentRunning returns false. Each request is read until it forms a whole JSON value and handed
 * to Functions.Exec, and the reply is written before the connection is closed. Read and write
 * errors are swallowed. Polling Pending with a 50 ms sleep sets how quickly new connections and
 * the stop check are noticed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace RALSARO.GOLD
{
    /// <summary>
    /// サーバー機能を持ったクラス
    /// </summary>

    public class GoldServer : Common.Server {
        TcpListener? listener;
        public void Run(RALSARO.Common.Functions function) {
            listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, LibPort);
            listener.Start();

            // 終了フラグ
            while (IsParentRunning()) {
                if (listener.Pending()) {
                    var client = listener.AcceptTcpClient();
                    var stream = client.GetStream();

                    try {
                        List<byte> byteList = new List<byte>();
                        var buff = new byte[50];
                        int byteSize = 0;
                        // Stops when the peer closes (Read returns 0), or when nothing more is
                        // buffered and the bytes hold a whole JSON value, so a request split
                        // across packets keeps looping.
                        do {
                            if (stream.CanRead) {
                                byteSize = stream.Read(buff, 0, buff.Length);
                                byteList.InsertRange(byteList.Count, buff[..byteSize]);
                            }
                        } while (byteSize > 0 && (stream.DataAvailable || !IsWholeJson(byteList)));
                        var jsonRequest = System.Text.Encoding.UTF8.GetString(byteList.ToArray(), 0, byteList.Count);
                        jsonRequest = jsonRequest.TrimEnd('\0');
                        var jsonResponse = function.Exec(jsonRequest);
                        var sendBuf = System.Text.Encoding.UTF8.GetBytes(jsonResponse);
                        stream.Write(sendBuf, 0, sendBuf.Length);
                    }
                    catch (Exception) {
                    }
                    finally {
                        stream.Close();
                        client.Close();
                    }
                }
                
                // 待機 (待機しない場合、サーバー処理が待機状態になる・待機しすぎるとストレスになるので pending では 50 ms)
                System.Threading.Thread.Sleep(50);
            }

        }

        /// <summary>
        /// 受信したバイト列が JSON の値として完結しているか (JSON でないものは完結として扱い、そのまま処理する)
        /// </summary>
        static bool IsWholeJson(List<byte> bytes) {
            // With isFinalBlock false, '{"a":1' gives false because the value is unfinished, and
            // '{"a":1}' gives true; an empty buffer gives false.
            var reader = new Utf8JsonReader(bytes.ToArray(), false, default);
            try {
                return reader.Read() && reader.TrySkip();
            }
            catch (JsonException) {
                return true;
            }
        }
    }
}
