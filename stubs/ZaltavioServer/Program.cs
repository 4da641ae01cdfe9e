// Stand-in for the SIまる API that TalroRix.Zaltavio.ZaltavioAPIClient talks to (at its ZaltavioURL, with HTTP Basic
// BasicAccount/BasicPassword): the challenge login of api.php (response = sha512(user + challenge + sha512(password))),
// partner/api.php (sites), member/api.php (members), message/api.php (received messages, subject messages, and sending
// a subject message with multipart file_N attachments), message/attachments-api.php (one attachment, with
// Last-Modified / If-Modified-Since and 304) and subject/api.php (subjects, state=all|active|closed). Members, sites
// and subjects come from a data file in a folder on this machine; messages and attached files are kept there too.
// Replies are the XML that ZaltavioAPIClient reads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace ZaltavioServerStandIn
{
	/// <summary>
	/// SIまるAPIの代わりに、127.0.0.1 の指定ポートで要求を受けます。
	/// 使い方: ZaltavioServer.exe ポート番号 フォルダ [--basic アカウント:パスワード]
	/// フォルダ: zaltavio.xml（Site・Member・Subject を並べたもの。サーバーが Message・Attachment を加えます）と
	/// attachments/（添付ファイルの中身）。--basic を指定すると、すべての要求に Basic 認証を求めます。
	/// </summary>
	static class Program
	{
		/// <summary>データのファイル</summary>
		const string DataFileName = "zaltavio.xml";

		/// <summary>添付ファイルの中身を置くサブフォルダ</summary>
		const string AttachmentFolderName = "attachments";

		/// <summary>操作しないままセッションが切れるまでの時間</summary>
		static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(60);

		/// <summary>チャレンジに応答できる時間</summary>
		static readonly TimeSpan ChallengeLifetime = TimeSpan.FromMinutes(5);

		/// <summary>１ページあたりの最大件数（count を省略したときの件数）</summary>
		const int MaxCount = 150;

		const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		static readonly string[] SiteFields = { "ID", "Name", "Tel", "Fax", "Country", "Category", "CategoryID", "AnnualRevenue",
			"PersonInCharge", "Address", "Prefecture", "PrefectureID", "Capital", "Employees", "MainCustomer", "Signup", "Email", "Summary" };

		static readonly string[] SubjectFields = { "ID", "Title", "Summary", "Note", "ReferURL", "SubjectCategoryID", "SubjectCategory",
			"ProductCategoryID", "ProductCategory", "Price", "EstimatedCount", "Imprint", "DeliveryTime", "Created", "DeadLine" };

		static readonly Encoding Utf8 = new UTF8Encoding(false);

		static string root;
		static XDocument data;
		static string basicAccount;
		static string basicPassword;

		/// <summary>発行したセッション（セッションID → ログイン情報）</summary>
		static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

		/// <summary>応答を待っているチャレンジ（チャレンジ → 発行時刻）</summary>
		static readonly Dictionary<string, DateTime> challenges = new Dictionary<string, DateTime>();

		class Session
		{
			internal string MemberId;
			internal DateTime LastUsed;
		}

		static int Main(string[] args)
		{
			int port;
			int colon = args.Length == 4 && args[2] == "--basic" ? args[3].IndexOf(':') : -1;
			if ((args.Length != 2 && colon <= 0) || !int.TryParse(args[0], out port) || port <= 0 || port > 65535 || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: ZaltavioServer.exe <port> <existing folder> [--basic account:password]");
				return 2;
			}
			if (colon > 0)
			{
				basicAccount = args[3].Substring(0, colon);
				basicPassword = args[3].Substring(colon + 1);
			}
			root = Path.GetFullPath(args[1]);
			Directory.CreateDirectory(Path.Combine(root, AttachmentFolderName));
			string dataPath = Path.Combine(root, DataFileName);
			if (File.Exists(dataPath))
			{
				data = XDocument.Load(dataPath);
			}
			else
			{
				data = new XDocument(new XElement("Zaltavio"));
				Save();
				Console.Error.WriteLine("warning: " + dataPath + " was created empty; add Member elements to log in");
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("SIまる API stand-in on http://127.0.0.1:" + port + "/ serving " + root);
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
						Reply(context, Error(ex.Message));
					}
					catch (Exception)
					{
						// 応答を書き始めた後
					}
				}
				finally
				{
					Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Response.StatusCode);
					context.Response.Close();
				}
			}
		}

		/// <summary>
		/// パスに応じて要求を処理します。api.php 以外はログイン済みのセッション（sessionid）が必要です。
		/// </summary>
		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			if (basicAccount != null && !IsBasicAuthorized(request))
			{
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SIまる\"");
				context.Response.StatusCode = 401;
				Reply(context, Error("Basic 認証が必要です。"));
				return;
			}
			string rawUrl = request.RawUrl;
			int question = rawUrl.IndexOf('?');
			NameValueCollection query = HttpUtility.ParseQueryString(question < 0 ? "" : rawUrl.Substring(question + 1), Encoding.UTF8);
			string path = request.Url.AbsolutePath.TrimStart('/');
			string[] known = { "api.php", "partner/api.php", "member/api.php", "message/api.php", "message/attachments-api.php", "subject/api.php" };
			if (!known.Contains(path))
			{
				context.Response.StatusCode = 404;
				Reply(context, Error("API がありません。(" + path + ")"));
				return;
			}
			if (path == "api.php")
			{
				Reply(context, SessionReply(query));
				return;
			}
			XElement me = SessionMember(query["sessionid"]);
			if (me == null)
			{
				context.Response.StatusCode = path == "message/attachments-api.php" ? 403 : 200;
				Reply(context, Error("SIまるにログインしていません。"));
				return;
			}
			switch (path)
			{
				case "partner/api.php":
					Reply(context, ListSites(query));
					break;
				case "member/api.php":
					Reply(context, ListMembers(query));
					break;
				case "subject/api.php":
					Reply(context, ListSubjects(query, me));
					break;
				case "message/api.php":
					if (request.HttpMethod == "POST")
						Reply(context, SendSubjectMessage(request, query, me));
					else if (query["filter"] != null)
						Reply(context, ListMessages(query, me, true));
					else
						Reply(context, ListMessages(query, me, false));
					break;
				default:
					SendAttachment(context, query, me);
					break;
			}
		}

		#region ログイン

		static bool IsBasicAuthorized(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return false;
			try
			{
				return Utf8.GetString(Convert.FromBase64String(header.Substring(6).Trim())) == basicAccount + ":" + basicPassword;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// api.php: logout=1 ならセッションを終え、userid と response があればチャレンジへの応答を調べてログインさせ、
		/// どちらでもなければ、sessionid が有効ならログイン済み、そうでなければ新しいチャレンジを返します。
		/// SessionInfo の Id はログインしたときだけ返します（クライアントは Id があればログイン済みとします）。
		/// </summary>
		static XElement SessionReply(NameValueCollection query)
		{
			string sessionId = query["sessionid"];
			if (query["logout"] == "1")
			{
				if (sessionId != null)
					sessions.Remove(sessionId);
				return Ok(0, 0, 0, SessionInfo("", "", false));
			}
			string userId = query["userid"];
			if (userId != null)
			{
				XElement member = data.Root.Elements("Member").FirstOrDefault(m => V(m, "UserID") == userId);
				RemoveExpiredChallenges();
				string answered = member == null ? null : challenges.Keys.FirstOrDefault(challenge =>
					Sha512(userId + challenge + Sha512(V(member, "Password"))) == query["response"]);
				if (answered == null)
				{
					XElement refused = Error("ユーザーIDまたはパスワードが正しくありません。");
					refused.Element("SessionInfo").ReplaceWith(SessionInfo("", NewChallenge(), false));
					return refused;
				}
				challenges.Remove(answered);
				string newId = Guid.NewGuid().ToString("N");
				sessions[newId] = new Session { MemberId = V(member, "ID"), LastUsed = DateTime.UtcNow };
				return Ok(0, 0, 0, SessionInfo(newId, "", true));
			}
			if (SessionMember(sessionId) != null)
				return Ok(0, 0, 0, SessionInfo(sessionId, "", true));
			return Ok(0, 0, 0, SessionInfo("", NewChallenge(), false));
		}

		static string NewChallenge()
		{
			RemoveExpiredChallenges();
			byte[] bytes = new byte[16];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}
			string challenge = string.Concat(bytes.Select(b => b.ToString("x2")));
			challenges[challenge] = DateTime.UtcNow;
			return challenge;
		}

		static void RemoveExpiredChallenges()
		{
			foreach (string challenge in challenges.Where(pair => DateTime.UtcNow - pair.Value > ChallengeLifetime).Select(pair => pair.Key).ToList())
				challenges.Remove(challenge);
		}

		/// <summary>
		/// 有効なセッションのメンバーを返します（なければ null）。
		/// </summary>
		static XElement SessionMember(string sessionId)
		{
			Session session;
			if (sessionId == null || !sessions.TryGetValue(sessionId, out session))
				return null;
			if (DateTime.UtcNow - session.LastUsed > SessionLifetime)
			{
				sessions.Remove(sessionId);
				return null;
			}
			session.LastUsed = DateTime.UtcNow;
			return FindById("Member", session.MemberId);
		}

		/// <summary>
		/// クライアントと同じハッシュ（UTF-8 の SHA-512 を小文字の16進数で）
		/// </summary>
		static string Sha512(string s)
		{
			using (SHA512 sha = SHA512.Create())
			{
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
			}
		}

		#endregion

		#region 一覧

		/// <summary>
		/// partner/api.php: サイト一覧（id、word: サイトの項目を検索、name: メンバー名で検索、category: カテゴリID）
		/// </summary>
		static XElement ListSites(NameValueCollection query)
		{
			IEnumerable<XElement> sites = data.Root.Elements("Site");
			if (query["id"] != null)
				sites = sites.Where(s => V(s, "ID") == query["id"]);
			if (query["word"] != null)
				sites = sites.Where(s => s.Elements().Any(e => e.Value.Contains(query["word"])));
			if (query["name"] != null)
				sites = sites.Where(s => data.Root.Elements("Member").Any(m => V(m, "SiteID") == V(s, "ID") && V(m, "Name").Contains(query["name"])));
			if (query["category"] != null)
				sites = sites.Where(s => V(s, "CategoryID") == query["category"]);
			return Page(query, sites, "Name", "Signup", "SiteList", s => SiteXml("Site", s));
		}

		/// <summary>
		/// member/api.php: メンバー一覧（id、subjectid: 案件のメンバー、name: 名前で検索）
		/// </summary>
		static XElement ListMembers(NameValueCollection query)
		{
			IEnumerable<XElement> members = data.Root.Elements("Member");
			if (query["id"] != null)
				members = members.Where(m => V(m, "ID") == query["id"]);
			if (query["subjectid"] != null)
			{
				XElement subject = FindById("Subject", query["subjectid"]);
				members = members.Where(m => subject != null && Ids(V(subject, "MemberIDs")).Contains(V(m, "ID")));
			}
			if (query["name"] != null)
				members = members.Where(m => V(m, "Name").Contains(query["name"]));
			return Page(query, members, "Name", "ID", "MemberList", m => MemberXml("Member", m));
		}

		/// <summary>
		/// subject/api.php: 見られる案件の一覧（id、state=all|active|closed）
		/// </summary>
		static XElement ListSubjects(NameValueCollection query, XElement me)
		{
			IEnumerable<XElement> subjects = data.Root.Elements("Subject").Where(s => CanSee(s, me));
			if (query["id"] != null)
				subjects = subjects.Where(s => V(s, "ID") == query["id"]);
			if (query["state"] == "active" || query["state"] == "closed")
				subjects = subjects.Where(s => State(s).ToLowerInvariant() == query["state"]);
			return Page(query, subjects, "Title", "Created", "SubjectList", SubjectXml);
		}

		/// <summary>
		/// message/api.php（GET）: filter がなければ受信メッセージ、あれば案件メッセージ
		/// （all: 見られる案件のすべて、receive: 受信、send: 送信、new: 未読の受信。subjectid で案件を絞ります）。
		/// 返した受信メッセージは既読になります。
		/// </summary>
		static XElement ListMessages(NameValueCollection query, XElement me, bool subjectMessages)
		{
			string myId = V(me, "ID");
			IEnumerable<XElement> messages = data.Root.Elements("Message").Where(m => IsReceived(m, me));
			if (subjectMessages)
			{
				switch (query["filter"])
				{
					case "send":
						messages = data.Root.Elements("Message").Where(m => V(m, "SenderID") == myId);
						break;
					case "new":
						messages = messages.Where(m => !Ids(V(m, "OpenedBy")).Contains(myId));
						break;
					case "all":
						messages = data.Root.Elements("Message").Where(m => CanSee(FindById("Subject", V(m, "SubjectID")), me));
						break;
				}
				if (query["subjectid"] != null)
					messages = messages.Where(m => V(m, "SubjectID") == query["subjectid"]);
			}
			XElement reply = Page(query, messages, "Title", "ReceiptTime", "Messages", m => MessageXml(m, me, subjectMessages));
			bool opened = false;
			foreach (XElement item in reply.Element("Messages").Elements())
			{
				XElement message = FindById("Message", item.Element("ID").Value);
				if (IsReceived(message, me) && !Ids(V(message, "OpenedBy")).Contains(myId))
				{
					message.SetElementValue("OpenedBy", string.Join(",", Ids(V(message, "OpenedBy")).Concat(new[] { myId })));
					opened = true;
				}
			}
			if (opened)
				Save();
			return reply;
		}

		/// <summary>
		/// 並び替え（sort=name|date、desc=1、既定は ID 順）とページ分け（page は 1 から、count は 150 件まで）をして、
		/// ResultInfo と一覧の要素を返します。
		/// </summary>
		static XElement Page(NameValueCollection query, IEnumerable<XElement> items, string nameKey, string dateKey, string listName, Func<XElement, XElement> toXml)
		{
			List<XElement> list = query["sort"] == "name" ? items.OrderBy(e => V(e, nameKey), StringComparer.Ordinal).ToList()
				: query["sort"] == "date" ? items.OrderBy(e => V(e, dateKey), StringComparer.Ordinal).ToList()
				: items.OrderBy(e => Number(V(e, "ID"))).ToList();
			if (query["desc"] == "1")
				list.Reverse();
			int page = Math.Max(1, (int)Number(query["page"]));
			int count = (int)Number(query["count"]);
			if (count <= 0 || count > MaxCount)
				count = MaxCount;
			List<XElement> shown = list.Skip((page - 1) * count).Take(count).ToList();
			return Ok(shown.Count, page, list.Count, new XElement(listName, shown.Select(toXml)));
		}

		#endregion

		#region 案件メッセージの送信と添付ファイル

		/// <summary>
		/// message/api.php（POST）: 案件（subjectid）へメッセージ（title、message、to: 宛先メンバーID）を送り、
		/// file_N の添付ファイルを filecode（２つめからは filecode-2, -3 …、省略時は新しいコード）で保存します。
		/// </summary>
		static XElement SendSubjectMessage(HttpListenerRequest request, NameValueCollection query, XElement me)
		{
			XElement subject = FindById("Subject", query["subjectid"]);
			if (subject == null || !CanSee(subject, me))
				return Error("案件が見つかりません。");
			if (State(subject) == "Closed")
				return Error("案件は終了しています。");
			List<KeyValuePair<string, byte[]>> files = ReadFiles(request);

			string messageId = (data.Root.Elements("Message").Select(m => Number(V(m, "ID"))).DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
			data.Root.Add(new XElement("Message",
				new XElement("ID", messageId),
				new XElement("SubjectID", V(subject, "ID")),
				new XElement("SenderID", V(me, "ID")),
				new XElement("To", query["to"] ?? ""),
				new XElement("Title", query["title"] ?? ""),
				new XElement("Message", query["message"] ?? ""),
				new XElement("ReceiptTime", DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture)),
				new XElement("OpenedBy", "")));

			XElement stored = new XElement("Files");
			XElement failed = new XElement("Failed");
			string firstCode = null;
			for (int i = 0; i < files.Count; i++)
			{
				string fileName = Path.GetFileName(files[i].Key ?? "");
				if (fileName.Length == 0)
				{
					failed.Add(new XElement("File", files[i].Key ?? ""));
					continue;
				}
				string fileCode = string.IsNullOrEmpty(query["filecode"]) ? Guid.NewGuid().ToString("N").Substring(0, 12)
					: i == 0 ? query["filecode"] : query["filecode"] + "-" + (i + 1);
				string storedName = Guid.NewGuid().ToString("N") + ".dat";
				File.WriteAllBytes(Path.Combine(root, AttachmentFolderName, storedName), files[i].Value);
				data.Root.Add(new XElement("Attachment",
					new XElement("SubjectID", V(subject, "ID")),
					new XElement("FileCode", fileCode),
					new XElement("FileName", fileName),
					new XElement("StoredName", storedName),
					new XElement("MessageID", messageId)));
				stored.Add(new XElement("File", fileName));
				if (firstCode == null)
					firstCode = fileCode;
			}
			Save();
			return Ok(1, 1, 1, new XElement("SendResult",
				new XElement("SubjectID", V(subject, "ID")),
				new XElement("Title", query["title"] ?? ""),
				new XElement("Message", query["message"] ?? ""),
				new XElement("AccessCode", firstCode == null ? "" : V(subject, "ID") + "-" + firstCode),
				new XElement("FileCount", stored.Elements().Count()),
				stored, failed));
		}

		/// <summary>
		/// message/attachments-api.php: 案件（subjectid）のファイルコード（filecode）で最後に送られたファイルを返します。
		/// ファイル名は Content-Disposition（"attachment; filename=" のあとに URL エンコード）、
		/// アクセスコードは X-Zaltavio-Accesscode で知らせます。
		/// </summary>
		static void SendAttachment(HttpListenerContext context, NameValueCollection query, XElement me)
		{
			XElement subject = FindById("Subject", query["subjectid"]);
			XElement attachment = subject == null || !CanSee(subject, me) ? null : data.Root.Elements("Attachment")
				.Where(a => V(a, "SubjectID") == V(subject, "ID") && V(a, "FileCode") == query["filecode"])
				.OrderBy(a => Number(V(a, "MessageID"))).LastOrDefault();
			string path = attachment == null ? null : Path.Combine(root, AttachmentFolderName, V(attachment, "StoredName"));
			if (path == null || !File.Exists(path))
			{
				context.Response.StatusCode = 404;
				Reply(context, Error("添付ファイルが見つかりません。"));
				return;
			}
			HttpListenerResponse response = context.Response;
			DateTime modified = File.GetLastWriteTimeUtc(path);
			modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			response.AppendHeader("Last-Modified", modified.ToString("r", CultureInfo.InvariantCulture));
			DateTime since;
			string header = context.Request.Headers["If-Modified-Since"];
			if (header != null && DateTime.TryParse(header, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && modified <= since)
			{
				response.StatusCode = 304;
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			response.AppendHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(V(attachment, "FileName"), Encoding.UTF8));
			response.AppendHeader("X-Zaltavio-Accesscode", V(subject, "ID") + "-" + V(attachment, "FileCode"));
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// multipart/form-data の本文から、file_N のファイル（ファイル名と中身）を順に取り出します。
		/// </summary>
		static List<KeyValuePair<string, byte[]>> ReadFiles(HttpListenerRequest request)
		{
			List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
			string contentType = request.ContentType ?? "";
			int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0)
				return files;
			string boundary = contentType.Substring(b + 9).Split(';')[0].Trim().Trim('"');
			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
			// 最初の区切りは本文の先頭にあり、前に改行がありません
			int position = IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary), 0);
			while (position >= 0)
			{
				int partStart = position + delimiter.Length - 2;
				if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
					break;
				int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
				if (headerEnd < 0)
					break;
				int next = IndexOf(body, delimiter, headerEnd + 4);
				if (next < 0)
					break;
				string headers = Utf8.GetString(body, partStart, headerEnd - partStart);
				string name = HeaderParameter(headers, "name");
				if (name != null && name.StartsWith("file_", StringComparison.Ordinal))
				{
					byte[] content = new byte[next - headerEnd - 4];
					Array.Copy(body, headerEnd + 4, content, 0, content.Length);
					files.Add(new KeyValuePair<string, byte[]>(HeaderParameter(headers, "filename"), content));
				}
				position = next + 2;
			}
			return files;
		}

		static string HeaderParameter(string headers, string parameter)
		{
			string key = "; " + parameter + "=\"";
			int start = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (start < 0)
				return null;
			start += key.Length;
			int end = headers.IndexOf('"', start);
			return end < 0 ? null : headers.Substring(start, end - start);
		}

		static int IndexOf(byte[] data, byte[] pattern, int start)
		{
			for (int i = start; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}

		#endregion

		#region データ

		static string V(XElement element, string name)
		{
			XElement child = element == null ? null : element.Element(name);
			return child == null ? "" : child.Value;
		}

		static long Number(string s)
		{
			long value;
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		/// <summary>
		/// カンマ区切りのIDの並び
		/// </summary>
		static List<string> Ids(string list)
		{
			return list.Split(',').Select(id => id.Trim()).Where(id => id.Length != 0).ToList();
		}

		static XElement FindById(string elementName, string id)
		{
			return id == null ? null : data.Root.Elements(elementName).FirstOrDefault(e => V(e, "ID") == id);
		}

		/// <summary>
		/// 案件の状態（Active または Closed、既定は Active）
		/// </summary>
		static string State(XElement subject)
		{
			return V(subject, "State") == "Closed" ? "Closed" : "Active";
		}

		/// <summary>
		/// OnlyMember の案件は、MemberIDs に挙がったメンバーだけが見られます。
		/// </summary>
		static bool CanSee(XElement subject, XElement me)
		{
			return subject != null && (V(subject, "OnlyMember") != "1" || Ids(V(subject, "MemberIDs")).Contains(V(me, "ID")));
		}

		/// <summary>
		/// 自分が受け取ったメッセージか（To があればその宛先、なければ案件を見られる送信者以外のメンバー）
		/// </summary>
		static bool IsReceived(XElement message, XElement me)
		{
			string myId = V(me, "ID");
			if (V(message, "SenderID") == myId)
				return false;
			List<string> to = Ids(V(message, "To"));
			return to.Count != 0 ? to.Contains(myId) : CanSee(FindById("Subject", V(message, "SubjectID")), me);
		}

		static void Save()
		{
			string path = Path.Combine(root, DataFileName);
			data.Save(path + ".tmp");
			if (File.Exists(path))
				File.Delete(path);
			File.Move(path + ".tmp", path);
		}

		#endregion

		#region 応答

		/// <summary>
		/// 改行を &lt;br /&gt; にします（クライアントが改行に戻します）。
		/// </summary>
		static string Br(string text)
		{
			return text.Replace("\r\n", "\n").Replace("\n", "<br />");
		}

		static XElement SiteXml(string elementName, XElement site)
		{
			return new XElement(elementName, SiteFields.Select(field => new XElement(field, field == "Summary" ? Br(V(site, field)) : V(site, field))));
		}

		static XElement MemberXml(string elementName, XElement member)
		{
			return new XElement(elementName,
				new XElement("ID", V(member, "ID")),
				new XElement("Name", V(member, "Name")),
				new XElement("Belonging", V(member, "Belonging")),
				SiteXml("Site", FindById("Site", V(member, "SiteID"))));
		}

		static XElement SubjectXml(XElement subject)
		{
			return new XElement("Subject",
				SubjectFields.Select(field => new XElement(field, V(subject, field))),
				SiteXml("Planner", FindById("Site", V(subject, "PlannerID"))),
				new XElement("OnlyMember", V(subject, "OnlyMember") == "1" ? "1" : "0"),
				new XElement("State", State(subject)));
		}

		/// <summary>
		/// メッセージ（受信メッセージなら Replied、案件メッセージなら Attached・SubjectID・AttachedFile を付けます）。
		/// Opened は、受け取ったものなら自分が読んだか、送ったものなら宛先のだれかが読んだかです。
		/// </summary>
		static XElement MessageXml(XElement message, XElement me, bool subjectMessage)
		{
			string myId = V(me, "ID");
			List<string> openedBy = Ids(V(message, "OpenedBy"));
			bool opened = V(message, "SenderID") == myId ? openedBy.Count != 0 : openedBy.Contains(myId);
			XElement xml = new XElement("Message",
				new XElement("ID", V(message, "ID")),
				new XElement("Title", V(message, "Title")),
				new XElement("Message", Br(V(message, "Message"))),
				new XElement("ReceiptTime", V(message, "ReceiptTime")),
				new XElement("Opened", opened ? "1" : "0"));
			if (subjectMessage)
			{
				XElement attachment = data.Root.Elements("Attachment").FirstOrDefault(a => V(a, "MessageID") == V(message, "ID"));
				xml.Add(new XElement("Attached", attachment != null ? "1" : "0"), new XElement("SubjectID", V(message, "SubjectID")));
				if (attachment != null)
					xml.Add(new XElement("AttachedFile", new XElement("FileName", V(attachment, "FileName")), new XElement("FileCode", V(attachment, "FileCode"))));
			}
			else
			{
				// 同じ案件に、このあと自分が送ったメッセージがあれば返信済み
				bool replied = data.Root.Elements("Message").Any(m => V(m, "SubjectID") == V(message, "SubjectID")
					&& V(m, "SenderID") == myId && Number(V(m, "ID")) > Number(V(message, "ID")));
				xml.Add(new XElement("Replied", replied ? "1" : "0"));
			}
			xml.Add(MemberXml("Sender", FindById("Member", V(message, "SenderID"))));
			return xml;
		}

		static XElement SessionInfo(string id, string challenge, bool loggedIn)
		{
			return new XElement("SessionInfo", new XElement("Id", id), new XElement("Challenge", challenge), new XElement("LoggedIn", loggedIn ? "1" : "0"));
		}

		static XElement ResultInfo(int status, int count, int page, int total, string message)
		{
			return new XElement("ResultInfo", new XElement("Count", count), new XElement("Status", status), new XElement("Page", page),
				new XElement("Total", total), new XElement("Message", message));
		}

		static XElement Ok(int count, int page, int total, XElement content)
		{
			return new XElement("Response", ResultInfo(0, count, page, total, ""), content);
		}

		/// <summary>
		/// エラー（Status -1）。どの API の応答として読まれてもよいように、空の一覧と空の SessionInfo を付けます。
		/// </summary>
		static XElement Error(string message)
		{
			return new XElement("Response", ResultInfo(-1, 0, 0, 0, message), SessionInfo("", "", false),
				new XElement("SiteList"), new XElement("MemberList"), new XElement("Messages"), new XElement("Message"),
				new XElement("ReplyTo"), new XElement("SubjectList"));
		}

		static void Reply(HttpListenerContext context, XElement content)
		{
			byte[] body = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + content.ToString());
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		#endregion
	}
}
