/*
 * Builds the start screen shown before a business app is opened: a greeting, an account line, a
 * logo, and a grid with one button per project fetched from the site server, grouped under colored
 * separator labels. When there are no projects, the grid is hidden and an EmulatedWebBrowser takes
 * its place; its navigation handler opens project links in the app and sends other links to the
 * system. A project button downloads the project through ContextFile.OpenEntry, saves its page
 * files and hands it to MainForm. The other buttons, drag and drop, and logout delegate to
 * MainForm. Button sizes are static fields, recomputed on load and on every grid resize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer {
    /// <summary>
    /// Start up panel
    /// used when Contexer is started.
    /// Shows the available business apps before any application is opened.
    /// </summary>
    public class StartupPanel : UserControl {
        internal const int DefaultButtonWidth = 300;
        /// <summary>
        /// Left x used for each project button's Location.
        /// </summary>
        internal const int ButtonMargin = 15;
        /// <summary>
        /// Width, height and spacing are static, so a resize in one instance changes the sizing
        /// seen by any other instance.
        /// </summary>
        internal static int ButtonWidth = 300;
        internal static int ButtonHeight = 120;
        internal static int ButtonSpacing = 30;
        /// <summary>
        /// Start address used when the product name is customized. Navigation whose address begins
        /// with it stays in the embedded browser; while it is null, that prefix check is skipped.
        /// </summary>
        internal static string baseUrl;

        /// <summary>
        /// Project buttons in the same order as codes, so list[i] is the button for codes[i]; the
        /// icon loop depends on this.
        /// </summary>
        readonly List<Button> list = new List<Button> ();

        MainForm mainForm;
        ProjectEntry[] codes;

        private System.ComponentModel.IContainer components;
        private Label GreetingLabel;
        private Button OpenButton;
        private Label AccountLabel;
        private FlowLayoutPanel flowLayoutPanel1;
        private PictureBox logoPanel;
        private Button UpdateButton;
        private Panel panel1;
        private Button AddPanelButton;
        private Button CsvAddPanelButton;
        private Button ExcelImportSheetButton;
        private LinkLabel InfoLinkLabel;
        private Button LogoutButton;
        private ToolTip toolTip1;

        #region Constructor

        /// <summary>
        /// はじめにフォーム表示するパネル。
        /// </summary>
        /// <param name="mainForm">in fact this instance contains the callers form object.</param>
        public StartupPanel (MainForm mainForm) {
            this.InitializeComponent ();

            this.mainForm = mainForm;
            this.Dock = DockStyle.Fill;
        }

        #endregion


        #region Handler Implementation

        /// <summary>
        /// パネルに必要な初期化を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartupPanel_Load (object sender, EventArgs e) {
            // dpiScale compares the design scale width with 96. Example: a design width of 144
            // gives 1.5, and a grid 900 wide gives buttons of 900 / 3 * 1.5 = 450.
            float dpiScale = this.AutoScaleDimensions.Width / 96.0f;
            ButtonWidth = (int)((this.flowLayoutPanel1.ClientSize.Width / 3) * dpiScale);
            // With the default height of 120, rows are 128 apart.
            ButtonSpacing = ButtonHeight + 8;


            // Projects are fetched only when a site id is set and the ShowMessages flag is on;
            // otherwise codes stays null and the browser fallback below is used.
            if (!string.IsNullOrEmpty (SiteContext.SiteId) && AppConstants.ShowMessages) {
                // アプリケーション一覧を取得する。
                this.codes = SiteContext.GetProjects ();
                this.RenderApplicationCodesLayout ();
                ButtonSpacing = ButtonHeight + 8;
            }

            // The session is read without a null check, so SiteContext.session must be set before
            // the panel loads.
            AccountInfo userInfo = SiteContext.session;

            // The personal edition shows only the display name; the others add userName@siteId in
            // parentheses.
            if (Startup.LicenseService.IsPersonalEdition) {
                // SingleUserにはユーザID表示をしない
                this.AccountLabel.Text = (string)LocalizedMessage.CreateMessage (1027, "{0}さん", new object[] { userInfo.displayName });
            } else {
                this.AccountLabel.Text = (string)LocalizedMessage.CreateMessage (1028, "{0}さん　({1})", new object[] { userInfo.displayName, userInfo.userName + "@" + SiteContext.SiteId });
            }
            this.LogoutButton.Visible = userInfo.isLoggedIn;

            if (Startup.IsCustomProductName == false) {
                // 時刻毎の挨拶を行う
                DateTime now = DateTime.Now;
                // Hours 0 to 3 and 19 to 23 get the first text, 4 to 10 the second, 11 to 16 the
                // third, and 17 to 18 the last. Example: at 18:30 the hour is 18, which is not
                // above 18, so it falls to the last branch.
                if ((now.Hour < 4) || (18 < now.Hour)) {
                    this.GreetingLabel.Text = (string)LocalizedMessage.CreateMessage (1023, "こんばんは", Array.Empty<object> ());
                } else if (now.Hour < 11) {
                    this.GreetingLabel.Text = (string)LocalizedMessage.CreateMessage (1024, "おはようございます", Array.Empty<object> ());
                } else if (now.Hour < 17) {
                    this.GreetingLabel.Text = (string)LocalizedMessage.CreateMessage (1025, "こんにちは", Array.Empty<object> ());
                } else {
                    this.GreetingLabel.Text = (string)LocalizedMessage.CreateMessage (1026, "お疲れ様です", Array.Empty<object> ());
                }
            }

            // Covers a null or empty project list, including when the site-id check skipped
            // fetching. The browser copies the grid's anchor, location and size and replaces it on
            // screen, and script errors are suppressed so page errors raise no dialogs.
            if ((this.codes == null) || (this.codes.Length == 0)) {
                // コードが見つからなかったら、ブラウザを起動して代替ブラウザにする
                EmulatedWebBrowser browser = new EmulatedWebBrowser ();
                browser.Navigating += new WebBrowserNavigatingEventHandler (this.AnalyzeNavigation);
                browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler (this.EnumerateDocumentCompleted);
                browser.Anchor = this.flowLayoutPanel1.Anchor;
                browser.Location = this.flowLayoutPanel1.Location;
                browser.Size = this.flowLayoutPanel1.Size;
                browser.ScriptErrorsSuppressed = true;

                string url;
                // A customized product uses baseUrl and any other product uses the fixed start
                // address; navigation starts only when the chosen address is non-empty.
                if (Startup.IsCustomProductName) {
                    url = StartupPanel.baseUrl;
                } else {
                    url = "https://portal.example/";
                }
                if (!string.IsNullOrEmpty (url)) {
                    browser.Navigate (url);
                }
                this.flowLayoutPanel1.Hide ();
                this.Controls.Add (browser);
                browser.Show ();
            }

            // Saves the account's project file through ProjectFile.Save.
            // RenderApplicationCodesLayout, called earlier in this method, loads the logo only if
            // that file already exists.
            if (!string.IsNullOrEmpty (userInfo.projectFilePath)) {
                ProjectFile iconLoader = new ProjectFile (userInfo.projectFilePath);
                iconLoader.Save ();
            }

            {
                // Designable decides whether the three resource-creation buttons appear.
                bool descriptionMode = this.mainForm.Designable;
                this.AddPanelButton.Visible = descriptionMode;
                this.CsvAddPanelButton.Visible = descriptionMode;
                this.ExcelImportSheetButton.Visible = descriptionMode;
            }

            this.InfoLinkLabel.Visible = false;
        }

        /// <summary>
        /// インフォメーションバーを表示する。
        /// </summary>
        /// <param name="content"></param>
        /// <param name="severity"></param>
        /// <param name="uri"></param>
        private void ShowInformationBar (string content, string severity, string uri) {
            // null will be Empty.
            if (string.IsNullOrEmpty (content)) {
                this.InfoLinkLabel.Visible = false;
                return;
            }

            // Adds one link covering the whole text, with uri as its data, which
            // InfoLinkLabel_LinkClicked opens. Only the severity "alert" switches the color to
            // red; other values leave the current color.
            this.InfoLinkLabel.Text = content;
            this.InfoLinkLabel.Links.Add (0, this.InfoLinkLabel.Text.Length, uri);
            if (severity == "alert") {
                this.InfoLinkLabel.LinkColor = Color.Red;
            }
            this.InfoLinkLabel.Visible = true;
        }

        private void EnumerateDocumentCompleted (object sender, WebBrowserDocumentCompletedEventArgs e) {
            WebBrowser wb = sender as WebBrowser;
            // setContexerMode is invoked only on pages that contain an element with id ctpage.
            if (wb.Document.GetElementById ("ctpage") != null) {
                wb.Document.InvokeScript ("setContexerMode");
            }
        }

        private void AnalyzeNavigation (object sender, WebBrowserNavigatingEventArgs e) {

            // Paths ending in .ctp or .ctplnk (case-sensitive) are cancelled and opened as app
            // links through MainForm. Addresses beginning with baseUrl, and any address on the
            // fixed start host, load in place. Everything else is cancelled: http, https and
            // mailto are handed to the system's default handler, and other schemes are dropped.
            Uri url = e.Url;
            if (url.AbsolutePath.EndsWith (".ctp") || url.AbsolutePath.EndsWith (".ctplnk")) {
                // .ctp .ctplnk はアプリで開く
                LicenseFile project = new LicenseFile (url.ToString ());
                this.mainForm.HandleApplicationLinkActivation (project);
                e.Cancel = true;
                return;
            }
            // A plain string prefix test, so any address whose text begins with baseUrl matches.
            if (baseUrl != null && url.AbsoluteUri.StartsWith (baseUrl)) {
                // ベースURL配下のページはそのまま表示する
            } else {
                if (url.Host != "portal.example") {
                    if ((url.Scheme == Uri.UriSchemeHttp) || (url.Scheme == Uri.UriSchemeHttps) || (url.Scheme == Uri.UriSchemeMailto)) {
                        System.Diagnostics.Process.Start (url.AbsoluteUri);
                    }
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 現在目にしているアプリケーションの候補を整形する
        /// </summary>
        private void RenderApplicationCodesLayout () {
            int logoStartPosition = 0;

            if (!string.IsNullOrEmpty (SiteContext.session.projectFilePath)) {
                // ユーザ独自のロゴを設定する。
                ProjectFile source = new ProjectFile (SiteContext.session.projectFilePath);
                if (System.IO.File.Exists (source.FullPath)) {
                    Image logo;
                    try {
                        logo = MainForm.LoadImageFile (source.FullPath);
                    } catch (Exception) {
                        logo = null;
                    }
                    if (logo != null) {
                        // Logos taller than 150 are scaled to height 150 with the aspect ratio
                        // kept and are pinned to the top-right corner. Example: a 600x300 logo
                        // becomes 150 * 600 / 300 = 300 wide at x = ClientSize.Width - 300.
                        // Smaller logos keep the designer's location and size mode.
                        if ((logo.Height > 150)) {
                            float width = 150f * logo.Width / logo.Height;
                            this.logoPanel.Image = logo;
                            this.logoPanel.Location = new Point (this.ClientSize.Width - (int)width, logoStartPosition);
                            this.logoPanel.SizeMode = PictureBoxSizeMode.StretchImage;
                            this.logoPanel.Size = new Size ((int)width, 150);
                        } else {
                            // そのままのサイズで
                            this.logoPanel.Image = logo;
                        }
                    }
                }
            }

            // Without a project list no buttons are built.
            if (this.codes == null) {
                return;
            }

            // One default icon bitmap is shared by every button until its project's page image
            // loads.
            Bitmap defaultIcon = TalroRix.Contexer.Properties.Resources.WindowsForm_817.ToBitmap ();
            string targetCategory = null;

            for (int i = 0; i < this.codes.Length; i++) {
                ProjectEntry code = this.codes[i];

                // A separator is inserted whenever group differs from the previous entry's, so
                // codes must arrive sorted by group for each group to get one header. Leading
                // entries with a null group get no header, because targetCategory starts as null.
                if (targetCategory != code.group) {
                    // カテゴリが変わったのでセパレータを差し込む
                    Label separator = new Label ();
                    separator.Text = code.group;
                    separator.Width = this.flowLayoutPanel1.ClientSize.Width - 10;
                    separator.ForeColor = Color.White;
                    separator.BackColor = Color.CornflowerBlue;

                    int actualIndex = this.flowLayoutPanel1.Controls.Count;
                    // Both the control before the separator and the separator itself get a flow
                    // break, so each group starts on a new line under its full-width header.
                    if (actualIndex > 0) {
                        this.flowLayoutPanel1.SetFlowBreak (this.flowLayoutPanel1.Controls[actualIndex - 1], true);
                    }
                    this.flowLayoutPanel1.Controls.Add (separator);
                    this.flowLayoutPanel1.SetFlowBreak (separator, true);

                    targetCategory = code.group;
                }

                RibbonMenuButton label = new RibbonMenuButton ();
                this.list.Add (label);
                label.Location = new Point (ButtonMargin, logoStartPosition + (i * ButtonSpacing));
                label.Size = new Size (ButtonWidth, ButtonHeight);
                label.TabStop = false;
                // With no subtitle the title becomes the button text; otherwise the title goes to
                // Title and the subtitle to Text.
                if (string.IsNullOrEmpty (code.subtitle)) {
                    label.Text = code.title;
                } else {
                    label.Title = code.title;
                    label.Text = code.subtitle;
                }
                label.Font = this.AccountLabel.Font;
                label.Margin = new Padding (10);
                // The entry is kept in Tag, and ProjectPanelButton_Click reads it back from there.
                label.Tag = code;
                label.UseVisualStyleBackColor = true;

                // 各プロジェクトパネルの色
                label.ForeColor = Color.DarkBlue;
                label.BackColor = Color.Transparent;
                label.ColorBase = Color.FromArgb (186, 209, 240);
                label.ColorBaseStroke = Color.FromArgb (152, 187, 213);
                label.ColorOn = Color.FromArgb (255, 214, 78);
                label.ColorOnStroke = Color.FromArgb (196, 177, 118);
                label.ColorPress = Color.FromArgb (255, 128, 0);
                label.ColorPressStroke = Color.FromArgb (128, 64, 0);

                // 左に画像を配置する。
                label.ImageLocation = RibbonMenuButton.ImageLocations.Left;
                label.MaxImageSize = new Size (80, 0);
                label.ImageOffset = 5;
                label.FadingSpeed = 20;
                label.FlatAppearance.BorderSize = 0;
                label.FlatStyle = FlatStyle.Flat;
                label.Click += new EventHandler (this.ProjectPanelButton_Click);
                label.ImageAlign = ContentAlignment.MiddleLeft;
                label.Image = defaultIcon;
                label.TextImageRelation = TextImageRelation.ImageBeforeText;
                this.flowLayoutPanel1.Controls.Add (label);
            }

            // 各プロジェクトの既定ページの画像を読み込む
            for (int i = 0; i < this.codes.Length; i++) {
                ProjectEntry code = this.codes[i];
                if (code.defaultPageId != null) {
                    ProjectFile temp = code.FindPage (code.defaultPageId);
                    if (temp != null) {
                        temp.Save ();
                        try {
                            this.list[i].Image = MainForm.LoadImageFile (temp.FullPath);
                        } catch (System.Exception) {
                            //Not found or not an image. Ignore it.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 個別プロジェクトボタンをクリックしたことにより、業務アプリを開く。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectPanelButton_Click (object sender, EventArgs e) {
            // An entry without a location warns and stops. Otherwise the wait cursor covers the
            // download: a null project shows an error, the pages are saved under the project's
            // Location, and the project goes to MainForm. WebRequestException is reported, and the
            // finally restores the cursor on every path, including the early return.
            ProjectEntry code = (ProjectEntry)((Button)sender).Tag;
            if (string.IsNullOrEmpty (code.location)) {
                Startup.ShowWarning (LocalizedMessage.CreateMessage (1121, "業務に対応した業務アプリが指定されていません。", Array.Empty<object> ()));
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            try {
                ContextFile project = ContextFile.OpenEntry (code);
                if (project == null) {
                    Startup.ShowError ("CTU-25E",
                        (LocalizedMessage)"サイトサーバーから業務アプリをダウンロードできませんでした。\nサイトサーバーが利用できる状態か確認して下さい。",
                        "業務アプリの読み込み");
                    return;
                }

                if (code.pages != null) {
                    // ページファイルをプロジェクトの場所に保存する。
                    string dataRealm = project.Location;
                    foreach (ProjectFile bibliography in code.pages) {
                        bibliography.Save (dataRealm);
                    }
                }

                this.mainForm.HandleApplicationLinkActivation (project);
            } catch (WebRequestException ex) {
                Startup.ShowError ("CTU-33X", "業務アプリのダウンロード", ex);
            } finally {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Excelシートインポートボタン
        /// </summary>
        private void ExcelImportSheetButton_Click (object sender, EventArgs e) {
            this.mainForm.ImportExcelFile ();
        }

        #region Support for alternations by each activity
        protected override void OnDragEnter (DragEventArgs e) {
            base.OnDragEnter (e);
            // Only file drops get the Copy effect; any other data keeps whatever effect the base
            // left.
            if (e.Data.GetDataPresent (DataFormats.FileDrop)) {
                e.Effect = DragDropEffects.Copy;
            } else {
                return;
            }
        }

        protected override void OnDragDrop (DragEventArgs drgevent) {
            base.OnDragDrop (drgevent);
            // All dropped paths go to MainForm.OpenFiles in a single call, and the effect is then
            // reset to None.
            if (drgevent.Data.GetDataPresent (DataFormats.FileDrop)) {
                string[] strFiles = (string[])drgevent.Data.GetData (DataFormats.FileDrop, false);
                this.mainForm.OpenFiles (strFiles);

                // ファイル処理が終わったら何も返さないようにしてDragFilesの処理を終わらせる
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// パネル追加ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPanelButton_Click (object sender, EventArgs e) {
            // Passes no provider, whereas the CSV button passes the CSV provider found in
            // MainForm's DataManager.
            this.mainForm.NewResourceColumn (null);
        }

        /// <summary>
        /// CSVパネル追加ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CsvAddPanelButton_Click (object sender, EventArgs e) {
            this.mainForm.NewResourceColumn (this.mainForm.DataManager.FindPersistence<CsvContextProvider>());
        }

        /// <summary>
        /// 開くボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenButton_Click (object sender, EventArgs e) {
            this.mainForm.OpenProject ();
        }

        /// <summary>
        /// アップデート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateButton_Click (object sender, EventArgs e) {
            // The check runs synchronously with the button disabled, so it cannot be started
            // twice; a Restart result exits the application.
            this.UpdateButton.Enabled = false;
            UpdateManager.UpdateResult rst = UpdateManager.RunUpdateCheck ();
            this.UpdateButton.Enabled = true;
            if (rst == UpdateManager.UpdateResult.Restart) {
                // アップデートがあったら、アプリを終了する。
                Startup.ExitApplication ();
            }
        }

        private void ProjectsLayoutPanel_Resize (object sender, EventArgs e) {
            // Fits as many 400-wide columns as the grid allows, at least one, and widens the
            // buttons to fill them. Example: a grid 1240 wide with ScaleValue(20) = 20 gives
            // formWidth 1220, 3 columns, and buttons 1220 / 3 - 20 = 386 wide.
            int columnWidth = 400;
            int formWidth = this.flowLayoutPanel1.ClientSize.Width - MainForm.ScaleValue (20);

            // 基準幅から1行当たりのボタン数を算出する。
            int colectionNumber = formWidth / columnWidth;
            if (colectionNumber == 0) {
                colectionNumber = 1;
            }
            // 1行当たりのボタン数でボタンの幅を再計算
            ButtonWidth = (int)(formWidth / colectionNumber - (float)MainForm.ScaleValue (20));

            foreach (Button item in this.list) {
                item.Size = new Size (ButtonWidth, item.Height);
            }

            foreach (object childContainer in this.flowLayoutPanel1.Controls) {
                // LinkLabel derives from Label, so InfoLinkLabel is widened by this loop as well
                // as the group separators.
                if ((childContainer as Label) != null) {
                    (childContainer as Label).Width = formWidth;
                }
            }

            this.InfoLinkLabel.Width = formWidth;
        }

        /// <summary>
        /// インフォメーションバーのリンクを開く。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoLinkLabel_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e) {
            // Empty link data is ignored; any other value is started as a process.
            if (string.IsNullOrEmpty ((string)e.Link.LinkData)) {
                return;
            }
            System.Diagnostics.Process.Start ((string)e.Link.LinkData);
        }

        private void LogoutButton_Click (object sender, EventArgs e) {
            // Declining changes nothing. Confirming clears isLoggedIn on the shared session before
            // the main form closes.
            if (Startup.AskYesNo ((LocalizedMessage)"ログアウトしてコンテキサーを終了しますか?", "ログアウト", "ログアウト") == false) {
                return;
            }

            SiteContext.session.isLoggedIn = false;

            this.mainForm.Close ();
        }

        #endregion
        #endregion

        protected override void Dispose (bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent () {
            // Designer setup. The tooltip is owned by components, so Dispose releases it.
            // InfoLinkLabel is the grid's first child and has a flow break, so project buttons
            // start on the line below it.
            this.components = new System.ComponentModel.Container ();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (StartupPanel));
            this.GreetingLabel = new Label ();
            this.AccountLabel = new Label ();
            this.flowLayoutPanel1 = new FlowLayoutPanel ();
            this.InfoLinkLabel = new LinkLabel ();
            this.UpdateButton = new Button ();
            this.panel1 = new Panel ();
            this.CsvAddPanelButton = new Button ();
            this.AddPanelButton = new Button ();
            this.logoPanel = new PictureBox ();
            this.OpenButton = new Button ();
            this.ExcelImportSheetButton = new Button ();
            this.LogoutButton = new Button ();
            this.toolTip1 = new ToolTip (this.components);
            this.flowLayoutPanel1.SuspendLayout ();
            this.panel1.SuspendLayout ();
            ((System.ComponentModel.ISupportInitialize)(this.logoPanel)).BeginInit ();
            this.SuspendLayout ();
            // 
            // GreetingLabel
            // 
            resources.ApplyResources (this.GreetingLabel, "GreetingLabel");
            this.GreetingLabel.ForeColor = Color.PaleTurquoise;
            this.GreetingLabel.Name = "GreetingLabel";
            // 
            // AccountLabel
            // 
            resources.ApplyResources (this.AccountLabel, "AccountLabel");
            this.AccountLabel.BackColor = Color.Transparent;
            this.AccountLabel.Name = "AccountLabel";
            // 
            // ProjectsLayoutPanel
            // 
            resources.ApplyResources (this.flowLayoutPanel1, "ProjectsLayoutPanel");
            this.flowLayoutPanel1.BackColor = Color.White;
            this.flowLayoutPanel1.Controls.Add (this.InfoLinkLabel);
            this.flowLayoutPanel1.Name = "ProjectsLayoutPanel";
            this.flowLayoutPanel1.Resize += new EventHandler (this.ProjectsLayoutPanel_Resize);
            // 
            // InfoLinkLabel
            // 
            this.InfoLinkLabel.BackColor = Color.FromArgb (192, 255, 255);
            this.InfoLinkLabel.BorderStyle = BorderStyle.Fixed3D;
            this.flowLayoutPanel1.SetFlowBreak (this.InfoLinkLabel, true);
            resources.ApplyResources (this.InfoLinkLabel, "InfoLinkLabel");
            this.InfoLinkLabel.Name = "InfoLinkLabel";
            this.InfoLinkLabel.TabStop = true;
            this.InfoLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler (this.InfoLinkLabel_LinkClicked);
            // 
            // UpdateButton
            // 
            resources.ApplyResources (this.UpdateButton, "UpdateButton");
            this.UpdateButton.Name = "UpdateButton";
            this.toolTip1.SetToolTip (this.UpdateButton, resources.GetString ("UpdateButton.ToolTip"));
            this.UpdateButton.UseVisualStyleBackColor = true;
            this.UpdateButton.Click += new EventHandler (this.UpdateButton_Click);
            // 
            // panel1
            // 
            resources.ApplyResources (this.panel1, "panel1");
            this.panel1.Controls.Add (this.UpdateButton);
            this.panel1.Name = "panel1";
            // 
            // CsvAddPanelButton
            // 
            resources.ApplyResources (this.CsvAddPanelButton, "CsvAddPanelButton");
            this.CsvAddPanelButton.Image = TalroRix.Contexer.Properties.Resources.AddExistingItem;
            this.CsvAddPanelButton.Name = "CsvAddPanelButton";
            this.toolTip1.SetToolTip (this.CsvAddPanelButton, resources.GetString ("CsvAddPanelButton.ToolTip"));
            this.CsvAddPanelButton.UseVisualStyleBackColor = true;
            this.CsvAddPanelButton.Click += new EventHandler (this.CsvAddPanelButton_Click);
            // 
            // AddPanelButton
            // 
            resources.ApplyResources (this.AddPanelButton, "AddPanelButton");
            this.AddPanelButton.Image = TalroRix.Contexer.Properties.Resources.AddExistingItem;
            this.AddPanelButton.Name = "AddPanelButton";
            this.toolTip1.SetToolTip (this.AddPanelButton, resources.GetString ("AddPanelButton.ToolTip"));
            this.AddPanelButton.UseVisualStyleBackColor = true;
            this.AddPanelButton.Click += new EventHandler (this.AddPanelButton_Click);
            // 
            // logoPanel
            // 
            resources.ApplyResources (this.logoPanel, "logoPanel");
            this.logoPanel.Name = "logoPanel";
            this.logoPanel.TabStop = false;
            // 
            // OpenButton
            // 
            resources.ApplyResources (this.OpenButton, "OpenButton");
            this.OpenButton.Image = TalroRix.Contexer.Properties.Resources.Open;
            this.OpenButton.Name = "OpenButton";
            this.toolTip1.SetToolTip (this.OpenButton, resources.GetString ("OpenButton.ToolTip"));
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new EventHandler (this.OpenButton_Click);
            // 
            // ExcelImportSheetButton
            // 
            resources.ApplyResources (this.ExcelImportSheetButton, "ExcelImportSheetButton");
            this.ExcelImportSheetButton.Image = TalroRix.Contexer.Properties.Resources.AddExistingItem;
            this.ExcelImportSheetButton.Name = "ExcelImportSheetButton";
            this.toolTip1.SetToolTip (this.ExcelImportSheetButton, resources.GetString ("ExcelImportSheetButton.ToolTip"));
            this.ExcelImportSheetButton.UseVisualStyleBackColor = true;
            this.ExcelImportSheetButton.Click += new EventHandler (this.ExcelImportSheetButton_Click);
            // 
            // LogoutButton
            // 
            resources.ApplyResources (this.LogoutButton, "LogoutButton");
            this.LogoutButton.Name = "LogoutButton";
            this.toolTip1.SetToolTip (this.LogoutButton, resources.GetString ("LogoutButton.ToolTip"));
            this.LogoutButton.UseVisualStyleBackColor = true;
            this.LogoutButton.Click += new EventHandler (this.LogoutButton_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.IsBalloon = true;
            // 
            // StartupPanel
            // 
            this.AllowDrop = true;
            // AllowDrop is set so that OnDragEnter and OnDragDrop receive file drops.
            resources.ApplyResources (this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb (249, 255, 255);
            this.Controls.Add (this.ExcelImportSheetButton);
            this.Controls.Add (this.LogoutButton);
            this.Controls.Add (this.CsvAddPanelButton);
            this.Controls.Add (this.panel1);
            this.Controls.Add (this.AddPanelButton);
            this.Controls.Add (this.flowLayoutPanel1);
            this.Controls.Add (this.logoPanel);
            this.Controls.Add (this.OpenButton);
            this.Controls.Add (this.AccountLabel);
            this.Controls.Add (this.GreetingLabel);
            this.Name = "StartupPanel";
            this.Load += new EventHandler (this.StartupPanel_Load);
            this.flowLayoutPanel1.ResumeLayout (false);
            this.panel1.ResumeLayout (false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPanel)).EndInit ();
            this.ResumeLayout (false);
            this.PerformLayout ();
        }
    }
}
