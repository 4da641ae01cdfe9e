/*
 * Sends every request to the site server as posted form fields with a "mode" value, through one
 * shared web client that the static constructor gives four server URLs, and RequestXml checks and
 * parses each XML reply. Login state is kept in the static loggedIn flag and the shared session
 * object: Login fills session from the reply's user and infomation elements, and the group,
 * setting and upload calls check that flag first. When a reply carries an error element,
 * HandleServerError logs in again from cached credentials on code 15 and otherwise throws; the
 * parameterless list methods then call themselves again. Project lists fall back to a per-user
 * cached XML file when the request fails. Uploads are built by hand as multipart posts that reuse
 * the client's cookies.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Contexer の共通関数およびサイトサーバーとやり取りを行う関数を集めた static クラスです。
    /// </summary>
    static class SiteContext
    {
        /// <summary>
        /// サイトサーバーの初期URL
        /// </summary>
        internal const string SiteUrlDefault = "https://secure.site-server.example/ctsite/";
        /// <summary>
        /// Set by Login and Logout. GetGroupNames, GetSettingNames() and UploadSetting return early
        /// while it is false, and Login uses it to choose between a session check and a full login.
        /// </summary>
        static bool loggedIn = false;
        // プロキシ情報
        private static ContexerWebClient webClient = new ContexerWebClient();
        /// <summary>
        /// Login writes server-supplied values here. LoginWithSavedCredentials reads accountId,
        /// displayName and department back as the site, user and password arguments.
        /// </summary>
        internal static readonly AccountInfo session = new AccountInfo();    //ユーザ情報

        /// <summary>
        /// 現在のサイトサーバーのURLを取得する際に参照します。
        /// </summary>
        /// <returns>現在のサイトサーバーのURL</returns>
        internal static string SiteServerUrl
        {
            get
            {
                // Returns null, not the default URL, when the default was assigned, because the
                // setter stores null for it. GetSiteUrl reports the URL the client is actually
                // using.
                return webClient.OverrideUrl;
            }
            set
            {
                // The comparison is exact and ordinal. The default without its trailing slash is
                // stored as an override, so HasCustomSiteUrl reports it as custom.
                if (value == "https://secure.site-server.example/ctsite/")
                {
                    webClient.OverrideUrl = null;
                }
                else
                {
                    webClient.OverrideUrl = value;
                }
            }
        }

        /// <summary>
        /// ユーザ情報にあるサイトIDを取得する際に参照します。
        /// </summary>
        /// <returns>ユーザ情報のサイトID</returns>
        internal static string SiteId
        {
            get
            {
                // Login overwrites this value with the server's siteid attribute after each
                // successful login.
                return session.accountId;
            }
        }

        static SiteContext()
        {
            // The first URL registered is the same as SiteUrlDefault.
            webClient.AddUrl("https://secure.site-server.example/ctsite/");
            webClient.AddUrl("https://secure2.site-server.example/ctsite/");
            webClient.AddUrl("http://www.site-server.example/app/contexer/");
            webClient.AddUrl("https://mirror.site-server.example/app/contexer/");
        }

        /// <summary>
        /// 指定したURLから情報を取得し、XMLドキュメントを返します。
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static XmlDocument RequestXml(NameValueCollection parameters)
        {
            // Checking availability first means offline use fails with a readable message before
            // any WebException can occur.
            if (Startup.IsNetworkAvailable == false)
            {
                throw new WebRequestException("インターネットに接続されていません。");
            }
            string responseData;
            try
            {
                byte[] data = webClient.UploadBytes(parameters);
                // Leading whitespace is trimmed so that the "<?xml " test below and LoadXml see
                // the declaration first.
                responseData = System.Text.Encoding.UTF8.GetString(data).TrimStart();
            }
            catch (System.Net.WebException ex)
            {
                // Transport errors are wrapped together with the URL the client was using, so the
                // message names the server that failed.
                var ex2 = new WebRequestException("サイトサーバーへ接続できません。", ex, webClient.CurrentUrl);
                throw ex2;
            }

            // 指定したURLからの応答が XML かどうかを判別します
            var contentType = webClient.ResponseHeaders?[HttpResponseHeader.ContentType];
            // "text/xml; charset=utf-8" passes this test. "application/xml" does not, so such a
            // reply is accepted only if its body starts with an XML declaration.
            bool isXmlResponse = (contentType != null && contentType.StartsWith("text/xml", StringComparison.CurrentCultureIgnoreCase));
            if (isXmlResponse == false)
            {
                isXmlResponse = responseData.TrimStart().StartsWith("<?xml ");
            }

            // Any other reply is rejected. The message asks the user to check proxy
            // authentication, and also the server URL when an override is set.
            if (isXmlResponse == false)
            {
                string msg = "サイトサーバーへ接続できないか、サイトサーバーが利用できない状態です。\nWebプロキシの認証が完了しているかどうか、";
                if (!string.IsNullOrEmpty(webClient.OverrideUrl))
                {
                    msg += "指定したサイトサーバーURLが正しいかどうか、";
                }
                throw new WebRequestException(msg + "確認してください。");
            }

            var xml = new XmlDocument();
            try
            {
                // Malformed XML gets its own message. Any other exception during parsing gets a
                // general one.
                xml.LoadXml(responseData);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new WebRequestException("サイトサーバーの応答をメッセージが正しくありません。\n" + ex.Message);
            }
            catch (Exception ex)
            {
                throw new WebRequestException("サイトサーバーの応答を処理できませんでした。\n" + ex.Message);
            }

            return xml;
        }

        /// <summary>
        /// 現在のサイトサーバーのURLを取得します。
        /// </summary>
        /// <returns>現在のサイトサーバーのURL</returns>
        internal static string GetSiteUrl()
        {
            // Unlike SiteServerUrl, this returns the client's current URL even when no override is
            // set.
            return webClient.CurrentUrl;
        }

        /// <summary>
        /// インスタンス化されたuserオブジェクトと、パスワードキャッシュにより認証します。
        /// </summary>
        /// <returns>ログイン出来ればTrue</returns>
        internal static bool LoginWithSavedCredentials()
        {
            // department holds the password that Login cached. If it is null, Login sends no
            // credentials, only mode and muid.
            return Login(session.accountId, session.displayName, session.department);
        }

        /// <summary>
        /// サイトサーバーへログインを行います。
        /// </summary>
        /// <param name="siteId">サイトID</param>
        /// <param name="userId">ユーザID</param>
        /// <param name="passWord">パスワード</param>
        /// <returns>認証に成功した場合は True</returns>
        internal static bool Login(string siteId, string userId, string passWord)
        {
            // A login under a different site ID is ended first, so the code below goes on to a
            // fresh full login.
            if ((loggedIn & SiteId != siteId))
            {
                Logout();
            }

            XmlDocument xmlDoc;
            // While logged in, a bare "login" request asks whether the current session is still
            // valid. An error here throws LoginException directly instead of going through the
            // code-15 re-login path.
            if (loggedIn == true)
            {
                xmlDoc = RequestXml(new NameValueCollection() { { "mode", "login" } });
                if (xmlDoc == null)
                {
                    loggedIn = false;
                    return false;
                }

                XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
                if (errNode != null)
                {
                    throw new LoginException(errNode.InnerText, errNode.Attributes["code"].Value);
                }

                // Only the result text "false" marks the session dead; any other text, even empty,
                // keeps it. The reply is expected to contain a result element.
                loggedIn = (xmlDoc.DocumentElement.SelectSingleNode("result").InnerText != "false");
            }
            else
            {
                xmlDoc = null;
            }

            if (loggedIn == false)
            {
                var @params = new NameValueCollection();
                @params.Add("mode", "login");
                // Credentials are sent only when a password is given. With a null password, as
                // from LoginWithSessionId, the server must recognise the session from cookies
                // already held by the client.
                if (passWord != null)
                {
                    @params.Add("userid", userId);
                    @params.Add("password", passWord);
                    @params.Add("siteid", siteId);
                }
                // muid is the primary MAC address, which is sent with every full login.
                @params.Add("muid", LicenseManager.GetPrimaryMacAddress());

                xmlDoc = RequestXml(@params);
                if (xmlDoc == null)
                {
                    loggedIn = false;
                    return false;
                }

                XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
                if (errNode != null)
                {
                    // HandleServerError either re-logs in on code 15 and returns true, or throws.
                    // After a true return, execution goes on reading this same reply's result
                    // element.
                    HandleServerError(errNode);
                }

                loggedIn = (xmlDoc.DocumentElement.SelectSingleNode("result").InnerText != "false");
                if (loggedIn == false)
                    return false;

                //入力したサイトID、パスワードをキャッシュに格納
                if (passWord != null)
                {
                    // The site ID and password (kept in department) are cached only after the
                    // server accepts them, for later use by LoginWithSavedCredentials.
                    session.accountId = siteId;
                    session.department = passWord;
                }
            }
            if (xmlDoc == null)
            {
                loggedIn = false;
                return false;
            }

            //取得したユーザ情報をキャッシュに格納
            var userNode = xmlDoc.DocumentElement.SelectSingleNode("user");
            if (userNode != null)
            {
                System.Xml.XmlAttributeCollection attributes = userNode.Attributes;
                session.accountId = GetAttributeValue(attributes, "siteid");
                session.displayName = GetAttributeValue(attributes, "userid");
                session.userName = GetAttributeValue(attributes, "groupid");
                session.mailAddress = GetAttributeValue(attributes, "grant");
                session.phone = GetAttributeValue(attributes, "profile");
                session.company = GetAttributeValue(attributes, "sessionid");
                session.role = GetAttributeValue(attributes, "awkvshost");
                session.projectFilePath = GetAttributeValue(attributes, "menuimage");

                if (passWord != null)
                {
                    // The hash of the site ID, the server's userid, the cached password and the
                    // salt is kept in serverName. VerifyCredentials compares entered credentials
                    // against it without a server call.
                    string muid = ComputeLoginHash(siteId, session.displayName, session.department, MainForm.LoginSalt);
                    session.serverName = muid;
                }
            }
            else
            {
                // A reply without a user element throws here, leaving loggedIn as it was already
                // set.
                throw new WebRequestException("ユーザ情報が取得できません。");
            }

            //XML内にお知らせが記述されていた場合はキャッシュ内容を変更します。
            var infNode = xmlDoc.DocumentElement.SelectSingleNode("infomation");
            if ((infNode != null))
            {
                var attributes = infNode.Attributes;
                session.serverVersion = GetAttributeValue(attributes, "type");
                session.licenseKey = GetAttributeValue(attributes, "message");
                session.licenseType = GetAttributeValue(attributes, "url");
            }
            return true;
        }

        /// <summary>
        /// サーバーに保存されている CTSID(Cookieの値)を指定して認証を行います。
        /// </summary>
        /// <param name="sessionId">サイトサーバーに保存されているセッション値</param>
        /// <returns>認証されればTrue</returns>
        internal static bool LoginWithSessionId(string sessionId)
        {
            //Cookieの値をセットして認証を行います。
            string url = webClient.CurrentUrl;
            // The cookie is added only when the current URL parses as an absolute URI. Otherwise
            // Login runs with whatever cookies the client already holds.
            if ((url != null))
            {
                if ((Uri.TryCreate(url, UriKind.Absolute, out Uri uri) == true))
                {
                    Cookie ck = new Cookie("CTSID", sessionId, "/");
                    // https のサイトサーバーでだけ送るCookieにする(http のサーバーには Secure のCookieは送られない)
                    ck.Secure = uri.Scheme == Uri.UriSchemeHttps;
                    // サーバーの Set-Cookie と同じ扱い(URL のホスト)で入れ、ログインし直したときに置き換わるようにする
                    webClient.Cookies.Add(uri, ck);
                }
            }
            // With all-null arguments, an existing login whose SiteId is not null is logged out
            // first. A full login then sends only mode and muid, and nothing is cached because the
            // password is null.
            bool tOK = Login(null, null, null);
            if (tOK == true)
            {
                // isLoggedIn is set only on this path; Login itself never sets it.
                session.isLoggedIn = true;
            }
            return tOK;
        }

        /// <summary>
        /// パスワードが書き変わっているかどうかをチェックします。
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="userId"></param>
        /// <param name="passWord"></param>
        /// <param name="reserved"></param>
        /// <returns></returns>
        internal static bool VerifyCredentials(string siteId, string userId, string passWord, string reserved)
        {
            // The hash is compared against the one stored by the last password login. On a match,
            // the given site, user and password replace the cached ones.
            if ((ComputeLoginHash(siteId, userId, passWord, MainForm.LoginSalt) == session.serverName))
            {
                session.accountId = siteId;
                session.displayName = userId;
                session.department = passWord;
                return true;
            }
            return false;
        }

        /// <summary>
        /// インスタンス化されたuserオブジェクトと、パスワードキャッシュによりサイトサーバーからログアウトします。
        /// </summary>
        /// <returns>ログアウトに成功すればTrue</returns>
        internal static bool Logout()
        {
            XmlDocument xmlDoc;
            // When not logged in, no request is sent and the method returns true.
            if (loggedIn == true)
            {
                xmlDoc = RequestXml(new NameValueCollection() { { "mode", "logout" } });
                if (xmlDoc == null)
                {
                    loggedIn = false;
                    return false;
                }
                XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
                if (errNode != null)
                {
                    HandleServerError(errNode);
                }

                // loggedIn is cleared only when the result is not "false". A "false" result leaves
                // it true, so the method returns false.
                if (xmlDoc.DocumentElement.SelectSingleNode("result").InnerText != "false")
                {
                    loggedIn = false;
                }
            }
            else
            {
                xmlDoc = null;
            }

            return !loggedIn;
        }

        private static string GetAttributeValue(System.Xml.XmlAttributeCollection attributes, string name)
        {
            var attribute = attributes[name];
            // An absent attribute yields null instead of throwing.
            return attribute != null ? attribute.Value : null;
        }
        /// <summary>
        /// 現在のユーザが利用できるグループID(login時と異なってEMPTYの場合もあります)の一覧を、文字列の配列で返します。
        /// 取得できなかった場合は null を返します。
        /// </summary>
        /// <returns>グループIDの配列</returns>
        internal static string[] GetGroupNames()
        {
            // No request is made while logged out.
            if (loggedIn == false)
                return null;

            XmlDocument xmlDoc = RequestXml(new NameValueCollection() { { "mode", "getgrouplist" } });
            if (xmlDoc == null)
                return null;

            XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
            if ((errNode != null))
            {
                // After a successful code-15 re-login, the method calls itself for a fresh
                // request. This repeats as long as the server keeps answering 15 and re-login
                // succeeds; any other code throws.
                if (HandleServerError(errNode) == true)
                    return GetGroupNames();
            }

            List<string> m = new List<string>();

            //グループを追加する
            var groups = xmlDoc.DocumentElement.SelectSingleNode("groups");
            if (groups != null)
            {
                foreach (XmlNode item in groups.SelectNodes("group"))
                {
                    // Every group element must have a name attribute. A missing or empty groups
                    // element gives an empty array, not null.
                    m.Add(item.Attributes["name"].Value);
                }
            }

            return m.ToArray();
        }

        /// <summary>
        /// 現在のユーザが利用できるプロジェクトの一覧を返します。取得できなかった場合は null です。
        /// </summary>
        /// <returns>プロジェクト定義一覧</returns>
        internal static ProjectEntry[] GetProjects()
        {
            // There is one cache file per site and user: accountId "s1" and displayName "u1" give
            // "s1.u1.xml" in the default cache folder.
            string xmlPath = System.IO.Path.Combine(Startup.GetDefaultCacheFolder(), session.accountId + "." + session.displayName + ".xml");
            var @params = new NameValueCollection();
            @params.Add("mode", "getprojectlist");

            //XMLファイルの取得
            XmlDocument xmlDoc;
            try
            {
                // Every failure is swallowed, offline errors included, so that the cache fallback
                // can run. There is no loggedIn check here.
                xmlDoc = RequestXml(@params);
            }
            catch (Exception ex)
            {
                xmlDoc = null;
            }

            //サイトからプロジェクトを取得できなかったとき、キャッシュからプロジェクトを読み込む
            if (xmlDoc == null && System.IO.File.Exists(xmlPath))
            {
                //ローカルのXMLファイル読み込み
                xmlDoc = new XmlDocument();
                try
                {
                    // Errors while reading the cache file are ignored.
                    xmlDoc.Load(xmlPath);
                }
                catch (Exception ex)
                {
                }
            }
            if (xmlDoc == null)
                return null;

            // An error reply returns null without HandleServerError, so this method never triggers
            // a re-login.
            XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
            if (errNode != null)
                return null;

            var projs = new List<ProjectEntry>();

            //プロジェクトを追加する
            var prjNode = xmlDoc.DocumentElement.SelectSingleNode("projects");
            if (prjNode != null)
            {
                foreach (System.Xml.XmlNode projNode in prjNode.SelectNodes("project"))
                {
                    var proj = new ProjectEntry();
                    System.Xml.XmlAttributeCollection atts = projNode.Attributes;
                    proj.id = atts["id"].Value;
                    // The id attribute is required, and the title falls back to it when name is
                    // absent.
                    proj.title = (TryGetAttribute(atts, "name", out string tmpName)) ? tmpName : proj.id;

                    //プロジェクトの属性を設定
                    if (TryGetAttribute(atts, "description", out string tmpDesc)) proj.subtitle = tmpDesc;
                    if (TryGetAttribute(atts, "category", out string tmpCate)) proj.group = tmpCate;
                    if (TryGetAttribute(atts, "icon", out string tmpIcon)) proj.defaultPageId = tmpIcon;
                    if (TryGetAttribute(atts, "profile", out string tmpProf)) proj.location = tmpProf;
                    // TryParse writes its out argument even when it fails, so a bad value sets
                    // updatedAt to DateTime.MinValue or cacheStamp to 0.
                    if (TryGetAttribute(atts, "updated", out string tmpDt)) DateTime.TryParse(tmpDt, out proj.updatedAt);
                    if (TryGetAttribute(atts, "size", out string tmpSz)) long.TryParse(tmpSz, out proj.cacheStamp);

                    //プロジェクトのファイル一覧を設定
                    string localBase = ContextFile.EnsureFilesDirectory();
                    foreach (System.Xml.XmlNode node in projNode.ChildNodes)
                    {
                        // Child elements named "file" are matched case-insensitively. pages stays
                        // null for a project that has no files.
                        if ((string.Equals(node.LocalName, "file", System.StringComparison.CurrentCultureIgnoreCase)))
                        {
                            if ((proj.pages == null))
                            {
                                proj.pages = new List<ProjectFile>();
                            }
                            var file = new ProjectFile();

                            System.Xml.XmlAttributeCollection aa = node.Attributes;
                            // The remote and path attributes are required on every file element.
                            file.Name = aa["remote"].Value;
                            file.Folder = aa["path"].Value;

                            if (TryGetAttribute(aa, "updated", out string tmpDat)) System.DateTime.TryParse(tmpDat, out file.Modified);
                            if (TryGetAttribute(aa, "size", out string tmpSi)) long.TryParse(tmpSi, out file.Size);

                            //サイトIDなどのルートを除いたファイル名とローカルベース名を結合して
                            //ローカルファイル名とする
                            file.FullPath = Path.Combine(localBase, file.Name);
                            if (!IsPathUnderDirectory(localBase, file.FullPath))
                            {
                                continue;
                            }

                            proj.pages.Add(file);
                        }
                    }
                    projs.Add(proj);
                }
            }

            //プロジェクトの管理ファイルを保存
            try
            {
                // The document, whether fetched or read from the cache, is written back to the
                // cache path. Errors while saving or granting access are ignored.
                xmlDoc.Save(xmlPath);
                PermissionHelper.GrantUserModifyFileAccess(xmlPath);
            }
            catch (Exception ex)
            {
            }

            return projs.ToArray();
        }


        /// <summary>
        /// Both paths are normalised with GetFullPath, and an empty base means the current
        /// directory. A separator is appended to the base so that "C:\files" does not accept
        /// "C:\files2\a". The comparison is ordinal and ignores case, and any exception, such as
        /// invalid path characters, yields false.
        /// </summary>
        private static bool IsPathUnderDirectory(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike GetAttributeValue, this reports whether the attribute exists, which lets callers
        /// keep a default when it is absent.
        /// </summary>
        private static bool TryGetAttribute(System.Xml.XmlAttributeCollection attributes, string name, out string value)
        {
            var attribute = attributes[name];
            if (attribute == null)
            {
                value = null;
                return false;
            }

            value = attribute.Value;
            return true;
        }

        /// <summary>
        /// 現在ユーザが利用できるプロジェクト設定の一覧を取得して返します。取得できなかった場合は null を返します。
        /// </summary>
        /// <returns>プロジェクト設定名の一覧を文字列配列で返します。</returns>
        internal static string[] GetSettingNames()
        {
            // No request is made while logged out. The code-15 retry works the same way as in
            // GetGroupNames.
            if (loggedIn == false)
                return null;

            var xmlDoc = RequestXml(new NameValueCollection() { { "mode", "getsettinglist" } });
            if (xmlDoc == null)
                return null;

            XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
            if ((errNode != null))
            {
                if (HandleServerError(errNode) == true)
                    return GetSettingNames();
            }

            List<string> ret = new List<string>();

            //プロジェクト設定を追加する
            var setNode = xmlDoc.DocumentElement.SelectSingleNode("settings");
            if (setNode != null)
            {
                foreach (XmlNode item in setNode.SelectNodes("setting"))
                {
                    ret.Add(item.Attributes["name"].Value);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// 指定したサイトID、ライセンスキーで認証し、プロジェクト設定の一覧を文字列配列で返します。
        /// 取得できなかった場合は null を返します。
        /// </summary>
        /// <returns>プロジェクト設定名リスト</returns>
        internal static string[] GetSettingNames(string siteId, string licenseKey)
        {
            // This overload needs no login, because the site ID and license key travel with the
            // request. After a true return from HandleServerError it does not retry; it goes on
            // reading the same reply.
            var xmlDoc = RequestXml(new NameValueCollection() { { "mode", "getsettinglist" }, { "siteid", siteId }, { "licensekey", licenseKey } });
            if (xmlDoc == null)
                return null;

            XmlNode errNode = xmlDoc.DocumentElement.SelectSingleNode("error");
            if (errNode != null)
            {
                HandleServerError(errNode);
            }

            List<string> ret = new List<string>();

            //プロジェクト設定を追加する
            var setNode = xmlDoc.DocumentElement.SelectSingleNode("settings");
            if (setNode != null)
            {
                foreach (System.Xml.XmlNode item in setNode.SelectNodes("setting"))
                {
                    ret.Add(item.Attributes["name"].Value);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// サイトサーバーからのデータ取得時にエラーデータだった場合に
        /// エラーメッセージを返すが、キャンセル又は再認証処理が行われたとし、
        /// 正常ログインがされている場合はTrueを返します。
        /// </summary>
        /// <param name="errorNode"></param>
        /// <returns></returns>
        private static bool HandleServerError(XmlNode errorNode)
        {
            // The code attribute is required, and a non-numeric code parses as 0. Only code 15
            // tries a re-login from saved credentials, and true is returned only if that succeeds.
            // Every other outcome throws LoginException with the element text and the parsed code.
            int.TryParse(errorNode.Attributes["code"].Value, out int i);
            if ((i == 15))
            {
                //セッションタイムアウトの場合は、再度認証を行う
                //認証が完了した場合は、再帰処理で同じ関数を呼ぶ
                if ((LoginWithSavedCredentials() == true))
                    return true;
            }

            //ここに来た場合はキャンセルされたとみなし、エラーメッセージで終了する。
            throw new LoginException(errorNode.InnerText, i.ToString());
        }

        /// <summary>
        /// サイトサーバーに対して、指定したローカルのファイルを
        /// ストリームで転送し、サーバー上に保存を要求します。
        /// </summary>
        /// <param name="localPath">保存したいローカルのパス</param>
        /// <param name="remoteName">保存する際のサーバー上のファイルの名称</param>
        /// <param name="projectId">関連付けるプロジェクトID</param>
        /// <returns></returns>
        internal static bool UploadSetting(string localPath, string remoteName, string projectId)
        {
            // Returns false without sending anything while logged out.
            if ((loggedIn == false))
                return false;

            var @params = new NameValueCollection();
            @params.Add("mode", "uploadsetting");
            if ((!string.IsNullOrEmpty(projectId)))
            {
                @params.Add("projectid", projectId);
            }

            // The file goes to the current site URL under the form field "upfile", together with
            // the session cookies.
            string responseText = PostMultipartFile(GetSiteUrl(), @params, localPath, remoteName, "upfile");
            try
            {
                var xmlDoc = new XmlDocument();
                // An error element gives false. A reply that is not well-formed XML is ignored and
                // the method reports true.
                xmlDoc.LoadXml(responseText.TrimStart());
                if (xmlDoc.DocumentElement.SelectSingleNode("error") != null)
                    return false;
            }
            catch (System.Xml.XmlException)
            {
            }
            return true;
        }

        /// <summary>
        /// サイトサーバーからファイルを取得し、ローカルに保存します。
        /// 更新日時にてチェックを行い、日時が古い場合のみ更新します。
        /// </summary>
        /// <param name="localPath">保存先ローカルパス</param>
        /// <param name="remotePath">保存先ローカルファイル名</param>
        /// <param name="tStamp">更新日時(取得日時)</param>
        /// <param name="fSize">ファイルクササイズ</param>
        /// <returns></returns>
        internal static bool DownloadSetting(string localPath, string remotePath, DateTime tStamp, long fSize)
        {
            //新しいファイル
            if (File.Exists(localPath))
            {
                var file = new System.IO.FileInfo(localPath);
                // The download is skipped only when the file's last write time equals tStamp
                // exactly, tStamp is not MinValue, and the size matches or fSize is -1, which
                // skips the size check. For example, with a matching stamp, fSize 1024 and a
                // 1000-byte file, the file is fetched again.
                if (File.GetLastWriteTime(localPath) == tStamp && tStamp != DateTime.MinValue)
                {
                    //ファイルサイズが違う場合は再取得
                    if ((fSize == -1) | (fSize == file.Length))
                    {
                        return true;
                    }
                }
            }


            //ローカルパスのディレクトリを作成する
            PermissionHelper.EnsureDirectoryExists(Path.GetDirectoryName(localPath));

            // 要求は常にサイトサーバーに行われる
            NameValueCollection collection = new NameValueCollection();
            collection.Add("mode", "downsetting");
            collection.Add("filename", remotePath);
            bool result;
            try
            {
                // The request always goes to the site server, with the remote name in the
                // "filename" field.
                result = webClient.DownloadToFile(collection, localPath);
            }
            catch (System.Net.WebException exp)
            {
                //更新されていないとき
                HttpWebResponse Response = exp.Response as HttpWebResponse;
                // On HTTP 304 Not Modified, success means the local file already exists. Any other
                // WebException is rethrown wrapped, with the response URI when there is one.
                result = System.IO.File.Exists(localPath);
                if (Response == null || Response.StatusCode != HttpStatusCode.NotModified)
                {
                    throw new WebRequestException("サイトファイルをダウンロードできません。", exp, Response?.ResponseUri.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any other failure is swallowed, and success again means the local file exists.
                result = System.IO.File.Exists(localPath);
            }
            return result;
        }

        /// <summary>
        /// 指定したURLに対して information を送信をします。
        /// </summary>
        /// <param name="url">情報を送信する URL</param>
        /// <param name="params">送信するパラメータ</param>
        /// <param name="localPath">送信するファイルのローカルのパス</param>
        /// <param name="remoteName">送信するファイルに対して設定するファイル名 (省略した場合はローカル名)</param>
        /// <param name="fieldName">送信するファイルに対して設定するフィールド名</param>
        /// <returns>応答する文字列</returns>
        internal static string PostMultipartFile(string url, NameValueCollection @params, string localPath, string remoteName, string fieldName)
        {
            if (string.IsNullOrEmpty(remoteName))
            {
                // When no remote name is given, the local file name is used.
                remoteName = Path.GetFileName(localPath);
            }

            var encode = Encoding.UTF8;

            // A fresh GUID string (36 characters with hyphens) serves as the part boundary for
            // each request.
            var boundary_str = System.Guid.NewGuid().ToString();

            var request = (HttpWebRequest)WebRequest.Create(url);
            // Sharing the web client's cookie container sends the logged-in session cookie with
            // the upload.
            request.CookieContainer = webClient.Cookies;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary_str;

            var headerData = new System.Text.StringBuilder();

            // Each parameter becomes its own form-data part. AppendLine uses Environment.NewLine,
            // which is CRLF on Windows, as multipart expects.
            foreach (string key in @params.AllKeys)
            {
                headerData.AppendLine("--" + boundary_str);
                headerData.AppendLine("Content-Disposition: form-data; name=\"" + key + "\"");
                headerData.AppendLine();
                headerData.AppendLine(@params[key]);
            }

            headerData.AppendLine("--" + boundary_str);
            headerData.AppendLine("Content-Disposition: form-data; name=\"" + fieldName + "\"" + "; filename=\"" + remoteName + "\"");
            headerData.AppendLine("Content-Type: application/octet-stream");
            headerData.AppendLine();
            var headerText = encode.GetBytes(headerData.ToString());

            // The leading CRLF ends the file bytes. The closing boundary then ends with "--", for
            // 4 + 36 + 4 = 44 bytes in all.
            var footerText = encode.GetBytes("\r\n--" + boundary_str + "--\r\n");

            var fs = new FileStream(localPath, FileMode.Open, FileAccess.Read);

            // The length must equal exactly what is written: the header, the file and the footer.
            // For example, a 300-byte header, a 10000-byte file and a 44-byte footer give 10344.
            request.ContentLength = headerText.Length + footerText.Length + fs.Length;

            var stream = request.GetRequestStream();
            stream.Write(headerText, 0, headerText.Length);

            const int byteSize = 4096;
            byte[] bin = new byte[byteSize];

            // The file is copied in 4096-byte chunks until Read returns 0.
            while (true)
            {
                int readSize = fs.Read(bin, 0, bin.Length);
                if (readSize == 0)
                {
                    //完了
                    break;
                }
                else
                {
                    //送信
                    stream.Write(bin, 0, readSize);
                }
            }

            fs.Close();
            stream.Write(footerText, 0, footerText.Length);
            stream.Close();

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (System.Net.WebException ex) when (ex.Response is HttpWebResponse)
            {
                // An HTTP error response is still read, so the caller gets the server's error
                // body. A WebException with no HTTP response propagates.
                response = (HttpWebResponse)ex.Response;
            }

            //レスポンス読み込み
            System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), encode);
            var ret = sr.ReadToEnd();
            sr.Close();

            return ret;
        }
        internal static string ComputeLoginHash(string siteId, string userId, string passWord, string salt)
        {
            // The four strings are joined with no separator before hashing: site "s", user "u",
            // password "p" and salt "x" hash the text "supx".
            return LicenseManager.ComputeSha256Hex(((siteId + userId) + passWord) + salt);

        }


        /// <summary>
        /// プロキシサーバーに提供された URL が設定されている場合は true を返します。
        /// </summary>
        /// <returns></returns>
        public static bool HasCustomSiteUrl
        {
            get
            {
                string url = webClient.OverrideUrl;
                // The setter never stores the default URL, so in practice any non-null override
                // counts as custom.
                return url != null & "https://secure.site-server.example/ctsite/" != url;
            }
        }
    }
}
