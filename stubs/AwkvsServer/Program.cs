// Stand-in for the AWKVS cloud database server that CloudDbConnector (persistence "WEB") and CloudDbDataSource
// ("awclouddb") talk to at the awkvshost of the site server's login reply: POST base?mode=…&projectid=…[&entity=…]
// with the X-Ctp-Name header; login with the site session id (then the AWKVSSID cookie), get-datasets,
// export-definition, export-xml, action, drive-upload and drive-download; errors as <Error code="401|404|423">.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace AwkvsServerStandIn
{
	/// <summary>
	/// AWKVS の代わりに、127.0.0.1 の指定ポートで要求を受けます。
	/// 使い方: AwkvsServer.exe ポート番号 フォルダ（サブフォルダ１つがデータセット１つ）
	/// </summary>
	static class Program
	{
		/// <summary>ログイン後のセッションの Cookie 名</summary>
		const string SessionCookie = "AWKVSSID";

		static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(60);

		/// <summary>データセットが他の要求で使われているとき、423 を返すまで待つ時間</summary>
		const int BusyWaitMs = 5000;

		static readonly Encoding Utf8 = new UTF8Encoding(false);
		static string root;
		/// <summary>発行したセッション（AWKVSSID の値 → 最後に使われた時刻）</summary>
		static readonly Dictionary<string, DateTime> sessions = new Dictionary<string, DateTime>();
		static readonly Dictionary<string, DataSet> dataSets = new Dictionary<string, DataSet>();

		static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535 || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: AwkvsServer.exe <port> <existing folder>");
				return 2;
			}
			root = Path.GetFullPath(args[1]);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("AWKVS stand-in on http://127.0.0.1:" + port + "/ storing data sets in " + root);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		static void Serve(HttpListenerContext context)
		{
			try
			{
				Handle(context.Request, context.Response);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				try
				{
					context.Response.StatusCode = 500;
				}
				catch (Exception)
				{
					// 応答を書き始めた後
				}
			}
			finally
			{
				context.Response.Close();
			}
		}

		static void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			string rawUrl = request.RawUrl;
			int q = rawUrl.IndexOf('?');
			NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? "" : rawUrl.Substring(q + 1), Encoding.UTF8);
			string mode = query["mode"] ?? "";
			string projectId = query["projectid"];
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string appName = "";
			try
			{
				appName = Utf8.GetString(Convert.FromBase64String(request.Headers["X-Ctp-Name"] ?? ""));
			}
			catch (FormatException)
			{
				// 名前が読めなくても処理は続けます
			}
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " mode=" + mode + " projectid=" + projectId + " entity=" + query["entity"] + " app=" + appName);

			if (mode == "login")
			{
				// サイトサーバーのログインで得たセッションID（sid）があれば、このサーバーのセッションを発行します
				bool ok = !string.IsNullOrEmpty(query["sid"]);
				if (ok)
				{
					string id = Guid.NewGuid().ToString("N");
					lock (sessions)
					{
						sessions[id] = DateTime.Now;
					}
					response.AppendHeader("Set-Cookie", SessionCookie + "=" + id + "; path=/");
				}
				WriteXml(response, "<AWKVS result=\"" + (ok ? "true" : "false") + "\"/>");
				return;
			}
			string rootName = mode == "get-datasets" || mode.StartsWith("drive-") ? "AWKVS" : "Project";
			if (!HasSession(request))
			{
				Fail(response, mode, rootName, 401, "セッションがありません。ログインし直してください。");
				return;
			}
			if (mode == "get-datasets")
			{
				StringBuilder sb = new StringBuilder("<AWKVS>");
				string[] folders = Directory.GetDirectories(root);
				Array.Sort(folders, StringComparer.Ordinal);
				foreach (string folder in folders)
				{
					sb.Append("<DataSet name=\"").Append(SecurityElement.Escape(Path.GetFileName(folder))).Append("\"/>");
				}
				WriteXml(response, sb.Append("</AWKVS>").ToString());
				return;
			}
			DataSet ds = OpenDataSet(projectId);
			if (ds == null)
			{
				Fail(response, mode, rootName, 404, "データセット「" + projectId + "」がありません。");
				return;
			}
			if (!Monitor.TryEnter(ds, BusyWaitMs))
			{
				Fail(response, mode, rootName, 423, "データセット「" + projectId + "」は他の要求を処理中です。");
				return;
			}
			try
			{
				switch (mode)
				{
					case "export-definition":
						WriteXml(response, Query.ExportDefinition(ds, query["entity"]));
						break;
					case "export-xml":
						WriteXml(response, Query.ExportXml(ds, query["entity"], Utf8.GetString(body)));
						break;
					case "action":
						WriteXml(response, Actions.Run(ds, Utf8.GetString(body)));
						break;
					case "drive-upload":
						WriteXml(response, Drive.Upload(ds, request.ContentType, body));
						break;
					case "drive-download":
						Drive.Download(ds, request, response, HttpUtility.ParseQueryString(Utf8.GetString(body), Encoding.UTF8));
						break;
					default:
						WriteXml(response, Error(rootName, 400, "mode が正しくありません。(" + mode + ")"));
						break;
				}
			}
			finally
			{
				Monitor.Exit(ds);
			}
		}

		/// <summary>
		/// AWKVSSID の Cookie が、期限内の発行済みセッションか
		/// </summary>
		static bool HasSession(HttpListenerRequest request)
		{
			Cookie cookie = request.Cookies[SessionCookie];
			DateTime lastUsed;
			lock (sessions)
			{
				if (cookie == null || !sessions.TryGetValue(cookie.Value, out lastUsed))
				{
					return false;
				}
				if (DateTime.Now - lastUsed > SessionLifetime)
				{
					sessions.Remove(cookie.Value);
					return false;
				}
				sessions[cookie.Value] = DateTime.Now;
				return true;
			}
		}

		/// <summary>
		/// フォルダ直下のサブフォルダ name のデータセット（なければ null）
		/// </summary>
		static DataSet OpenDataSet(string name)
		{
			if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
				|| name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0)
			{
				return null;
			}
			string folder = Path.Combine(root, name);
			lock (dataSets)
			{
				DataSet ds;
				if (!Directory.Exists(folder))
				{
					dataSets.Remove(name);
					return null;
				}
				if (!dataSets.TryGetValue(name, out ds))
				{
					ds = DataSet.Load(name, folder);
					dataSets[name] = ds;
				}
				return ds;
			}
		}

		/// <summary>
		/// エラーを返します。drive-download は状態コードで（応答がファイルとして保存されないように）、
		/// drive-upload は UploadFile が読む error 要素で、ほかは &lt;Error code&gt; で返します。
		/// </summary>
		static void Fail(HttpListenerResponse response, string mode, string rootName, int code, string message)
		{
			if (mode == "drive-download")
			{
				response.StatusCode = code;
			}
			if (mode == "drive-upload")
			{
				WriteXml(response, "<AWKVS><error code=\"" + code + "\">" + SecurityElement.Escape(message) + "</error></AWKVS>");
				return;
			}
			WriteXml(response, Error(rootName, code, message));
		}

		internal static string Error(string rootName, int code, string message)
		{
			return "<" + rootName + "><Error code=\"" + code + "\">" + SecurityElement.Escape(message) + "</Error></" + rootName + ">";
		}

		/// <summary>
		/// 宣言のない XML を書く XmlWriter（宣言は WriteXml が UTF-8 で付けます）
		/// </summary>
		internal static XmlWriter CreateWriter(StringBuilder sb)
		{
			return XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
		}

		internal static void WriteXml(HttpListenerResponse response, string content)
		{
			byte[] data = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + content + "\n");
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}
	}
}
