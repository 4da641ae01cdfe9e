/*
 * Wraps a remote web API as an asynchronous client: each public call turns its arguments into a
 * query string, starts an HTTP request and returns a small process number at once, while the reply
 * comes back later through an ICallEvent action object. For GET calls, RespCB and StreamCB read
 * the reply body in chunks on pool threads. The matching ZaltavioEventAction subclass then parses
 * the XML into event arguments and raises the caller's handler, routing it through
 * SynchronizingObject when that object reports InvokeRequired. File uploads skip that path and run
 * a hand-built multipart POST on a dedicated thread. Login must run first: it performs a
 * challenge-response exchange using SHA-512, and SessionEventAction stores the returned session id
 * in session_id, which every later request sends and which IsLoggedIn tests.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるAPIクライアントクラス
    /// </summary>
    public class ZaltavioAPIClient : System.ComponentModel.Component
    {
        private const int readTimeout = 10000; //読み込み待ちタイムアウト（ミリ秒）

        /// <summary>
        /// Given in minutes and applied only to uploads: beginPOST multiplies it by 60000, so the
        /// default 30 becomes 1,800,000 ms. Plain GET requests made through RequestHttp do not set
        /// a timeout from it.
        /// </summary>
        private int timeout = 30;      //通信待ちタイムアウト（分）

        /// <summary>
        /// Endpoint paths such as "partner/api.php" are appended to this value by plain string
        /// concatenation, so it must end with a slash for the URLs to be well formed.
        /// </summary>
        private string url_prefix = "http://zaltavio.example/";

        /// <summary>
        /// Shared counter behind the process numbers returned to callers. Each request start
        /// post-increments it and returns the old value modulo 10000, so ids run 0 to 9999 and then
        /// repeat; the call that sees the counter at 10002 returns 2.
        /// </summary>
        private int procId = 0;    //プロセスIDの代用

        /// <summary>
        /// Each action object is given this value when it is created. Changing SynchronizingObject
        /// therefore affects only requests started afterwards, and null makes handlers run on
        /// whichever thread completes the request.
        /// </summary>
        private ISynchronizeInvoke syncInvoker;

        #region プロパティ

        /// <summary>
        /// Written only by SessionEventAction, whenever a session reply carries a non-empty Id, and
        /// set to null by Logout. Every API call sends it as the "sessionid" parameter.
        /// </summary>
        private string session_id;  //セッションIDキャッシュ

        /// <summary>
        /// SIまるユーザーID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// SIまるパスワード
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// ソート指定
        /// </summary>
        public SortType SortType { get; set; }

        /// <summary>
        /// 降順ソート指定
        /// </summary>
        public bool Descendent { get; set; }

        /// <summary>
        /// SIまるとの通信待ちタイムアウト（分）
        /// </summary>
        public int Timeout
        {
            get { return timeout; }
            // The value is not checked here; beginPOST multiplies it by 60000 and assigns the
            // result to HttpWebRequest.Timeout, which rejects negative values other than -1.
            set { timeout = value; }
        }

        /// <summary>
        /// SIまるに接続済みならTrueを返す
        /// </summary>
        public bool IsLoggedIn
        {
            // True as soon as any non-empty session id is cached. CreateSessionEventArgs stores
            // the Id even when the reply says LoggedIn is false, so this does not prove the server
            // accepted the credentials.
            get { return !string.IsNullOrEmpty(session_id); }
        }

        /// <summary>
        /// Basic-authentication credentials are separate from UserId and Password: they become a
        /// NetworkCredential on every request, including uploads and attachment downloads, while
        /// UserId and Password only feed the Login challenge hash.
        /// </summary>
        private string basicAccount;
        /// <summary>
        /// ベーシック認証IDプロパティ
        /// </summary>
        public string BasicAccount
        {
            get { return basicAccount; }
            set { basicAccount = value; }
        }
        private string basicPassword;
        /// <summary>
        /// ベーシック認証パスワードプロパティ
        /// </summary>
        public string BasicPassword
        {
            get { return basicPassword; }
            set { basicPassword = value; }
        }
        /// <summary>
        /// SIまるURL
        /// </summary>
        public string ZaltavioURL
        {
            get { return url_prefix; }
            // Read at the moment each request URL is built, so a change takes effect for the next
            // call only.
            set { url_prefix = value; }
        }

        /// <summary>
        /// イベントの呼び出し先を制御するオブジェクトを取得または設定します。
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get { return syncInvoker; }
            set { syncInvoker = value; }
        }
        #endregion プロパティ


        #region コールバックインターフェイス
        /// <summary>
        /// 呼び出し先からのコールバックを呼び出すインターフェイスです。
        /// </summary>
        internal interface ICallEvent
        {
            /// <summary>
            /// 指定した非同期状態を使用してコールバックを呼び出します。
            /// </summary>
            /// <param name="state">非同期状態を表す HttpRequestState オブジェクト。</param>
            void CallEvent(HttpRequestState state);
        }

        /// <summary>
        /// SIまるAPIの処理結果を通知するクラスの基底クラスです。
        /// </summary>
        internal abstract class ZaltavioEventAction : ICallEvent
        {
            /// <summary>
            /// Set by every subclass constructor. CallEvent marshals the handler through it only
            /// when it is non-null and InvokeRequired is true; otherwise the handler runs directly
            /// on the thread that finished the request.
            /// </summary>
            protected ISynchronizeInvoke synchronizingObject;

            /// <summary>
            /// 指定した非同期状態を使用してコールバックを呼び出します。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public abstract void CallEvent(HttpRequestState state);
        }
        #endregion コールバックインターフェイス


        #region 共通メソッド

        /// <summary>
        /// HTTPリクエストを送信します。
        /// </summary>
        /// <param name="url">リクエストを送信するURL</param>
        /// <param name="callback">完了時にコールするコールバック</param>
        /// <returns>プロセスID</returns>
        private int RequestHttp(string url, ICallEvent callback)
        {
            // Reserves the number that is handed back to the caller and carried inside the request
            // state, so a handler can match its event to the call that started it.
            var id = procId++ % 10000;

            var webReq = (HttpWebRequest)WebRequest.Create(url);
            // Asks the server for compressed bodies and lets HttpWebRequest inflate them, so the
            // bytes StreamCB copies are already decompressed.
            webReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // A new credential object is built from the current basic-auth fields for each
            // request, so later property changes do not affect requests already in flight.
            var credentials = new NetworkCredential(basicAccount, basicPassword);
            webReq.Credentials = credentials;
            // Returns at once, and the reply arrives later on a thread-pool thread in RespCB. The
            // HttpRequestState bundles the request, the action, the URL and the id, because RespCB
            // and StreamCB are shared methods and get everything from it.
            webReq.BeginGetResponse(new AsyncCallback(RespCB), new HttpRequestState(webReq, callback, url, id));

            return id;
        }

        /// <summary>
        /// レスポンス解析用関数
        /// </summary>
        /// <param name="r">IAsyncResult</param>
        private void RespCB(IAsyncResult r)
        {
            // AsyncState is the HttpRequestState passed to BeginGetResponse in RequestHttp or
            // GetAttachedFile.
            var state = (HttpRequestState)r.AsyncState;

            try
            {
                // HttpWebRequest throws WebException for non-success status codes, and that
                // includes the 304 answer to an If-Modified-Since request, so the catch below has
                // to recover the response object.
                state.WebResponse = state.Request.EndGetResponse(r) as HttpWebResponse;
            }
            catch (WebException e)
            {
                //HTTPステータスが304（変更なし）だと、WebExceptionが発生するので
                state.WebResponse = e.Response as HttpWebResponse;
                // No response object means the request failed before any HTTP status arrived. The
                // action is still called so the caller learns the request ended, and the save
                // stream is closed only after the action has run.
                if (state.WebResponse == null)
                {
                    state.Callback.CallEvent(state);
                    state.SaveStream.Close();
                    return;
                }
                // A 304 can only follow GetAttachedFile's If-Modified-Since header, and it has no
                // body to read, so the action is called straight away with the state as it stands.
                if (state.WebResponse.StatusCode == HttpStatusCode.NotModified)
                {
                    state.Callback.CallEvent(state);
                    return;
                }
            }

            // Every other status, including error codes such as 404 or 500 that ended in the catch
            // block, reaches this point, and its body is read exactly like a success body.
            state.OriginalStream = state.WebResponse.GetResponseStream();
            // Starts the chain of asynchronous reads; StreamCB issues each following read itself,
            // so exactly one read is pending at a time for this request.
            state.OriginalStream.BeginRead(state.ReadBuf, 0, state.ReadBuf.Length, new AsyncCallback(StreamCB), state);
        }

        /// <summary>
        /// ストリーム読み込みコールバック
        /// </summary>
        /// <param name="r"></param>
        private void StreamCB(IAsyncResult r)
        {
            // Each read in the chain gets the same state object back, which holds the buffer and
            // both streams.
            var state = (HttpRequestState)r.AsyncState;
            Stream s = state.OriginalStream;

            int read;
            try
            {
                // EndRead reports how many bytes landed in ReadBuf; zero means the body has been
                // fully consumed.
                read = s.EndRead(r);
            }
            catch (IOException)
            {
                //読み込みエラーが発生した場合はコールバックを呼び、ストリームを閉じて処理を終了させる
                state.Callback.CallEvent(state);
                s.Close();
                state.SaveStream.Close();
                return;
            }

            // Appends each chunk and asks for the next one. If ReadBuf held 4,096 bytes, a
            // 10,000-byte body would need at least three reads that return data, followed by one
            // read that returns zero.
            if (read > 0)
            {
                state.SaveStream.Write(state.ReadBuf, 0, read);
                s.BeginRead(state.ReadBuf, 0, state.ReadBuf.Length, new AsyncCallback(StreamCB), state);
            }
            else
            {
                // The action runs before the streams are closed, so an action such as
                // GetAttachedFileAction can still take the saved bytes out of SaveStream.
                state.Callback.CallEvent(state);
                s.Close();
                state.SaveStream.Close();
            }
        }

        /// <summary>
        /// ファイル付きのHTTP-POSTを別スレッドで送信します。
        /// </summary>
        /// <param name="url">送信先のURL文字列</param>
        /// <param name="timeout">送信待ちタイムアウト（分）</param>
        /// <param name="files">送信ファイル一覧</param>
        /// <param name="callback">完了時にコールするコールバック</param>
        /// <returns>プロセスID</returns>
        private int RequestFileHttp(string url, int timeout, FileList files, ICallEvent callback)
        {
            // Requires non-blank UserId and Password even though the upload itself authenticates
            // only with the basic-auth fields. A null UserId or Password throws
            // NullReferenceException from Trim rather than ZaltavioException.
            if (UserId.Trim().Length == 0 || Password.Trim().Length == 0)
            {
                throw new ZaltavioException("メールアドレスとパスワードが設定されていません。");
            }

            // Shares the same counter as RequestHttp, so upload ids and GET ids come from one
            // sequence.
            var id = procId++ % 10000;

            // Everything the upload needs is copied into the HttpUpload object, so the worker
            // thread never reads the client's fields again.
            var upload = new HttpUpload(url, timeout, files, callback, basicAccount, basicPassword, id);
            var thread = new Thread(new ThreadStart(upload.beginPOST));
            // A dedicated thread is started for each upload, because beginPOST uses the blocking
            // GetRequestStream and GetResponse calls from start to finish.
            thread.Start();

            // Returned before any data is sent; the action runs later on the upload thread.
            return id;
        }


        #region 軽量HTTP-POST
        /// <summary>
        /// HTTP-POSTによるデータ送信（軽量）
        /// </summary>
        private class HttpUpload
        {
            /// <summary>
            /// Snapshot of the arguments taken at construction; procId here is the number already
            /// reserved by RequestFileHttp, not the client's counter.
            /// </summary>
            public string url;
            public int timeout;
            private FileList files;
            private ICallEvent callback;
            private string account;
            private string password;
            private int procId;

            /// <summary>
            /// HTTP-POSTによるデータ送信（軽量）
            /// </summary>
            /// <param name="url">送信先のURL文字列</param>
            /// <param name="timeout">送信待ちタイムアウト（分）</param>
            /// <param name="files">送信ファイル一覧</param>
            /// <param name="callback">送信情報</param>
            /// <param name="basicAccount">ベーシック認証ID</param>
            /// <param name="basicPassword">ベーシック認証パスワード</param>
            /// <param name="procId">プロセスID</param>
            public HttpUpload(string url, int timeout, FileList files, ICallEvent callback, string basicAccount, string basicPassword, int procId)
            {
                this.url = url;
                this.timeout = timeout;
                this.files = files;
                this.callback = callback;
                this.account = basicAccount;
                this.password = basicPassword;
                this.procId = procId;
            }

            /// <summary>
            /// HTTP-POSTによるデータ送信（軽量）
            /// </summary>
            public void beginPOST()
            {
                // Uses the millisecond tick count as text; for a tick value of 12345 each part
                // starts with "--12345" and the body ends with "--12345--".
                string boundary = Environment.TickCount.ToString(); //バウンダリはなんでもOK
                // UTF-8 is used for the part headers, so a non-ASCII file name is sent as UTF-8
                // bytes inside the filename parameter.
                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");

                var req = (HttpWebRequest)WebRequest.Create(url);
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Converts minutes to milliseconds for the blocking calls below; 30 minutes gives
                // 1,800,000 ms.
                req.Timeout = 60000 * timeout;              //POSTレスポンス待機タイムアウト値（分）
                req.Method = "POST";                                                //POST送信を設定
                req.ContentType = "multipart/form-data; boundary=" + boundary;     //MIMEマルチパートを設定

                var credentials = new NetworkCredential(account, password);
                req.Credentials = credentials;

                // The body ends with CRLF, the closing delimiter, then CRLF. Because every file is
                // already followed by its own CRLF, the last file's bytes are followed by two
                // CRLFs before "--boundary--".
                string end = "\r\n--" + boundary + "--\r\n";            //MIMEデータ終端
                int file_count = 0, length = 0;
                long contentLength = 0;
                var endBA = System.Text.Encoding.ASCII.GetBytes("\r\n");
                // First pass: it only measures. ContentLength must equal the exact number of bytes
                // the second pass writes, so the header text built here must stay identical to the
                // text built in the second loop.
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        StringBuilder postData = new StringBuilder();
                        //バウンダリの追加
                        postData.Append("--");
                        postData.Append(boundary);
                        //フォームの追加
                        postData.Append("\r\nContent-Disposition: form-data; name=\"file_");
                        // Field names are numbered in list order, giving file_0, file_1 and so on;
                        // the second pass resets the counter to reproduce the same names.
                        postData.Append(file_count++);
                        postData.Append("\"; filename=\"");
                        postData.Append(Path.GetFileName(file));
                        postData.Append("\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n");
                        // Each file is opened only to read its length. A file that grows or
                        // shrinks between the two passes makes the written body disagree with
                        // ContentLength.
                        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            // Counts the file content plus the two-byte CRLF written after it.
                            contentLength += fs.Length + endBA.Length;
                        }
                        // Counts encoded UTF-8 bytes rather than characters, so multi-byte file
                        // names are measured correctly.
                        contentLength += encode.GetByteCount(postData.ToString());
                    }
                }
                // Here the character count equals the byte count because the closing string is
                // pure ASCII. With boundary "12345" it is 2 + 2 + 5 + 2 + 2 = 13 bytes, and with
                // no files it is the whole body.
                contentLength += end.Length;
                req.ContentLength = contentLength;

                // From here on, exactly contentLength bytes must be written to the stream.
                Stream reqStm = req.GetRequestStream();

                // One 1 KB buffer is reused both for copying file content and for reading the
                // reply.
                byte[] data = new byte[1024];
                
                // Restarts numbering so the second pass produces the same field names that were
                // measured.
                file_count = 0;
                if (files != null)
                {
                    foreach (String filename in files)
                    {
                        StringBuilder postData = new StringBuilder();
                        //バウンダリの追加
                        postData.Append("--");
                        postData.Append(boundary);
                        //フォームの追加
                        postData.Append("\r\nContent-Disposition: form-data; name=\"file_");
                        postData.Append(file_count++);
                        postData.Append("\"; filename=\"");
                        postData.Append(Path.GetFileName(filename));
                        postData.Append("\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n");
                        // Encoded with the same UTF-8 encoder used for GetByteCount, which keeps
                        // the length from the first pass valid.
                        byte[] postDataBA = encode.GetBytes(postData.ToString());
                        reqStm.Write(postDataBA, 0, postDataBA.Length); //MIMEデータに書き込む

                        //ファイルストリーム送信
                        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            // Streams the file in chunks of up to 1024 bytes instead of loading it
                            // whole, so file size does not drive memory use.
                            while ((length = fs.Read(data, 0, 1024)) > 0)
                            {
                                reqStm.Write(data, 0, length);
                            }
                            // The trailing CRLF counted as endBA.Length in the first pass.
                            reqStm.Write(endBA, 0, endBA.Length);
                        }
                    }
                }

                byte[] endData = encode.GetBytes(end);
                reqStm.Write(endData, 0, endData.Length);   //MIMEデータ終了
                // Closing the request stream completes the body before GetResponse waits for the
                // server.
                reqStm.Close();

                // Blocks this upload thread until the reply arrives or req.Timeout expires; a
                // non-success status makes GetResponse throw WebException.
                var res = (HttpWebResponse)req.GetResponse();
                Stream s = res.GetResponseStream();

                var stream = new MemoryStream();
                while ((length = s.Read(data, 0, 1024)) > 0)
                {
                    stream.Write(data, 0, length);
                }
                s.Close();
                res.Close();
                // The whole reply is assumed to be UTF-8 text and is decoded in one step after it
                // has been fully buffered.
                string response = System.Text.Encoding.GetEncoding("utf-8").GetString(stream.ToArray());    //HTTP-POSTの結果レスポンス

                //結果をコールバック
                callback.CallEvent(new HttpRequestState(callback, url, response, procId));
            }
        }
        #endregion 軽量HTTP-POST
        #endregion 共通メソッド


        #region SIまるWebAPI
        #region SIまるサイト取得（GetSiteProfile）
        #region SIまるサイト取得を処理する汎用クラス
        /// <summary>
        /// SIまるサイト取得処理を実行するクラス
        /// </summary>
        internal class GetSiteProfileEventAction : ZaltavioEventAction
        {
            /// <summary>
            /// May be null, in which case CallEvent skips both parsing and notification.
            /// </summary>
            private GetSiteProfileEventHandler CompleteGetSiteProfile;

            /// <summary>
            /// SIまるサイト取得処理クラスのコンストラクタ
            /// </summary>
            /// <param name="synchronizingObject"></param>
            /// <param name="action"></param>
            public GetSiteProfileEventAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, GetSiteProfileEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteGetSiteProfile = action;
            }

            /// <summary>
            /// SIまるサイト取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteGetSiteProfile != null)
                {
                    // The XML is parsed on the worker thread before any marshalling, so only the
                    // handler call itself moves to the synchronizing object's thread.
                    GetSiteEventArgs e = CreateGetSiteEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        // BeginInvoke queues the handler and returns without waiting, so the
                        // worker thread finishes while the handler is still pending.
                        synchronizingObject.BeginInvoke(CompleteGetSiteProfile, new object[] { this, e });
                        return;
                    }
                    // Reached when there is no synchronizing object or it reports InvokeRequired
                    // false; the handler then runs synchronously on the current thread.
                    CompleteGetSiteProfile(this, e);
                }
            }

            /// <summary>
            /// GetSiteEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>サイト情報</returns>
            private GetSiteEventArgs CreateGetSiteEventArgs(string response, string address, int procId)
            {
                //戻り値
                var tmp = new GetSiteEventArgs(response, address, procId);
                //XML解析
                var xmlDoc = new XmlDocument();
                // Text that is not well-formed XML, including an empty reply, throws XmlException.
                // It is turned into Status 501 with the parser message appended, leaving the site
                // list unset.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    tmp.ResultInfo.Status = 501;
                    tmp.ResultInfo.Message = "サイト情報が取得できませんでした。\n" + e.Message;
                    return tmp;
                }
                // Beyond this point the document must have ResultInfo and, when Count is positive,
                // SiteList; a missing element surfaces as NullReferenceException.
                var root = xmlDoc.DocumentElement;
                var sites = new System.Collections.Generic.List<SiteProfile>();

                //結果情報の取得
                SetResultInfo(tmp.ResultInfo, root["ResultInfo"]);

                // When Count is 0 the SiteList element is not read at all and the handler receives
                // an empty list.
                if (tmp.ResultInfo.Count > 0)
                {
                    //サイト情報の取得
                    foreach (XmlNode siteNode in root["SiteList"])
                    {
                        // Each child of SiteList is treated as one site record and converted by
                        // ToSiteProfile.
                        sites.Add(ToSiteProfile(siteNode));
                    }
                }

                tmp.SiteProfiles = sites;

                return tmp;
            }
        }


        #endregion SIまるサイト取得を処理する汎用クラス


        /// <summary>
        /// サイト取得処理。サイトIDを指定して情報を取得します。
        /// </summary>
        /// <param name="id">サイトID</param>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetSiteProfile(int id, GetSiteProfileEventHandler action)
        {
            // IsLoggedIn is not checked in this overload, so the sessionid parameter carries
            // whatever session_id currently holds.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            // Uses the SortType and Descendent properties. With session "abc", SortType.Name,
            // Descendent true and id 5, the path becomes
            // "partner/api.php?sessionid=abc&sort=name&desc=1&id=5&".
            AddSortType(Param, SortType, Descendent);
            Param.Add("id", id.ToString());

            string url = url_prefix + "partner/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSiteProfileEventAction(syncInvoker, action));
        }

        /// <summary>
        /// サイト取得処理。パラメータを指定しないで情報を取得します。
        /// </summary>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetSiteProfile(GetSiteProfileEventHandler action)
        {
            // Same request as the id overload without an "id" parameter, again without a login
            // check.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, SortType, Descendent);

            string url = url_prefix + "partner/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSiteProfileEventAction(syncInvoker, action));
        }

        /// <summary>
        /// サイト取得処理。パラメータでサイトの絞込や並び替え、ページング（分割）を指定して情報を取得します。
        /// </summary>
        /// <param name="word">サイト検索文字列</param>
        /// <param name="name">メンバー検索文字列</param>
        /// <param name="category">サイトカテゴリ</param>
        /// <param name="page">ページ番号</param>
        /// <param name="count">１ページあたりの取得件数（150件まで）</param>
        /// <param name="sort">ソートの種類</param>
        /// <param name="desc">降順ソートならTrue、昇順ソートならFalse</param>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetSiteProfile(string word, string name, int category, int page, int count, SortType sort, bool desc, GetSiteProfileEventHandler action)
        {
            // Throws before anything is sent when no session id is cached.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            // Uses the sort and desc arguments, not the SortType and Descendent properties.
            AddSortType(Param, sort, desc);
            // Blank filters are left out and others are trimmed; a null word or name throws
            // NullReferenceException from Trim.
            if (word.Trim() != "")
            {
                Param.Add("word", word.Trim());
            }
            if (name.Trim() != "")
            {
                Param.Add("name", name.Trim());
            }
            // Only positive category numbers are sent, so 0 or a negative value means no category
            // filter.
            if (category > 0)
            {
                Param.Add("category", category.ToString());
            }
            // The page number is always sent, even 0. The count is sent only when positive, and
            // the 150 limit mentioned for it is not enforced here.
            Param.Add("page", page.ToString());
            if (count > 0)
            {
                Param.Add("count", count.ToString());
            }

            // Site searches use the same endpoint as the id lookups; only the parameter set
            // differs.
            string url = url_prefix + "partner/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSiteProfileEventAction(syncInvoker, action));
        }
        #endregion SIまるサイト取得（GetSiteProfile）


        #region SIまるメンバー情報取得（GetMemberProfile）
        #region SIまるメンバー情報取得を処理する汎用クラス
        /// <summary>
        /// SIまるメンバー情報を処理するクラス
        /// </summary>
        internal class GetMemberProfileAction : ZaltavioEventAction
        {
            /// <summary>
            /// When null, no args are built and nothing is raised.
            /// </summary>
            private GetMemberProfileEventHandler CompleteGetMemberProfile;

            /// <summary>
            /// SIまるメンバー情報処理クラスのコンストラクタ
            /// </summary>
            /// <param name="synchronizingObject"></param>
            /// <param name="CompleteGetMemberProfile"></param>
            public GetMemberProfileAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, GetMemberProfileEventHandler CompleteGetMemberProfile)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteGetMemberProfile = CompleteGetMemberProfile;
            }

            /// <summary>
            /// SIまるメンバー情報取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteGetMemberProfile != null)
                {
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        // Unlike the site action, the args are created separately in each branch,
                        // but either way they are built on the worker thread before BeginInvoke
                        // queues the handler.
                        synchronizingObject.BeginInvoke(CompleteGetMemberProfile, new object[] { this, CreateGetMemberEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId) });
                        return;
                    }
                    CompleteGetMemberProfile(this, CreateGetMemberEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId));
                }
            }

            /// <summary>
            /// GetMemberEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>メンバー情報</returns>
            private GetMemberEventArgs CreateGetMemberEventArgs(string response, string address, int procId)
            {
                var tmp = new GetMemberEventArgs(response, address, procId);

                var xmlDoc = new XmlDocument();

                // Non-XML replies produce Status 501 and a message, with MemberProfiles left
                // unset.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    tmp.ResultInfo.Status = 501;
                    tmp.ResultInfo.Message = "メンバー情報が取得できませんでした。\n" + e.Message;
                    return tmp;
                }

                XmlElement root = xmlDoc.DocumentElement;

                // ResultInfo must be present with its four numeric children, or SetResultInfo
                // throws.
                SetResultInfo(tmp.ResultInfo, root["ResultInfo"]);

                var members = new System.Collections.Generic.List<MemberProfile>();

                // MemberList is read only when Count is positive; otherwise the handler gets an
                // empty list.
                if (tmp.ResultInfo.Count > 0)
                {
                    foreach (XmlNode memberNode in root["MemberList"])
                    {
                        // Each member record must include a nested Site element, because
                        // ToMemberProfile also converts it.
                        members.Add(ToMemberProfile(memberNode));
                    }
                }

                tmp.MemberProfiles = members;

                return tmp;
            }
        }
        #endregion SIまるメンバー情報取得を処理する汎用クラス


        /// <summary>
        /// メンバー情報取得処理。メンバーIDを指定して、そのIDの情報を取得します。
        /// </summary>
        /// <param name="id">メンバーID</param>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetMemberProfile(int id, GetMemberProfileEventHandler action)
        {
            // Does not check IsLoggedIn; the member is looked up by numeric id on the member
            // endpoint.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, SortType, Descendent);
            Param.Add("id", id.ToString());

            string url = url_prefix + "member/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMemberProfileAction(syncInvoker, action));
        }

        /// <summary>
        /// メンバー情報取得処理。案件IDを指定して実行します。
        /// </summary>
        /// <param name="subjectId">案件ID</param>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetMembersProfileBySubject(long subjectId, GetMemberProfileEventHandler action)
        {
            // Same endpoint, filtered by subject instead of member id; the subject id is a long
            // here, matching SubjectMessage.SubjectId.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, SortType, Descendent);
            Param.Add("subjectid", subjectId.ToString());

            string url = url_prefix + "member/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMemberProfileAction(syncInvoker, action));
        }

        /// <summary>
        /// メンバー情報取得処理。パラメータを指定しないで実行します。
        /// </summary>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetMembersProfile(GetMemberProfileEventHandler action)
        {
            // Lists members using only the session and the sort properties.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, SortType, Descendent);

            string url = url_prefix + "member/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMemberProfileAction(syncInvoker, action));
        }

        /// <summary>
        /// メンバー情報取得処理。パラメータで名前の絞込、ページング（分割）を指定して情報を取得します。
        /// </summary>
        /// <param name="name">メンバー検索文字列</param>
        /// <param name="page">ページ番号</param>
        /// <param name="count">１ページあたりの取得件数（150件まで）</param>
        /// <param name="sort">ソートの種類</param>
        /// <param name="desc">降順ソートならTrue、昇順ソートならFalse</param>
        /// <param name="action">処理実行後のアクション</param>
        /// <returns>プロセスID</returns>
        public int GetMemberProfile(string name, int page, int count, SortType sort, bool desc, GetMemberProfileEventHandler action)
        {
            // Throws when no session id is cached, before any request is made.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, sort, desc);
            // A blank name is omitted, and a null name throws NullReferenceException from Trim.
            if (name.Trim() != "")
            {
                Param.Add("name", name.Trim());
            }
            // Page is always sent; count is sent only when positive.
            Param.Add("page", page.ToString());
            if (count > 0)
            {
                Param.Add("count", count.ToString());
            }

            string url = url_prefix + "member/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMemberProfileAction(syncInvoker, action));
        }
        #endregion SIまるメンバー情報取得（GetMemberProfile）


        #region SIまる着信メッセージ取得（GetMessage）
        /// <summary>
        /// SIまる着信メッセージを取得する非同期メソッド
        /// </summary>
        /// <param name="page">ページ番号</param>
        /// <param name="count">１ページあたりの取得件数</param>
        /// <param name="sort">ソートの種類</param>
        /// <param name="desc">降順ソートならTrue、昇順ソートならFalse</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetMessage(int page, int count, SortType sort, bool desc, GetMessageEventHandler action)
        {
            // Throws when no session id is cached.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, sort, desc);
            // Page is always sent, while count is added only when greater than zero.
            Param.Add("page", page.ToString());
            if (count > 0)
            {
                Param.Add("count", count.ToString());
            }

            // Shares the message endpoint with GetSubjectMessage but sends no "filter" parameter,
            // and the reply is parsed as plain received messages.
            string url = url_prefix + "message/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMessageAction(syncInvoker, action));
        }

        /// <summary>
        /// SIまる着信メッセージを取得する非同期メソッド
        /// </summary>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetMessage(GetMessageEventHandler action)
        {
            // Unlike several other parameterless overloads, this one checks the session first,
            // then uses the SortType and Descendent properties with no paging.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, SortType, Descendent);

            string url = url_prefix + "message/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetMessageAction(syncInvoker, action));
        }

        #region SIまる着信メッセージ取得を処理する汎用クラス
        /// <summary>
        /// Turns a message-list reply into GetMessageEventArgs and raises the caller's handler,
        /// marshalling it when the synchronizing object requires it.
        /// </summary>
        internal class GetMessageAction : ZaltavioEventAction
        {
            private GetMessageEventHandler CompleteGetMessage;

            public GetMessageAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, GetMessageEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteGetMessage = action;
            }

            /// <summary>
            /// SIまるメッセージ取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteGetMessage != null)
                {
                    // Parsed on the worker thread before the possible hand-off to the
                    // synchronizing object.
                    GetMessageEventArgs e = CreateMessageEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteGetMessage, new object[] { this, e });
                        return;
                    }
                    CompleteGetMessage(this, e);
                }
            }

            /// <summary>
            /// GetMessageEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス文字列</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>メッセージ情報</returns>
            private GetMessageEventArgs CreateMessageEventArgs(string response, string address, int procId)
            {
                //戻り値
                var retArgs = new GetMessageEventArgs(response, address, procId);
                //結果情報
                var resultInfo = retArgs.ResultInfo;

                //XML解析
                var xmlDoc = new XmlDocument();
                // A reply that is not XML gives Status 501 on the shared ResultInfo and no message
                // list.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    resultInfo.Status = 501;
                    resultInfo.Message = "メッセージ情報が取得できませんでした。\n" + e.Message;
                    return retArgs;
                }
                var root = xmlDoc.DocumentElement;

                //結果情報の取得
                SetResultInfo(retArgs.ResultInfo, root["ResultInfo"]);

                //メッセージリストを宣言
                var messages = new System.Collections.Generic.List<ReceiveMessage>();

                // Messages is read only when Count is positive, so a zero count yields an empty
                // list.
                if (resultInfo.Count > 0)
                {
                    //メッセージ情報
                    foreach (XmlNode messageNode in root["Messages"])
                    {
                        var message = new ReceiveMessage();
                        // Each message element needs ID, Title, Message, ReceiptTime, Opened,
                        // Replied and Sender children; any missing one throws
                        // NullReferenceException.
                        message.Id = ToLong(messageNode["ID"].InnerText);
                        message.Title = messageNode["Title"].InnerText;
                        // Literal "<br />" markers become newlines and the result is trimmed, so
                        // "a<br />b<br />" becomes "a\nb".
                        message.Message = messageNode["Message"].InnerText.Replace("<br />", "\n").Trim();
                        // Unparseable dates become DateTime.MinValue through ToDate, and flags
                        // other than "1" or a true/false word become false.
                        message.ReceiptTime = ToDate(messageNode["ReceiptTime"].InnerText);
                        message.Opened = ToBool(messageNode["Opened"].InnerText);
                        message.Replied = ToBool(messageNode["Replied"].InnerText);
                        // The sender is a full member record with its nested site, read from the
                        // Sender element.
                        message.Sender = ToMemberProfile(messageNode["Sender"]); //プロパティ

                        messages.Add(message);
                    }
                }

                retArgs.Messages = messages;

                return retArgs;
            }
        }
        #endregion SIまる着信メッセージ取得を処理する汎用クラス
        #endregion SIまる着信メッセージ取得（GetMessage）


        #region 通常メッセージ送信（SendMessage）
        #region 通常メッセージ送信を処理する汎用クラス
        internal class SendMessageAction : ZaltavioEventAction
        {
            /// <summary>
            /// A null handler skips parsing and notification.
            /// </summary>
            private SendMessageEventHandler CompleteSendMessage;

            public SendMessageAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, SendMessageEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteSendMessage = action;
            }

            /// <summary>
            /// 通常メッセージ送信を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteSendMessage != null)
                {
                    // Built before the thread check, so parsing always happens on the worker
                    // thread.
                    SendMessageEventArgs e = CreateMessageEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteSendMessage, new object[] { this, e });
                        return;
                    }
                    CompleteSendMessage(this, e);
                }
            }

            /// <summary>
            /// SendMessageEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス文字列</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>送信結果</returns>
            private SendMessageEventArgs CreateMessageEventArgs(string response, string address, int procId)
            {
                //戻り値
                var retArgs = new SendMessageEventArgs(response, address, procId);
                //XML解析
                var xmlDoc = new XmlDocument();
                // A non-XML reply sets Status 501 and leaves Message unset on the args.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    retArgs.ResultInfo.Status = 501;
                    retArgs.ResultInfo.Message = "メッセージ情報が取得できませんでした。\n" + e.Message;
                    return retArgs;
                }
                var root = xmlDoc.DocumentElement;

                //結果情報の取得
                SetResultInfo(retArgs.ResultInfo, root["ResultInfo"]);

                // Holds the sent message and the optional message it replied to; either may be
                // null.
                var result = new SendMessage();
                //受信メッセージ情報
                var message = root["Message"];
                // Root must contain a Message element; an empty one, or one holding only
                // whitespace, is treated as absent and gives a null Message.
                if (message.InnerXml.Trim() != "")
                {
                    var msg = new ReceiveMessage();
                    msg.Id = ToLong(message["ID"].InnerText);
                    msg.Title = message["Title"].InnerText;
                    msg.Message = message["Message"].InnerText.Replace("<br />", "\n").Trim();
                    msg.ReceiptTime = ToDate(message["ReceiptTime"].InnerText);
                    msg.Opened = ToBool(message["Opened"].InnerText);
                    msg.Replied = ToBool(message["Replied"].InnerText);
                    // In send replies the sender record comes from a child named Member, whereas
                    // message lists use Sender.
                    msg.Sender = ToMemberProfile(message["Member"]);
                    result.Message = msg;
                }
                else
                {
                    result.Message = null;
                }
                //過去メッセージ情報
                var reply = root["ReplyTo"];
                // The reply check looks at InnerText, while the message check above uses InnerXml,
                // so a ReplyTo element whose children all have empty text counts as absent here.
                if (reply.InnerText.Trim() != "")
                {
                    var replyTo = new ReceiveMessage();
                    replyTo.Id = ToLong(reply["ID"].InnerText);
                    replyTo.Title = reply["Title"].InnerText;
                    replyTo.Message = reply["Message"].InnerText.Replace("<br />", "\n").Trim();
                    replyTo.ReceiptTime = ToDate(reply["ReceiptTime"].InnerText);
                    replyTo.Opened = ToBool(reply["Opened"].InnerText);
                    replyTo.Replied = ToBool(reply["Replied"].InnerText);
                    replyTo.Sender = ToMemberProfile(reply["Member"]);
                    result.ReplyTo = replyTo;
                }
                else
                {
                    result.ReplyTo = null;
                }

                retArgs.Message = result;

                return retArgs;
            }
        }
        #endregion 通常メッセージ送信を処理する汎用クラス

        /// <summary>
        /// 通常メッセージを送信する非同期メソッド
        /// </summary>
        /// <param name="id">サイトID</param>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ内容</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int SendMessage(int id, string title, string message, SendMessageEventHandler action)
        {
            // Passes message id 0, which BuildParam never sees because only positive ids are
            // added.
            return SendMessage(id, 0, title, message, action);
        }

        /// <summary>
        /// 通常メッセージを送信する非同期メソッド
        /// </summary>
        /// <param name="id">サイトID</param>
        /// <param name="msgid">メッセージID</param>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ内容</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int SendMessage(int id, int msgid, string title, string message, SendMessageEventHandler action)
        { 
            // Builds parameters without sessionid and without a login check, and targets the
            // "shortmsg/send.xml" path rather than an api.php endpoint.
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            // Non-positive site and message ids are simply left out of the query.
            if (id > 0)
            {
                Param.Add("id", id.ToString());
            }
            if (msgid > 0)
            {
                Param.Add("mid", msgid.ToString());
            }
            // A blank title is replaced with a fixed default title; a null title throws
            // NullReferenceException from Trim.
            if (title.Trim() == "")
            {
                title = "無題";
            }
            Param.Add("title", title);
            // The message body travels in the query string, URL-encoded by BuildParam.
            // SendMessage(7, "", "hi", h) produces "shortmsg/send.xml?id=7&title=…&msg=hi&".
            Param.Add("msg", message);

            //送信先URL生成
            string url = url_prefix + "shortmsg/send.xml" + BuildParam(Param);

            return RequestHttp(url, new SendMessageAction(syncInvoker, action));
        }
        #endregion 通常メッセージ送信


        #region 案件メッセージ取得（GetSubjectMessage）
        /// <summary>
        /// 案件メッセージを取得する非同期メソッド
        /// </summary>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetSubjectMessage(GetSubjectMessageEventHandler action)
        {
            // Defaults to filter All, no subject, page 0, 10 per page, sorted by name ascending;
            // the SortType and Descendent properties are not used.
            return GetSubjectMessage(SubjectMessageFilterType.All, 0, 0, 10, SortType.Name, false, action);
        }

        /// <summary>
        /// 案件メッセージを取得する非同期メソッド
        /// </summary>
        /// <param name="filter">取得メッセージの種類</param>
        /// <param name="subjectId">案件ID</param>
        /// <param name="page">ページ番号</param>
        /// <param name="count">１ページあたりの取得件数</param>
        /// <param name="sort">ソートの種類</param>
        /// <param name="desc">降順ソートならTrue、昇順ソートならFalse</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetSubjectMessage(SubjectMessageFilterType filter, long subjectId, int page, int count, SortType sort, bool desc, GetSubjectMessageEventHandler action)
        {
            // Throws when no session id is cached.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, sort, desc);
            // Maps the enum to the lowercase words the endpoint expects; any other enum value adds
            // no filter at all.
            switch (filter)
            {
                case SubjectMessageFilterType.All:
                    Param.Add("filter", "all");
                    break;
                case SubjectMessageFilterType.Receive:
                    Param.Add("filter", "receive");
                    break;
                case SubjectMessageFilterType.Send:
                    Param.Add("filter", "send");
                    break;
                case SubjectMessageFilterType.New:
                    Param.Add("filter", "new");
                    break;
            }
            Param.Add("page", page.ToString());
            if (count > 0)
            {
                Param.Add("count", count.ToString());
            }
            // Subject id 0 or below means messages from all subjects.
            if (subjectId > 0)
            {
                Param.Add("subjectid", subjectId.ToString());
            }

            string url = url_prefix + "message/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSubjectMessageAction(syncInvoker, action));
        }

        #region 案件メッセージ取得を処理する汎用クラス
        /// <summary>
        /// Turns a subject-message reply into GetSubjectMessageEventArgs, including any attachment
        /// reference, and raises the caller's handler.
        /// </summary>
        internal class GetSubjectMessageAction : ZaltavioEventAction
        {
            private GetSubjectMessageEventHandler CompleteGetSubjectMessage;

            public GetSubjectMessageAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, GetSubjectMessageEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteGetSubjectMessage = action;
            }

            /// <summary>
            /// 案件メッセージ取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteGetSubjectMessage != null)
                {
                    // Parsed on the worker thread before any marshalling.
                    var e = CreateMemberEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteGetSubjectMessage, new object[] { this, e });
                        return;
                    }
                    CompleteGetSubjectMessage(this, e);
                }
            }

            /// <summary>
            /// GetSubjectMessageEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス文字列</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>案件メッセージ情報</returns>
            private GetSubjectMessageEventArgs CreateMemberEventArgs(string response, string address, int procId)
            {
                //戻り値
                var retArgs = new GetSubjectMessageEventArgs(response, address, procId);

                //XML解析
                var xmlDoc = new XmlDocument();
                // A non-XML reply gives Status 501 and leaves SubjectMessages unset.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    retArgs.ResultInfo.Status = 501;
                    retArgs.ResultInfo.Message = "案件情報が取得できませんでした。\n" + e.Message;
                    return retArgs;
                }
                var root = xmlDoc.DocumentElement;

                //結果情報の取得
                SetResultInfo(retArgs.ResultInfo, root["ResultInfo"]);

                //案件メッセージリストを宣言
                var subjects = new System.Collections.Generic.List<SubjectMessage>();

                //案件メッセージ情報
                foreach (XmlNode subjectMsgNode in root["Messages"])
                {
                    var subject = new SubjectMessage();
                    subject.Id = ToLong(subjectMsgNode["ID"].InnerText);
                    subject.Title = subjectMsgNode["Title"].InnerText;
                    subject.Message = subjectMsgNode["Message"].InnerText.Replace("<br />", "\n").Trim();
                    subject.ReceiptTime = ToDate(subjectMsgNode["ReceiptTime"].InnerText);
                    subject.Opened = ToBool(subjectMsgNode["Opened"].InnerText);
                    subject.Attached = ToBool(subjectMsgNode["Attached"].InnerText);
                    // SubjectId is parsed before the attachment, because ToAttachedFile uses it to
                    // build the access code.
                    subject.SubjectId = ToLong(subjectMsgNode["SubjectID"].InnerText);
                    // AttachedFile is optional; when absent the property keeps its default value.
                    if (subjectMsgNode["AttachedFile"] != null)
                    {
                        subject.AttachedFile = ToAttachedFile(subjectMsgNode["AttachedFile"], subject.SubjectId);
                    }
                    subject.Sender = ToMemberProfile(subjectMsgNode["Sender"]); //プロパティ

                    subjects.Add(subject);
                }

                retArgs.SubjectMessages = subjects;

                return retArgs;
            }
        }
        #endregion 案件メッセージ取得を処理する汎用クラス
        #endregion 案件メッセージ取得（GetSubjectMessage）


        #region 案件メッセージ送信（SendSubjectMessage）
        #region 案件メッセージ送信を処理する汎用クラス
        internal class SendSubjectMessageAction : ZaltavioEventAction
        {
            /// <summary>
            /// A null handler skips parsing and notification.
            /// </summary>
            private SendSubjectMessageEventHandler CompleteSendSubjectMessage;

            public SendSubjectMessageAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, SendSubjectMessageEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteSendSubjectMessage = action;
            }

            /// <summary>
            /// 案件メッセージ送信を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteSendSubjectMessage != null)
                {
                    // Parsed on the worker thread, which for this action is the upload thread
                    // started by RequestFileHttp.
                    var e = CreateMessageEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteSendSubjectMessage, new object[] { this, e });
                        return;
                    }
                    CompleteSendSubjectMessage(this, e);
                }
            }

            /// <summary>
            /// SendSubjectMessageEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス文字列</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>送信結果</returns>
            private SendSubjectMessageEventArgs CreateMessageEventArgs(string response, string address, int procId)
            {
                //戻り値
                var retArgs = new SendSubjectMessageEventArgs(response, address, procId);
                //XML解析
                var xmlDoc = new XmlDocument();
                // A non-XML reply sets Status 501 and leaves SendSubjectMessage unset.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    retArgs.ResultInfo.Status = 501;
                    retArgs.ResultInfo.Message = "案件メッセージが送信できませんでした。\n" + e.Message;
                    return retArgs;
                }
                var root = xmlDoc.DocumentElement;

                //結果情報の取得
                SetResultInfo(retArgs.ResultInfo, root["ResultInfo"]);

                var result = new SendSubjectMessage();
                //送信結果情報
                var sendResult = root["SendResult"];
                // SendResult is null-checked as well as checked for empty content, so a reply
                // without it produces a null SendResult instead of throwing.
                if (sendResult != null && sendResult.InnerXml.Trim() != "")
                {
                    var send = new SendResult();
                    send.SubjectId = ToLong(sendResult["SubjectID"].InnerText);
                    send.Title = sendResult["Title"].InnerText;
                    send.Message = sendResult["Message"].InnerText;
                    send.AccessCode = sendResult["AccessCode"].InnerText;
                    // FileCount is the reported number; it is stored as given and not compared
                    // with the Files list below.
                    send.FileCount = ToInt(sendResult["FileCount"].InnerText);
                    var files = new FileList();
                    // Each child of Files is read as one file name; the element itself must exist
                    // when SendResult is non-empty.
                    foreach (XmlNode fileNode in sendResult["Files"])
                    {
                        files.Add(fileNode.InnerText);
                    }
                    send.Files = files;
                    // A fresh list is created so Files and Failed never share the same instance.
                    files = new FileList();
                    foreach (XmlNode failedNode in sendResult["Failed"])
                    {
                        files.Add(failedNode.InnerText);
                    }
                    send.Failed = files;
                    result.SendResult = send;
                }
                else
                {
                    result.SendResult = null;
                }

                retArgs.SendSubjectMessage = result;

                return retArgs;
            }
        }
        #endregion 案件メッセージ送信を処理する汎用クラス

        /// <summary>
        /// 案件メッセージを送信する非同期メソッド
        /// </summary>
        /// <param name="subjectId">案件ID</param>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ内容</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int SendSubjectMessage(int subjectId, string title, string message, SendSubjectMessageEventHandler action)
        {
            // Sends with no recipients, no files and no file code; an empty id array keeps the
            // "to" parameter out of the query.
            return SendSubjectMessage(subjectId, new long[] { }, title, message, null, null, action);
        }

        /// <summary>
        /// 案件メッセージを送信する非同期メソッド
        /// </summary>
        /// <param name="subjectId">案件ID</param>
        /// <param name="toIds">最終送信先メンバーID一覧</param>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ内容</param>
        /// <param name="files">送信ファイル一覧</param>
        /// <param name="fileCode">一時ファイル識別文字列</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int SendSubjectMessage(int subjectId, long[] toIds, string title, string message, FileList files, string fileCode, SendSubjectMessageEventHandler action)
        {
            // Checks the session before RequestFileHttp repeats its own check of UserId and
            // Password.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            // Only a positive subject id is sent.
            if (subjectId > 0)
            {
                Param.Add("subjectid", subjectId.ToString());
            }
            if (!string.IsNullOrEmpty(fileCode))
            {
                Param.Add("filecode", fileCode);
            }
            // A null toIds throws NullReferenceException here. Ids are joined with commas, so {3,
            // 15} becomes "3,15", and UrlEncode sends the comma as %2c.
            if (toIds.Length > 0)
            {
                string[] to = new string[toIds.Length];
                for (int i = 0; i < toIds.Length; i++)
                {
                    to[i] = toIds[i].ToString();
                }
                Param.Add("to", string.Join(",", to));
            }
            // A blank title becomes the fixed default title, as in SendMessage; this endpoint
            // names the body "message" rather than "msg".
            if (title.Trim() == "")
            {
                title = "無題";
            }
            Param.Add("title", title);
            Param.Add("message", message);

            string url = url_prefix + "message/api.php" + BuildParam(Param);
            // All text fields travel in the query string, and only the files go into the multipart
            // POST body built by beginPOST; with files null the body holds just the closing
            // delimiter.
            return RequestFileHttp(url, timeout, files, new SendSubjectMessageAction(syncInvoker, action));
        }
        #endregion 案件メッセージ送信（SendSubjectMessage）


        #region 添付ファイル取得（GetAttachedFile）
        /// <summary>
        /// 添付ファイルを取得する非同期メソッド
        /// </summary>
        /// <param name="accessCode">アクセスコード</param>
        /// <param name="outputPath">保存パス</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetAttachedFile(string accessCode, string outputPath, GetAttachedFileEventHandler action)
        {
            int pos = accessCode.IndexOf('-');
            if (pos == -1)
            {
                throw new ArgumentException("アクセスコードが正しくありません。");
            }
            int subjectId;
            // TryParse leaves 0 on failure, so a non-numeric prefix, a zero or a value beyond int
            // range all end in the same ArgumentException.
            int.TryParse(accessCode.Substring(0, pos), out subjectId);
            if (subjectId == 0)
            {
                throw new ArgumentException("アクセスコードが正しくありません。");
            }
            string filecode = accessCode.Substring(pos + 1);
            return GetAttachedFile(subjectId, filecode, outputPath, action);
        }

        /// <summary>
        /// 添付ファイルを取得する非同期メソッド
        /// </summary>
        /// <param name="subjectId">案件ID</param>
        /// <param name="filecode">ファイルコード</param>
        /// <param name="outputPath">保存パス</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns> 
        public int GetAttachedFile(int subjectId, string filecode,string outputPath, GetAttachedFileEventHandler action)
        {
            //SIまるにログインしているか
            if (!IsLoggedIn)
            {
                // Throws when no session id is cached.
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            Param.Add("subjectid", subjectId.ToString());
            Param.Add("filecode", filecode);

            string url = url_prefix + "message/attachments-api.php" + BuildParam(Param);
            // The output path travels inside the action so that CallEvent can write the downloaded
            // bytes there.
            var callback = new GetAttachedFileAction(syncInvoker, outputPath, action);

            // The request is built here instead of through RequestHttp so that If-Modified-Since
            // can be set; the id still comes from the shared counter.
            var id = procId++ % 10000;

            var webReq = (HttpWebRequest)WebRequest.Create(url);
            webReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            var credentials = new NetworkCredential(basicAccount, basicPassword);
            // When a local copy exists, its last write time is sent, and the server may then
            // answer 304, which RespCB passes on without reading a body.
            if (File.Exists(outputPath))
            {
                webReq.IfModifiedSince = File.GetLastWriteTime(outputPath);
            }
            webReq.Credentials = credentials;
            // From here the download follows the same RespCB and StreamCB path as other GET calls,
            // ending in GetAttachedFileAction.CallEvent.
            webReq.BeginGetResponse(new AsyncCallback(RespCB), new HttpRequestState(webReq, callback, url, id));

            return id;
        }

        #region 添付ファイル取得を処理する汎用クラス
        internal class GetAttachedFileAction : ZaltavioEventAction
        {
            private GetAttachedFileEventHandler CompleteGetAttachedFile;
            /// <summary>
            /// May be null or empty, in which case the bytes are only passed to the handler and
            /// never written to disk.
            /// </summary>
            private string outputPath;

            public GetAttachedFileAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, string path, GetAttachedFileEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteGetAttachedFile = action;
                this.outputPath = path;
            }

            /// <summary>
            /// 添付ファイル取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                //ファイルデータを保存
                byte[] data = state.SaveStream.ToArray();
                // The file is written only when a response exists, it is not a 304, and its status
                // is 200; an error body that StreamCB read is handed to the handler but not saved.
                if (state.WebResponse != null && state.WebResponse.StatusCode != HttpStatusCode.NotModified)
                {
                    if (state.WebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        if (!string.IsNullOrEmpty(outputPath))
                        {
                            // Overwrites any existing file in one step with the whole buffered
                            // body.
                            File.WriteAllBytes(outputPath, data);
                            // Stamps the file with the server's Last-Modified time, so the next
                            // GetAttachedFile call sends that same time as If-Modified-Since.
                            File.SetLastWriteTime(outputPath, state.WebResponse.LastModified);
                        }
                    }
                }
                // Saving happens even when no handler was supplied; only the notification depends
                // on the handler.
                if (CompleteGetAttachedFile != null)
                {
                    // The handler gets the raw bytes and the HttpWebResponse itself, which is null
                    // when the request failed before any response arrived.
                    var e = CreateMessageEventArgs(data, state.InvokeAddress, state.InvokeProcessId, state.WebResponse);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteGetAttachedFile, new object[] { this, e });
                        return;
                    }
                    CompleteGetAttachedFile(this, e);
                }
                return;
            }

            /// <summary>
            /// GetAttachedFileEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンスデータ</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <param name="webResponse">HTTPレスポンス</param>
            /// <returns>添付ファイル情報</returns>
            private GetAttachedFileEventArgs CreateMessageEventArgs(byte[] response, string address, int procId, HttpWebResponse webResponse)
            {
                return new GetAttachedFileEventArgs(response, address, procId, webResponse);
            }
        }
        #endregion 添付ファイル取得を処理する汎用クラス
        #endregion 添付ファイル取得（GetAttachedFile）


        #region 案件情報取得（GetSubjectList）
        /// <summary>
        /// 案件情報取得を処理する汎用クラス
        /// </summary>
        internal class GetSubjectListAction : ZaltavioEventAction
        {
            /// <summary>
            /// A null handler skips parsing and notification.
            /// </summary>
            private GetSubjectListEventHandler CompleteActiveSubjectList;

            public GetSubjectListAction(System.ComponentModel.ISynchronizeInvoke synchronizingObject, GetSubjectListEventHandler action)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteActiveSubjectList = action;
            }

            /// <summary>
            /// SIまる案件情報取得を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteActiveSubjectList != null)
                {
                    // Parsed on the worker thread before any marshalling to the synchronizing
                    // object.
                    var e = CreateSubjectListEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteActiveSubjectList, new object[] { this, e });
                        return;
                    }
                    CompleteActiveSubjectList(this, e);
                }
            }

            /// <summary>
            /// GetSubjectListEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>案件リスト一覧</returns>
            private GetSubjectListEventArgs CreateSubjectListEventArgs(string response, string address, int procId)
            {
                var retArgs = new GetSubjectListEventArgs(response, address, procId);

                var xmlDoc = new XmlDocument();

                // A non-XML reply gives Status 501 and leaves SubjectList unset.
                try
                {
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException e)
                {
                    //XMLが読めない場合
                    retArgs.ResultInfo.Status = 501;
                    retArgs.ResultInfo.Message = "案件一覧情報が取得できませんでした。\n" + e.Message;
                    return retArgs;
                }
                var root = xmlDoc.DocumentElement;
                var subjects = new System.Collections.Generic.List<SubjectInfo>();

                SetResultInfo(retArgs.ResultInfo, root["ResultInfo"]);
                // SubjectList is iterated without checking Count, so it must exist in every
                // successful reply; each item needs all the children read below.
                foreach (XmlNode subjectNode in root["SubjectList"])
                {
                    var item = new SubjectInfo();
                    // Subject ids are parsed as int here, while message and member records use
                    // long for their ids.
                    item.Id = ToInt(subjectNode["ID"].InnerText);
                    item.Title = subjectNode["Title"].InnerText;
                    item.About = subjectNode["Summary"].InnerText;
                    item.Note = subjectNode["Note"].InnerText;
                    item.ReferURL = subjectNode["ReferURL"].InnerText;
                    item.SubjectCategoryID = ToInt(subjectNode["SubjectCategoryID"].InnerText);
                    item.SubjectCategory = subjectNode["SubjectCategory"].InnerText;
                    item.ProductCategoryID = ToInt(subjectNode["ProductCategoryID"].InnerText);
                    item.ProductCategory = subjectNode["ProductCategory"].InnerText;
                    item.Price = ToInt(subjectNode["Price"].InnerText);
                    item.EstimatedCount = ToInt(subjectNode["EstimatedCount"].InnerText);
                    item.Imprint = subjectNode["Imprint"].InnerText;
                    item.DeliveryTime = ToDate(subjectNode["DeliveryTime"].InnerText);
                    item.Created = ToDate(subjectNode["Created"].InnerText);
                    item.DeadLine = ToDate(subjectNode["DeadLine"].InnerText);
                    // The planner is read as a full site record, so the Planner element needs
                    // every child that ToSiteProfile reads.
                    item.Planner = ToSiteProfile(subjectNode["Planner"]);
                    item.OnlyMember = ToBool(subjectNode["OnlyMember"].InnerText);
                    // Only the exact texts "Active" and "Closed" set State; any other text leaves
                    // State at its default value.
                    switch (subjectNode["State"].InnerText)
                    {
                        case "Active":
                            item.State = SubjectState.Active;
                            break;
                        case "Closed":
                            item.State = SubjectState.Closed;
                            break;
                    }
                    subjects.Add(item);
                }

                retArgs.SubjectList = subjects;

                return retArgs;
            }
        }

        /// <summary>
        /// SIまる案件取得の非同期処理。
        /// </summary>
        /// <param name="state">案件状態</param>
        /// <param name="page">ページ番号</param>
        /// <param name="count">１ページあたりに表示する件数</param>
        /// <param name="sort">ソート指定</param>
        /// <param name="desc">降順ソートフラグ</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetSubjectList(SubjectState state, int page, int count, SortType sort, bool desc, GetSubjectListEventHandler action)
        {
            // Throws when no session id is cached.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            AddSortType(Param, sort, desc);
            // Maps the state filter to lowercase words; an enum value not listed adds no state
            // parameter.
            switch (state)
            {
                case SubjectState.All:
                    Param.Add("state", "all");
                    break;
                case SubjectState.Active:
                    Param.Add("state", "active");
                    break;
                case SubjectState.Closed:
                    Param.Add("state", "closed");
                    break;
            }
            // Page is always sent; count is sent only when positive.
            Param.Add("page", page.ToString());
            if (count > 0)
            {
                Param.Add("count", count.ToString());
            }

            string url = url_prefix + "subject/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSubjectListAction(syncInvoker, action));
        }

        /// <summary>
        /// SIまる案件取得の非同期処理。
        /// </summary>
        /// <param name="subjectId">案件ID</param>
        /// <param name="action">処理が終了した後に呼ばれるメソッド</param>
        /// <returns>プロセスID</returns>
        public int GetSubject(long subjectId, GetSubjectListEventHandler action)
        {
            // Throws when no session id is cached.
            if (!IsLoggedIn)
            {
                //SIまるにログインしているか
                throw new ZaltavioException("SIまるにログインしていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            // Fetches a single subject by id through the same endpoint and action as the list
            // call, so the handler receives a list that holds the matching subject.
            Param.Add("id", subjectId.ToString());

            string url = url_prefix + "subject/api.php" + BuildParam(Param);
            return RequestHttp(url, new GetSubjectListAction(syncInvoker, action));
        }

        #endregion 案件情報取得（GetSubjectList）

        #region Login/Logout

        /// <summary>
        /// SIまるに接続を行います。
        /// </summary>
        /// <param name="action">処理を実行した後に行う処理</param>
        public int Login(SessionEventHandler action)
        {
            // Requires non-blank credentials; a null UserId or Password throws
            // NullReferenceException from Trim.
            if (UserId.Trim().Length == 0 || Password.Trim().Length == 0)
            {
                throw new ZaltavioException("メールアドレスとパスワードが設定されていません。");
            }

            var Param = new System.Collections.Generic.Dictionary<string, string>();
            // The first request sends any cached session id, so a still-valid session can be
            // reported as logged in without the challenge round.
            if (!string.IsNullOrEmpty(session_id))
            {
                Param.Add("sessionid", session_id);
            }
            // Assigned only inside the first reply's handler, which runs after this method has
            // returned, so the value returned below is normally 0, and the first request's own id
            // is discarded.
            int result = 0;
            RequestHttp(url_prefix + "api.php" + BuildParam(Param), new SessionEventAction(syncInvoker, delegate(object sender, SessionEventArgs e)
            {
                //ログイン済みならすぐに終了する
                if (e.LoggedIn)
                {
                    // Already logged in, so the caller's handler gets the first reply directly and
                    // no second request is made.
                    action(sender, e);
                    return;
                }

                //認証データ生成
                string chrlng = e.Challenge;
                var Param2 = new System.Collections.Generic.Dictionary<string, string>();
                Param2.Add("userid", UserId);
                // The response is SHA-512 of UserId + challenge + SHA-512(Password), all as
                // lowercase hex; the inner hash is 128 hex characters, so the hashed text is the
                // user id, the challenge and those 128 characters.
                Param2.Add("response", sha512(UserId + chrlng + sha512(Password)));
                // By this point CreateSessionEventArgs has already stored the new session id from
                // the first reply, because the args are built before this handler runs.
                Param2.Add("sessionid", session_id);

                // The second reply goes through another SessionEventAction, which again caches the
                // session id and then raises the caller's handler.
                result = RequestHttp(url_prefix + "api.php" + BuildParam(Param2), new SessionEventAction(syncInvoker, action, this));

            }, this));

            return result;
        }

        /// <summary>
        /// SIまるから切断します。
        /// </summary>
        /// <param name="action">処理を実行した後に行う処理</param>
        public int Logout(SessionEventHandler action)
        {
            // With no cached session, no request is made and the handler is never called.
            if (string.IsNullOrEmpty(session_id))
            {
                return 0;
            }
            var Param = new System.Collections.Generic.Dictionary<string, string>();
            Param.Add("sessionid", session_id);
            Param.Add("logout", "1");

            int result = RequestHttp(url_prefix + "api.php" + BuildParam(Param), new SessionEventAction(syncInvoker, action, this));
            // Cleared right after sending, so IsLoggedIn is false as soon as Logout returns; if
            // the logout reply carries a non-empty Id, CreateSessionEventArgs stores it again.
            session_id = null;

            return result;
        }

        #region SIまるAPI処理を処理する汎用クラス
        /// <summary>
        /// Parses session replies, caches the session id on the owning client, and raises the login
        /// or logout handler.
        /// </summary>
        internal class SessionEventAction : ZaltavioEventAction
        {
            private SessionEventHandler CompleteSessionEvent;
            /// <summary>
            /// Reference back to the client so this nested class can write the private session_id
            /// field.
            /// </summary>
            private ZaltavioAPIClient api;

            public SessionEventAction(ISynchronizeInvoke synchronizingObject, SessionEventHandler action, ZaltavioAPIClient client)
            {
                this.synchronizingObject = synchronizingObject;
                this.CompleteSessionEvent = action;
                this.api = client;
            }

            /// <summary>
            /// SIまるAPI通信を完了させます。
            /// </summary>
            /// <param name="state">HTTPリクエストの状態を表すクラスです。</param>
            public override void CallEvent(HttpRequestState state)
            {
                if (CompleteSessionEvent != null)
                {
                    // Parsing, and with it the session id update, happens on the worker thread
                    // before the handler is queued or called.
                    var e = CreateSessionEventArgs(state.Response, state.InvokeAddress, state.InvokeProcessId);
                    if (synchronizingObject != null && synchronizingObject.InvokeRequired)
                    {
                        synchronizingObject.BeginInvoke(CompleteSessionEvent, new object[] { this, e });
                        return;
                    }
                    CompleteSessionEvent(this, e);
                }
            }

            /// <summary>
            /// SessionEventArgsクラスのインスタンスを作成します。
            /// </summary>
            /// <param name="response">HTTPレスポンス</param>
            /// <param name="address">呼び出しアドレス</param>
            /// <param name="procId">プロセスID</param>
            /// <returns>SIまるAPIのセッション情報</returns>
            private SessionEventArgs CreateSessionEventArgs(string response, string address, int procId)
            {
                var xmlDoc = new XmlDocument();
                try
                {
                    // A non-XML reply yields a newly constructed SessionEventArgs and leaves
                    // session_id unchanged.
                    xmlDoc.LoadXml(response);
                }
                catch (XmlException)
                {
                    //XMLが読めない場合は未接続の情報を返す
                    return new SessionEventArgs();
                }
                var root = xmlDoc.DocumentElement;

                var retArgs = new SessionEventArgs();
                // The reply must contain SessionInfo with Id, Challenge and LoggedIn children, or
                // a NullReferenceException follows.
                var sessInfo = root["SessionInfo"];
                retArgs.ID = sessInfo["Id"].InnerText;
                retArgs.Challenge = sessInfo["Challenge"].InnerText;
                retArgs.LoggedIn = ToBool(sessInfo["LoggedIn"].InnerText);

                //セッションIDを保存しておく
                if (!string.IsNullOrEmpty(retArgs.ID))
                {
                    // Stored regardless of LoggedIn, which lets Login reuse the id in its second
                    // request.
                    api.session_id = retArgs.ID;
                }

                return retArgs;
            }
        }
        #endregion SIまるAPI処理を処理する汎用クラス
        #endregion Login/Logout

        #endregion SIまるWebAPI


        #region パラメータパース
        /// <summary>
        /// GET文字列引数を作成
        /// </summary>
        /// <param name="dic">引数とその値</param>
        /// <returns>GET引数文字列</returns>
        private string BuildParam(System.Collections.Generic.Dictionary<string, string> dic)
        {
            var sb = new StringBuilder();
            
            // The result always starts with "?" and every pair ends with "&", so an empty
            // dictionary gives "?" and {sessionid: "a b", page: "2"} gives
            // "?sessionid=a+b&page=2&".
            sb.Append("?");
            foreach (var item in dic)
            {
                // Keys are appended as they are; only values pass through HttpUtility.UrlEncode,
                // which turns spaces into "+".
                sb.Append(item.Key);
                sb.Append("=");
                sb.Append(System.Web.HttpUtility.UrlEncode(item.Value));
                sb.Append("&");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds "sort" as "name" or "date", and adds "desc" = "1" only with a sort key. Any other
        /// SortType adds nothing, so desc is then ignored; calling it twice on one dictionary
        /// throws on the duplicate key.
        /// </summary>
        private void AddSortType(System.Collections.Generic.Dictionary<string, string> dic, SortType sort, bool desc)
        {
            string retStr;
            switch (sort)
            {
                case SortType.Name:
                    retStr = "name";
                    break;
                case SortType.Date:
                    retStr = "date";
                    break;
                default:
                    retStr = "";
                    break;
            }

            if (retStr != "")
            {
                //ソートパラメータを設定
                dic.Add("sort", retStr);
                if (desc)
                {
                    dic.Add("desc", "1");
                }
            }
        }


        /// <summary>
        /// 数値に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>数値</returns>
        protected static int ToInt(string s)
        {
            int ret = 0;
            // Empty, null or non-numeric text gives 0, so 0 is also the value of a missing or
            // malformed number.
            int.TryParse(s, out ret);
            return ret;
        }

        /// <summary>
        /// 数値に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>数値</returns>
        protected static long ToLong(string s)
        {
            long ret = 0;
            // Same rule as ToInt for the wider type: failure yields 0.
            long.TryParse(s, out ret);
            return ret;
        }

        /// <summary>
        /// 日付に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>日付</returns>
        protected static DateTime ToDate(string s)
        {
            DateTime ret;
            // Parses with the current culture's rules; text that does not parse gives
            // DateTime.MinValue.
            DateTime.TryParse(s, out ret);
            return ret;
        }

        /// <summary>
        /// 真偽値に変換
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>真偽値</returns>
        protected static bool ToBool(string s)
        {
            bool ret = false;
            // "1" is accepted as true in addition to the words bool.TryParse understands; "True"
            // or "true" gives true, while "0", empty text and anything else give false.
            if (s == "1")
            {
                return true;
            }
            bool.TryParse(s, out ret);
            return ret;
        }

        /// <summary>
        /// 文字列をハッシュ化
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>ハッシュ化文字列</returns>
        private static string sha512(string s)
        {
            // Hashes the UTF-8 bytes of the text, so the same string produces the same digest on
            // any machine.
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(s);
            var sha = new SHA512Managed();
            byte[] hash = sha.ComputeHash(textBytes);
            var hashString = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte turn the 64-byte digest into a 128-character
                // string.
                hashString.Append(hash[i].ToString("x2"));
            }

            return hashString.ToString();
        }
        #endregion パラメータパース


        #region パーツ情報
        /// <summary>
        /// XMLをResultInfoに変換
        /// </summary>
        /// <param name="info">情報を格納するインスタンス</param>
        /// <param name="result">解析対象XMLノード</param>
        protected static void SetResultInfo(ResultInfo info, XmlNode result)
        {
            // Count, Status, Page and Total must all be present under the given node, and a null
            // node throws; unparseable values become 0.
            info.Count = ToInt(result["Count"].InnerText);
            info.Status = ToInt(result["Status"].InnerText);
            info.Page = ToInt(result["Page"].InnerText);
            info.Total = ToInt(result["Total"].InnerText);
            var message = result["Message"];
            // Message is optional; when absent, whatever Message already held is kept.
            if (message != null)
            {
                info.Message = message.InnerText;
            }
        }

        /// <summary>
        /// XMLをSiteProfileに変換
        /// </summary>
        /// <param name="siteNode">解析対象のパーツ「SiteInfo」XMLノード</param>
        protected static SiteProfile ToSiteProfile(XmlNode siteNode)
        {
            // Every field listed must exist as a child element; numbers and dates that fail to
            // parse become 0 or DateTime.MinValue, and Summary gets the same "<br />" to newline
            // treatment as messages.
            return new SiteProfile
            {
                Id = ToLong(siteNode["ID"].InnerText),
                Name = siteNode["Name"].InnerText,
                Tel = siteNode["Tel"].InnerText,
                Fax = siteNode["Fax"].InnerText,
                Country = siteNode["Country"].InnerText,
                Category = siteNode["Category"].InnerText,
                CategoryId = ToInt(siteNode["CategoryID"].InnerText),
                AnnualRevenue = ToLong(siteNode["AnnualRevenue"].InnerText),
                PersonInCharge = siteNode["PersonInCharge"].InnerText,
                Address = siteNode["Address"].InnerText,
                Prefecture = siteNode["Prefecture"].InnerText,
                PrefectureId = ToInt(siteNode["PrefectureID"].InnerText),
                Capital = ToLong(siteNode["Capital"].InnerText),
                Employees = ToLong(siteNode["Employees"].InnerText),
                MainCustomer = siteNode["MainCustomer"].InnerText,
                Signup = ToDate(siteNode["Signup"].InnerText),
                Email = siteNode["Email"].InnerText,
                Summary = siteNode["Summary"].InnerText.Replace("<br />", "\n").Trim()
            };
        }

        /// <summary>
        /// XMLをMemberProfileに変換
        /// </summary>
        /// <param name="siteNode">解析対象のパーツ「MemberProfile」XMLノード</param>
        protected static MemberProfile ToMemberProfile(XmlNode siteNode)
        {
            // The node is a member record despite the parameter name, and it must contain a nested
            // Site element that is converted as a full site profile.
            return new MemberProfile
            {
                Id = ToLong(siteNode["ID"].InnerText),
                Name = siteNode["Name"].InnerText,
                Belonging = siteNode["Belonging"].InnerText,
                Site = ToSiteProfile(siteNode["Site"])
            };
        }

        /// <summary>
        /// XMLをAttachedFileに変換
        /// </summary>
        /// <param name="fileNode">解析対象のパーツ「AttachedFile」XMLノード</param>
        /// <param name="subjectId">案件ID</param>
        protected static AttachedFile ToAttachedFile(XmlNode fileNode, long subjectId)
        {
            // Builds the access code as "<subjectId>-<FileCode>", so subject 42 and file code
            // "abc" give "42-abc", the form GetAttachedFile(string, …) splits again at the first
            // hyphen.
            return new AttachedFile
            {
                FileName = fileNode["FileName"].InnerText,
                AccessCode = subjectId + "-" + fileNode["FileCode"].InnerText
            };
        }
        #endregion パーツ情報
    }
}
