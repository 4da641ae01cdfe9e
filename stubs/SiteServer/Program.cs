// Stand-in for the site server that SiteContext and UpdateManager talk to (SiteContext.SiteServerUrl, set by
// <LoginUri value="…"/> in the ini next to Contexer.exe): plain sign-in with the CTSID cookie, the site's apps
// and settings files kept in a folder on this machine, the groups listed in that folder, "no update", and the
// add-in files of the folder's add-in subfolder. Replies are the XML that SiteContext/UpdateManager read.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Web;

namespace SiteServerStandIn
{
	/// <summary>
	/// サイトサーバーの代わりに、127.0.0.1 の指定ポートで要求（mode を含むフォームの POST）を受けます。
	/// 使い方: SiteServer.exe ポート番号 フォルダ [AWKVS の URL]
	/// フォルダ: 業務アプリ（*.ctp, *.ctt）と設定ファイル、groups.txt（グループ名を１行に１つ）、
	/// 任意の users.txt（サイトID・ユーザID・パスワード・グループID・grant・profile のタブ区切り）、
	/// addins/アドイン名/（アドインのファイル）。
	/// </summary>
	static class Program
	{
		/// <summary>セッションの Cookie 名</summary>
		const string SessionCookie = "CTSID";

		/// <summary>セッションタイムアウトのエラーコード（SiteContext.HandleServerError が再認証します）</summary>
		const int SessionTimeoutCode = 15;

		/// <summary>操作しないままセッションが切れるまでの時間</summary>
		static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(60);

		/// <summary>グループ一覧のファイル</summary>
		const string GroupsFileName = "groups.txt";

		/// <summary>利用者一覧のファイル（なければ空でない入力をすべて受け付けます）</summary>
		const string UsersFileName = "users.txt";

		/// <summary>アドインのファイルを置くサブフォルダ</summary>
		const string AddinFolderName = "addins";

		static readonly Encoding Utf8 = new UTF8Encoding(false);

		/// <summary>サイトのファイルを置くフォルダ（絶対パス、区切り文字で終わる）</summary>
		static string root;

		/// <summary>発行したセッション（CTSID の値 → ログイン情報）</summary>
		static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

		/// <summary>ログインの応答の awkvshost（クラウドデータベースの URL、CloudDbConnector が使います）。省略時は空</summary>
		static string awkvsHost = "";

		/// <summary>
		/// ログインしている利用者
		/// </summary>
		class Session
		{
			internal string Id;
			internal string SiteId;
			internal string UserId;
			internal string GroupId;
			internal string Grant;
			internal string Profile;
			internal DateTime LastUsed;
		}

		static int Main(string[] args)
		{
			int port;
			if (args.Length < 2 || args.Length > 3 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535 || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: SiteServer.exe <port> <existing folder> [awkvshost URL]");
				return 2;
			}
			if (args.Length == 3)
			{
				awkvsHost = args[2];
			}
			root = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Site server stand-in on http://127.0.0.1:" + port + "/ serving " + root);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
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
		}

		/// <summary>
		/// mode に応じて要求を処理します。
		/// </summary>
		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			NameValueCollection form = ReadForm(request, files);
			string mode = form["mode"] ?? "";
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " mode=" + mode);

			switch (mode)
			{
				case "login":
					Login(request, response, form);
					return;
				case "logout":
					Session ended = FindSession(request);
					if (ended != null)
					{
						sessions.Remove(ended.Id);
					}
					// 持っていないセッションの終了も、終了済みとして受け付けます
					response.AppendHeader("Set-Cookie", SessionCookie + "=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT");
					WriteXml(response, "<result>true</result>");
					return;
				case "checkupdate":
					// module 要素がない応答が「アップデートなし」です
					WriteXml(response, "<result>true</result>");
					return;
				case "getaddinfiles":
					WriteXml(response, ListAddinFiles(form));
					return;
				case "downupdate":
					SendFile(request, response, ResolvePath(Path.Combine(root, AddinFolderName), form["file"]));
					return;
			}

