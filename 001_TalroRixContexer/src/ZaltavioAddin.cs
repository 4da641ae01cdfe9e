/*
 * This add-in links the host project's contexts with remote subjects through an access code of the
 * form "subjectId-pass". Start takes the project from the host, builds the form and the API client
 * from settings, and hands the client to the form. Invoke dispatches the host's actions: "Upload"
 * and "Download" show the form, "SendFile" has the host write a context to a new numbered file and
 * then posts it, and "GetFile" downloads into a new numbered file, waits for the callback, and has
 * the host read it. The internal helpers create send and receive contexts, panels, and sheet
 * buttons whose actions carry "SendFile" or "GetFile" parameters.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// SIまるアドインクラスです。
    /// </summary>
    public class ZaltavioAddin : IContexerAddin
    {
        /// <summary>
        /// Assigned through the Host property; every host request goes through it, so it must be
        /// set before Start or any helper runs.
        /// </summary>
        IAddinHost host;                // ホストの参照
        Project project;                // プロジェクトハウスの参照

        ZaltavioForm form;                // Simaruフォームの参照

        /// <summary>
        /// Created in Start and shared by DoSendFile, DoGetFile and LoginZaltavio, so its login
        /// state persists between actions.
        /// </summary>
        TalroRix.Zaltavio.ZaltavioAPIClient user;   // SIまるユーザーの参照

        string id = "Zaltavio";
        string author = "TalroRix";
        string copyright = "";
        string group = "AAAAA";
        /// <summary>
        /// Also stored as the Modifier of the user actions this add-in creates; the duplicate
        /// checks in SetReceiveAddInAction and SetSendAddInAction match on it.
        /// </summary>
        string name = "SIまる";
        string description = "SIまるの案件へファイルアップロードができます。";

        /// <summary>
        /// Static and computed once from Startup.DataFolder; every numbered send and receive file
        /// is created inside it.
        /// </summary>
        internal static string zaltavioFolder = Startup.DataFolder + "\\zaltavio";

        #region +++++ コンストラクタ (1) +++++
        /// <summary>
        /// SIまるアドインクラスの新しいインスタンスを初期化します。
        /// </summary>
        public ZaltavioAddin()
        {
        }
        #endregion

        #region +++++ プロパティ +++++
        /// <summary>
        /// アドインのID文字列を取得します。
        /// </summary>
        public string Id { get { return id; } }

        /// <summary>
        /// アドインの作者の名前を取得します。
        /// </summary>
        public string Author { get { return author; } }

        /// <summary>
        /// アドインの作者の広告フレーズ(1行程度のASCII文字)を取得します。
        /// </summary>
        public string Phrase { get { return copyright; } }

        /// <summary>
        /// メニュー等でアドインをグループ化する文字列を取得します。
        /// </summary>
        public string Group { get { return group; } }

        /// <summary>
        /// アドインの名前を取得します。
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// アドインのバージョンを取得します。
        /// </summary>
        public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// アドインの説明文字列を取得します。
        /// </summary>
        public string Description { get { return description; } }

        /// <summary>
        /// ホストの参照を取得または設定します。
        /// </summary>
        public IAddinHost Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// アドインのメニューをコンテキサーの各機能のメニューの先頭に表示するかを示す値を取得します。
        /// </summary>
        public bool ShowInMenu { get { return false; } }
        #endregion

        #region +++++ ホストへのメソッド依頼 +++++
        /// <summary>
        /// These wrappers only name a host method, and InvokeMethod forwards that name with the
        /// arguments to the host.
        /// </summary>
        void InformMessage(string msg)
        {
            InvokeMethod("InformMessage", new object[] { msg });
        }
        void ProgressStart(int count)
        {
            InvokeMethod("ProgressStart", new object[] { count });
        }
        void ProgressAdd()
        {
            InvokeMethod("ProgressAdd");
        }
        void ProgressEnd()
        {
            InvokeMethod("ProgressEnd");

        }
        void RedrawData()
        {
            InvokeMethod("RedrawData");
        }
        void ShowMessage(string msg)
        {
            InvokeMethod("ShowMessage", msg);
        }
        #endregion

        #region +++++ Addin メソッド +++++
        /// <summary>
        /// ホストに登録されたオブジェクトのメソッドを依頼実行します。
        /// </summary>
        /// <param name="methodName">依頼するメソッド名</param>
        /// <param name="args">メソッドに渡すパラメータの配列</param>
        public void InvokeMethod(string methodName, params object[] args)
        {
            // A call with no extra arguments, such as InvokeMethod("ProgressAdd"), hands the host
            // null instead of an empty array.
            if (args.Length == 0)
                args = null;
            host.InvokeMethod(this, methodName, args);
        }

        /// <summary>
        /// アドイン本体の処理を記述します。
        /// アドイン自身でスレッド処理することはできません。
        /// 終了判定等は禁止です。
        /// </summary>
        public void Run()
        {
        }

        /// <summary>
        /// 開始イベントで呼び出されるメソッドです。
        /// このアドインが選択された場合、および新たなプロジェクトが開始された場合に呼び出されます。
        /// </summary>
        public void Start()
        {
            // The host's "Database" property must be a Project or the cast throws; the form and
            // client are rebuilt on every Start.
            project = (Project)Host.GetProperty(this, "Database");
            form = new ZaltavioForm(this, project);
            user = new TalroRix.Zaltavio.ZaltavioAPIClient();
            // 接続先とベーシック認証は、RESTful.* と同じくアドインの設定(SettingManager)から
            user.ZaltavioURL = SettingManager.GetValue("Zaltavio.URL", user.ZaltavioURL);
            user.BasicAccount = SettingManager.GetValue("Zaltavio.BasicAccount", user.BasicAccount);
            user.BasicPassword = SettingManager.GetValue("Zaltavio.BasicPassword", user.BasicPassword);
            form.SetClient(user);
        }

        /// <summary>
        /// 終了イベントで呼び出されるメソッドです。
        /// このアドインの選択を解除した場合、ホストプログラム終了時、およびプロジェクトが終了された場合に呼び出されます。
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// アドインメニュー以外のホストプログラム処理からの依頼を処理して結果を返します。
        /// 原則として、aAttrs は IContext、文字列、数値などの配列が渡されます。
        /// </summary>
        /// <param name="actionName">依頼するアクション文字列</param>
        /// <param name="attrs">アクションに渡されるパラメータ配列</param>
        /// <returns>アクションからの処理結果です。</returns>
        public object Invoke(string actionName, object[] attrs)
        {
            // ユーザーコマンドからの送信
            if (actionName == "Upload")
            {
                // The form is reused across calls and recreated only after it has been disposed;
                // ShowDialog blocks until the user closes it.
                if (form.IsDisposed)
                {
                    form = new ZaltavioForm(this, project);
                }
                form.LoadModeDirection = ZaltavioForm.LoadDirection.Upload;
                form.ShowDialog();
                return null;
            }
            // ユーザーコマンドからの受信
            if (actionName == "Download")
            {
                if (form.IsDisposed)
                {
                    form = new ZaltavioForm(this, project);
                }
                form.LoadModeDirection = ZaltavioForm.LoadDirection.Download;
                form.ShowDialog();
                return null;
            }

            // 送信アドインアクションの処理
            if (actionName == "SendFile")
            {
                // Throws unless the context exists and its connection's ParameterString equals the
                // access code passed in attrs[1].
                Context context = GetDownloadContext(attrs);
                string accessCode = attrs[1].ToString();

                //送信用出力ファイル指定
                string path = MakeSendFilePath();
                context.Connection.FullPath = path;

                //ファイル出力
                host.InvokeMethod(this, "WriteText", new object[] { context.Connection });

                //送信
                if (!DoSendFile(accessCode, path))
                    return null;

                // Shown once DoSendFile returns true. The upload itself
                // finishes asynchronously.
                MessageBox.Show("送信しました。");
                return null;
            }

            // 受信アドインアクションの処理
            if (actionName == "GetFile")
            {
                Context context = GetDownloadContext(attrs);
                string accessCode = attrs[1].ToString();

                // Simaruからのダウンロード
                if (!DoGetFile(accessCode, context))
                    return null;

                // レコードセットのインポート
                InformMessage("案件ファイルを読み込んでいます...");
                // ReadText imports from the connection's FullPath, which now names the freshly
                // downloaded RCV file.
                host.InvokeMethod(this, "ReadText", new object[] { context.Connection });

                //再描画
                InvokeMethod("Redraw");

                return null;
            }

            // Any action name other than the four handled above ends here.
            throw new ArgumentException("SIまる用コマンドが正しくありません。");
        }

        private Context GetDownloadContext(object[] attrs)
        {
            // A null or empty context id or access code throws before any lookup is made.
            if (attrs[0] == null || attrs[0].ToString().Length == 0)
                throw new Exception("入出力用コンテキストを指定してください。");
            if (attrs[1] == null || attrs[1].ToString().Length == 0)
                throw new Exception("SIまる案件ページで発行されるアクセスコードを指定してください。");

            string accessCode = attrs[1].ToString();
            Context context = project.GetContext(attrs[0].ToString());// コンテキストを取得

            if (context == null)
                throw new ArgumentException("入出力コンテキストが見つかりません。");

            // The match must be exact; for example, a context whose ParameterString is "12-abc"
            // accepts only the access code "12-abc".
            if (context.Connection.ParameterString != accessCode)
                throw new ArgumentException("入出力コンテキストが正しくありません。");

            return context;
        }

        /// <summary>
        /// アクセスコードと、送信するファイルのパスを指定してSIまるの案件へファイルを送信します。
        /// アクセスコードをキーにしてSIまる側では案件を特定します。
        /// </summary>
        /// <param name="accessCode">SIまる案件ページで発行されるアクセスコードです。</param>
        /// <param name="path">送信直前ファイルのフルパスです。</param>
        /// <returns>成功した場合 true を返します。</returns>
        public bool DoSendFile(string accessCode, string path)
        {
            int subjectId;
            string pass;
            // For example, "12-abc" yields subjectId 12 and pass "abc", and a prefix that does not
            // parse leaves subjectId at 0.
            AnalysisAccessCode(accessCode, out subjectId, out pass);

            // A zero subject id returns false before any login dialog is shown.
            if (subjectId == 0)
            {
                return false;
            }
            if (!LoginZaltavio())
                return false;

            TalroRix.Zaltavio.FileList fileList = new TalroRix.Zaltavio.FileList();
            fileList.Add(path);

            string message = "コンテキサーから自動的に送信されたメッセージです。\r\nアクセスコード：" + accessCode;
            // The request runs asynchronously with a callback that does nothing, so true means
            // only that the post was started; the recipient array passed is empty.
            user.SendSubjectMessage(subjectId, new long[0], "コンテキサーからの投稿メッセージ", message, fileList, pass, new Zaltavio.SendSubjectMessageEventHandler(SendSubjectMessageCallback));
            return true;
        }
        void SendSubjectMessageCallback(object sender, Zaltavio.SendSubjectMessageEventArgs e)
        {
        }


        /// <summary>
        /// Shared between DoGetFile and GetAttachedFileCallback: cleared before each download and
        /// set by the callback to end the wait.
        /// </summary>
        bool bFinished;

        /// <summary>
        /// アクセスコードをキーとしてSIまる情報とコンテキサーの各機能のコンテキストを連係し、
        /// ファイルのダウンロードを行います。
        /// </summary>
        /// <param name="accessCode">SIまる案件ページで発行されるアクセスコードです。</param>
        /// <param name="context">コンテキサーのコンテキストです。</param>
        /// <returns>成功した場合 true を返します。</returns>
        private bool DoGetFile(string accessCode, Context context)
        {
            int subjectId;
            string pass;
            AnalysisAccessCode(accessCode, out subjectId, out pass);

            if (!LoginZaltavio())
                return false;

            // A new RCV file name is assigned to the connection and passed to the download, so the
            // later ReadText reads the same file.
            string path = MakeReceiveFilePath();
            context.Connection.FullPath = path;

            // The flag must be cleared before the request is issued, or a value left over from an
            // earlier download would end the wait at once.
            bFinished = false;
            InformMessage("SIまるから案件ファイルを取得しています...");
            user.GetAttachedFile(subjectId, pass, path, new TalroRix.Zaltavio.GetAttachedFileEventHandler(GetAttachedFileCallback));

            // Polls every 50 ms while Application.DoEvents processes UI messages, then returns
            // true once the callback has set the flag.
            while (!bFinished)
            {   // 非同期処理でコールバック関数の呼ばれる前に処理が抜けないようにブロック
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }
        private bool LoginZaltavio()
        {
            // An existing session is reused, so the dialog appears only while the client is not
            // logged in.
            if (user.IsLoggedIn)
                return true;

            TalroRix.Zaltavio.ZaltavioLoginDialog loginForm = new TalroRix.Zaltavio.ZaltavioLoginDialog();
            loginForm.SetUsers(user);
            // Only a dialog closed with OK counts as a successful login.
            return loginForm.ShowDialog() == DialogResult.OK;
        }

        internal void AnalysisAccessCode(string code, out int subjectId, out string pass)
        {
            // The split is at the first dash, so "12-ab-c" gives subjectId 12 and pass "ab-c"; a
            // code without a dash throws.
            int idash = code.IndexOf('-');
            if (idash == -1)
                throw new ArgumentException("アクセスコードが正しくありません。");

            // The TryParse result is ignored, so a non-numeric prefix such as "x-abc" yields
            // subjectId 0.
            int.TryParse(code.Substring(0, idash), out subjectId);
            pass = code.Substring(idash + 1);
        }

        void GetAttachedFileCallback(object sender, Zaltavio.GetAttachedFileEventArgs e)
        {
            // Setting the flag is the callback's only effect, and it ends the polling loop in
            // DoGetFile.
            bFinished = true;
        }
        #endregion

        #region +++++ メソッド +++++
        /// <summary>
        /// ホストにカーソルの設定を依頼します。
        /// </summary>
        /// <param name="action">設定するカーソルを表す文字列</param>
        private void SetCursor(string action)
        {
            host.InvokeMethod(this, "SetCursor", new object[] { action });
        }

        internal Context SetDownloadContext(string url, string path)
        {
            // The context id is made unique from the URL, and the entity is looked up under that
            // same id.
            string id = project.MakeUniqueContextId(url);
            Entity et = project.GetEntity(id);
            Context context = project.AddContext(id, Context.UseType.Connect, et);
            context.Title = id + "（Simaru受信用）";
            context.ContextType = Context.UseType.Connect;
            Context.ConnectionClass conn = context.Connection;
            // The context is configured as a writable CSV connection with Offset 1 in a specific
            // folder, with no frame, pointing at the received file.
            conn.Input = Context.ConnectionClass.InputType.CSV;
            conn.IsPermissionWrite = true;
            conn.IsFilled = true;
            conn.Offset = 1;
            conn.FolderType = Context.ConnectionClass.FolderTypeType.Specific;
            context.Frame = null;
            conn.Name = System.IO.Path.GetFileName(path);
            conn.FullPath = path;
            // Called after every connection setting is applied, so the state reflects the new path
            // and input type.
            context.RefreshConnectionState();
            return context;
        }

        internal Context SetSendContext(Context context, string path)
        {
            // The "_zaltavio" suffix, made unique, keeps the send copy from clashing with the source
            // context.
            string id = project.MakeUniqueContextId(context.Id + "_zaltavio");
            Entity et = context.EntityClass;
            Context res = project.AddContext(id, Context.UseType.Connect, et);
            // Copy runs first, so the id and title set afterwards override whatever was copied
            // from the source.
            res.Copy(context);
            res.Id = id;
            res.Title = context.Id + "（Simaru送信用）";
            res.ContextType = Context.UseType.Connect;
            Context.ConnectionClass c = res.Connection;
            c.Input = Context.ConnectionClass.InputType.CSV;
            c.IsPermissionWrite = true;
            c.FolderType = Context.ConnectionClass.FolderTypeType.Specific;
            c.Name = System.IO.Path.GetFileName(path);
            c.FullPath = path;
            c.IsFilled = true;
            c.Offset = 1;
            res.Frame = null;
            // Attributes are synced, the connection state is refreshed, and the context class is
            // rebuilt, after the source copy and the CSV settings with CrLf record delimiters are
            // applied.
            res.SyncAttributes();
            res.RefreshConnectionState();
            res.DataSelected = null;
            res.TextParam.RDelType = RecordDelimiterType.CrLf;
            res.MakeContextClass();
            return res;
        }

        internal Context SetSendPanelContext(Context context, string panelId)
        {
            string id = project.MakeUniqueContextId(panelId);
            // The panel is created directly and added to ContextClassList instead of going through
            // AddContext, then filled from the source context.
            Context res = new Context(project, Context.UseType.Panel);
            project.ContextClassList.Add(res);
            res.Copy(context);
            res.Id = id;
            res.Title = res.Id;
            res.ContextType = Context.UseType.Panel;
            res.Frame = null;
            res.SyncAttributes();
            res.RefreshConnectionState();
            res.MakeContextClass();
            return res;
        }

        internal Context SetReceivePanelContext(Context context, Context panel)
        {
            // The panel's id and title are saved before Copy and restored afterwards, so the panel
            // keeps its own identity.
            string p_id = panel.Id;
            string p_title = panel.Title;
            panel.Copy(context);
            panel.Id = p_id;
            panel.Title = p_title;
            panel.ContextType = Context.UseType.Panel;
            panel.Frame = null;
            panel.SyncAttributes();
            panel.RefreshConnectionState();
            panel.MakeContextClass();
            return panel;
        }

        internal void SetReceiveAddInAction(string context_id, Frame targetFrame, Context panel)
        {
            // 登録済みのチェック
            UserCommand target = null;
            // Looks for an add-in action of this add-in with "GetFile" as parameter 0 and this
            // context id as parameter 2; the first match ends both loops.
            foreach (UserCommand uc in project.userCommands)
            {
                foreach (UserAction ua in uc.ActionList)
                {
                    if (ua.Info.Type == UserAction.ActionTypes.AddIn && ua.Modifier == name && ua.GetParameterString(0) == "GetFile" && ua.GetParameterString(2) == context_id)
                    {
                        target = uc;
                        break;
                    }
                }
                if (target != null)
                    break;
            }

            //　パネルが紐付いている場合だけ登録
            if (target == null && panel != null)
            {
                UserCommand un = project.CreateUniqueCommand("ZaltavioGetFile");
                un.TargetContext = null;
                un.TargetSheet = targetFrame;
                un.ButtonWidth = 80;
                un.ButtonText = "ダウンロード";
                un.PlaceType = UserCommand.CommandButtonPlaceType.Sheet;
                UserAction ua = UserAction.Create(un, UserAction.ActionTypes.AddIn);
                ua.Modifier = name;
                ua.SetParameter(0, "GetFile");
                ua.SetParameter(1, panel.Id);
                ua.SetParameter(2, context_id);
                un.ActionList.Add(ua);
            }
        }
        internal void SetSendAddInAction(string context_id, Frame targetFrame, Context panel)
        {
            // 登録済みのチェック
            UserCommand target = null;
            // This is the same duplicate check as for receiving, keyed on "SendFile" and the
            // context id.
            foreach (UserCommand uc in project.userCommands)
            {
                foreach (UserAction ua in uc.ActionList)
                {
                    if (ua.Info.Type == UserAction.ActionTypes.AddIn && ua.Modifier == name && ua.GetParameterString(0) == "SendFile" && ua.GetParameterString(2) == context_id)
                    {
                        target = uc;
                        break;
                    }
                }
                if (target != null)
                    break;
            }

            //　パネルが紐付いている場合だけ登録
            if (target == null && panel != null)
            {
                UserCommand un = project.CreateUniqueCommand("ZaltavioSendFile");
                un.TargetContext = null;
                un.TargetSheet = targetFrame;
                un.ButtonWidth = 80;
                un.ButtonText = "アップロード";
                un.PlaceType = UserCommand.CommandButtonPlaceType.Sheet;
                UserAction ua = UserAction.Create(un, UserAction.ActionTypes.AddIn);
                ua.Modifier = name;
                ua.SetParameter(0, "SendFile");
                ua.SetParameter(1, panel.Id);
                ua.SetParameter(2, context_id);
                un.ActionList.Add(ua);
            }
        }

        internal static void CheckDir()
        {
            // Any exception from creating the folder is discarded, so a failure shows up only when
            // a file is later written there.
            if (!Directory.Exists(zaltavioFolder))
            {
                try
                {
                    Directory.CreateDirectory(zaltavioFolder);
                }
                catch
                { ; }
            }
        }

        internal string MakeSendFilePath()
        {
            CheckDir();
            // Tries names of the form SNDyyyyMMdd followed by a three-digit counter; for example,
            // if 001 and 002 exist, 002 is checked next, the counter moves to 3, and 003 is
            // returned.
            string path = zaltavioFolder + "\\SND" + DateTime.Today.ToString("yyyyMMdd");
            string full = path + "001";
            int fm_t = 2;
            while (File.Exists(full))
                full = path + fm_t++.ToString("000");
            return full;
        }

        internal string MakeReceiveFilePath()
        {
            CheckDir();
            // Uses the same numbering as MakeSendFilePath with an RCV prefix, so the send and
            // receive files never share a name.
            string path = zaltavioFolder + "\\RCV" + DateTime.Today.ToString("yyyyMMdd");
            string full = path + "001";
            int fm_t = 2;
            while (File.Exists(full))
                full = path + fm_t++.ToString("000");
            return full;
        }
        #endregion
    }
}
