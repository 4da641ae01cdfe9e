/*
 * Holds the state of one asynchronous HTTP call made for ZaltavioAPIClient: the request, the
 * completion callback, the call address, the process id and the bytes received so far. The first
 * constructor starts with an empty SaveStream and an 8192-byte ReadBuf to read into. The second is
 * built from a response string already in hand and preloads its UTF-8 bytes into SaveStream.
 * Response decodes SaveStream as UTF-8 on first read and caches the text.
 */
using System.IO;
using System.Net;
using System.Text;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるAPIへの非同期HTTPリクエストの状態を表すクラスです。
    /// 受信したデータを貯め、完了時のコールバックに渡されます。
    /// </summary>
    internal class HttpRequestState
    {
        /// <summary>読み込みバッファのサイズ</summary>
        private const int BufferSize = 8192;

        /// <summary>
        /// Cached text: null until Response is first read, unless the second constructor was given
        /// a string.
        /// </summary>
        private string response;

        /// <summary>
        /// 送信したリクエストを指定して、応答を受信するための状態を作ります。
        /// </summary>
        /// <param name="request">送信したリクエスト</param>
        /// <param name="callback">完了時に呼ぶコールバック</param>
        /// <param name="address">呼び出しアドレス</param>
        /// <param name="processId">プロセスID</param>
        internal HttpRequestState(HttpWebRequest request, ZaltavioAPIClient.ICallEvent callback, string address, int processId)
        {
            this.Request = request;
            this.Callback = callback;
            this.InvokeAddress = address;
            this.InvokeProcessId = processId;
            this.ReadBuf = new byte[BufferSize];
            this.SaveStream = new MemoryStream();
        }

        /// <summary>
        /// 受信済みの応答文字列を指定して状態を作ります。
        /// </summary>
        /// <param name="callback">完了時に呼ぶコールバック</param>
        /// <param name="address">呼び出しアドレス</param>
        /// <param name="response">応答文字列</param>
        /// <param name="processId">プロセスID</param>
        internal HttpRequestState(ZaltavioAPIClient.ICallEvent callback, string address, string response, int processId)
        {
            this.Callback = callback;
            this.InvokeAddress = address;
            this.response = response;
            this.InvokeProcessId = processId;
            this.ReadBuf = new byte[BufferSize];
            // A null response gives an empty stream, so Response later returns an empty string
            // rather than null.
            this.SaveStream = new MemoryStream(Encoding.UTF8.GetBytes(response ?? ""));
        }

        /// <summary>送信したリクエスト</summary>
        internal HttpWebRequest Request { get; private set; }

        /// <summary>完了時に呼ぶコールバック</summary>
        internal ZaltavioAPIClient.ICallEvent Callback { get; private set; }

        /// <summary>HTTPレスポンス</summary>
        internal HttpWebResponse WebResponse { get; set; }

        /// <summary>レスポンスのストリーム</summary>
        internal Stream OriginalStream { get; set; }

        /// <summary>読み込みバッファ</summary>
        internal byte[] ReadBuf { get; private set; }

        /// <summary>受信したデータ</summary>
        internal MemoryStream SaveStream { get; private set; }

        /// <summary>呼び出しアドレス</summary>
        internal string InvokeAddress { get; private set; }

        /// <summary>プロセスID</summary>
        internal int InvokeProcessId { get; private set; }

        /// <summary>
        /// 応答文字列（UTF-8）。受信したデータから作ります。
        /// </summary>
        internal string Response
        {
            get
            {
                // Decoded once; bytes written to SaveStream after the first read are not
                // reflected, so read Response only after all data has arrived.
                if (this.response == null)
                {
                    this.response = Encoding.UTF8.GetString(this.SaveStream.ToArray());
                }
                return this.response;
            }
        }
    }
}
