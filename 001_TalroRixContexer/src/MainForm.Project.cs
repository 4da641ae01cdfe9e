/*
 * Opens, applies, saves and closes the business app held in the form's project, and controls which
 * sheet editor fills the header panel. Loading goes through OpenSession into a Project.
 * CallProject then runs ApplySession, which rebuilds the editors, ribbon, menus and sheet view and
 * runs the app's start commands. The open-file, recent-item, start-screen and close paths first
 * call CanCloseSaveProject, which may save through UpdateSaving and then runs the end commands.
 * Sheet editors are cached per Frame in frameSessionMap, and currentSession holds the one on
 * screen, so the two are cleared together whenever the app changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region 業務アプリの開閉

        /// <summary>
        /// 空の業務アプリを作ります(閉じた後の業務アプリと同じく開発ロックなし)。
        /// </summary>
        private Project ReadProject()
        {
            // Returns a new Project bound to the shared dataManager; unlike OpenSession it loads
            // nothing and leaves the form's project field alone.
            return new Project(dataManager) { DevelopLocked = false };
        }

        /// <summary>
        /// 業務アプリを読み込みます。
        /// </summary>
        /// <param name="session">開く業務アプリ</param>
        /// <param name="target">読み込み先</param>
        /// <returns>読み込めたとき true</returns>
        private bool OpenSession(AppRuntime session, Project target)
        {
            // A null session fails before the wait state is set, so there is nothing to undo.
            if (session == null)
                return false;
            SetWating(true);
            try
            {
                // A null reader from session.Open counts as a failed open; that return still
                // passes through the finally block, which switches the wait state off.
                ProjectSerializer.SectionFile reader = session.Open();
                if (reader == null)
                    return false;
                // The target is reset before the path and site flag are assigned, so values from
                // the previous app do not carry over; if ApplyReader throws later, the target
                // stays in its reset, partly loaded state and false is returned.
                target.ResetProject();
                target.AppFullPath = reader.FilePath;
                // Only a ContextFile session marks the app as downloaded from the site;
                // UpdateSaving uses this flag to decide whether an overwrite is also uploaded.
                target.IsSiteDownloadedApp = session is ContextFile;
                new ProjectSerializer(target).ApplyReader(reader);
                // 読み込んだコンテキストをエンティティへ登録し、計算式を解析する
                target.RebuildContexts();
                // Cleared after RebuildContexts, so the app that was just loaded counts as
                // unchanged.
                target.Dirty = false;
                // FileOpen can load into a Project other than the form's own; currentTask is
                // replaced only when the main project was the target, so a side load does not
                // change the session that later saves refer to.
                if (target == project)
                    currentTask = session;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in reading, applying or rebuilding is logged under CTX-01X with the
                // session's display name and reported as false instead of being thrown.
                loggingService.Fail("CTX-01X", "業務アプリを開けませんでした。" + session.DisplayName, null, ex);
                return false;
            }
            finally
            {
                SetWating(false);
            }
        }

        /// <summary>
        /// 読み込んだ業務アプリを画面へ反映し、起動時のコマンドを実行します。
        /// </summary>
        private void ApplySession()
        {
            // 前の業務アプリのシートの画面は捨てる
            foreach (FrameEditor editor in frameSessionMap.Values)
            {
                // The editors belong to the previous app's frames, so each one is disposed and the
                // map emptied; GetSheetEntry builds new ones on demand.
                editor.Dispose();
            }
            frameSessionMap.Clear();
            currentSession = null;
            // History entries refer to the disposed editors, so they are dropped with them.
            sheetHistoryService.ClearHistory();
            TryLoadCache();
            InitProjectFont();
            // ユーザーグループを持たない業務アプリには既定のグループを用意する
            if (project.userGroups.Count == 0)
                project.CreateDefaultUserGroups();
            // Runs even when default groups were just created, so an app that already had groups
            // also gets its default group ensured.
            project.EnsureDefaultUserGroup();
            // Ribbon modes, ribbon state and menus are rebuilt before RefreshAll and before any
            // sheet is shown.
            ApplyRibbonModes();
            UpdateRibbonState();
            InitializeMenus();
            RefreshAll();
            // 前回のシートがなければ入口のシートを表示する
            if (project.SelectedFrame != null)
                RefreshFrame();
            else
                ShowHomeFrame();
            // The log sink is switched to the new app's path before its start commands run.
            ApplyLogFile();
            RunAppStartCommands();
        }

        /// <summary>
        /// ファイルの業務アプリを指定の業務アプリへ読み込みます。
        /// </summary>
        internal bool FileOpen(string fileName, Project target)
        {
            // Builds a session from the path and loads it into target. It does not apply the app
            // to the screen or ask about unsaved changes, and a failed open yields false.
            return OpenSession(AppRuntime.FromPath(fileName), target);
        }

        /// <summary>
        /// 今の業務アプリを閉じて、指定の業務アプリを開きます。
        /// </summary>
        internal bool CallProject(AppRuntime session)
        {
            // Does not itself ask about unsaved changes; OpenFiles,
            // HandleApplicationLinkActivation and OnRecentSelected call CanCloseSaveProject before
            // they get here. If the open fails, the screen is not rebuilt and the recent list is
            // not touched.
            if (!OpenSession(session, project))
                return false;
            ApplySession();
            recentItemsMenu.AddRecent(session);
            return true;
        }

        /// <summary>
        /// ファイル(ドロップされたファイルなど)から業務アプリを開きます。最初の業務アプリファイルだけを開きます。
        /// </summary>
        internal bool OpenFiles(string[] files)
        {
            // Scans the files in order and acts only on the first one whose extension, compared
            // case-insensitively, is .ctp or .ctplnk. For { "a.txt", "B.CTP", "c.ctp" } only B.CTP
            // is opened. Returns false when no file matches or the user keeps the current app.
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".ctp" && ext != ".ctplnk")
                    continue;
                // The close check runs only after a matching file is found, so dropping unrelated
                // files never brings up a prompt.
                if (!CanCloseSaveProject())
                    return false;
                return CallProject(AppRuntime.FromPath(file));
            }
            return false;
        }

        /// <summary>
        /// ファイルを選んで業務アプリを開きます。
        /// </summary>
        internal void OpenProject()
        {
            // An empty name means the dialog was cancelled; otherwise the path goes through
            // OpenFiles, which also applies the extension filter.
            string fileName = ImportForm.ShowOpenFileDialog("業務アプリを開く", false);
            if (string.IsNullOrEmpty(fileName))
                return;
            OpenFiles(new string[] { fileName });
        }

        /// <summary>
        /// スタート画面で選んだ業務アプリを開きます。
        /// </summary>
        internal void HandleApplicationLinkActivation(object link)
        {
            // The link is either an AppRuntime ready to use or a value whose string form is a
            // path.
            AppRuntime session = link as AppRuntime;
            if (session == null)
                session = AppRuntime.FromPath(Convert.ToString(link));
            if (!CanCloseSaveProject())
                return;
            CallProject(session);
        }

        /// <summary>
        /// 保存していない変更を保存するか確認します。続けてよいとき true を返します。
        /// </summary>
        internal bool confirmClose()
        {
            // Nothing is asked when there is no project, no unsaved change, or the form is not
            // designable; in each of these cases closing may go on.
            if (project == null || !project.Dirty || !IsDesignable)
                return true;
            switch (MessageBox.Show((string)LocalizedMessage.CreateMessage("「{0}」への変更を保存しますか?", BuildTitle()),
                Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                // Yes goes on only if the save succeeds, so a cancelled save dialog also stops the
                // close; Cancel stops; No discards the changes and goes on.
                case DialogResult.Yes:
                    return UpdateSaving(false);
                case DialogResult.Cancel:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 変更の保存を確認し、終了時のコマンドを実行します。業務アプリを閉じてよいとき true を返します。
        /// </summary>
        internal bool CanCloseSaveProject()
        {
            // Because of short-circuiting, the end commands run only after the save question has
            // been answered in favour of closing.
            return confirmClose() && RunAppEndCommands();
        }

        /// <summary>
        /// 業務アプリを閉じます。
        /// </summary>
        private bool CloseProject()
        {
            if (!CanCloseSaveProject())
                return false;
            // Timers are stopped first, before the editors, history and project state are torn
            // down.
            userCommandService.StopAllTimers();
            foreach (FrameEditor editor in frameSessionMap.Values)
            {
                editor.Dispose();
            }
            frameSessionMap.Clear();
            sheetHistoryService.ClearHistory();
            currentSession = null;
            currentTask = null;
            // The form keeps the same Project object, now emptied, and marks it unchanged.
            project.ResetProject();
            project.Dirty = false;
            // Reapplying removes the previous app's trace sink and adds one only if the emptied
            // project still has Logging on.
            ApplyLogFile();
            return true;
        }

        /// <summary>
        /// ログ保存が有効な間、業務アプリファイルの隣の「業務アプリ名.log」へログを書きます。
        /// </summary>
        internal void ApplyLogFile()
        {
            // Existing trace sinks are removed first, so repeated calls never stack sinks. A new
            // sink is added only while Logging is on and writes next to the app file with the
            // extension changed, e.g. sales.ctp becomes sales.log.
            loggingService.RemoveSinks<TraceLogSink>();
            if (project.Logging)
                loggingService.AddSink(new TraceLogSink(Path.ChangeExtension(project.AppFullPath, ".log")));
        }

        /// <summary>
        /// 閉じた後の業務アプリ(業務メニュー)を表示します。
        /// </summary>
        private void StartProject()
        {
            // Uses the same default-group setup as NewProject, then shows the start panel instead
            // of a sheet.
            project.CreateDefaultUserGroups();
            project.EnsureDefaultUserGroup();
            ShowStartupPanel();
            UpdateRibbonState();
            RefreshAll();
        }

        /// <summary>
        /// スタート画面を表示します。
        /// </summary>
        private void ShowStartupPanel()
        {
            // The start panel is created lazily and created again if it was disposed. It is added
            // to headerPanel and brought to the front, and ShowWindow removes it when a sheet is
            // shown.
            if (startupPanel == null || startupPanel.IsDisposed)
            {
                startupPanel = new StartupPanel(this);
                startupPanel.Dock = DockStyle.Fill;
            }
            headerPanel.Controls.Add(startupPanel);
            startupPanel.BringToFront();
        }

        /// <summary>
        /// 新しい業務アプリを作ります。
        /// </summary>
        private void NewProject()
        {
            // Stops here if the user chooses to keep the current app open.
            if (!CloseProject())
                return;
            // An empty path makes the first UpdateSaving open a save dialog, and setting Dirty
            // lets confirmClose ask before the new app is discarded.
            project.AppFullPath = "";
            project.CreateDefaultUserGroups();
            project.EnsureDefaultUserGroup();
            project.Dirty = true;
            ApplyRibbonModes();
            UpdateRibbonState();
            RefreshAll();
        }

        /// <summary>
        /// 業務アプリを閉じて業務メニューへ戻ります。
        /// </summary>
        private void ReturnToMenu()
        {
            if (!CloseProject())
                return;
            StartProject();
        }

        /// <summary>
        /// アプリケーションを終了します。
        /// </summary>
        private void Shutdown()
        {
            Close();
        }

        /// <summary>
        /// 指定の業務アプリを開いて起動時の処理を行います。
        /// </summary>
        private void ExecuteCommand(AppRuntime session)
        {
            // Configure is applied only after the app has opened and been applied to the screen;
            // unlike the other open paths, nothing asks about unsaved changes here.
            if (CallProject(session))
                session.Configure(this);
        }

        /// <summary>
        /// 業務アプリを保存します。
        /// </summary>
        /// <param name="saveAs">保存先を選ぶとき true</param>
        private bool UpdateSaving(bool saveAs)
        {
            string fileName = project.AppFullPath;
            // A dialog is shown for Save As or when the app has never been saved; for an existing
            // path it starts in that file's folder with its name filled in.
            if (saveAs || string.IsNullOrEmpty(fileName))
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.Filter = "業務アプリ(*.ctp)|*.ctp|すべてのファイル|*.*";
                    dialog.FileName = Path.GetFileName(fileName);
                    if (!string.IsNullOrEmpty(fileName))
                        dialog.InitialDirectory = Path.GetDirectoryName(fileName);
                    // Cancelling returns false before the wait state is set, and confirmClose
                    // passes that on as "do not close".
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return false;
                    fileName = dialog.FileName;
                }
            }
            SetWating(true);
            try
            {
                new ProjectSerializer(project).SaveFile(fileName);
                // サイトから開いた業務アプリの上書き保存はサイトサーバーへも送り、別名で保存したものは手元の業務アプリになる
                ContextFile siteApp = currentTask as ContextFile;
                if (!saveAs && project.IsSiteDownloadedApp && siteApp != null)
                {
                    // A failed upload only logs a warning; the local save still counts as a
                    // success.
                    if (!SiteContext.UploadSetting(fileName, siteApp.FileName, siteApp.Identifier))
                        loggingService.Warn("CTX-03W", "サイトサーバーへ業務アプリをアップロードできませんでした。サイトにログインしているか確認して下さい。");
                }
                else
                    project.IsSiteDownloadedApp = false;
                // The chosen path is stored only after a successful write, so later plain saves
                // overwrite that file.
                project.AppFullPath = fileName;
                project.Dirty = false;
                recentItemsMenu.AddRecent(fileName);
                loggingService.Success("業務アプリを保存しました。" + fileName);
                RefreshTitle();
                return true;
            }
            catch (Exception ex)
            {
                // Write failures are logged under CTX-02X; the path, dirty flag and recent list
                // keep their earlier values.
                loggingService.Fail("CTX-02X", "業務アプリを保存できませんでした。", null, ex);
                return false;
            }
            finally
            {
                SetWating(false);
            }
        }

        /// <summary>上書き保存(リボンの保存ボタン)</summary>
        private bool DeferredActionA()
        {
            return TrySaveCurrent();
        }

        /// <summary>他の業務アプリから定義を取り込みます。</summary>
        private bool DeferredActionB()
        {
            // シートを選んで、そのパネル・エンティティなどとともに取り込む
            using (var form = new SheetDesignForm(project))
            {
                // A cancelled import dialog returns false without touching the screen; the form is
                // disposed before the layout is rebuilt.
                if (!form.ShowImportDialog())
                    return false;
            }
            // Rebuilds the shown sheet's editor so that imported definitions appear.
            RebuildLayout();
            return true;
        }

        /// <summary>XMLファイルからデータを取り込みます。</summary>
        private bool DeferredActionC()
        {
            OpenXmlFile(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 業務アプリの更新を確認します。
        /// </summary>
        internal void checkUpdatedLibrary()
        {
            UpdateManager.RunUpdateCheck();
        }

        /// <summary>
        /// 最近使ったファイルから選んだ業務アプリを開きます。
        /// </summary>
        private void OnRecentSelected(object sender, RecentFilesMenu.ValueEventArgs<string> e)
        {
            // The open is posted through BeginInvokeOnUi instead of running inside the menu event;
            // the unsaved-change check and the open both happen in that later call.
            BeginInvokeOnUi(() =>
            {
                if (!CanCloseSaveProject())
                    return;
                CallProject(AppRuntime.FromPath(e.Value));
            });
        }

        private void CheckVersion()
        {
            // Creates a new UpdateManager for each check, while checkUpdatedLibrary uses the
            // static RunUpdateCheck.
            UpdateManager updater = new UpdateManager();
            updater.CheckCoreUpdate(true);
        }

        /// <summary>
        /// 閉じる確認をしてからフォームを閉じます。
        /// </summary>
        private class CloseAfterConfirm
        {
            /// <summary>
            /// Both fields must be set before CloseAfterConfirm2 runs; closeArgs is the FormClosing
            /// argument being answered.
            /// </summary>
            internal MainForm owner;
            internal FormClosingEventArgs closeArgs;

            internal void CloseAfterConfirm2()
            {
                // Pending edits are committed first. If that fails, CanCloseSaveProject is not
                // called and the close is cancelled.
                if (!owner.TryCommitPending() || !owner.CanCloseSaveProject())
                {
                    closeArgs.Cancel = true;
                    return;
                }
                // The flag is set before the window and ribbon settings are saved and before any
                // second Close, so it is already true when that second close begins.
                owner.isCloseConfirmed = true;
                SettingManager.SaveObject<Form>("MainForm.Region", owner);
                SettingManager.SaveObject<RibbonLib.Ribbon>("MainForm.Ribbon", owner.ribbon);
                if (closeArgs.Cancel)
                {
                    // 待ち行列から確認したときは、あらためて閉じる
                    closeArgs.Cancel = false;
                    owner.Close();
                }
            }
        }

        #endregion

        #region シート

        /// <summary>表示中のページ(シート)</summary>
        internal Frame ActivePage
        {
            // Null while no sheet editor is on screen, for example on the start panel or after
            // CloseFrameEditor has removed the one that was shown.
            get { return currentSession == null ? null : currentSession.Frame; }
        }

        /// <summary>
        /// シートの画面を返します。まだ作っていなければ作ります。
        /// </summary>
        internal FrameEditor GetSheetEntry(Frame frame)
        {
            if (frame == null)
                return null;
            FrameEditor editor;
            // A disposed editor in the cache is replaced in the map; panels are built lazily on
            // the first request, not when the editor is created.
            if (!frameSessionMap.TryGetValue(frame, out editor) || editor.IsDisposed)
            {
                editor = new FrameEditor(this, frame);
                frameSessionMap[frame] = editor;
            }
            if (!editor.PanelsBuilt)
                editor.BuildPanels();
            return editor;
        }

        /// <summary>
        /// シートを表示します。
        /// </summary>
        /// <param name="frame">シート(null のときは選択中のシート)</param>
        /// <param name="recordHistory">戻る・進むの履歴に記録するとき true</param>
        internal void ShowWindow(Frame frame, bool recordHistory)
        {
            // A null frame falls back to the selected frame; if that is also null, the navigation
            // bars are hidden and nothing else changes.
            if (frame == null)
                frame = project.SelectedFrame;
            if (frame == null)
            {
                EnabledFormNavigate(false);
                return;
            }
            FrameEditor editor = GetSheetEntry(frame);
            // The frame becomes the selection before the controls are swapped, so a later call
            // with null shows the same sheet.
            project.SelectedFrame = frame;
            if (startupPanel != null && startupPanel.Parent == headerPanel)
                headerPanel.Controls.Remove(startupPanel);
            // Controls are swapped only when a different editor is needed, inside
            // Suspend/ResumeLayout so the header panel lays out once.
            if (currentSession != editor)
            {
                headerPanel.SuspendLayout();
                if (currentSession != null)
                    headerPanel.Controls.Remove(currentSession);
                headerPanel.Controls.Add(editor);
                editor.BringToFront();
                headerPanel.ResumeLayout();
                currentSession = editor;
            }
            // When recordHistory is true, history is recorded even if the editor was already on
            // screen.
            if (recordHistory)
                sheetHistoryService.Record(editor);
            logPanel.RebuildButtons(project, editor);
            EnabledFormNavigate(true);
            UpdateRibbonState();
            RefreshTitle();
        }

        internal void ShowFrame(object frame)
        {
            // An argument that is not a Frame becomes null, so the selected frame is shown.
            ShowWindow(frame as Frame, true);
        }

        private void RefreshFrame(Frame frame)
        {
            ShowWindow(frame, false);
        }

        internal void ActivateFrame(Frame frame)
        {
            ShowWindow(frame, true);
        }

        /// <summary>
        /// 戻る・進むで選ばれた画面を表示します。
        /// </summary>
        internal void ShowHistoryEntry(FrameEditor entry)
        {
            // History navigation passes false, so going back or forward adds no new entries.
            ShowWindow(entry.Frame, false);
        }

        /// <summary>
        /// 業務アプリの入口のシート(なければ最初のシート)を表示します。
        /// </summary>
        internal void ShowHomeFrame()
        {
            // Falls back to the first frame from GetRankedFrames; if the app has no frames,
            // nothing is shown.
            if (project.HomeFrame != null)
            {
                ShowWindow(project.HomeFrame, true);
                return;
            }
            List<Frame> frames = project.GetRankedFrames();
            if (frames.Count > 0)
                ShowWindow(frames[0], true);
        }

        /// <summary>
        /// タイトルを指定してシートを表示します。
        /// </summary>
        internal void ShowFrameByTitle(string title, bool recordHistory)
        {
            Frame frame = project.FindFrameByTitle(title);
            if (frame == null)
            {
                loggingService.Warn("CTU-41W", "シート「" + title + "」がありません。");
                return;
            }
            ShowWindow(frame, !recordHistory);
        }

        /// <summary>
        /// 削除したシートの画面を閉じます。
        /// </summary>
        internal void CloseFrameEditor(Frame frame)
        {
            FrameEditor editor;
            // Only a cached editor is removed and disposed; if it was on screen, currentSession
            // becomes null and ActivePage reports no sheet.
            if (frameSessionMap.TryGetValue(frame, out editor))
            {
                if (currentSession == editor)
                {
                    headerPanel.Controls.Remove(editor);
                    currentSession = null;
                }
                frameSessionMap.Remove(frame);
                editor.Dispose();
            }
            // History is purged for the frame even when no editor was cached.
            sheetHistoryService.RemoveFrame(frame);
        }

        /// <summary>
        /// シートの一覧(サイドバー)を作り直します。
        /// </summary>
        internal void ResetSheets()
        {
            InitializeMenus();
            sidebarPanel.RelayoutTabs();
        }

        /// <summary>
        /// 表示中のシートの画面を作り直します。
        /// </summary>
        internal void RebuildLayout()
        {
            // The frame is read before CloseFrameEditor, which clears currentSession and would
            // leave ActivePage null; because the map entry is gone, ShowWindow then builds a new
            // editor.
            Frame frame = ActivePage ?? project.SelectedFrame;
            if (frame != null)
                CloseFrameEditor(frame);
            ResetSheets();
            ShowWindow(frame, true);
        }

        internal void RefreshWorksheetPage(Frame frame)
        {
            // Rebuilds only when the changed frame is the one on screen.
            if (frame == ActivePage)
                RebuildLayout();
        }

        internal void RefreshScreen()
        {
            RebuildLayout();
        }

        internal void Redraw()
        {
            // Only repaints the current editor; nothing is rebuilt.
            if (currentSession != null)
                currentSession.Refresh();
        }

        internal void RefreshView()
        {
            RefreshAll();
            Redraw();
        }

        private void RefreshCurrentDoc()
        {
            Redraw();
        }

        /// <summary>
        /// シートのボタンバーとナビゲーションバーを表示・非表示にします。
        /// </summary>
        private void EnabledFormNavigate(bool enabled)
        {
            // Enabling rebuilds the navigation buttons; disabling clears the log panel's buttons.
            if (enabled)
                sideInfoPanel.RebuildNaviButtons();
            else
                logPanel.ClearButtons();
            // The side info panel is shown only while navigation is enabled and the project has at
            // least one navigation.
            sideInfoPanel.Visible = enabled && project.navigations.Count > 0;
            logPanel.Visible = enabled;
        }

        private void ResetFrameInformation()
        {
            sideInfoPanel.ClearNavigation();
        }

        internal void CallNavigation(Navigation navigation)
        {
            sideInfoPanel.ShowWorkflow(navigation);
        }

        #endregion

        #region パネル・コンテキスト

        /// <summary>
        /// 選択中のパネルの画面
        /// </summary>
        internal AddinView GetActiveView()
        {
            // A live activePanel set by ViewCanvas takes priority; otherwise the cached view of
            // the selected context is used, and that can be null.
            if (activePanel != null && !activePanel.IsDisposed)
                return activePanel;
            Context context = project.SelectedContext;
            return context == null ? null : context.GetCachedSource();
        }

        /// <summary>
        /// コンテキストを選択します。
        /// </summary>
        internal void SelectContext(Context context)
        {
            project.SelectedContext = context;
            RefreshContextState();
            UpdateRibbonState();
            ShowRecordCounter();
        }

        /// <summary>
        /// コンテキストのシートを開いて選択します。
        /// </summary>
        internal bool TryOpenContext(Context context)
        {
            // Fails for a null context or one without a frame; otherwise the context's sheet is
            // shown and recorded in history before the context is selected.
            if (context == null || context.Frame == null)
                return false;
            ShowWindow(context.Frame, true);
            SelectContext(context);
            return true;
        }

        internal void ShowContext(Context context)
        {
            TryOpenContext(context);
        }

        internal void Popup(Context context)
        {
            TryOpenContext(context);
        }

        /// <summary>
        /// コンテキストの定義画面を開きます。
        /// </summary>
        internal void SelectCaption(Context context)
        {
            SelectContext(context);
            ShowContextEditor();
        }

        internal void ShowContextPage(Context context, string pageName)
        {
            SelectContext(context);
            ShowContextEditor();
        }

        private void EditContext(Context context)
        {
            SelectCaption(context);
        }

        /// <summary>
        /// 項目のプロパティをリボンへ表示します。
        /// </summary>
        internal void ShowProperty(Context.Property property)
        {
            ribbonController.BindProperty(property);
            UpdateContextAvailability(property);
            // 最小化していたリボンは、次に値を適用したときに元へ戻す
            if (ribbon.Minimized)
            {
                ribbon.Minimized = false;
                // AutoMinimizeRibbon is set only when this call un-minimized the ribbon.
                AutoMinimizeRibbon = true;
            }
        }

        internal void ShowPropertyDetail(Context.Property property)
        {
            ShowProperty(property);
            ShowContextEditor();
            // The detail property is selected by its Id after the context editor is shown.
            contextEditor.SelectDetailProperty(property.Id);
        }

        internal void ShowPropertySettings(Context.Property property)
        {
            ShowPropertyDetail(property);
        }

        /// <summary>
        /// 項目の表示名を入力して変更します。
        /// </summary>
        internal bool EditDisplayName(Context.Property property, bool markModified)
        {
            string name = property.DisplayName;
            InputDialog dialog = new InputDialog("項目名の変更");
            // Cancel or an empty name leaves the property unchanged and returns false.
            if (!dialog.ShowInput(ref name, this) || string.IsNullOrEmpty(name))
                return false;
            property.DisplayName = name;
            // When markModified is false, marking the app as changed is left to the caller.
            if (markModified)
                MarkModified();
            return true;
        }

        /// <summary>
        /// 業務アプリを変更ありにしてタイトルを更新します。
        /// </summary>
        internal void MarkModified()
        {
            project.MarkDirty();
            RefreshTitle();
        }

        /// <summary>レイアウトを編集できるかどうか</summary>
        internal bool IsLayoutEditable
        {
            // True only while the form is designable and the startup kind is not User.
            get { return Designable && StartupKind != ContextKind.User; }
        }

        internal void ResetPanelState()
        {
            ribbonController.SelectedProperty = null;
            contextTabGroup.ContextAvailable = RibbonLib.Interop.ContextAvailability.NotAvailable;
        }

        /// <summary>
        /// コンテキストの項目をサイドペインへ表示します。
        /// </summary>
        private void ViewCanvas(Context context)
        {
            // A context without a cached view leaves activePanel and the side pane unchanged.
            AddinView view = context.GetCachedSource();
            if (view == null)
                return;
            activePanel = view;
            // The side pane's controls are cleared before it is made visible.
            sideBarPanel.Controls.Clear();
            SetSidePaneVisible(true);
        }

        #endregion
    }
}
