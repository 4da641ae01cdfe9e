/*
 * Checks a remote site for a newer, or site-mandated older, build of the main executable and of
 * the plugin DLLs, asks the user, downloads the files and hands over to other processes to swap
 * them. LoadUpdateInfo posts one form request and caches the XML reply in updateInfo.
 * CheckCoreUpdate, CheckAddinUpdates and InstallMissingAddins then read that reply's module
 * element. DownloadFile fetches and checks each file. Settings keyed by version or by a
 * fingerprint of the add-in list stop automatic checks from repeating prompts the user already
 * answered. ReplaceExecutable acts according to whether the running file carries the updater name,
 * the backup name or any other name.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace TalroRix.Contexer
{
    /// <summary>
    /// アップデートを制御する機能
    /// </summary>
    internal class UpdateManager
    {
        /// <summary>
        /// 自動アップデートモード
        /// </summary>
        internal static bool AutoUpdateEnabled;

        /// <summary>
        /// アップデートユーティリティ実行ファイル
        /// </summary>
        private const string ProductPrefix = "Contexer";
        /// <summary>
        /// File name given to the downloaded update program in the temp folder; ReplaceExecutable
        /// compares the running file name against the same text, and a normal start deletes the
        /// leftover temp copy.
        /// </summary>
        private const string UpdaterFileName = "ContexerUpdate.exe";

        /// <summary>
        /// バックアップ実行ファイル
        /// </summary>
        internal const string BackupFileName = "ContexerBackup.exe";

        /// <summary>
        /// Server reply cached by LoadUpdateInfo; stays null until a request succeeds, so every
        /// check on one instance shares one request and a failed request is retried by the next
        /// call.
        /// </summary>
        private XmlDocument updateInfo;

        /// <summary>
        /// Modules アップデートを確認します。
        /// </summary>
        /// <param name="manual">True=手動 False=自動</param>
        internal UpdateManager.UpdateResult CheckCoreUpdate(bool manual)
        {
            // When no reply can be had, the caller gets Unavailable; only a manual check has
            // already shown an error.
            if (!LoadUpdateInfo(manual))
            {
                return UpdateManager.UpdateResult.Unavailable;
            }

            // No module element means the server offers nothing for this install, which a manual
            // check reports as the latest version.
            XmlNode module = updateInfo.DocumentElement.SelectSingleNode("module");
            if (module == null)
            {
                if (manual)
                {
                    Startup.ShowInformation(LocalizedMessage.CreateMessage(1019, "使用中の「{0} {1}」は、最新バージョンです。",
                        Startup.ProductName, Startup.ProductVersion), (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductName));
                }

                return UpdateManager.UpdateResult.None;
            }

            // The name attribute is the update file name from which the version is cut; without it
            // the method returns None without telling the user, even in manual mode.
            string product = GetAttribute(module, "name");
            if (product != null)
            {
                string updated = GetAttribute(module, "updated");
                string version = ExtractVersion("Contexer", product);    // Version
                bool auto = GetBoolAttribute(module, "auto");
                int diff = CompareVersions(Startup.ProductVersion, version);
                // Forced mode, from the server's auto attribute or the static flag, downloads and
                // starts the updater without asking, for a downgrade as well as an upgrade.
                if (diff != 0 && (auto || AutoUpdateEnabled))
                {
                    return DownloadAndStartUpdate(product);
                }

                // An automatic check stays silent for a version already stored in the
                // updateconfirmed setting; a manual check always asks.
                if (diff != 0 && (manual || SettingManager.GetValue("updateconfirmed", "") != version))
                {
                    string message;
                    string[] choices;
                    if (diff < 0)
                    {
                        message = "{0}の新しいバージョンが利用できます。\nバージョン {1} ({2})\nアップデートしますか?";
                        choices = new string[]{ "アップデートする(&Y)", "アップデートしない(&N)" };
                    }
                    else
                    {
                        message = "このサイトでは次の{0}の利用が指定されています。\nバージョン {1} ({2})\nバージョンを戻しますか?";
                        choices = new string[]{ "戻す(&Y)", "キャンセル(&N)" };
                    }

                    // Index 0 is the first entry of either choice pair, the yes button.
                    if (Startup.ShowChoiceDialog(
                        LocalizedMessage.CreateMessage(1012, message, Startup.ProductName, version, updated),
                            (string)LocalizedMessage.CreateMessage(1013, "アップデートの有無は「{0}について」でいつでも確認できます。", Startup.ProductName),
                            (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductName), choices) == 0)
                    {
                        return DownloadAndStartUpdate(product);
                    }
                    else
                    {
                        // Remembers the declined version so automatic checks skip the prompt until
                        // the server names a different version.
                        SettingManager.SetValue("updateconfirmed", version);
                        SettingManager.Save();
                    }
                }
                else if (manual)
                {
                    // Reached only when versions are equal, since any difference in a manual check
                    // takes the prompt branch.
                    Startup.ShowInformation((LocalizedMessage)("使用中の" + Startup.ProductName + version + " (" + updated + ")が最も新しいバージョンです。"),
                        (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductName));
                }
            }

            // None also covers a declined prompt and matching versions.
            return UpdateManager.UpdateResult.None;
        }

        /// <summary>
        /// Addins アップデートを確認します。
        /// </summary>
        /// <param name="manual">True=手動 False=自動</param>
        internal UpdateManager.UpdateResult CheckAddinUpdates(bool manual)
        {
            if (!LoadUpdateInfo(manual))
            {
                return UpdateManager.UpdateResult.Unavailable;
            }

            XmlNode module = updateInfo.DocumentElement.SelectSingleNode("module");
            if (module == null)
            {
                return UpdateManager.UpdateResult.None;
            }

            // The edition name keys the stored summary, so each edition keeps its own record of
            // what was already seen.
            string kind = Startup.LicenseService.EditionName;
            XmlNodeList addins = module.SelectNodes("addin");

            string pluginDir = GetPluginDirectory();    // pluginsフォルダ

            // Fingerprint of the server's add-in list, one name=updated line per add-in in
            // document order; any change in names, dates or order makes it differ from the stored
            // value.
            string summary = "";
            foreach (XmlNode ia in addins)
            {
                string sg = GetAttribute(ia, "name");
                string updated = GetAttribute(ia, "updated");
                summary += sg + "=" + updated + "\n";
            }

            bool confirmed = (summary == SettingManager.GetValue("ConfirmedAddinUpdates." + kind, ""));

            // Automatic checks only walk the list when it differs from the recorded one; manual
            // checks always do.
            if (manual || !confirmed)
            {
                foreach (XmlNode ib in addins)
                {
                    string product = GetAttribute(ib, "product");
                    string sg = GetAttribute(ib, "name");
                    string updated = GetAttribute(ib, "updated");
                    string version = ExtractVersion(product, sg);
                    string file = product + ".dll";
                    bool rollback = GetBoolAttribute(ib, "rollback");

                    string filePath = System.IO.Path.Combine(pluginDir, file);
                    // Only add-ins already in the plugins folder are compared; absent ones are
                    // left to InstallMissingAddins.
                    if (System.IO.File.Exists(filePath))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);

                        // The installed DLL's file version is compared with the version cut from
                        // the server's file name, so both must be valid version strings.
                        int diff = CompareVersions(info.FileVersion, version);
                        if (diff != 0)
                        {
                            string message;
                            string[] choices;
                            if (diff < 0)
                            {
                                message = "次のアドインの新しいバージョンが利用できます。アップデートしますか?";
                                choices = new string[] { "アップデートする(&Y)", "アップデートしない(&N)" };
                            }
                            else
                            {
                                // A newer local DLL is offered for downgrade only when the server
                                // marks that add-in rollback=true; otherwise it is kept without a
                                // prompt.
                                if (!rollback)
                                {
                                    continue;
                                }
                                message = "次のアドインが指定されています。バージョンを戻しますか?";
                                if (!Startup.LicenseService.IsDefaultEdition)
                                {
                                    message = Startup.LicenseService.EditionName + "では" + message;
                                }
                                choices = new string[] { "戻す(&Y)", "保持する(&N)" };
                            }

                            // Second dialog line, e.g. the product, then Ver.1.0.0.0 ->
                            // Ver.1.1.0.0 followed by the updated date.
                            string mes2 = product + "\nVer." + info.FileVersion + " -> Ver." + version + " (" + updated + ")";
                            if (Startup.ShowChoiceDialog(LocalizedMessage.CreateMessage(1014, message), mes2,
                                "アドインのアップデート", choices) == 0)
                            {
                                // Accepting starts a fresh copy of this program with /updateaddin
                                // and ends the scan at once, so later add-ins are not looked at
                                // and the summary is not saved in this run.
                                if (RunSelf("/updateaddin \"" + product + "\""))
                                {
                                    return UpdateManager.UpdateResult.Restart;
                                }
                                else
                                {
                                    return UpdateManager.UpdateResult.Failed;
                                }
                            }
                            else
                            {
                                // 次回は確認しない
                                confirmed = true;
                            }
                        }
                    }
                }

                // Saved when the list already matched or the user declined at least one prompt; if
                // no prompt appeared and the list is new, nothing is stored and the next automatic
                // check walks the list again.
                if (confirmed)
                {
                    SettingManager.SetValue("ConfirmedAddinUpdates." + kind, summary);
                    SettingManager.Save();
                }
            }

            return UpdateManager.UpdateResult.None;
        }

        /// <summary>
        /// Addin アップデートを確認し、本体ファイルにないアドインがあれば新規インストールする
        /// </summary>
        /// <param name="manual">True=手動 False=自動</param>
        internal bool InstallMissingAddins(bool manual)
        {
            if (!LoadUpdateInfo(manual))
            {
                return false;
            }

            XmlNode module = updateInfo.DocumentElement.SelectSingleNode("module");
            if (module == null)
            {
                return false;
            }

            string kind = Startup.LicenseService.EditionName;
            XmlNodeList addins = module.SelectNodes("addin");

            string pluginDir = GetPluginDirectory();    // pluginsフォルダ

            // Fingerprint of product names only, one per line, so it changes when add-ins are
            // added, removed or reordered on the server, not when their dates change.
            string summary = "";
            foreach (XmlNode ia in addins)
            {
                string product = GetAttribute(ia, "product");
                summary += product + "\n";
            }

            // When the stored list matches, nothing is installed even in manual mode, because
            // installs happen only under !installed below.
            bool installed = (summary == SettingManager.GetValue("installedaddings." + kind, ""));
            bool changed = false;

            if (manual || !installed)
            {
                System.Collections.Generic.List<string> pending = new System.Collections.Generic.List<string>();

                foreach (XmlNode ic in addins)
                {
                    string product = GetAttribute(ic, "product");
                    string addinName = GetAttribute(ic, "addinname");
                    string file = product + ".dll";
                    string filePath = System.IO.Path.Combine(pluginDir, file);
                    // Only files absent from the plugins folder count as missing.
                    if (System.IO.File.Exists(filePath))
                    {
                        continue;
                    }

                    if (!installed)
                    {
                        // With write access the add-in is downloaded now; otherwise its name is
                        // queued for another process. changed is set either way, even when the
                        // download fails.
                        if (PermissionHelper.CanWriteTo(pluginDir))
                        {
                            InstallAddinByName(addinName);
                        }
                        else
                        {
                            pending.Add(addinName);
                        }

                        changed = true;
                    }
                }

                if (changed)
                {
                    // The new list is stored before handing over, so the next call finds installed
                    // true and installs nothing.
                    SettingManager.SetValue("installedaddings." + kind, summary);
                    SettingManager.Save();

                    // Without write access the queued names go comma-joined to a new process
                    // started with /installaddin, and this one exits only if that launch
                    // succeeded; with access the program restarts as a normal user and exits.
                    if (!PermissionHelper.CanWriteTo(pluginDir))
                    {
                        if (RunInstallAddin(string.Join(",", pending.ToArray())))
                        {
                            Startup.ExitApplication();
                        }
                    }
                    else
                    {
                        // 再起動する
                        Startup.RestartAsNormalUser();
                        Startup.ExitApplication();
                    }

                    // true is returned whenever the list changed, even when the launch above
                    // failed.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// アップデートを確認し、存在していれば自動アップデートを開始する
        /// </summary>
        internal static UpdateManager.UpdateResult RunUpdateCheck()
        {
            // Both checks run in manual mode on one instance, so they share one server request;
            // add-ins are checked only after the core check returned None, so Unavailable, Restart
            // or Failed end the call here.
            UpdateManager manager = new UpdateManager();
            UpdateManager.UpdateResult result = manager.CheckCoreUpdate(true);
            if (result != UpdateManager.UpdateResult.None)
            {
                return result;
            }

            result = manager.CheckAddinUpdates(true);
            return result;
        }

        /// <summary>
        /// アドインを削除し、参照カウンタを行う。
        /// アドインファイルは削除するが、バックアップファイルは削除しない
        /// </summary>
        /// <param name="baseName">アドイン名</param>
        internal static void RemoveUnusedFiles(string baseName)
        {
            // Other running copies of the program are closed first, so their plugin files are not
            // held open during deletion.
            CloseOtherInstances();

            // Path of the removed add-in's own manifest, built like the paths from
            // Directory.GetFiles so the exact string comparison below can skip it.
            string addinXml = GetPluginFilePath(baseName + ".xml");

            System.Collections.Generic.Dictionary<string, int> refCounts = new System.Collections.Generic.Dictionary<string, int>();

            string[] files = System.IO.Directory.GetFiles(GetPluginDirectory(), "*.xml");
            // Each other manifest adds one reference for every file it lists; an unreadable one is
            // skipped after ReadAddinFileList has shown its error.
            foreach (string xmlPath in files)
            {
                if (xmlPath == addinXml)
                {
                    continue;
                }

                string[] listed = ReadAddinFileList(xmlPath);
                if (listed == null)
                {
                    continue;
                }

                foreach (string ln in listed)
                {
                    int count;

                    // 参照回数を取得する
                    refCounts.TryGetValue(ln, out count);

                    // 参照回数を加算する
                    refCounts[ln] = count + 1;
                }
            }

            string[] removed;

            // The removed add-in's files come from its manifest, or, without one, are just
            // baseName with a dll extension; a manifest that cannot be read removes nothing.
            if (System.IO.File.Exists(addinXml))
            {
                removed = ReadAddinFileList(addinXml);
                if (removed == null)
                {
                    removed = new string[0];
                }
            }
            else
            {
                string file = System.IO.Path.ChangeExtension(baseName, "dll");
                removed = new string[] { file };
            }

            // Each file of the removed add-in takes one reference off its count; a file no other
            // manifest lists starts at 0 and stays 0, while one listed by two other manifests goes
            // 2 to 1.
            foreach (string ln in removed)
            {
                int count;
                if (refCounts.TryGetValue(ln, out count))
                {
                    count--;
                }

                refCounts[ln] = count;
            }

            // Each file whose count is 0 or less is deleted from the plugins folder; a count above
            // 0 keeps the file. Delete failures, such as a locked file, are ignored.
            foreach (System.Collections.Generic.KeyValuePair<string, int> ll in refCounts)
            {
                if (ll.Value <= 0)
                {
                    try
                    {
                        System.IO.File.Delete(GetPluginFilePath(ll.Key));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads a plugin manifest and returns the name attribute of each file element under the
        /// root's addin element, skipping empty names; returns null when the XML cannot be loaded,
        /// after showing an error, or has no addin element.
        /// </summary>
        private static string[] ReadAddinFileList(string path)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception lx)
            {
                Startup.ShowError("", (string)LocalizedMessage.CreateMessage(1018, "{0}のインストール", Startup.ProductCaption), lx);
                return null;
            }

            XmlNode addinNode = doc.DocumentElement.SelectSingleNode("addin");
            if (addinNode == null)
            {
                return null;
            }

            XmlNodeList fileNodes = addinNode.SelectNodes("file");
            System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
            foreach (XmlNode l in fileNodes)
            {
                string file = GetAttribute(l, "name");
                if (!string.IsNullOrEmpty(file))
                {
                    files.Add(file);
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Downloads the server file named product into the temp folder under the updater name with
        /// the strong-name check on, then launches it. None means the download failed and
        /// DownloadFile already told the user; Restart or Failed tell whether the updater process
        /// started.
        /// </summary>
        private static UpdateManager.UpdateResult DownloadAndStartUpdate(string product)
        {
            string updaterPath = GetTempFilePath("ContexerUpdate.exe");
            if (DownloadFile(product,
                updaterPath, true))
            {
                // The current arguments without the executable path are saved to LastArguments
                // before the handover; with no extra arguments the setting is left unchanged.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    string[] lastArgs = new string[args.Length - 1];
                    Array.Copy(args, 1, lastArgs, 0, lastArgs.Length);
                    SettingManager.SetStringList("LastArguments", lastArgs);
                    SettingManager.Save();
                }

                if (StartUpdater(updaterPath))
                {
                    return UpdateManager.UpdateResult.Restart;
                }
                else
                {
                    return UpdateManager.UpdateResult.Failed;
                }
            }

            return UpdateManager.UpdateResult.None;
        }

        /// <summary>
        /// Returns the attribute's value, or null when the attribute is absent, leaving callers to
        /// decide what a missing value means.
        /// </summary>
        private static string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute u = node.Attributes[name];
            if (u == null)
            {
                return null;
            }

            return u.Value;
        }

        /// <summary>
        /// Missing or unparsable attributes count as false; bool.TryParse accepts true and false in
        /// any letter case, so "1" or "yes" give false.
        /// </summary>
        private static bool GetBoolAttribute(XmlNode node, string name)
        {
            string ss = GetAttribute(node, name);
            bool auto;
            if (ss != null && bool.TryParse(ss, out auto))
            {
                return auto;
            }
            return false;
        }

        /// <summary>
        /// バージョン番号を比較する。
        /// Revisionは0のときは無視する。
        /// </summary>
        private static int CompareVersions(string left, string right)
        {
            // Both strings must be valid Version text; a null or malformed one makes the
            // constructor throw, and the exception goes to the caller.
            Version leftVersion = new Version(left);
            Version rightVersion = new Version(right);

            // Callers use only the sign; the value is the difference of the first unequal part.
            int major = leftVersion.Major - rightVersion.Major;
            int minor = leftVersion.Minor - rightVersion.Minor;

            if (major != 0)
            {
                return major;
            }

            if (minor != 0)
            {
                return minor;
            }

            int build = leftVersion.Build - rightVersion.Build;

            // Build and Revision are -1 when the string omits them, so values below 1 on both
            // sides count as equal: "1.2" against "1.2.0" gives -1 and 0, treated as 0.
            if (leftVersion.Build < 1 && rightVersion.Build < 1)
            {
                build = 0;
            }

            if (build != 0)
            {
                return build;
            }

            int revision = leftVersion.Revision - rightVersion.Revision;

            if (leftVersion.Revision < 1 && rightVersion.Revision < 1)
            {
                revision = 0;
            }

            if (revision != 0)
            {
                return revision;
            }

            return 0;
        }

        /// <summary>
        /// Joins a file name onto the plugins folder.
        /// </summary>
        internal static string GetPluginFilePath(string name)
        {
            return System.IO.Path.Combine(GetPluginDirectory(), name);
        }

        /// <summary>
        /// アドインが格納されているディレクトリ
        /// </summary>
        internal static string GetPluginDirectory()
        {
            // Built from the running executable's folder, so the plugins folder moves with the
            // install.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Startup.AssemblyPath), "plugins");
        }

        private static string ExtractVersion(string product, string fileName)
        {
            fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            return fileName.Substring(product.Length + 1);
        }

        /// <summary>
        /// Posts the checkupdate request once per instance and keeps the parsed reply in
        /// updateInfo; returns true when a reply is available.
        /// </summary>
        private bool LoadUpdateInfo(bool manual)
        {
            if (updateInfo != null)
            {
                return true;
            }

            LicenseStore store = Startup.LicenseService.Store;

            // Form fields sent: the mode, the store's key and site name, and the running version.
            System.Collections.Specialized.NameValueCollection query = new System.Collections.Specialized.NameValueCollection();
            query.Add("mode", "checkupdate");
            query.Add("licensekey", store.secretSalt);
            query.Add("version", Startup.ProductVersion);
            query.Add("phrase", store.siteName);

            // Wait cursor during the blocking request; both catch blocks fall through, so the
            // reset below runs on every path.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool loaded;
            try
            {
                updateInfo = PostRequest(query);
                loaded = true;
            }
            catch (System.Net.WebException lt)
            {
                // Errors are shown only for manual checks; automatic checks fail silently and the
                // caller sees Unavailable.
                if (manual)
                {
                    Startup.ShowError("CTS-4X", (LocalizedMessage)"最新版の有無を確認できませんでした。", WebRequestException.DescribeError(lt, UpdateUrl),
                        (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductCaption));
                }

                loaded = false;
            }
            catch (System.Exception lu)
            {
                // Any other failure, such as a reply that is not valid XML, lands here.
                if (manual)
                {
                    Startup.ShowError("CTS-4X", (LocalizedMessage)"最新版の有無を確認できませんでした。", lu.Message,
                        (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductCaption));
                }

                loaded = false;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return loaded;
        }

        /// <summary>
        /// Sends the fields as an HTML form POST to UpdateUrl with the program's user agent,
        /// decodes the reply as UTF-8 and parses it as XML; network and XML errors reach the
        /// caller.
        /// </summary>
        private static XmlDocument PostRequest(System.Collections.Specialized.NameValueCollection query)
        {
            byte[] responseBytes;
            using (System.Net.WebClient webClient = new System.Net.WebClient())
            {
                webClient.Headers.Add("User-Agent", Startup.UserAgent);
                responseBytes = webClient.UploadValues(UpdateUrl, query);
            }
            string responseText = System.Text.Encoding.UTF8.GetString(responseBytes);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(responseText);
            return doc;
        }

        /// <summary>
        /// Fetches one server file with the downupdate request and writes it to destination.
        /// Returns false after showing a message when the request fails, yields no data or an HTML
        /// page, or cannot be saved, or, for an exe or dll, is not a loadable assembly or, with
        /// verifySignature, has no expected public key.
        /// </summary>
        private static bool DownloadFile(string file, string destination, bool verifySignature)
        {
            LicenseStore store = Startup.LicenseService.Store;

            System.Collections.Specialized.NameValueCollection query = new System.Collections.Specialized.NameValueCollection();
            query.Add("mode", "downupdate");
            query.Add("licensekey", store.secretSalt);
            query.Add("phrase", store.siteName);
            query.Add("file", file);

            byte[] data;

            ProgressWebClient client = new ProgressWebClient();
            try
            {
                data = client.UploadValuesWithProgress(UpdateUrl, query);
            }
            catch (System.Net.WebException m)
            {
                Startup.ShowError("CTS-6X", "アップデートファイルのダウンロード", new WebRequestException(m, UpdateUrl));
                return false;
            }

            if (data == null)
            {
                Startup.ShowWarning((LocalizedMessage)"アップデートプログラムをダウンロードできませんでした。", Startup.ProductName + "のアップデート");
                return false;
            }

            // An HTML reply is treated as a server error page, and its text is shown to the user
            // instead of being kept as the file.
            if (client.ResponseHeaders[System.Net.HttpResponseHeader.ContentType].StartsWith("text/html"))
            {
                string html = System.Text.Encoding.UTF8.GetString(data);
                Startup.ShowWarning((LocalizedMessage)("アップデートプログラムをダウンロードできませんでした。\n" + html), Startup.ProductName + "のアップデート");
                return false;
            }

            try
            {
                System.IO.File.WriteAllBytes(destination, data);

                // ポリシーを変更
                PermissionHelper.GrantUserModifyFileAccess(destination);

                // The server's Last-Modified date, when present and parseable, becomes the file's
                // write time.
                string lastModified = client.ResponseHeaders.Get("Last-Modified");
                System.DateTime modifiedAt;
                if (!string.IsNullOrEmpty(lastModified) && System.DateTime.TryParse(lastModified, out modifiedAt))
                {
                    System.IO.File.SetLastWriteTime(destination, modifiedAt);
                }
            }
            catch (System.Exception y)
            {
                Startup.ShowError("CTS-7X", "アップデートファイルの保存", y);
                return false;
            }

            // The extension is taken from the server file name, not from destination.
            string extension = System.IO.Path.GetExtension(file).ToLower();
            if (extension == ".exe" || extension == ".dll")
            {
                System.Reflection.Assembly s;
                try
                {
                    // Loading the bytes for reflection only checks that they form a managed
                    // assembly without running its code; a BadImageFormatException gives code 1.
                    s = System.Reflection.Assembly.ReflectionOnlyLoad(data);
                }
                catch (System.BadImageFormatException)
                {
                    Startup.ShowError("CTS-5E", (LocalizedMessage)"アップデートプログラムが不正です。管理者にお問い合わせください。コード:1", Startup.ProductName + "のアップデート");
                    return false;
                }

                if (verifySignature)
                {
                    // With verifySignature, an assembly for which no expected public key is found
                    // is refused with code 2; InstallAddinFiles passes false, so add-ins get only
                    // the format check.
                    if (StrongNameChecker.GetExpectedPublicKey(s) == null)
                    {
                        Startup.ShowWarning((LocalizedMessage)"アップデートプログラムが不正です。管理者にお問い合わせください。コード:2");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Query by vendor and add-in id; QueryAddinFiles gives the result shape.
        /// </summary>
        internal static System.Collections.Generic.List<string[]> GetAddinFilesByVendor(string vendorId, string addinId)
        {
            return QueryAddinFiles(new System.Collections.Specialized.NameValueCollection
            {
                { "vendorid", vendorId },
                { "addinid", addinId }
            });
        }

        /// <summary>
        /// アドイン情報を確認する
        /// </summary>
        /// <param name="name">アドイン表示名</param>
        /// <returns>成功したら結果。失敗したらnull</returns>
        internal static System.Collections.Generic.List<string[]> GetAddinFilesByName(string name)
        {
            return QueryAddinFiles(new System.Collections.Specialized.NameValueCollection
            {
                { "addinname", name }
            });
        }

        /// <summary>
        /// アドイン情報を確認する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>成功したら結果。失敗したらnull</returns>
        internal static System.Collections.Generic.List<string[]> GetAddinFilesByFileName(string fileName)
        {
            return QueryAddinFiles(new System.Collections.Specialized.NameValueCollection
            {
                { "filename", fileName }
            });
        }

        /// <summary>
        /// アドイン情報を確認する
        /// </summary>
        /// <param name="query">リクエストクエリ</param>
        /// <returns>成功したら結果。失敗したらnull</returns>
        private static System.Collections.Generic.List<string[]> QueryAddinFiles(System.Collections.Specialized.NameValueCollection query)
        {
            // Adds the mode to the caller's collection, so the passed collection itself is
            // changed.
            query.Add("mode", "getaddinfiles");
            XmlDocument doc = null;
            try
            {
                doc = PostRequest(query);
            }
            catch (Exception lv)
            {
                Startup.ShowError("CTS-9X", (string)LocalizedMessage.CreateMessage(1018, "{0}のインストール", Startup.ProductCaption), lv);
                return null;
            }

            XmlNode module = doc.DocumentElement.SelectSingleNode("module");
            if (module == null)
            {
                return null;
            }

            // Each addin or file element under module becomes a pair of name and filename in
            // document order: the local file name and the server file name to download. Missing
            // attributes give null entries, and no matching elements give an empty list, not null.
            XmlNodeList nodes = module.SelectNodes("addin | file");
            System.Collections.Generic.List<string[]> ss = new System.Collections.Generic.List<string[]>();
            foreach (XmlNode lw in nodes)
            {
                string n = GetAttribute(lw, "name");
                string file = GetAttribute(lw, "filename");
                ss.Add(new string[] { n, file });
            }

            return ss;
        }

        /// <summary>
        /// Looks up the file list by vendor and add-in id and downloads it; false when the lookup
        /// or any download fails.
        /// </summary>
        internal static bool InstallAddinByVendor(string vendorId, string addinId)
        {
            System.Collections.Generic.List<string[]> files = GetAddinFilesByVendor(vendorId, addinId);
            if (files == null)
            {
                return false;
            }

            return InstallAddinFiles(files);
        }

        /// <summary>
        /// アドイン情報を確認し、アドインファイルをダウンロードする
        /// </summary>
        /// <param name="name">アドイン表示名</param>
        /// <returns>成功したらtrue</returns>
        internal static bool InstallAddinByName(string name)
        {
            System.Collections.Generic.List<string[]> files = GetAddinFilesByName(name);
            if (files == null)
            {
                return false;
            }

            return InstallAddinFiles(files);
        }

        /// <summary>
        /// Downloads each name and filename pair into the plugins folder, creating the folder when
        /// needed. A name that already exists there is not overwritten; its download goes to the
        /// temp folder under the same name. The first failed download stops the loop, leaving
        /// earlier files in place, and the result is false.
        /// </summary>
        private static bool InstallAddinFiles(System.Collections.Generic.List<string[]> files)
        {
            string dir = GetPluginDirectory();
            if (!System.IO.Directory.Exists(dir))
            {
                PermissionHelper.EnsureDirectoryExists(dir);
            }

            bool succeeded = true;
            foreach (string[] ln in files)
            {
                string n = ln[0];
                string file = ln[1];

                string fpath = System.IO.Path.Combine(dir, n);
                if (System.IO.File.Exists(fpath))
                {
                    fpath = GetTempFilePath(n);
                }

                if (!DownloadFile(file, fpath, false))
                {
                    succeeded = false;
                    break;
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Starts the downloaded updater with /commitupdate and this executable's path, keeping a
        /// single original argument in front through BuildArguments.
        /// </summary>
        private static bool StartUpdater(string updaterPath)
        {
            string arguments = BuildArguments("/commitupdate \"" + Startup.AssemblyPath + "\"");
            return LaunchProcess(updaterPath, arguments);
        }

        internal static bool RunInstallAddin(string names)
        {
            return RunSelf("/installaddin \"" + names + "\"");
        }

        internal static bool RunRemoveAddin(string name)
        {
            return RunSelf("/removeaddin \"" + name + "\"");
        }

        /// <summary>
        /// Starts another copy of this executable with the given command; RunInstallAddin,
        /// RunRemoveAddin and the add-in update prompt all go through here.
        /// </summary>
        private static bool RunSelf(string command)
        {
            string arguments = BuildArguments(command);
            return LaunchProcess(Startup.AssemblyPath, arguments);
        }

        /// <summary>
        /// A list of exactly two comma-separated items is read as vendor id and add-in id, and one
        /// item as a display name; any other count does nothing, and the install result is
        /// discarded.
        /// </summary>
        internal static void InstallFromList(string list)
        {
            string[] ss = list.Split(new char[] { ',' });
            if (ss.Length == 2)
            {
                UpdateManager.InstallAddinByVendor(ss[0], ss[1]);
            }
            else if (ss.Length == 1)
            {
                UpdateManager.InstallAddinByName(ss[0]);
            }
        }

        /// <summary>
        /// Starts the backup file beside this executable with /commitupdate and this executable's
        /// path, then exits without checking whether the launch worked.
        /// </summary>
        internal static void RollbackUpdate()
        {
            string arguments = BuildArguments("/commitupdate \"" + Startup.AssemblyPath + "\"");
            LaunchProcess(GetExeSiblingPath("ContexerBackup.exe"), arguments);

            Startup.ExitApplication();
        }

        /// <summary>
        /// Behaviour depends on the running file's name. Run as the updater or backup, it puts a
        /// copy of itself at target and starts target; under any other name it deletes a leftover
        /// updater or backup and restarts through PermissionHelper.RestartViaExplorer. Returns
        /// false only when the user stops retrying a locked target.
        /// </summary>
        public static bool ReplaceExecutable(string target)
        {
            string exeName = System.IO.Path.GetFileName(Startup.AssemblyPath);
            bool isBackup = exeName.Equals("ContexerBackup.exe", System.StringComparison.CurrentCultureIgnoreCase);
            if (exeName.Equals("ContexerUpdate.exe", System.StringComparison.CurrentCultureIgnoreCase) ||
                isBackup)
            {
                if (System.IO.File.Exists(target))
                {
                    // Only the updater saves the current target as the backup file, after removing
                    // any older one; when the backup runs, no new backup is made, so an existing
                    // backup file is kept.
                    if (!isBackup)
                    {
                        // いったん置き換え前の世代を残す
                        string bkpath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(target), BackupFileName);

                        // 残っていればいったん削除する
                        CloseAndDelete(bkpath);

                        // 残す
                        System.IO.File.Copy(target, bkpath, true);
                    }

                    // Repeats until the old target is deleted or the user declines the retry
                    // prompt, which returns false.
                    while (!CloseAndDelete(target))
                    {
                        if (!Startup.AskYesNo(
                            LocalizedMessage.CreateMessage(1301, "アップデートする次のファイルが使用中です。\n再試行しますか?\n{0}", target),
                            (string)LocalizedMessage.CreateMessage(1018, "{0}のアップデート", Startup.ProductName), "再試行"))
                        {
                            return false;
                        }
                    }
                }

                try
                {
                    System.IO.File.Copy(Startup.AssemblyPath, target);
                    if (MainForm.IsLicensed(ContextKind.Plus))
                    {
                        string pa = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(target), System.IO.Path.GetFileNameWithoutExtension(target) + "-" + Startup.ProductVersion + System.IO.Path.GetExtension(target));
                        System.IO.File.Copy(Startup.AssemblyPath, pa, true);
                    }

                    string arguments = BuildArguments("/commitupdate \"" + target + "\"");
                    // target starts with /commitupdate naming itself, elevated when its location
                    // is not writable. Errors while copying or starting are shown, but true is
                    // still returned.
                    bool elevate = !PermissionHelper.CanWriteTo(target);
                    PermissionHelper.StartProcess(target, arguments, elevate);
                }
                catch (System.Exception bk)
                {
                    Startup.ShowError("CTS-8X", "自動アップデートの実行ファイル差し替え処理", bk);
                }

                return true;
            }

            // Under the normal name the temp updater is deleted if present, otherwise a backup
            // beside the executable is, so at most one of them is removed per call.
            string updaterPath = GetTempFilePath(UpdaterFileName);
            if (System.IO.File.Exists(updaterPath))
            {
                CloseAndDelete(updaterPath);
            }
            else
            {
                string pk = GetExeSiblingPath(BackupFileName);
                if (System.IO.File.Exists(pk))
                {
                    CloseAndDelete(pk);
                }
            }

            PermissionHelper.RestartViaExplorer();

            return true;
        }

        /// <summary>
        /// Puts the single original argument, quoted, in front of command; e.g. started as app.exe
        /// a.dat, command /installaddin "x" becomes "a.dat" /installaddin "x". With no argument or
        /// more than one, only command is passed.
        /// </summary>
        private static string BuildArguments(string command)
        {
            string[] strs = Environment.GetCommandLineArgs();
            string arguments;
            if (strs.Length == 2)
            {
                arguments = "\"" + strs[1] + "\" " + command;
            }
            else
            {
                arguments = command;
            }

            return arguments;
        }

        /// <summary>
        /// Elevation is chosen by whether the running executable's location is writable, not by the
        /// path being launched.
        /// </summary>
        private static bool LaunchProcess(string path, string arguments)
        {
            bool elevate = !PermissionHelper.CanWriteTo(Startup.AssemblyPath);
            return PermissionHelper.StartProcess(path, arguments, elevate);
        }

        /// <summary>
        /// Looks up the file list first; only when that succeeds are the old files removed through
        /// RemoveUnusedFiles and the new ones downloaded. The install result is discarded.
        /// </summary>
        internal static void ReinstallAddinFiles(string fileName)
        {
            System.Collections.Generic.List<string[]> files = GetAddinFilesByFileName(fileName);
            if (files == null)
            {
                return;
            }

            RemoveUnusedFiles(fileName);

            InstallAddinFiles(files);
        }

        /// <summary>
        /// Handles every other process with the running executable's name: asks each to close its
        /// main window, waits up to one second, then kills it; any exception ends this pass
        /// quietly.
        /// </summary>
        private static void CloseOtherInstances()
        {
            string processName = System.IO.Path.GetFileNameWithoutExtension(Startup.AssemblyPath);
            Process[] processes = Process.GetProcessesByName(processName);
            Process current = Process.GetCurrentProcess();

            try
            {
                foreach (Process process in processes)
                {
                    if (process.Id != current.Id)
                    {
                        if (!process.CloseMainWindow())
                        {
                            process.Close();
                        }
                        if (!process.WaitForExit(1000))
                        {
                            process.Kill();
                        }
                    }
                }
            }
            catch
            {
            }

            // Then polls up to 20 times at 500 ms, about 10 seconds, until no process or only the
            // current one remains, and returns after that even if others still run.
            for (int x = 0; x < 20; x++)
            {
                processes = Process.GetProcessesByName(processName);
                if (processes.Length == 0 || processes.Length == 1 && processes[0].Id == current.Id)
                {
                    break;
                }
                System.Threading.Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Closes processes named like path's file name, then deletes path and reports whether the
        /// delete succeeded; a missing file in an existing folder counts as success, since
        /// File.Delete does not throw for it.
        /// </summary>
        private static bool CloseAndDelete(string path)
        {
            string lr = System.IO.Path.GetFileNameWithoutExtension(path);
            Process[] p = Process.GetProcessesByName(lr);
            foreach (Process process in p)
            {
                try
                {
                    if (!process.CloseMainWindow())
                    {
                        process.Close();
                    }
                }
                catch
                {
                }
            }

            // Waits up to 10 times 500 ms for those processes to go; the last snapshot is what the
            // kill loop below works on.
            for (int i = 0; i < 10; i++)
            {
                p = Process.GetProcessesByName(lr);
                if (p.Length == 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(500);
            }

            foreach (Process process in p)
            {
                if (!process.HasExited)
                {
                    try
                    {
                        // Each survivor gets one more second before being killed; errors, such as
                        // a process that ended meanwhile, are ignored.
                        if (!process.WaitForExit(1000))
                        {
                            process.Kill();
                        }
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                System.IO.File.Delete(path);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Files in the user's temp folder; the updater and add-in files whose names already exist
        /// in the plugins folder are downloaded here.
        /// </summary>
        private static string GetTempFilePath(string name)
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);
        }

        internal static string GetExeSiblingPath(string name)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Startup.AssemblyPath), name);
        }

        /// <summary>
        /// Read from SiteContext on every access, so each request uses the current site address.
        /// </summary>
        public static string UpdateUrl
        {
            get { return SiteContext.GetSiteUrl(); }
        }

        /// <summary>
        /// None: nothing done, up to date or declined. Restart: another process was started for the
        /// update. Failed: that process could not be started. Unavailable: update information could
        /// not be loaded.
        /// </summary>
        internal enum UpdateResult
        {
            None, Restart, Failed, Unavailable
        }
    }
}