			Session session = FindSession(request);
			if (session == null)
			{
				if (mode == "downsetting")
				{
					// ファイルの代わりにエラーの XML を保存させないよう、状態コードで知らせます
					response.StatusCode = 401;
				}
				WriteError(response, SessionTimeoutCode, "セッションの有効期限が切れました。もう一度ログインしてください。");
				return;
			}
			switch (mode)
			{
				case "getprojectlist":
					WriteXml(response, ListProjects());
					break;
				case "getsettinglist":
					WriteXml(response, ListSettings());
					break;
				case "getgrouplist":
					WriteXml(response, ListGroups());
					break;
				case "downsetting":
					SendFile(request, response, ResolveSitePath(form["filename"]));
					break;
				case "uploadsetting":
					UploadSetting(response, form, files);
					break;
				default:
					WriteError(response, 1, "要求の種類が正しくありません。(" + mode + ")");
					break;
			}
		}

		#region ログイン

		/// <summary>
		/// ユーザID・パスワード・サイトIDでログインするか、CTSID のセッションでログインし直します。
		/// </summary>
		static void Login(HttpListenerRequest request, HttpListenerResponse response, NameValueCollection form)
		{
			string userId = form["userid"];
			if (userId == null)
			{
				// 保存していたセッションIDによるログイン（知らないセッションなら false）
				Session current = FindSession(request);
				WriteXml(response, current != null ? "<result>true</result>" + UserXml(current) : "<result>false</result>");
				return;
			}
			string password = form["password"] ?? "";
			string siteId = form["siteid"] ?? "";
			Session session = Authenticate(siteId, userId, password);
			if (session == null)
			{
				WriteXml(response, "<result>false</result>");
				return;
			}
			Session old = FindSession(request);
			if (old != null)
			{
				sessions.Remove(old.Id);
			}
			session.Id = Guid.NewGuid().ToString("N");
			session.LastUsed = DateTime.Now;
			sessions[session.Id] = session;
			response.AppendHeader("Set-Cookie", SessionCookie + "=" + session.Id + "; path=/");
			WriteXml(response, "<result>true</result>" + UserXml(session));
		}

		/// <summary>
		/// 入力を確かめます。users.txt があればその行と照合し、なければ空でない入力を受け付けます。
		/// </summary>
		static Session Authenticate(string siteId, string userId, string password)
		{
			if (siteId.Length == 0 || userId.Length == 0 || password.Length == 0)
			{
				return null;
			}
			string usersPath = Path.Combine(root, UsersFileName);
			if (!File.Exists(usersPath))
			{
				List<string> groups = ReadGroups();
				return new Session { SiteId = siteId, UserId = userId, GroupId = groups.Count > 0 ? groups[0] : "", Grant = "", Profile = "" };
			}
			foreach (string line in File.ReadAllLines(usersPath, Encoding.UTF8))
			{
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				string[] fields = line.Split('\t');
				if (fields.Length >= 3 && string.Equals(fields[0], siteId, StringComparison.OrdinalIgnoreCase)
					&& fields[1] == userId && fields[2] == password)
				{
					return new Session
					{
						SiteId = fields[0],
						UserId = userId,
						GroupId = fields.Length > 3 ? fields[3] : "",
						Grant = fields.Length > 4 ? fields[4] : "",
						Profile = fields.Length > 5 ? fields[5] : "",
					};
				}
			}
			return null;
		}

		/// <summary>
		/// CTSID の Cookie が指す、期限内のセッションを返します。
		/// </summary>
		static Session FindSession(HttpListenerRequest request)
		{
			Cookie cookie = request.Cookies[SessionCookie];
			Session session;
			if (cookie == null || !sessions.TryGetValue(cookie.Value, out session))
			{
				return null;
			}
			if (DateTime.Now - session.LastUsed > SessionLifetime)
			{
				sessions.Remove(session.Id);
				return null;
			}
			session.LastUsed = DateTime.Now;
			return session;
		}

		/// <summary>
		/// SiteContext.Login が読む user 要素
		/// </summary>
		static string UserXml(Session session)
		{
			return "<user" + Attribute("siteid", session.SiteId) + Attribute("userid", session.UserId)
				+ Attribute("groupid", session.GroupId) + Attribute("grant", session.Grant)
				+ Attribute("profile", session.Profile) + Attribute("sessionid", session.Id)
				+ Attribute("awkvshost", awkvsHost) + "/>";
		}

		#endregion

		#region サイトのファイル

		/// <summary>
		/// 業務アプリ（*.ctp, *.ctt）の一覧（SiteContext.GetProjects が読む projects 要素）
		/// </summary>
		static string ListProjects()
		{
			StringBuilder sb = new StringBuilder("<projects>");
			foreach (FileInfo file in SiteFiles())
			{
				string extension = file.Extension.ToLowerInvariant();
				if (extension == ".ctp" || extension == ".ctt")
				{
					string id = Path.GetFileNameWithoutExtension(file.Name);
					sb.Append("<project").Append(Attribute("id", id)).Append(Attribute("name", id))
						.Append(Attribute("profile", file.Name)).Append(FileAttributes(file)).Append("/>");
				}
			}
			return sb.Append("</projects>").ToString();
		}

		/// <summary>
		/// サイトのファイルの一覧（SiteContext.GetSettingNames が読む settings 要素）
		/// </summary>
		static string ListSettings()
		{
			StringBuilder sb = new StringBuilder("<settings>");
			foreach (FileInfo file in SiteFiles())
			{
				sb.Append("<setting").Append(Attribute("name", file.Name)).Append(FileAttributes(file)).Append("/>");
			}
			return sb.Append("</settings>").ToString();
		}

		/// <summary>
		/// groups.txt に書かれたグループ（SiteContext.GetGroupNames が読む groups 要素）
		/// </summary>
		static string ListGroups()
		{
			StringBuilder sb = new StringBuilder("<groups>");
			foreach (string name in ReadGroups())
			{
				sb.Append("<group").Append(Attribute("name", name)).Append("/>");
			}
			return sb.Append("</groups>").ToString();
		}

		static List<string> ReadGroups()
		{
			List<string> groups = new List<string>();
			string path = Path.Combine(root, GroupsFileName);
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					string name = line.Trim();
					if (name.Length > 0 && name[0] != '#')
					{
						groups.Add(name);
					}
				}
			}
			return groups;
		}

		/// <summary>
		/// フォルダ直下のサイトのファイル（groups.txt と users.txt を除く）
		/// </summary>
		static List<FileInfo> SiteFiles()
		{
			List<FileInfo> files = new List<FileInfo>();
			foreach (FileInfo file in new DirectoryInfo(root).GetFiles())
			{
				if (!IsControlFile(file.FullName))
				{
					files.Add(file);
				}
			}
			files.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
			return files;
		}

		/// <summary>
		/// 更新日時（ローカル時刻、秒まで。Last-Modified と同じ値）とサイズの属性
		/// </summary>
		static string FileAttributes(FileInfo file)
		{
			return Attribute("updated", TruncateToSeconds(file.LastWriteTime).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture))
				+ Attribute("size", file.Length.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// アップロードされたファイル（upfile）をフォルダに保存します。
		/// </summary>
		static void UploadSetting(HttpListenerResponse response, NameValueCollection form, Dictionary<string, byte[]> files)
		{
			byte[] data;
			string name = form["upfile"];
			string path = ResolveSitePath(name);
			if (!files.TryGetValue("upfile", out data) || path == null)
			{
				WriteError(response, 2, "アップロードするファイルが正しくありません。");
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			Console.WriteLine("  stored " + path + " (" + data.Length + " bytes)");
			WriteXml(response, "<result>true</result>");
		}

		#endregion

		#region アドイン

		/// <summary>
		/// addins/アドイン名/ のファイル（UpdateManager.QueryAddinFiles が読む module 要素）。
		/// addinname、addinid（vendorid とともに）はフォルダ名、filename はそのファイルだけを表します。
		/// 見つからないときは module 要素のない応答です。
		/// </summary>
		static string ListAddinFiles(NameValueCollection form)
		{
			string addinsPath = Path.Combine(root, AddinFolderName);
			if (!Directory.Exists(addinsPath))
			{
				return "<result>false</result>";
			}
			StringBuilder sb = new StringBuilder();
			string fileName = form["filename"];
			foreach (string folder in Directory.GetDirectories(addinsPath))
			{
				string addinName = Path.GetFileName(folder);
				if (fileName == null && addinName != (form["addinname"] ?? form["addinid"]))
				{
					continue;
				}
				string[] paths = Directory.GetFiles(folder);
				Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
				foreach (string path in paths)
				{
					string name = Path.GetFileName(path);
					if (fileName == null || string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase))
					{
						sb.Append("<file").Append(Attribute("name", name)).Append(Attribute("filename", addinName + "/" + name)).Append("/>");
					}
				}
			}
			return sb.Length > 0 ? "<module>" + sb + "</module>" : "<result>false</result>";
		}

		#endregion

		#region 応答

		/// <summary>
		/// ファイルを送ります。If-Modified-Since 以降に更新されていなければ 304 を返します。
		/// </summary>
		static void SendFile(HttpListenerRequest request, HttpListenerResponse response, string path)
		{
			if (path == null || !File.Exists(path))
			{
				response.StatusCode = 404;
				return;
			}
			DateTime modified = TruncateToSeconds(File.GetLastWriteTimeUtc(path));
			DateTime since;
			string header = request.Headers["If-Modified-Since"];
			response.AppendHeader("Last-Modified", modified.ToString("r", CultureInfo.InvariantCulture));
			if (header != null && DateTime.TryParse(header, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && modified <= since)
			{
				response.StatusCode = 304;
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}

		static void WriteError(HttpListenerResponse response, int code, string message)
		{
			WriteXml(response, "<error code=\"" + code + "\">" + SecurityElement.Escape(message) + "</error>");
		}

		/// <summary>
		/// response 要素に入れた XML を text/xml で返します。
		/// </summary>
		static void WriteXml(HttpListenerResponse response, string content)
		{
			byte[] body = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<response>" + content + "</response>\n");
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}

		static string Attribute(string name, string value)
		{
			return " " + name + "=\"" + SecurityElement.Escape(value ?? "") + "\"";
		}

		static DateTime TruncateToSeconds(DateTime time)
		{
			return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
		}

		/// <summary>
		/// サイトのファイル名を、フォルダの中のパスにします（フォルダの外と groups.txt・users.txt は null）。
		/// </summary>
		static string ResolveSitePath(string name)
		{
			string path = ResolvePath(root, name);
			return path != null && !IsControlFile(path) ? path : null;
		}

		/// <summary>
		/// 相対パス（\ または / 区切り）を baseFolder の中のパスにします。外に出るなら null。
		/// </summary>
		static string ResolvePath(string baseFolder, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string prefix = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string relative = name.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
			string path = Path.GetFullPath(Path.Combine(prefix, relative));
			return path.StartsWith(prefix, StringComparison.Ordinal) && path.Length > prefix.Length ? path : null;
		}

		static bool IsControlFile(string path)
		{
			return string.Equals(path, Path.Combine(root, GroupsFileName), StringComparison.OrdinalIgnoreCase)
				|| string.Equals(path, Path.Combine(root, UsersFileName), StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region 要求

		/// <summary>
		/// フォーム（urlencoded、または SiteContext.PostMultipartFile の multipart）とクエリ文字列を読みます。
		/// multipart のファイルは files に入れ、その filename をフォームの同じ名前の値にします。
		/// </summary>
		static NameValueCollection ReadForm(HttpListenerRequest request, Dictionary<string, byte[]> files)
		{
			NameValueCollection form = new NameValueCollection(request.QueryString);
			if (!request.HasEntityBody)
			{
				return form;
			}
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string contentType = request.ContentType ?? "";
			int boundaryIndex = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundaryIndex >= 0)
			{
				ReadMultipart(body, "--" + contentType.Substring(boundaryIndex + 9).Trim('"', ' '), form, files);
			}
			else
			{
				form.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8));
			}
			return form;
		}

		/// <summary>
		/// multipart/form-data を部分に分けます。行の区切りは CRLF でも LF でも受け付けます。
		/// </summary>
		static void ReadMultipart(byte[] body, string boundary, NameValueCollection form, Dictionary<string, byte[]> files)
		{
			// Latin-1 ならバイトと文字が１対１なので、位置をそのままバイトの位置に使えます
			string text = Encoding.GetEncoding("iso-8859-1").GetString(body);
			int start = text.IndexOf(boundary, StringComparison.Ordinal);
			while (start >= 0)
			{
				int partStart = start + boundary.Length;
				if (string.CompareOrdinal(text, partStart, "--", 0, 2) == 0)
				{
					break;
				}
				partStart = SkipLineBreak(text, partStart);
				int next = text.IndexOf(boundary, partStart, StringComparison.Ordinal);
				if (next < 0)
				{
					break;
				}
				int partEnd = next;
				if (partEnd > partStart && text[partEnd - 1] == '\n')
				{
					partEnd--;
					if (partEnd > partStart && text[partEnd - 1] == '\r')
					{
						partEnd--;
					}
				}
				int headerEnd = text.IndexOf("\n\n", partStart, StringComparison.Ordinal);
				int crlfEnd = text.IndexOf("\r\n\r\n", partStart, StringComparison.Ordinal);
				int contentStart;
				if (crlfEnd >= 0 && (headerEnd < 0 || crlfEnd < headerEnd))
				{
					headerEnd = crlfEnd;
					contentStart = crlfEnd + 4;
				}
				else
				{
					contentStart = headerEnd + 2;
				}
				if (headerEnd >= 0 && contentStart <= partEnd)
				{
					string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
					string name = GetHeaderParameter(headers, "name");
					string fileName = GetHeaderParameter(headers, "filename");
					if (name != null)
					{
						if (fileName != null)
						{
							byte[] data = new byte[partEnd - contentStart];
							Array.Copy(body, contentStart, data, 0, data.Length);
							files[name] = data;
							form.Add(name, fileName);
						}
						else
						{
							form.Add(name, Encoding.UTF8.GetString(body, contentStart, partEnd - contentStart));
						}
					}
				}
				start = next;
			}
		}

		static int SkipLineBreak(string text, int index)
		{
			if (index < text.Length && text[index] == '\r')
			{
				index++;
			}
			if (index < text.Length && text[index] == '\n')
			{
				index++;
			}
			return index;
		}

		/// <summary>
		/// Content-Disposition の name="…" や filename="…" の値
		/// </summary>
		static string GetHeaderParameter(string headers, string parameter)
		{
			string key = " " + parameter + "=\"";
			int index = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				key = ";" + parameter + "=\"";
				index = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			}
			if (index < 0)
			{
				return null;
			}
			int valueStart = index + key.Length;
			int valueEnd = headers.IndexOf('"', valueStart);
			return valueEnd < 0 ? null : headers.Substring(valueStart, valueEnd - valueStart);
		}

		#endregion
	}
}
