// Stand-in for the REST data service that 002_TalroRixConnector talks to (EvlaTia through RESTfulClient, at the
// setting RESTful.Server with RESTful.UserName / RESTful.Password): HTTP Basic with a 401 challenge first, tables of
// records kept as XML files in a folder on this machine, GET of a table's list, of one record and of the table names
// (with Last-Modified / If-Modified-Since and 304), and POST (insert), PUT (update) and DELETE of <Request><Object>
// bodies answered with one <item> per object. Replies are the XML that EvlaTia/RESTfulClient read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace RestServerStandIn
{
	/// <summary>
	/// REST データサービスの代わりに、127.0.0.1 の指定ポートで要求を受けます。
	/// 使い方: RestServer.exe ポート番号 フォルダ [ユーザ:パスワード ...]
	/// フォルダ: テーブル（テーブル名.xml）と users.txt（ユーザ・パスワードのタブ区切りを１行に１つ）。
	/// テーブルのファイルは &lt;table&gt; の中にレコードごとの &lt;Objects&gt;（その中に
	/// &lt;グループ&gt;&lt;列&gt;値&lt;/列&gt;&lt;/グループ&gt;）を持ちます。レコードのキーは、テーブル名と同じ
	/// グループ（なければ最初のグループ）の id 列です。
	/// </summary>
	static class Program
	{
		/// <summary>利用者一覧のファイル</summary>
		const string UsersFileName = "users.txt";

		/// <summary>Basic 認証の領域名</summary>
		const string Realm = "RESTful";

		/// <summary>キーの列名（EvlaTia.GetSchemaFields・MakeId が主キーとする列）</summary>
		const string KeyColumn = "id";

		static readonly Encoding Utf8 = new UTF8Encoding(false);

		/// <summary>テーブルを置くフォルダ</summary>
		static string root;

		/// <summary>コマンドラインで指定した利用者（ユーザ → パスワード）</summary>
		static readonly Dictionary<string, string> commandLineUsers = new Dictionary<string, string>();

		static int Main(string[] args)
		{
			int port;
			if (args.Length < 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535 || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: RestServer.exe <port> <existing folder> [user:password ...]");
				return 2;
			}
			root = Path.GetFullPath(args[1]);
			for (int i = 2; i < args.Length; i++)
			{
				int colon = args[i].IndexOf(':');
				if (colon <= 0)
				{
					Console.Error.WriteLine("user must be given as user:password: " + args[i]);
					return 2;
				}
				commandLineUsers[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
			}
			if (commandLineUsers.Count == 0 && !File.Exists(Path.Combine(root, UsersFileName)))
			{
				Console.Error.WriteLine("warning: no users (" + UsersFileName + " or user:password); every request is refused");
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("REST data service stand-in on http://127.0.0.1:" + port + "/ serving " + root);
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
						WriteError(context, 500, ex.Message);
					}
					catch (Exception)
					{
						// 応答を書き始めた後
					}
				}
				finally
				{
					Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.RawUrl + " " + context.Response.StatusCode);
					context.Response.Close();
				}
			}
		}

		/// <summary>
		/// パスとメソッドに応じて要求を処理します。
		/// パス: ".xml"（テーブル名の一覧）、"テーブル名[.xml]"、"テーブル名/キー[.xml]"、"テーブル名/列名/"（列の削除）。
		/// </summary>
		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			if (!IsAuthorized(request))
			{
				// 最初の要求（資格情報なし）にも、誤った資格情報にも、同じ 401 を返します
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
				WriteError(context, 401, "Unauthorized");
				return;
			}

			string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
			if (path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
			{
				path = path.Substring(0, path.Length - 4);
			}
			string[] parts = path.Split('/');
			string method = request.HttpMethod.ToUpperInvariant();
			if (path.Length == 0)
			{
				if (method == "GET")
					GetTableNames(context);
				else
					WriteError(context, 405, "Method Not Allowed");
				return;
			}
			if (parts.Length > 3 || (parts.Length == 3 && parts[2].Length != 0) || !IsTableName(parts[0]))
			{
				WriteError(context, 404, "Not Found");
				return;
			}
			string table = parts[0];
			string tablePath = Path.Combine(root, table + ".xml");
			if (method != "POST" && !File.Exists(tablePath))
			{
				WriteError(context, 404, "テーブル「" + table + "」がありません。");
				return;
			}
			XDocument data = File.Exists(tablePath) ? XDocument.Load(tablePath) : new XDocument(new XElement("table"));

			if (method == "GET")
			{
				if (parts.Length == 1)
					GetList(context, tablePath, data);
				else if (parts.Length == 2)
					GetRecord(context, tablePath, data, table, parts[1]);
				else
					WriteError(context, 404, "Not Found");
				return;
			}
			if (method != "POST" && method != "PUT" && method != "DELETE")
			{
				WriteError(context, 405, "Method Not Allowed");
				return;
			}

			List<XElement> objects;
			try
			{
				XDocument body;
				using (StreamReader reader = new StreamReader(request.InputStream, Utf8))
				{
					body = XDocument.Parse(reader.ReadToEnd());
				}
				objects = body.Root.Elements("Object").ToList();
			}
			catch (XmlException ex)
			{
				WriteError(context, 400, "要求の XML が正しくありません。" + ex.Message);
				return;
			}

			List<string> items = new List<string>();
			if (method == "DELETE" && parts.Length == 3)
			{
				// 列の削除（テーブル名/列名/）。列名は「グループ.列」か、すべてのグループの「列」です
				DeleteField(data, parts[1]);
			}
			else if (method == "DELETE" && parts.Length == 2)
			{
				// 主キーを URL で指定した１件の削除（本文は空の Object）
				XElement record = FindRecord(data, table, parts[1]);
				if (record == null)
				{
					WriteError(context, 404, "レコード「" + parts[1] + "」がありません。");
					return;
				}
				record.Remove();
				items.Add(parts[1]);
			}
			else if (parts.Length == 1)
			{
				foreach (XElement obj in objects)
				{
					if (method == "POST")
						items.Add(Insert(data, table, obj));
					else if (method == "PUT")
						items.Add(Update(data, table, obj));
					else
						items.Add(Delete(data, table, obj));
				}
			}
			else
			{
				WriteError(context, 405, "Method Not Allowed");
				return;
			}
			Save(tablePath, data);
			WriteXml(context, new XElement("response", items.Select(item => new XElement("item", item))));
		}

		#region 認証

		/// <summary>
		/// Authorization ヘッダの Basic 認証が、登録した利用者と一致するか調べます。
		/// </summary>
		static bool IsAuthorized(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return false;
			string decoded;
			try
			{
				decoded = Utf8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
			}
			catch (FormatException)
			{
				return false;
			}
			int colon = decoded.IndexOf(':');
			if (colon < 0)
				return false;
			string password;
			return ReadUsers().TryGetValue(decoded.Substring(0, colon), out password) && password == decoded.Substring(colon + 1);
		}

		/// <summary>
		/// users.txt（ユーザ・パスワードのタブ区切り）とコマンドラインの利用者を読みます（要求ごとに読み直します）。
		/// </summary>
		static Dictionary<string, string> ReadUsers()
		{
			Dictionary<string, string> users = new Dictionary<string, string>(commandLineUsers);
			string path = Path.Combine(root, UsersFileName);
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path, Utf8))
				{
					string[] fields = line.Split('\t');
					if (fields.Length >= 2 && fields[0].Length != 0)
						users[fields[0]] = fields[1];
				}
			}
			return users;
		}

		#endregion

		#region 読み込み

		// 応答は改行やインデントを入れずに書きます。EvlaTia の読み取り（SkipToResponse の後に要素を数える）は、
		// response の最初の子が要素であることを前提にしています。

		/// <summary>
		/// テーブル名の一覧: &lt;response&gt;&lt;Tables&gt;&lt;テーブル名&gt;&lt;/テーブル名&gt;…&lt;/Tables&gt;&lt;/response&gt;
		/// </summary>
		static void GetTableNames(HttpListenerContext context)
		{
			List<FileInfo> files = new DirectoryInfo(root).GetFiles("*.xml")
				.Where(file => IsTableName(Path.GetFileNameWithoutExtension(file.Name)))
				.OrderBy(file => file.Name, StringComparer.Ordinal).ToList();
			DateTime modified = files.Count == 0 ? Directory.GetLastWriteTimeUtc(root) : files.Max(file => file.LastWriteTimeUtc);
			if (NotModified(context, modified))
				return;
			// 空要素にせず終了タグを書きます（GetSchemaTables は終了タグまで読み飛ばします）
			XElement tables = new XElement("Tables", files.Select(file => new XElement(Path.GetFileNameWithoutExtension(file.Name), "")));
			WriteXml(context, new XElement("response", tables));
		}

		/// <summary>
		/// テーブルのレコード一覧: レコードごとに &lt;Objects&gt;&lt;グループ&gt;&lt;列&gt;値&lt;/列&gt;…&lt;/グループ&gt;&lt;/Objects&gt;
		/// </summary>
		static void GetList(HttpListenerContext context, string tablePath, XDocument data)
		{
			if (NotModified(context, File.GetLastWriteTimeUtc(tablePath)))
				return;
			WriteXml(context, new XElement("response", data.Root.Elements("Objects")));
		}

		/// <summary>
		/// １件のレコード: &lt;response&gt;&lt;Objects&gt;&lt;Object&gt;&lt;グループ&gt;…&lt;/Object&gt;&lt;/Objects&gt;&lt;/response&gt;
		/// （EvlaTia.SelectRecord は s で終わる要素に入り、次の要素を１件として読みます）
		/// </summary>
		static void GetRecord(HttpListenerContext context, string tablePath, XDocument data, string table, string key)
		{
			XElement record = FindRecord(data, table, key);
			if (record == null)
			{
				WriteError(context, 404, "レコード「" + key + "」がありません。");
				return;
			}
			if (NotModified(context, File.GetLastWriteTimeUtc(tablePath)))
				return;
			WriteXml(context, new XElement("response", new XElement("Objects", new XElement("Object", record.Elements()))));
		}

		/// <summary>
		/// Last-Modified を付け、If-Modified-Since 以降に更新されていなければ 304 を返します。
		/// </summary>
		static bool NotModified(HttpListenerContext context, DateTime modifiedUtc)
		{
			DateTime modified = TruncateToSeconds(modifiedUtc);
			context.Response.AppendHeader("Last-Modified", modified.ToString("r", CultureInfo.InvariantCulture));
			DateTime since;
			string header = context.Request.Headers["If-Modified-Since"];
			if (header != null && DateTime.TryParse(header, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && modified <= since)
			{
				context.Response.StatusCode = 304;
				return true;
			}
			return false;
		}

		#endregion

		#region 書き込み

		/// <summary>
		/// レコードを追加し、新しいキーを返します。キーがなければ、数値のキーの最大値＋１を付けます。
		/// 同じキーのレコードがあれば "error" です。
		/// </summary>
		static string Insert(XDocument data, string table, XElement obj)
		{
			XElement keyGroup = KeyGroup(obj, table);
			if (keyGroup == null)
				return "error";
			XElement keyElement = keyGroup.Element(KeyColumn);
			string key = keyElement == null ? "" : keyElement.Value;
			if (key.Length == 0)
			{
				long max = 0;
				foreach (XElement record in data.Root.Elements("Objects"))
				{
					long number;
					if (long.TryParse(KeyOf(record, table), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number > max)
						max = number;
				}
				key = (max + 1).ToString(CultureInfo.InvariantCulture);
				if (keyElement == null)
					keyGroup.AddFirst(new XElement(KeyColumn, key));
				else
					keyElement.Value = key;
			}
			else if (FindRecord(data, table, key) != null)
			{
				return "error";
			}
			data.Root.Add(new XElement("Objects", obj.Elements()));
			return key;
		}

		/// <summary>
		/// キーが一致するレコードの列を、要求の値で書き換えます（ない列は加えます）。
		/// </summary>
		static string Update(XDocument data, string table, XElement obj)
		{
			string key = KeyOf(obj, table);
			XElement record = key == null ? null : FindRecord(data, table, key);
			if (record == null)
				return "error";
			foreach (XElement group in obj.Elements())
			{
				XElement target = record.Element(group.Name);
				if (target == null)
				{
					record.Add(new XElement(group));
					continue;
				}
				foreach (XElement column in group.Elements())
				{
					XElement current = target.Element(column.Name);
					if (current == null)
						target.Add(new XElement(column.Name, column.Value));
					else
						current.Value = column.Value;
				}
			}
			return key;
		}

		/// <summary>
		/// キーが一致するレコードを削除します。
		/// </summary>
		static string Delete(XDocument data, string table, XElement obj)
		{
			string key = KeyOf(obj, table);
			XElement record = key == null ? null : FindRecord(data, table, key);
			if (record == null)
				return "error";
			record.Remove();
			return key;
		}

		/// <summary>
		/// すべてのレコードから列を削除します。
		/// </summary>
		static void DeleteField(XDocument data, string field)
		{
			int dot = field.IndexOf('.');
			foreach (XElement record in data.Root.Elements("Objects"))
			{
				foreach (XElement group in record.Elements().ToList())
				{
					if (dot >= 0 && group.Name.LocalName != field.Substring(0, dot))
						continue;
					string column = dot >= 0 ? field.Substring(dot + 1) : field;
					foreach (XElement element in group.Elements().Where(e => e.Name.LocalName == column).ToList())
						element.Remove();
				}
			}
		}

		/// <summary>
		/// テーブルを書き出します。更新時刻は前回より必ず１秒以上進めます（Last-Modified は秒単位のため、
		/// 同じ秒の中の書き込みでも古いキャッシュに 304 を返さないようにします）。
		/// </summary>
		static void Save(string tablePath, XDocument data)
		{
			DateTime modified = TruncateToSeconds(DateTime.UtcNow);
			if (File.Exists(tablePath))
			{
				DateTime previous = TruncateToSeconds(File.GetLastWriteTimeUtc(tablePath));
				if (modified <= previous)
					modified = previous.AddSeconds(1);
			}
			string temp = tablePath + ".tmp";
			data.Save(temp);
			if (File.Exists(tablePath))
				File.Delete(tablePath);
			File.Move(temp, tablePath);
			File.SetLastWriteTimeUtc(tablePath, modified);
		}

		#endregion

		#region レコード

		/// <summary>
		/// キーの列を持つグループ（テーブル名と同じグループ、なければ最初のグループ）を返します。
		/// </summary>
		static XElement KeyGroup(XElement record, string table)
		{
			return record.Elements().FirstOrDefault(group => group.Name.LocalName == table) ?? record.Elements().FirstOrDefault();
		}

		static string KeyOf(XElement record, string table)
		{
			XElement group = KeyGroup(record, table);
			XElement key = group == null ? null : group.Element(KeyColumn);
			return key == null || key.Value.Length == 0 ? null : key.Value;
		}

		static XElement FindRecord(XDocument data, string table, string key)
		{
			return data.Root.Elements("Objects").FirstOrDefault(record => KeyOf(record, table) == key);
		}

		/// <summary>
		/// テーブル名は XML の要素名にでき、フォルダの中のファイル名になるものに限ります。
		/// </summary>
		static bool IsTableName(string name)
		{
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOf(':') >= 0)
				return false;
			try
			{
				XmlConvert.VerifyName(name);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		#endregion

		#region 応答

		/// <summary>
		/// エラー: &lt;response&gt;&lt;message&gt;…&lt;/message&gt;&lt;url&gt;要求の URL&lt;/url&gt;&lt;/response&gt;
		/// </summary>
		static void WriteError(HttpListenerContext context, int status, string message)
		{
			context.Response.StatusCode = status;
			WriteXml(context, new XElement("response", new XElement("message", message), new XElement("url", context.Request.Url.ToString())));
		}

		static void WriteXml(HttpListenerContext context, XElement content)
		{
			byte[] body = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + content.ToString(SaveOptions.DisableFormatting));
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		static DateTime TruncateToSeconds(DateTime time)
		{
			return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
		}

		#endregion
	}
}
