/*
 * Keeps the license state of the product. LoadLicenseFile parses the key=value lines of the
 * license file into the LicenseStore, and CheckAllLicenses then picks the main license and derives
 * Status and LastMessage from it. Every server call goes through RequestServer, which posts form
 * values (key, site ID, MAC address, machine ID, version) and returns the parsed XML reply.
 * ApplyResponse replaces the stored licenses with the reply's entries, writes the file with
 * SaveLicenseFile and checks again. Sub-licenses for vendor products share the same list and are
 * told apart by a non-empty vendor ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ライセンスを管理します。
	/// ライセンスファイル（license.txt / license4.txt）を読み書きし、状態と有効期限を確認し、
	/// ライセンスサーバーにライセンスの認証・更新・解除を依頼します。
	/// </summary>
	class LicenseManager
	{
		#region 定数

		/// <summary>既定のライセンスサーバーのURL</summary>
		internal const string DefaultServerUrl = "https://secure.site-server.example/license/";

		/// <summary>本体の製品名（ライセンスファイルの product）</summary>
		internal const string MainProductName = "Contexer";

		/// <summary>AW-ID（個人）ライセンスのサイトID</summary>
		internal const string PersonalSiteId = "Personal";

		/// <summary>ライセンスキーの桁数</summary>
		const int LicenseKeyLength = 13;

		/// <summary>チェック文字に使う文字</summary>
		const string KeyCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		#endregion

		#region フィールド

		/// <summary>ini や設定画面で指定されたライセンスサーバーのURL（未指定なら null）</summary>
		static string serverUrl;

		/// <summary>空のパスワードのハッシュ値</summary>
		internal static readonly string blankHash = ComputeLicenseHash(string.Empty);

		/// <summary>ライセンスファイルの内容</summary>
		readonly LicenseStore store = new LicenseStore();

		/// <summary>本体のライセンス（CheckAllLicenses で求めます）</summary>
		LicenseEntry mainLicense;

		/// <summary>本体のライセンスの状態</summary>
		LicenseStatus status = LicenseStatus.None;

		/// <summary>最後の処理のメッセージ</summary>
		string lastMessage;

		/// <summary>最後にライセンスサーバーに接続できたか</summary>
		bool serverReachable = true;

		#endregion

		#region プロパティ

		/// <summary>
		/// ライセンスサーバーのURL。空を設定すると既定のサーバーに戻ります。
		/// </summary>
		internal static string ServerUrl
		{
			// An unset or empty value falls back to the built-in default server.
			get { return string.IsNullOrEmpty(serverUrl) ? DefaultServerUrl : serverUrl; }
			// Both an empty value and the default URL itself are stored as null. Setting the
			// default explicitly therefore still leaves IsServerConfigured false.
			set { serverUrl = (string.IsNullOrEmpty(value) || value == DefaultServerUrl) ? null : value; }
		}

		/// <summary>
		/// 既定以外のライセンスサーバーが指定されているとき true
		/// </summary>
		internal static bool IsServerConfigured
		{
			get { return !string.IsNullOrEmpty(serverUrl); }
		}

		/// <summary>ライセンスファイルのパス</summary>
		internal string LicenseFilePath { get; set; }

		/// <summary>ライセンスファイルの内容</summary>
		internal LicenseStore Store
		{
			get { return this.store; }
		}

		/// <summary>本体のライセンスの状態</summary>
		internal LicenseStatus Status
		{
			get { return this.status; }
		}

		/// <summary>最後の処理で利用者に知らせるメッセージ</summary>
		internal string LastMessage
		{
			get { return this.lastMessage; }
		}

		/// <summary>最後の要求でライセンスサーバーに接続できたとき true</summary>
		internal bool isServerReachable
		{
			get { return this.serverReachable; }
		}

		/// <summary>ライセンスキー</summary>
		internal string LicenseKey
		{
			get { return this.store.licenseId; }
			set { this.store.licenseId = value; }
		}

		/// <summary>サイトID</summary>
		internal string SiteId
		{
			get { return this.store.siteId; }
			set { this.store.siteId = value; }
		}

		/// <summary>サイト名</summary>
		internal string SiteName
		{
			get { return this.store.siteName; }
		}

		/// <summary>ライセンスの登録者名（アプリのファイルに記録されます）</summary>
		internal string reg
		{
			get { return this.store.userName; }
		}

		/// <summary>AW-ID（個人）ライセンスのとき true</summary>
		internal bool IsPersonalEdition
		{
			// The comparison ignores case, so "personal" also counts as the personal site ID.
			get { return string.Equals(this.store.siteId, PersonalSiteId, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>本体のライセンスのエディション名（なければ null）</summary>
		internal string EditionName
		{
			get { return this.mainLicense != null ? this.mainLicense.Edition : null; }
		}

		/// <summary>既定のエディション（Modeler）のとき true</summary>
		internal bool IsDefaultEdition
		{
			get
			{
				string edition = EditionName;
				// No main license (null edition) and an empty edition count as the default
				// edition, as well as the Modeler feature name.
				return string.IsNullOrEmpty(edition) || edition == Startup.ModelerFeatureName;
			}
		}

		/// <summary>本体のライセンスの有効期限（なければ DateTime.MinValue）</summary>
		internal DateTime ExpiryDate
		{
			// DateTime.MinValue means there is no main license, and it compares earlier than any
			// real expiry date.
			get { return this.mainLicense != null ? this.mainLicense.expiryDate : DateTime.MinValue; }
		}

		/// <summary>本体のライセンスが試用（フリー）ライセンスのとき true</summary>
		internal bool isTrial
		{
			get { return this.mainLicense != null && this.mainLicense.kind == LicenseEntry.LicenseKind.Trial; }
		}

		#endregion

		#region ライセンスファイル

		/// <summary>
		/// ライセンスファイルを読み込み、ライセンスの状態を確認します。
		/// </summary>
		/// <returns>ファイルを読み込めたら true</returns>
		internal bool LoadLicenseFile()
		{
			// All state is cleared first. A missing or unreadable file then leaves no licenses and
			// status None, instead of data from an earlier load.
			this.store.Reset();
			this.mainLicense = null;
			this.status = LicenseStatus.None;
			if (string.IsNullOrEmpty(this.LicenseFilePath) || !File.Exists(this.LicenseFilePath))
			{
				this.lastMessage = "ライセンスファイルがありません。";
				return false;
			}
			string[] lines;
			try
			{
				lines = File.ReadAllLines(this.LicenseFilePath, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				this.lastMessage = "ライセンスファイルを読み込めません。\n" + ex.Message;
				return false;
			}
			foreach (string line in lines)
			{
				// Lines without '=' or starting with '=' (an empty name) are skipped. Names that
				// match no case fall through the switch and are ignored.
				int index = line.IndexOf('=');
				if (index <= 0)
				{
					continue;
				}
				string name = line.Substring(0, index).Trim();
				// Only the name is trimmed. The value keeps its spaces and any further '='
				// characters, so "salt=ab=c" stores the salt "ab=c".
				string value = line.Substring(index + 1);
				switch (name)
				{
					case "product":
						this.store.productName = value;
						break;
					case "user":
						this.store.userName = value;
						break;
					case "licenseid":
						this.store.licenseId = value;
						break;
					case "salt":
						this.store.secretSalt = value;
						break;
					case "updated":
						// When the text does not parse, TryParse sets lastUpdated to
						// DateTime.MinValue and no error is raised.
						DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out this.store.lastUpdated);
						break;
					case "siteid":
						this.store.siteId = value;
						break;
					case "sitename":
						this.store.siteName = value;
						break;
					case "license":
						// A license line may appear many times. Each one is split on tabs and
						// added if it parses, so a repeated line adds a second entry.
						LicenseEntry entry = ParseEntry(value.Split('\t'));
						if (entry != null)
						{
							this.store.Licenses.Add(entry);
						}
						break;
				}
			}
			// The check runs only after every line is read, because it scans the whole license
			// list.
			CheckAllLicenses();
			return true;
		}

		/// <summary>
		/// ライセンスファイルの１行（種類、製品、エディション、有効期限、署名、提供元、バージョンのタブ区切り）からライセンスを作ります。
		/// </summary>
		private LicenseEntry ParseEntry(string[] fields)
		{
			// At least kind, product, edition, expiry and signature are required. Vendor and
			// version are optional and default to empty, and an empty vendor marks an entry for
			// the main product.
			if (fields.Length < 5)
			{
				return null;
			}
			LicenseEntry.LicenseKind kind;
			// The kind must match a LicenseKind name with exact case. Enum.TryParse also accepts
			// numeric text.
			if (!Enum.TryParse(fields[0], out kind))
			{
				return null;
			}
			string vendorId = fields.Length > 5 ? fields[5] : "";
			string version = fields.Length > 6 ? fields[6] : "";
			LicenseDetails details = new LicenseDetails(fields[1], fields[2], vendorId, version);
			// Expiry and signature are passed on as raw text, together with the store.
			return new LicenseEntry(kind, details, fields[3], fields[4], this.store);
		}

		/// <summary>
		/// ライセンスファイルを書き出します。
		/// </summary>
		/// <returns>書き出せたら true</returns>
		private bool SaveLicenseFile()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("product=").AppendLine(this.store.productName);
			sb.Append("user=").AppendLine(this.store.userName);
			sb.Append("licenseid=").AppendLine(this.store.licenseId);
			sb.Append("salt=").AppendLine(this.store.secretSalt);
			// A fixed pattern in the invariant culture is used, so the invariant TryParse in
			// LoadLicenseFile can read the date back.
			sb.Append("updated=").AppendLine(this.store.lastUpdated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			sb.Append("siteid=").AppendLine(this.store.siteId);
			sb.Append("sitename=").AppendLine(this.store.siteName);
			foreach (LicenseEntry entry in this.store.Licenses)
			{
				// Fields are written in the order ParseEntry reads them, so a saved file loads
				// back into the same entries. Vendor and version are written even when empty.
				sb.Append("license=").AppendLine(string.Join("\t", new string[] {
					entry.kind.ToString(), entry.Product, entry.Edition,
					entry.expiryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), entry.signature,
					entry.details.VendorId, entry.details.Version }));
			}
			try
			{
				// A missing parent folder is created before writing. An empty directory name means
				// a bare file name, so no folder is created.
				string directory = Path.GetDirectoryName(this.LicenseFilePath);
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				File.WriteAllText(this.LicenseFilePath, sb.ToString(), Encoding.UTF8);
			}
			catch (Exception ex)
			{
				this.lastMessage = "ライセンスファイルを保存できません。\n" + ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// ライセンスファイルを読み書きできるか確認します。
		/// 書き込めないときは、管理者として起動し直してライセンスを更新するか尋ねます。
		/// </summary>
		/// <returns>読み書きできるなら true</returns>
		internal bool CheckFileAccess()
		{
			// An existing file counts as accessible if it can be opened for reading. Only
			// UnauthorizedAccessException falls through to the prompt, and other exceptions
			// propagate to the caller.
			if (File.Exists(this.LicenseFilePath))
			{
				try
				{
					using (File.OpenRead(this.LicenseFilePath))
					{
					}
					return true;
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			else if (PermissionHelper.IsAdministrator || PermissionHelper.CanWriteTo(this.LicenseFilePath))
			{
				return true;
			}
			// False is returned after either answer. A yes starts an elevated process with
			// /updatelicense, but this process still cannot use the file.
			if (Startup.AskYesNo((LocalizedMessage)("ライセンスファイルにアクセスできません。\n" + this.LicenseFilePath + "\n管理者として起動し、ライセンスを更新しますか?"),
				"ライセンス認証", "管理者として起動"))
			{
				PermissionHelper.RunElevated("/updatelicense");
			}
			return false;
		}

		/// <summary>
		/// ライセンスを解除した後、保存しているライセンス情報を消去します。
		/// </summary>
		internal void ResetLicense()
		{
			// Memory is cleared before the delete, so a failed delete still leaves this object
			// without licenses. The failure shows only in LastMessage.
			this.store.Reset();
			this.mainLicense = null;
			this.status = LicenseStatus.None;
			try
			{
				if (File.Exists(this.LicenseFilePath))
				{
					File.Delete(this.LicenseFilePath);
				}
			}
			catch (Exception ex)
			{
				this.lastMessage = "ライセンスファイルを削除できません。\n" + ex.Message;
			}
		}

		#endregion

		#region ライセンスの確認

		/// <summary>
		/// 本体のライセンスを探します。有効なもの、期限の遅いものを優先します。
		/// </summary>
		private LicenseEntry FindMainLicense()
		{
			LicenseEntry found = null;
			foreach (LicenseEntry entry in this.store.Licenses)
			{
				// Only entries whose product is the main product name and whose vendor ID is empty
				// are considered, so sub-licenses are skipped.
				if (entry.Product != MainProductName || !string.IsNullOrEmpty(entry.details.VendorId))
				{
					continue;
				}
				if (found == null)
				{
					found = entry;
					continue;
				}
				// A Licensed entry beats any entry that is not Licensed. Between two entries of
				// equal standing, the later expiry wins, and a tie keeps the earlier entry. For
				// example, a Licensed entry expiring soon beats an Invalid entry with a later
				// expiry, and of two Licensed entries the one expiring later wins.
				bool licensed = entry.Status == LicenseStatus.Licensed;
				bool foundLicensed = found.Status == LicenseStatus.Licensed;
				if ((licensed && !foundLicensed) || (licensed == foundLicensed && entry.expiryDate > found.expiryDate))
				{
					found = entry;
				}
			}
			return found;
		}

		/// <summary>
		/// 読み込んだライセンスから本体のライセンスの状態を求めます。
		/// </summary>
		internal void CheckAllLicenses()
		{
			this.mainLicense = FindMainLicense();
			// Without a main license the status is None.
			this.status = this.mainLicense != null ? this.mainLicense.Status : LicenseStatus.None;
			// For Licensed no case matches, so lastMessage keeps the text from the previous step.
			switch (this.status)
			{
				case LicenseStatus.None:
					this.lastMessage = "ライセンスがありません。";
					break;
				case LicenseStatus.Expired:
					this.lastMessage = "ライセンスの有効期限が過ぎています。(" + this.mainLicense.expiryDate.ToShortDateString() + ")";
					break;
				case LicenseStatus.Invalid:
					this.lastMessage = "ライセンス情報が壊れています。";
					break;
			}
		}

		/// <summary>
		/// サブライセンス（アドインやオプション機能のライセンス）を探します。
		/// </summary>
		internal bool FindSubLicense(ProductVendorInfo product, out LicenseEntry license)
		{
			foreach (LicenseEntry entry in this.store.Licenses)
			{
				// Only vendor ID and vendor product ID are compared; the version is not. The first
				// match in list order is returned.
				if (entry.details.VendorId == product.VendorId && entry.Product == product.VendorProductId)
				{
					license = entry;
					return true;
				}
			}
			license = null;
			return false;
		}

		/// <summary>
		/// サブライセンスが有効か調べます。
		/// </summary>
		internal bool IsSubLicenseValid(ProductVendorInfo product)
		{
			LicenseEntry entry;
			// Returns false both when no entry exists and when the entry exists but is not
			// Licensed.
			return FindSubLicense(product, out entry) && entry.Status == LicenseStatus.Licensed;
		}

		#endregion

		#region ライセンスサーバー

		/// <summary>
		/// 製品（機能）を指定して、サイトまたは AW-ID のライセンスをライセンスサーバーに要求します。
		/// </summary>
		/// <param name="feature">製品（機能）名。null なら本体</param>
		/// <returns>サーバーがライセンスを発行したら true</returns>
		internal bool RequestLicense(string feature)
		{
			NameValueCollection query = new NameValueCollection();
			// A null feature is sent as an empty string, which requests the main product.
			query.Add("feature", feature ?? "");
			query.Add("sessionid", SiteContext.session.company ?? "");
			return ApplyResponse(RequestServer("request", query));
		}

		/// <summary>
		/// 登録されたライセンスキーでライセンスを認証（再設定）します。
		/// </summary>
		/// <returns>サーバーがライセンスを発行したら true</returns>
		internal bool SetLicense()
		{
			// Either a license key or a site ID is enough to ask the server.
			if (string.IsNullOrEmpty(this.store.licenseId) && string.IsNullOrEmpty(this.store.siteId))
			{
				this.lastMessage = "ライセンスキーが登録されていません。";
				return false;
			}
			return ApplyResponse(RequestServer("activate", new NameValueCollection()));
		}

		/// <summary>
		/// ライセンス情報をライセンスサーバーから取得し直します。
		/// </summary>
		internal void RefreshLicenseInfo()
		{
			if (string.IsNullOrEmpty(this.store.licenseId) && string.IsNullOrEmpty(this.store.siteId))
			{
				return;
			}
			// The result is not used. If the request fails, ApplyResponse returns at once and the
			// stored licenses stay as they were.
			ApplyResponse(RequestServer("renew", new NameValueCollection()));
		}

		/// <summary>
		/// このPCで使用しているライセンスキーの解除をライセンスサーバーに依頼します。
		/// </summary>
		/// <returns>解除できたら true</returns>
		internal bool Deactivate()
		{
			if (string.IsNullOrEmpty(this.store.licenseId))
			{
				this.lastMessage = "ライセンスキーが登録されていません。";
				return false;
			}
			// True means only that the server replied without an error element. The local license
			// file is not changed here; ResetLicense clears it.
			return RequestServer("release", new NameValueCollection()) != null;
		}

		/// <summary>
		/// サブライセンスをライセンスサーバーから取得し、ライセンスファイルに反映します。
		/// </summary>
		internal void UpdateSubLicenses(ProductVendorInfo[] products)
		{
			List<string> names = new List<string>();
			foreach (ProductVendorInfo product in products)
			{
				// Each product is sent as vendor/product/version, and the items are joined with
				// ';'. For example, two products give "v1/p1/1.0;v2/p2/2.0".
				names.Add(product.VendorId + "/" + product.VendorProductId + "/" + product.Version);
			}
			NameValueCollection query = new NameValueCollection();
			query.Add("products", string.Join(";", names.ToArray()));
			XmlDocument doc = RequestServer("sublicense", query);
			// When the request fails, the existing sub-licenses stay as they are.
			if (doc == null)
			{
				return;
			}
			foreach (ProductVendorInfo product in products)
			{
				LicenseEntry old;
				// FindSubLicense returns only the first match, so the loop repeats until every
				// stored entry for this product is removed before the new ones are added.
				while (FindSubLicense(product, out old))
				{
					this.store.Licenses.Remove(old);
				}
			}
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("entry"))
			{
				LicenseEntry entry = ReadEntry(node);
				// Only entries that carry a vendor ID are added, so main-product entries in the
				// reply are ignored.
				if (entry != null && !string.IsNullOrEmpty(entry.details.VendorId))
				{
					this.store.Licenses.Add(entry);
				}
			}
			// The file is saved, but CheckAllLicenses is not called, so Status and the main
			// license are not recomputed.
			SaveLicenseFile();
		}

		/// <summary>
		/// ライセンスサーバーから製品のお知らせ（message, url, type）を取得します。
		/// </summary>
		/// <returns>お知らせ。取得できなければ null</returns>
		internal Dictionary<string, string> GetProductInfo()
		{
			XmlDocument doc = RequestServer("productinfo", new NameValueCollection());
			if (doc == null)
			{
				return null;
			}
			Dictionary<string, string> info = new Dictionary<string, string>();
			foreach (XmlAttribute attribute in doc.DocumentElement.Attributes)
			{
				// Each attribute of the root element becomes one key of the result.
				info[attribute.Name] = attribute.Value;
			}
			return info;
		}

		/// <summary>
		/// ライセンスサーバーに要求を送り、応答を受け取ります。
		/// </summary>
		/// <param name="mode">要求の種類</param>
		/// <param name="query">要求ごとのパラメタ</param>
		/// <returns>応答。接続できないか、サーバーが拒否したときは null（理由は LastMessage）</returns>
		private XmlDocument RequestServer(string mode, NameValueCollection query)
		{
			// No request is sent without a network, and that case also counts as the server being
			// unreachable.
			if (!Startup.IsNetworkAvailable)
			{
				this.serverReachable = false;
				this.lastMessage = "インターネットに接続されていません。";
				return null;
			}
			// The shared parameters are added to the caller's collection, so the collection passed
			// in is modified.
			query.Add("mode", mode);
			query.Add("licensekey", this.store.licenseId ?? "");
			query.Add("siteid", this.store.siteId ?? "");
			// The MAC address can be empty when no adapter qualifies.
			query.Add("muid", GetPrimaryMacAddress());
			query.Add("machineid", GetMachineId());
			query.Add("version", Startup.ProductVersion);

			byte[] response;
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Headers.Add("User-Agent", Startup.UserAgent);
					// UploadValues posts the collection as a form to the current ServerUrl and
					// returns the raw body of the reply.
					response = client.UploadValues(ServerUrl, query);
				}
			}
			catch (WebException ex)
			{
				// Only WebException is caught, and only this case and the offline case mark the
				// server unreachable.
				this.serverReachable = false;
				this.lastMessage = "ライセンスサーバーに接続できません。\n" + WebRequestException.DescribeError(ex, ServerUrl);
				return null;
			}
			// Any reply counts as reachable, even one that later proves malformed or carries an
			// error.
			this.serverReachable = true;

			XmlDocument doc = new XmlDocument();
			try
			{
				// Leading whitespace is trimmed so that text before an XML declaration does not
				// make LoadXml fail.
				doc.LoadXml(Encoding.UTF8.GetString(response).TrimStart());
			}
			catch (XmlException ex)
			{
				this.lastMessage = "ライセンスサーバーの応答が正しくありません。\n" + ex.Message;
				return null;
			}
			// An error child of the root carries the server's message, which becomes LastMessage.
			XmlNode error = doc.DocumentElement.SelectSingleNode("error");
			if (error != null)
			{
				this.lastMessage = error.InnerText;
				return null;
			}
			return doc;
		}

		/// <summary>
		/// ライセンスの発行の応答をライセンスファイルに反映し、状態を確認します。
		/// </summary>
		/// <returns>応答があれば true</returns>
		private bool ApplyResponse(XmlDocument doc)
		{
			if (doc == null)
			{
				return false;
			}
			XmlElement root = doc.DocumentElement;
			this.store.productName = MainProductName;
			// The salt is taken as sent and becomes null if the attribute is missing. User, site
			// ID and site name instead keep their old values when absent.
			this.store.secretSalt = GetAttribute(root, "salt");
			this.store.userName = GetAttribute(root, "user") ?? this.store.userName;
			this.store.siteId = GetAttribute(root, "siteid") ?? this.store.siteId;
			this.store.siteName = GetAttribute(root, "sitename") ?? this.store.siteName;
			this.store.lastUpdated = DateTime.Now;
			// All stored licenses, sub-licenses included, are replaced by the reply's entries, and
			// an entry that does not parse is dropped.
			this.store.Licenses.Clear();
			foreach (XmlNode node in root.SelectNodes("entry"))
			{
				LicenseEntry entry = ReadEntry(node);
				if (entry != null)
				{
					this.store.Licenses.Add(entry);
				}
			}
			// True means a reply was applied. It does not report whether SaveLicenseFile
			// succeeded, and CheckAllLicenses may replace a save message in LastMessage.
			SaveLicenseFile();
			CheckAllLicenses();
			return true;
		}

		/// <summary>
		/// 応答の entry 要素からライセンスを作ります。
		/// </summary>
		private LicenseEntry ReadEntry(XmlNode node)
		{
			// A missing kind, product, edition, expiry or signature becomes a null field. A null
			// kind fails Enum.TryParse, so the entry is dropped.
			return ParseEntry(new string[] {
				GetAttribute(node, "kind"), GetAttribute(node, "product"), GetAttribute(node, "edition"),
				GetAttribute(node, "expiry"), GetAttribute(node, "signature"),
				GetAttribute(node, "vendor") ?? "", GetAttribute(node, "version") ?? "" });
		}

		private static string GetAttribute(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute != null ? attribute.Value : null;
		}

		#endregion

		#region キーとハッシュ

		/// <summary>
		/// ライセンスキーの形式（13桁の大文字英数字、最後の１桁がチェック文字）を確認します。
		/// </summary>
		internal static bool ValidateChecksum(string licenseKey)
		{
			if (licenseKey == null || licenseKey.Length != LicenseKeyLength)
			{
				return false;
			}
			int sum = 0;
			for (int i = 0; i < licenseKey.Length; i++)
			{
				// Each character must be a digit or an uppercase letter; any lowercase letter
				// fails the check.
				int value = KeyCharacters.IndexOf(licenseKey[i]);
				if (value < 0)
				{
					return false;
				}
				if (i < licenseKey.Length - 1)
				{
					// The first twelve characters are weighted by their position (1 to 12) and
					// summed. The last character is not part of the sum.
					sum += (i + 1) * value;
				}
			}
			// The check character is KeyCharacters at position sum modulo 36. For example, twelve
			// "1"s give 1+2+…+12 = 78, and 78 % 36 = 6, so "1111111111116" passes.
			return KeyCharacters[sum % KeyCharacters.Length] == licenseKey[licenseKey.Length - 1];
		}

		/// <summary>
		/// ライセンスの署名やパスワードに使うハッシュ値（SHA-256 の Base64）を求めます。
		/// </summary>
		internal static string ComputeLicenseHash(string text)
		{
			// A SHA-256 hash is 32 bytes, which gives a 44-character Base64 string.
			return Convert.ToBase64String(ComputeSha256(text));
		}

		/// <summary>
		/// SHA-256 のハッシュ値を小文字の16進文字列で求めます。
		/// </summary>
		internal static string ComputeSha256Hex(string text)
		{
			byte[] hash = ComputeSha256(text);
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				// Each byte gives two lowercase hex digits, so the result has 64 characters.
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// 文字列（UTF-8）の SHA-256 ハッシュ値を求めます。
		/// </summary>
		private static byte[] ComputeSha256(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				// Null is hashed as the empty string, so null and "" give the same hash.
				return sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
			}
		}

		/// <summary>
		/// 稼働中のネットワークアダプタのうち最初のものの MAC アドレスを返します。
		/// </summary>
		internal static string GetPrimaryMacAddress()
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				// Adapters that are not up, loopback adapters and tunnel adapters are skipped.
				if (nic.OperationalStatus != OperationalStatus.Up
					|| nic.NetworkInterfaceType == NetworkInterfaceType.Loopback
					|| nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
				{
					continue;
				}
				string address = nic.GetPhysicalAddress().ToString();
				// Adapters with an empty physical address are passed over. The first non-empty one
				// in enumeration order is used, and an empty string is returned if none is found.
				if (address.Length > 0)
				{
					return address;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// この PC を識別する ID（Windows の MachineGuid、取得できなければコンピュータ名）を返します。
		/// </summary>
		internal static string GetMachineId()
		{
			try
			{
				// The 64-bit registry view is opened explicitly, so it is read even from a 32-bit
				// process.
				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				using (RegistryKey key = baseKey.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
				{
					object value = key != null ? key.GetValue("MachineGuid") : null;
					if (value != null)
					{
						return value.ToString();
					}
				}
			}
			catch (Exception)
			{
				// ok
			}
			// The computer name is used when the key or the value is missing, or when any
			// exception occurs while reading.
			return Environment.MachineName;
		}

		#endregion
	}
}
