/*
 * Dialog that logs in to the Zaltavio service with the ID and password typed into it. It then
 * uploads or downloads a CSV-linked context chosen by an access code, or registers add-in actions
 * bound to that code. LoadModeDirection and SetClient must both be set before the dialog is shown:
 * the direction picks the visible button and the permission checks, and every button handler uses
 * the client directly. _dataContext is shared state across handlers. The text-changed search fills
 * it, and the handlers create a context lazily when nothing matches. The client's asynchronous
 * calls become blocking waits by pumping the message loop until a callback sets a flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalroRix.Zaltavio;

namespace TalroRix.Contexer
{
    public class ZaltavioForm : Form
    {
        #region Private Fields

        /// <summary>
        /// Supplied through SetClient and never created here; any button click before it is set
        /// fails in ZaltavioBeginSession.
        /// </summary>
        private ZaltavioAPIClient _client;
        private Project _database;
        private ZaltavioAddin _taskAddin;
        /// <summary>
        /// The project's selected context, captured on load; uploads come from it and created
        /// actions attach to its frame.
        /// </summary>
        private Context _context;
        /// <summary>
        /// The CSV connection context tied to the current access code, or null until one is found
        /// or created.
        /// </summary>
        private Context _dataContext;
        private LoadDirection _loadDirection;

        private IContainer components;
        private Button upLoadButton;
        private Label label26;
        private TextBox passWordTextBox;
        private TextBox userIdTextBox;
        private Label label13;
        private Button downLoadButton;
        private Label label1;
        private TextBox accessCoceTextBox;
        private Button CreateButton;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the controls are built here; direction and client are supplied afterwards.
        /// </summary>
        public ZaltavioForm(ZaltavioAddin addin, Project database)
        {
            _taskAddin = addin;
            _database = database;

            InitializeComponent();

        }

        #endregion

        #region Properties

        internal LoadDirection LoadModeDirection
        {
            get { return _loadDirection; }
            set { _loadDirection = value; }
        }

        internal void SetClient(ZaltavioAPIClient client)
        {
            _client = client;
        }
        #endregion

        #region Enumerations

        internal enum LoadDirection
        {
            Upload = 0,
            Download = 1
        }

        #endregion

        #region Process

        /// <summary>
        /// Searches in two passes and returns the first match, or null if none. First, Zaltavio
        /// add-in actions whose parameter 2 equals the code name a context in parameter 1. That
        /// context is accepted only if its connection grants the needed right: read for download,
        /// write for upload. Second, any Connect context with CSV input whose ParameterString
        /// equals the code and whose permission fits. For example, when uploading, an action
        /// pointing at a read-only context is skipped and the search goes on.
        /// </summary>
        private Context SearchDataContext(string accessCode)
        {
            foreach (UserCommand _command in _database.userCommands)
            {
                foreach (UserAction _action in _command.ActionList)
                {
                    if (_action.Info.Type != UserAction.ActionTypes.AddIn || _action.Modifier != "Zaltavio" || _action.GetParameterString(2) != accessCode)
                    {
                        continue;
                    }

                    // The named context may no longer exist, hence the null checks below.
                    Context context = _database.GetContext(_action.GetParameterString(1));

                    if (context != null && context.Connection != null)
                    {
                        if ((context.Connection.IsPermissionRead && LoadModeDirection == LoadDirection.Download)
                            || (context.Connection.IsPermissionWrite && LoadModeDirection == LoadDirection.Upload))
                        {
                            return context;
                        }
                    }
                }
            }

            foreach (Context context in _database.ContextClassList)
            {
                // Only connection contexts persisted as CSV are candidates in the fallback pass.
                if (context.ContextType != Context.UseType.Connect || context.Connection.PersistenceInputType != Context.ConnectionClass.InputType.CSV)
                {
                    continue;
                }

                if ((LoadModeDirection == LoadDirection.Download && !context.Connection.IsPermissionRead)
                    || (LoadModeDirection == LoadDirection.Upload && !context.Connection.IsPermissionWrite))
                {
                    continue;
                }

                if (context.Connection.ParameterString == accessCode)
                {
                    return context;
                }
            }

            return null;
        }

        #endregion

        #region Form

        /// <summary>
        /// With no selected context the dialog only shows a message and keeps its designer title
        /// and buttons.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            _context = _database.SelectedContext;

            if (_context == null)
            {
                System.Windows.Forms.MessageBox.Show("対象コンテキストを選択してください。");
                return;
            }

            accessCoceTextBox.Text = null;

            // Cleared after the box is reset, so anything the TextChanged handler found while the
            // text was clearing is dropped.
            _dataContext = null;

            // Both buttons sit at the same spot, so exactly one is shown for the chosen direction.
            if (LoadModeDirection == LoadDirection.Download)
            {
                this.upLoadButton.Visible = false;
                this.downLoadButton.Visible = true;

                Text = "SIまる連携";
                return;
            }

            if (LoadModeDirection == LoadDirection.Upload)
            {
                this.downLoadButton.Visible = false;
                this.upLoadButton.Visible = true;
                if (_context != null)
                {
                    Text = string.Concat("SIまる連携（", _context.Id, "）");
                    return;
                }
                Text = "SIまる連携";
            }
        }

        /// <summary>
        /// Runs on every edit, so _dataContext always tracks the current text and becomes null when
        /// nothing matches.
        /// </summary>
        private void OnAccessCodeTextChanged(object sender, EventArgs e)
        {
            string accessCode = accessCoceTextBox.Text;

            Context context = SearchDataContext(accessCode);
            _dataContext = context;
        }

        #endregion

        #region Event

        /// <summary>
        /// Returns at once if already logged in. Otherwise it copies the typed credentials into the
        /// client, starts the login and loops on DoEvents with 50 ms sleeps until the callback
        /// fires. The result is the client's login state afterwards, not the callback arguments, so
        /// a failed login yields false and the caller stops.
        /// </summary>
        internal bool ZaltavioBeginSession()
        {
            if (_client.IsLoggedIn)
            {
                return true;
            }

            _client.UserId = userIdTextBox.Text;
            _client.Password = passWordTextBox.Text;

            bool finished = false;

            // The anonymous method captures the local flag; it only signals completion.
            _client.Login(delegate(object s, SessionEventArgs a) { finished = true; });

            while (!finished)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }

            return _client.IsLoggedIn;
        }

        /// <summary>
        /// Logs in, then splits the code into site and member IDs, where site ID 0 means invalid.
        /// It builds a send file path and creates a send context if none is linked. WriteText must
        /// run before DoSendFile, because that call sends the file just written.
        /// </summary>
        private void OnUploadButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (ZaltavioBeginSession() == false)
                {
                    return;
                }

                int accessSiteId;
                string accessMemberId;

                string accessCode = accessCoceTextBox.Text;
                _taskAddin.AnalysisAccessCode(accessCode, out accessSiteId, out accessMemberId);

                if (accessSiteId == 0)
                {
                    System.Windows.Forms.MessageBox.Show("アクセスコードが正しくありません。");
                    return;
                }

                string fileNameNew = _taskAddin.MakeSendFilePath();

                if (_dataContext == null)
                {
                    _dataContext = _taskAddin.SetSendContext(_context, fileNameNew);
                    // Storing the code as ParameterString lets the second pass of
                    // SearchDataContext find this context next time instead of creating another.
                    _dataContext.Connection.ParameterString = accessCode;
                }

                _taskAddin.InvokeMethod("WriteText", new object[] { _dataContext.Connection });

                _taskAddin.DoSendFile(accessCode, fileNameNew);

                System.Windows.Forms.MessageBox.Show("送信しました。");

                // Setting DialogResult closes the modal dialog; on any exception it stays open and
                // only shows the message.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }

        private void OnDownloadButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (ZaltavioBeginSession() == false)
                {
                    return;
                }

                int accessSiteId;
                string accessMemberId;
                string accessCode = accessCoceTextBox.Text;
                _taskAddin.AnalysisAccessCode(accessCode, out accessSiteId, out accessMemberId);

                if (accessSiteId == 0)
                {
                    System.Windows.Forms.MessageBox.Show("アクセスコードが正しくありません。");
                    return;
                }

                string fileNameNew = _taskAddin.MakeReceiveFilePath();

                string fileNameOld = null;

                bool finished = false;
                // The file is saved to fileNameNew, and the callback reports the file's
                // server-side name.
                _client.GetAttachedFile(accessSiteId, accessMemberId, fileNameNew, delegate(object source, GetAttachedFileEventArgs args)
                {
                    fileNameOld = args.AttachedFile.FileName;
                    finished = true;
                });

                while (!finished)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }

                // Without a returned name the local path serves as the name, so the later steps
                // always have one.
                if (string.IsNullOrEmpty(fileNameOld))
                {
                    fileNameOld = fileNameNew;
                }

                // Only a code with no linked context gets a new download context, panel and
                // sheets; an existing one is just re-read below.
                if (_dataContext == null)
                {

                    _dataContext = _taskAddin.SetDownloadContext(fileNameOld, fileNameNew);
                    _dataContext.Connection.ParameterString = accessCode;

                    Context context = CreateContextMemberData(fileNameOld, fileNameNew);

                    if (context == null)
                    {
                        // A failed read has already shown the error and cleared _dataContext, so
                        // stopping here avoids calling ReadText on null.
                        return;
                    }

                    _taskAddin.InvokeMethod("CreateSheets", new object[] { context.Frame.Id });
                }

                // Loads the file's rows through the connection, then asks the add-in to repaint.
                _taskAddin.InvokeMethod("ReadText", new object[] { _dataContext.Connection });
                _taskAddin.InvokeMethod("Redraw", new object[0]);

                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the CSV at fileNameNew into _dataContext, syncs its attributes and builds its
        /// class. A selected context with no properties receives the data as a receive panel.
        /// Otherwise a send panel is named after the server file's base name: for example,
        /// "orders.csv" gives "orders". Returns null only when the read fails.
        /// </summary>
        private Context CreateContextMemberData(string fileNameOld, string fileNameNew)
        {
            Context context;
            try
            {
                _database.DataHub.csvPersistence.Read(_dataContext, fileNameNew, false, false);
                _dataContext.SyncAttributes();
                _dataContext.MakeContextClass();
            }
            catch (Exception ex)
            {
                Logger.Log(string.Empty, ex);
                // The half-read download context is dropped, so a later click downloads and reads again.
                _database.RemoveContext(_dataContext);
                _dataContext = null;
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }

            context = null;
            // An empty property list means the selected context is blank and can take the received
            // structure.
            if (_context != null && _context.PropertyList.Count == 0)
            {
                context = _taskAddin.SetReceivePanelContext(_dataContext, _context);
            }
            else
            {
                string fileName = Path.GetFileNameWithoutExtension(fileNameOld);
                context = _taskAddin.SetSendPanelContext(_dataContext, fileName);
            }

            return context;
        }

        /// <summary>
        /// Registers add-in actions for the code instead of transferring data. An empty code is
        /// rejected before it is parsed.
        /// </summary>
        private void OnCreateButtonClick(object sender, EventArgs e)
        {

            try
            {
                if (ZaltavioBeginSession() == false)
                {
                    return;
                }

                Context context = null;

                string accessCode = accessCoceTextBox.Text;
                if (string.IsNullOrEmpty(accessCode))
                {
                    System.Windows.Forms.MessageBox.Show("アクセスコードを入力してください。");
                    return;
                }


                int accessSiteId;
                string accessMemberId;
                _taskAddin.AnalysisAccessCode(accessCode, out accessSiteId, out accessMemberId);

                if (accessSiteId == 0)
                {
                    System.Windows.Forms.MessageBox.Show("アクセスコードが正しくありません。");
                    return;
                }

                if (_dataContext == null)
                {
                    // Covers the case where no text change ran a search, such as a code left
                    // unchanged after load.
                    _dataContext = SearchDataContext(accessCode);
                }

                if (LoadModeDirection == LoadDirection.Upload)
                {
                    string fileName = _taskAddin.MakeSendFilePath();

                    if (_dataContext == null)
                    {
                        _dataContext = _taskAddin.SetSendContext(_context, fileName);
                        _dataContext.Connection.ParameterString = accessCode;
                    }

                    // Binds a send action for the code to the selected context's frame, then
                    // creates sheets for that frame.
                    _taskAddin.SetSendAddInAction(accessCode, _context.Frame, _dataContext);
                    _taskAddin.InvokeMethod("CreateSheets", new object[] { _context.Frame.Id });

                    DialogResult = DialogResult.OK;
                    return;
                }

                if (LoadModeDirection == LoadDirection.Download)
                {
                    string fileName = _taskAddin.MakeReceiveFilePath();
                    string accessFileName = null;

                    // The file is fetched only to build a new linked context; an existing one is
                    // reused without downloading.
                    if (_dataContext == null)
                    {
                        bool finished = false;
                        _client.GetAttachedFile(accessSiteId, accessMemberId, fileName, delegate(object source, GetAttachedFileEventArgs args)
                        {
                            accessFileName = args.AttachedFile.FileName;
                            finished = true;
                        });

                        while (!finished)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(50);
                        }

                        if (string.IsNullOrEmpty(accessFileName))
                        {
                            accessFileName = fileName;
                        }

                        _dataContext = _taskAddin.SetDownloadContext(accessFileName, fileName);
                        _dataContext.Connection.ParameterString = accessCode;

                        context = CreateContextMemberData(accessFileName, fileName);
                        if (context == null)
                        {
                            return;
                        }
                    }

                    // If a linked context already existed, no panel was built, so the action goes
                    // on the selected context's frame.
                    Frame contextData = (context != null) ? context.Frame : _context.Frame;
                    _taskAddin.SetReceiveAddInAction(accessCode, contextData, _dataContext);

                    _taskAddin.InvokeMethod("CreateSheets", new object[] { contextData.Id });

                    DialogResult = DialogResult.OK;
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region InitializeComponent

      
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Upload and download buttons share location (199, 98), and OnFormLoad hides one of them.
        /// </summary>
        private void InitializeComponent()
        {
            upLoadButton = new System.Windows.Forms.Button();
            label26 = new System.Windows.Forms.Label();
            passWordTextBox = new System.Windows.Forms.TextBox();
            userIdTextBox = new System.Windows.Forms.TextBox();
            label13 = new System.Windows.Forms.Label();
            downLoadButton = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            accessCoceTextBox = new System.Windows.Forms.TextBox();
            CreateButton = new System.Windows.Forms.Button();
            SuspendLayout();
            downLoadButton.Location = new Point(199, 98);
            downLoadButton.Name = "downLoadButton";
            downLoadButton.Size = new Size(75, 23);
            downLoadButton.TabIndex = 10;
            downLoadButton.Text = "ダウンロード";
            downLoadButton.UseVisualStyleBackColor = true;
            downLoadButton.Click += OnDownloadButtonClick;
            label26.AutoSize = true;
            label26.Location = new Point(10, 44);
            label26.Name = "label26";
            label26.Size = new Size(52, 12);
            label26.TabIndex = 2;
            label26.Text = "パスワード";
            passWordTextBox.Location = new Point(85, 41);
            passWordTextBox.Name = "passWordTextBox";
            passWordTextBox.Size = new Size(189, 19);
            passWordTextBox.TabIndex = 3;
            passWordTextBox.UseSystemPasswordChar = true;
            userIdTextBox.Location = new Point(85, 16);
            userIdTextBox.Name = "userIdTextBox";
            userIdTextBox.Size = new Size(189, 19);
            userIdTextBox.TabIndex = 1;
            label13.AutoSize = true;
            label13.Location = new Point(10, 19);
            label13.Name = "label13";
            label13.Size = new Size(69, 12);
            label13.TabIndex = 0;
            label13.Text = "メールアドレス";
            upLoadButton.Location = new Point(199, 98);
            upLoadButton.Name = "upLoadButton";
            upLoadButton.Size = new Size(75, 23);
            upLoadButton.TabIndex = 11;
            upLoadButton.Text = "アップロード";
            upLoadButton.UseVisualStyleBackColor = true;
            upLoadButton.Click += OnUploadButtonClick;
            label1.AutoSize = true;
            label1.Location = new Point(11, 71);
            label1.Name = "label1";
            label1.Size = new Size(68, 12);
            label1.TabIndex = 4;
            label1.Text = "アクセスコード";
            accessCoceTextBox.Location = new Point(85, 66);
            accessCoceTextBox.Name = "accessCoceTextBox";
            accessCoceTextBox.Size = new Size(189, 19);
            accessCoceTextBox.TabIndex = 5;
            accessCoceTextBox.TextChanged += OnAccessCodeTextChanged;
            CreateButton.Location = new Point(118, 98);
            CreateButton.Name = "CreateButton";
            CreateButton.Size = new Size(75, 23);
            CreateButton.TabIndex = 12;
            CreateButton.Text = "ボタン作成";
            CreateButton.UseVisualStyleBackColor = true;
            CreateButton.Click += OnCreateButtonClick;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(296, 137);
            Controls.Add(CreateButton);
            Controls.Add(accessCoceTextBox);
            Controls.Add(label1);
            Controls.Add(downLoadButton);
            Controls.Add(label26);
            Controls.Add(passWordTextBox);
            Controls.Add(userIdTextBox);
            Controls.Add(label13);
            Controls.Add(upLoadButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ZaltavioForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "SIまる連携";
            Load += OnFormLoad;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
