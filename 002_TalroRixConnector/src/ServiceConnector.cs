/*
 * Wraps HttpWebRequest to exchange XML with a REST service, and turns XML records into flat
 * key/value maps. Every request is built by Create, which appends the path to ServiceUrl and
 * attaches credentials when a user ID is set. The blocking GET can keep a per-user file cache that
 * is checked with If-Modified-Since and read back when the server answers 304. POST, PUT and
 * DELETE share one method that sends a UTF-8 body and loads the reply as an XmlDocument. The
 * callback GET passes an AsyncState through ResponseCallback and ReadCallback, collecting the body
 * 1024 bytes at a time before calling the caller's handler.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Connector
{
	internal class RESTfulClient : System.ComponentModel.Component
	{
		public string UserId { set { this.userId = value; } get { return this.userId; } }
		public string Password { set { this.password = value; } get { return this.password; } }
		public int Timeout { set { this.timeout = value; } get { return this.timeout; } }
		public string ServiceUrl { set { this.serviceUrl = value; } get { return this.serviceUrl; } }
		public string CacheFolder { get { return this.cacheFolder; } set { this.cacheFolder = value; } }
		private string cacheFolder;

		private int timeout = 30;
		private string serviceUrl = "http://localhost/WebDb/index.php";

		private string userId;
		private string password;

		/// <summary>
		/// Returns true with a reader on a 2xx or 304 answer, and false with a reader on an error
		/// status that still has a body, for example a 404 whose body is XML. It throws when no
		/// response arrives at all, or when the body's content type is not application/xml or
		/// text/xml.
		/// </summary>
		internal bool RequestGET(string path, out XmlReader reader)
		{
			// .xml拡張子を補う
			if (!path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
			{
				// The extension is added before the cache name is built, so "/items/list" and
				// "/items/list.xml" share one cache file and one URL.
				path = path + ".xml";
			}

			var request = this.Create(path);
			FileInfo cacheFile = null;

			// キャッシュフォルダが指定されている場合
			if (!String.IsNullOrEmpty(cacheFolder))
			{
				// The user ID is part of the cache file name, so users never share a cached copy.
				// The whole path is used, with "/" escaped. For example, path "/items/list.xml" and
				// user "u1" give "%2Fitems%2Flist_u1.xml" in the cache folder.
				string cacheFilepath = Path.Combine(cacheFolder, Path.ChangeExtension(path, null).Replace("%", "%25").Replace("/", "%2F") + "_" + userId + Path.GetExtension(path));
				cacheFile = new FileInfo(cacheFilepath);
				if (cacheFile.Exists)
				{
					// The file's write time was set to the server's Last-Modified when it was
					// saved, so this sends back the server's own timestamp.
					request.IfModifiedSince = cacheFile.LastWriteTime;
				}
			}

			HttpWebResponse response;
			bool success;

			// 通信
			try
			{
				response = request.GetResponse() as HttpWebResponse;
				success = true;
			}
			catch(WebException e)
			{
				response = e.Response as HttpWebResponse;

				if ((response != null) &&(response.StatusCode == HttpStatusCode.NotModified))
				{
					// A 304 arrives as a WebException but counts as success, because the cached
					// copy is still current.
					success = true;
				}
				else
				{
					success = false;
					if (response == null)
					{
						throw e;
					}
				}
			}

			// 通信できない場合
			if (response == null)
			{
				reader = null;
				return false;
			}

			// 更新がないためキャッシュファイルを返却する場合
			if ((cacheFile != null) && cacheFile.Exists && (response.StatusCode == HttpStatusCode.NotModified))
			{
				// Reached only when a cache file exists; on a 304 without one, the else branch
				// reads the 304's own body.
				string str = File.ReadAllText(cacheFile.FullName);
				var a_style = new StringReader(str);
				reader = XmlReader.Create(a_style);
			}
			else
			{
				string str;
				// 受け取ったデータの変換
				using (Stream stream = response.GetResponseStream())
				using (StreamReader sr = new StreamReader(stream))
				{
					str = sr.ReadToEnd();
				}

				// An error response with XML content also passes this check and is handed back
				// with success false.
				if ((! response.ContentType.StartsWith("application/xml", StringComparison.CurrentCultureIgnoreCase)) &&
					(! response.ContentType.StartsWith("text/xml", StringComparison.CurrentCultureIgnoreCase)))
				{
					string message = "IVIレポジトリにアクセスできません。\nネットワーク接続認証が完了していないか、Webプロキシが正しく設定されているか確認してください。\n";
					message += str;
					throw new Exception(message);
				}


				var a_style = new StringReader(str);
				reader = XmlReader.Create(a_style);

				// キャッシュに登録
				if (cacheFile != null)
				{
					// 通信に成功した場合
					if (success)
					{
						File.WriteAllText(cacheFile.FullName, str);
						File.SetLastWriteTime(cacheFile.FullName, response.LastModified);
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Does not add ".xml" and does not use the cache. The callback must be an
		/// EventHandler&lt;AsyncState&gt;, because both callbacks cast it to that type.
		/// </summary>
		internal void RequestGET(string path, Delegate callback)
		{
			var request = this.Create(path);

			request.BeginGetResponse(ResponseCallback, new AsyncState(request, callback, path, 0));
		}

		/// <summary>
		/// Carries one async request between the callbacks. RequestData gathers the body and
		/// BufferData is the read chunk that is reused for each read.
		/// </summary>
		internal class AsyncState : EventArgs
		{
			internal HttpWebRequest Request;
			internal HttpWebResponse Response;
			internal Stream Stream;
			internal Delegate callback;
			internal MemoryStream RequestData;
			internal byte[] BufferData;

			public string query;
			public string data;
			public int procId;

			public AsyncState(HttpWebRequest request, Delegate callback, string query, int procId)
			{
				this.Request = request;
				this.RequestData = new MemoryStream();
				this.BufferData = new byte[1024];
				this.callback = callback;
				this.procId = procId;
				this.query = query;
			}

			/// <summary>
			/// Used when the text is already known. RequestData stays null, so GetResponseString
			/// returns data.
			/// </summary>
			public AsyncState(Delegate callback, string query, string data, int procId)
			{
				this.callback = callback;
				this.query = query;
				this.data = data;
				this.procId = procId;
			}

			/// <summary>
			/// For a 304 on the callback path nothing was read, so this returns an empty string.
			/// </summary>
			public string GetResponseString()
			{
				if ( RequestData == null){
					return data;
				}else{
					return UTF8Encoding.UTF8.GetString(GetBytes());
				}
			}

			internal byte[] GetBytes()
			{
				return this.RequestData.ToArray();
			}

		}


		/*
		 * Name     : Create()
		 * Function : Httpリクエストの作成
		 * Argument : string path
		 * Return   : System.Net.HttpWebRequest
		 */
		private HttpWebRequest Create(string path)
		{
			// The path is joined with no separator. Callers must supply the leading "/"
			// themselves, except for Request, which adds it.
			var req = (HttpWebRequest)WebRequest.Create(serviceUrl + path);

			// 受信データ圧縮
			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			if (!String.IsNullOrEmpty(userId))
			{
				NetworkCredential _cred = new NetworkCredential(userId, password);
				// Sends the credentials on the first request instead of waiting for a 401
				// challenge.
				req.PreAuthenticate = true;
				req.Credentials = _cred;
			}

			// KeepAlive無効
			req.KeepAlive = false;

			return req;
		}

		internal bool RequestPOST(string path , string postData, out XmlDocument xml)
		{
			return this.Request("POST", path, postData, out xml);
		}

		internal bool RequestPUT(string path, string postData, out XmlDocument xml)
		{
			return this.Request("PUT", path, postData, out xml);
		}

		internal bool RequestDELETE(string path, string postData, out XmlDocument xml)
		{
			return this.Request("DELETE", path, postData, out xml);
		}

		private bool Request(string method, string path, string postData, out XmlDocument xml)
		{
			StringBuilder buf = new StringBuilder();

			buf.Append(postData);

			// UTF-8 (BOMなし)
			System.Text.Encoding enc = new System.Text.UTF8Encoding(false);

			byte[] sendBytes = enc.GetBytes(buf.ToString());

			// 先頭のスラッシュを補う
			if (!serviceUrl.EndsWith("/"))
			{
				path = "/" + path;
			}

			var req = this.Create(path);

			// 送信
			req.Method = method;
			// ContentLength must equal the encoded byte count. Counting characters would go wrong
			// as soon as the body has multibyte UTF-8 text.
			req.ContentType = "text/xml; charset=\"UTF-8\"";
			req.ContentLength = sendBytes.Length;

			// 送信ストリームを取得する
			Stream sendData = req.GetRequestStream();
			// 送信ストリームに送信データを書き込む
			sendData.Write(sendBytes, 0, sendBytes.Length);
			sendData.Close();

			// サーバからの応答をStreamで取得
			bool success;
			HttpWebResponse response = null;
			try
			{
				response = (HttpWebResponse)req.GetResponse();
				success = true;
			}
			catch(WebException e)
			{
				// On an error status the body is still parsed and handed back, with false as the
				// result.
				response = e.Response as HttpWebResponse;
				success = false;
			}

			// 応答のstatusコードが取れた場合
			if (response != null)
			{
				Stream st = response.GetResponseStream();

				StreamReader sr = new StreamReader(st, System.Text.Encoding.UTF8);

				xml = new XmlDocument();
				string str = sr.ReadToEnd();
				// Throws XmlException when the reply body is not well-formed XML, including an
				// empty body.
				xml.LoadXml(str);

				sr.Close();

				return success;
			}
			else
			{
				xml = null;
				return false;
			}
		}

		private void ResponseCallback(IAsyncResult ar)
		{
			AsyncState state = ar.AsyncState as AsyncState;

			try
			{
				state.Response = state.Request.EndGetResponse(ar) as HttpWebResponse;
			}
			catch (WebException e)
			{
				state.Response = e.Response as HttpWebResponse;
				if (( state.Response != null) && (state.Response.StatusCode == HttpStatusCode.NotModified ))
				{
					((EventHandler<AsyncState>)state.callback)(this, state);
					return;
				}
				if (state.Response == null)
				{
					// With no response at all, the handler is never called.
					return;
				}
			}

			// 受信
			state.Stream = state.Response.GetResponseStream();
			// Starts the read loop. ReadCallback keeps issuing reads until one returns 0.
			state.Stream.BeginRead(state.BufferData, 0, state.BufferData.Length, ReadCallback, state);
		}

		private void ReadCallback(IAsyncResult ar)
		{
			AsyncState state = ar.AsyncState as AsyncState;

			Stream stream = state.Stream;

			int len;
			try
			{
				len = stream.EndRead(ar);
			}
			catch (IOException)
			{
				// After a read failure the handler is not called and the buffer is closed.
				state.RequestData.Close();

				return;
			}

			if (len > 0)
			{
				byte[] buf = state.BufferData;
				state.RequestData.Write(buf, 0, len);
				// Appends the chunk and queues the next read into the same buffer. This is safe
				// because the bytes were already copied.
				stream.BeginRead(buf, 0, buf.Length, ReadCallback, state);
				return;
			}
			else
			{
				((EventHandler<AsyncState>)state.callback)(this, state);
				// 終了
				stream.Close();
				state.RequestData.Close();
			}
		}
	}



	/// <summary>
	/// Summary description for RestObject.
	/// </summary>
	public class RestObject : Dictionary<string, string>
	{
		public string ObjectName { get { return this.objectName; } }

		private string objectName;
		public RestObject(string objectName)
		{
			this.objectName = objectName;
		}

		/// <summary>
		/// Expects the reader to sit on the object's start element and stops at its matching end
		/// tag. Each child is a group, and each element inside a group becomes the key
		/// "group.field". For example,
		/// &lt;item&gt;&lt;info&gt;&lt;id&gt;5&lt;/id&gt;&lt;/info&gt;&lt;/item&gt; gives "info.id"
		/// = "5".
		/// </summary>
		internal void Parse(XmlReader reader)
		{
			string name = reader.Name;
			while (reader.Read())
			{
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == name))
				{
					return;
				}
				else if (reader.NodeType == XmlNodeType.Element)
				{
					string groupName = reader.Name;
					if (reader.IsEmptyElement)
					{
						// A self-closing group has no end tag, so the inner loop must be skipped
						// here or it would read past it.
						continue;
					}

					while (reader.Read())
					{
						if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == groupName))
						{
							break;
						}

						if (reader.NodeType == XmlNodeType.Element)
						{
							string fieldName = reader.Name;

							string value = reader.ReadString();
							// Dictionary.Add throws ArgumentException when the same group and
							// field appear twice in one object.
							this.Add(groupName + "." + fieldName, value);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Field template class.
	/// </summary>
	public class RestField
	{
		/// <summary>
		///  Name of field.
		/// </summary>
		public string Name { get { return this.name; } set { this.name = value; } }

		/// <summary>
		///  Primary key flag.
		/// </summary>
		public bool IsPrimary { get { return this.isPrimary; } set { this.isPrimary = value; } }

		private string name;
		private bool isPrimary;
	}
}
