/*
 * Drives the main form's status bar, its record counter, a nested progress bar mirrored onto the
 * taskbar button, and a busy counter, and handles the ribbon and menu commands. Most command
 * handlers take Project.SelectedContext or the active view and return if there is none. They then
 * open a dialog, call a builder or service, or queue the work with BeginInvoke so the ribbon event
 * returns first. PushProgressRange and PopProgressRange share progressStack and currentProgress
 * and must be called in pairs. SetWating(true) and SetWating(false) must also pair up, because
 * they share pendingTaskCount. Several setters check InvokeRequired and re-call themselves on the
 * UI thread.
 */
using RibbonLib;
using RibbonLib.Controls;
using RibbonLib.Controls.Events;
using RibbonLib.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm : Form, IServiceHost, IAddinHost, IAddinBase, ILogSink, FormBase
	{
        #region メインステータスバー

        internal void SetStatusText(string message)
        {
            // Carriage returns and line feeds become spaces so the message fits the single-line
            // label; for example "a\r\nb" becomes "a  b" with two spaces. A null message throws
            // here, before any label changes.
            message = message.Replace("\n", " ").Replace("\r", " ");
            statusMessageLabel.Text = message;
            // The clear label is shown only while there is text to clear. This method does not
            // marshal to the UI thread, so callers must already be on it.
            statusClearLabel.Visible = message.Length > 0;
        }

        /// <summary>
        /// メイン画面情報のクリア
        /// </summary>
        public void ClearStatusBarMessage() =>
            ResetStatusBar();

        public void AddLogMessage(string message)
        {
            // A call from a worker thread re-enters this method through InvokeOnUi, so
            // Logger.Write always runs on the UI thread.
            if (InvokeRequired)
                InvokeOnUi(() => AddLogMessage(message));
            else
               Logger.Write(message, LogType.Log);
        }

        public void ShowRecordCounter()
        {
            // With no selected context the counter is set to zero, which hides the record label
            // through SetRecordLabel(int, int).
            if (Project.SelectedContext == null)
            {
                SetRecordCounter(0);
                return;
            }
            // The total is the number of records currently in the view list, not the number in the
            // underlying source.
            SetRecordCounter(Project.SelectedContext.ViewRecordList.Count);
        }

        public void SetRecordCounter(int max)
        {
            // Passing zero as the current position selects the "total only" form of the label.
            SetRecordLabel(0, max);
        }

        internal void SetRecordLabel(int current, int max)
        {
            // There are three cases. max 0 gives an empty string, which hides the label. current 0
            // gives "全1,234行" for max 1234. Otherwise current 5 and max 1234 give "5 / 1,234行".
            // Format "n0" adds group separators and no decimals, following the current culture.
            if (max == 0)
                SetRecordLabel("");
            else if (current == 0)
                SetRecordLabel("全" + max.ToString("n0") + "行");
            else
                SetRecordLabel(current.ToString("n0") + " / " + max.ToString("n0") + "行");
        }

        public void SetCoodination(int x, int y)
        {
            var messasge = "";
            // Tracing the condition: (0,0) makes both tests false, so the text is cleared, which
            // is what the hide timer relies on; (3,5) shows " 座標 (3,5)".
            if (x != 0 || x != y)
                messasge = String.Format(" 座標 ({0},{1})", x, y);
            // The coordinates share statusMessageLabel with ordinary status messages, so this call
            // replaces any message currently shown.
            statusMessageLabel.Text = messasge;
        }

        public void SetRecordLabel(string message)
        {
            // The call is marshalled like AddLogMessage. A null or empty message hides the label,
            // so a blank frame never shows in the status strip.
            if (InvokeRequired)
                InvokeOnUi(() => SetRecordLabel(message));
            else
            {
                recordLabel.Visible = !String.IsNullOrEmpty(message);
                recordLabel.Text = message;
            }
        }

        /// <summary>
        /// ステータスバーのメッセージをクリアします。
        /// </summary>
        internal void ResetStatusBar()
        {
            // The label text, the clear label, the colour, the hide timer and the busy flag are
            // all reset together, so the status bar returns to its idle state in one step. The
            // colour reset undoes any colour that was set for an earlier message.
            this.statusMessageLabel.Text = "";
            this.statusClearLabel.Visible = false;
            this.statusMessageLabel.ForeColor = SystemColors.ControlText;
            StartTimerHideCoodination();
            // Clearing the status bar also clears isBusy, so a caller that resets the bar ends the
            // busy state at the same time.
            isBusy = false;
        }

        private void StopTimerHideMessage(object sender, EventArgs e)
        {
            // Used as an event handler that only forwards to ResetStatusBar.
            ResetStatusBar();
        }

        private void TimerHideCoodination_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Forms.Timer)?.Stop();
            // The sender timer is stopped first, so each start produces one tick.
            // SetCoodination(0, 0) then clears the coordinate text (see the trace in
            // SetCoodination).
            SetCoodination(0, 0);
        }

        internal void SetToolbarGroupAVisible(bool enable)
        {
            // These three setters use synchronous Invoke, which blocks the worker until the UI
            // thread has applied the change. Each one toggles a single status label.
            if (InvokeRequired)
                Invoke((MethodInvoker)(() => SetToolbarGroupAVisible(enable)));
            else
                this.commandStopLabel.Visible = enable;
        }

        internal void SetToolbarGroupBVisible(bool enable)
        {
            if (InvokeRequired)
                Invoke((MethodInvoker)(() => SetToolbarGroupBVisible(enable)));
            else
                this.dataSyncLabel.Visible = enable;
        }

        internal void SetToolbarGroupCVisible(bool enable)
        {
            if (InvokeRequired)
                Invoke((MethodInvoker)(() => SetToolbarGroupCVisible(enable)));
            else
                this.errorStatusLabel.Visible = enable;
        }

        private void OnDataSourceRetry(object sender, EventArgs e)
        {
            // Each data source that reports an error is retried once. After the loop, a settings
            // dialog for the first source that still fails is opened.
            var notificationService = GetService<NotificationService>();
            DataSource firstErrorSource = null;
            // The old message is cleared first, so only progress text for this retry run is
            // visible.
            ClearStatusBarMessage();
            // SetWating(true) and SetWating(false) bracket the loop to keep pendingTaskCount
            // balanced, and they hold the taskbar in its busy state meanwhile.
            SetWating(true);
            foreach (var source in Project.DataSourceList)
            {
                if (!source.HasError)
                    continue;
                // The progress text names the source being retried. A successful retry clears it
                // at once, while a failure leaves it in place until the loop moves on.
                notificationService.ShowProgress($"データソースの再接続を試みています。{source.Name}", null);
                if (source.Retry())
                    notificationService.ClearProgress();
                else if (firstErrorSource == null)
                    firstErrorSource = source;
            }
            StartTimerHideCoodination();
            SetWating(false);
            // The dialog is chosen by the first failing source's type: DataBase opens the RDB
            // settings and CloudDbDataSource opens the Awkvs settings. Any other type, or no
            // failure at all, opens nothing.
            if (firstErrorSource is DataBase)
                OpenRdbConnection(sender, e);
            else if (firstErrorSource is CloudDbDataSource)
                OpenAwkvsConnection(sender, e);
        }

        private void OnDataSourceCheck(object sender, EventArgs e)
        {
            // Preferences are applied only when the dialog reports true; a cancelled dialog leaves
            // the current settings untouched.
            if (PreferenceForm.ShowAppPreferences(Project))
            {
                ApplyPreferences();
            }
        }


        #endregion

        #region Timerメソッド
        /// <summary>
        /// Starts a nested progress range. Each level has its own bar range, while the taskbar sees
        /// one combined scale of 100 units per pushed level.
        /// </summary>
        internal void PushProgressRange(int max)
        {
            // The disposed check comes before InvokeRequired because invoking on a disposed form
            // throws.
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                InvokeOnUi(() => PushProgressRange(max));
                return;
            }

            // The outer range's current bar value is saved into its stack entry so
            // PopProgressRange can restore it later.
            if (progressStack.Count > 0)
                progressStack.Peek().CurrentValue = this.progressBar.Value;

            progressStack.Push(new ProgressPair(max, 0));

            // SetProgressVisible also resets Value to 0, so it is called before the new Maximum is
            // set. The bar then starts the inner range at zero.
            SetProgressVisible(true);

            progressBar.Minimum = 0;
            progressBar.Maximum = max;

            // Example: PushProgressRange(50) followed by PushProgressRange(10) leaves
            // currentProgress.MaxValue at 200.
            currentProgress.MaxValue += 100;
        }

        internal void SetProgressValue(int value)
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                InvokeOnUi(() => SetProgressValue(value));
                return;
            }

            // Values outside Minimum..Maximum are ignored. Setting ProgressBar.Value out of range
            // would throw ArgumentOutOfRangeException.
            if (progressBar.Minimum <= value && value <= progressBar.Maximum)
            {
                progressBar.Value = value;
                // The taskbar position is the completed levels plus this level's percentage.
                // Example: CurrentValue 100 with Value 25 of Maximum 50 gives 100 + 50 = 150 out
                // of MaxValue 200.
                TaskbarProgress.SetValue(Handle, currentProgress.CurrentValue + progressBar.Value / (float)progressBar.Maximum * 100, currentProgress.MaxValue);
            }
        }

        internal void IncrementProgress()
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                InvokeOnUi(() => IncrementProgress());
                return;
            }

            // Incrementing stops at Maximum, so extra calls neither overflow the bar nor move the
            // taskbar.
            if (progressBar.Value == progressBar.Maximum)
                return;
            // The bar moves by exactly one here, whatever Step is set to.
            progressBar.Increment(1);
            TaskbarProgress.SetValue(Handle, currentProgress.CurrentValue + progressBar.Value / (float)progressBar.Maximum * 100, currentProgress.MaxValue);
        }

        internal void PopProgressRange()
        {
            if (IsDisposed)
                return;

            if (InvokeRequired)
            {
                InvokeOnUi(() => PopProgressRange());
                return;
            }
            // SetProgressVisible(false) hides the bar and sets Value to 0 before the outer range
            // is restored below.
            SetProgressVisible(false);

            // The count check makes an unpaired pop on an empty stack harmless.
            if (progressStack.Count > 0)
                progressStack.Pop();

            if (progressStack.Count > 0)
            {
                // The outer range's Maximum and saved value are put back. CurrentValue gains 100
                // to count the finished inner level. Example: after push(50), push(10), pop,
                // CurrentValue is 100 of MaxValue 200.
                var top = progressStack.Peek();
                progressBar.Minimum = 0;
                progressBar.Maximum = top.MaxValue;
                progressBar.Value = top.CurrentValue;
                currentProgress.CurrentValue += 100;
            }
            else
            {
                // When the last range is popped, both totals go back to zero so the next outermost
                // push starts a fresh taskbar scale.
                currentProgress.CurrentValue = 0;
                currentProgress.MaxValue = 0;
            }
            TaskbarProgress.SetValue(this.Handle, currentProgress.CurrentValue, currentProgress.MaxValue);
        }

        private void SetSidePanelOpen(bool open)
        {
            // Only the flag is stored here; nothing in this method changes the panel itself.
            sidePanelOpen = open;
        }

        /// <summary>
        /// Refreshes the log panel for this context, then refreshes the context buttons in the
        /// designer panel of each other context that one of its emphasis constraints targets.
        /// </summary>
        internal void RefreshRelatedContexts(Context context)
        {
            logPanel.RefreshContext(context);
            // The visited map makes each target refresh once. For example, constraints targeting
            // B, B and C refresh B and C once each. Null targets and the context itself are
            // skipped.
            var visited = new Dictionary<Context, bool>();
            foreach (ButtonEmphasizeConstraint constraint in context.ButtonEmphasizeConstraints)
            {
                var target = constraint.UserCommand.TargetContext;
                if (target != null && target != context && !visited.ContainsKey(target))
                {
                    visited[target] = true;
                    var source = target.GetCachedSource();
                    // A target may have no designer panel, for example when it is not open in the
                    // designer; in that case it is skipped.
                    if (source.DesignerPanel != null)
                        source.DesignerPanel.RefreshContextButtons(context);
                }
            }
        }

        internal void SetProgressVisible(bool value)
        {
            if (IsDisposed)
                return;
            // Every show or hide also resets the bar to 0 with Step 1. This method does not
            // marshal, so it relies on callers that already run on the UI thread.
            progressBar.Visible = value;
            progressBar.Value = 0;
            progressBar.Step = 1;
        }

        #endregion

        #region プログレスバー

        /// <summary>
        /// pendingTaskCount counts outstanding busy operations. true increments it and sets the
        /// taskbar to Normal. false decrements it and clears the taskbar only when the count
        /// reaches zero.
        /// </summary>
        public void SetWating(bool value)
        {
            if (IsDisposed)
                return;

            MethodInvoker action;
            if (value)
            {
                // The counter changes on the calling thread; only the taskbar call below is
                // marshalled. Example: two true calls and one false call leave the count at 1, so
                // the taskbar stays busy.
                pendingTaskCount++;
                action = () => TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Normal);
            }
            else
            {
                pendingTaskCount--;
                if (pendingTaskCount == 0)
                    action = () => TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.NoProgress);
                else
                    action = null;
            }
            // action is null when work is still pending after a decrement, so no taskbar call is
            // made in that case.
            if (action != null)
            {
                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
        }

        internal void UpdateTaskbarProgressState()
        {
            // The taskbar shows Indeterminate while any SetWating(true) is still unmatched, and
            // NoProgress otherwise.
            if (pendingTaskCount > 0)
            {
                TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Indeterminate);
            }
            else
            {
                TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.NoProgress);
            }
        }

        internal void TaskErrorProgress()
        {
            // Error and Paused states are shown only while work is pending, so an idle taskbar
            // never turns red or yellow.
            if (pendingTaskCount == 0)
                return;
            TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Error);
        }

        internal void TaskPausedProgress()
        {
            if (pendingTaskCount == 0)
                return;
            TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Paused);
        }

        #endregion

        #region コマンド

        /// <summary>
        /// ボタンを生成します。
        /// </summary>
        internal RibbonButton CreateRibbonButton(uint cid)
        {
            // Each factory binds a ribbon control wrapper to this form's ribbon. cid is the
            // command ID under which the ribbon markup declares that control.
            return new RibbonButton(this.ribbon, cid);
        }

        /// <summary>
        /// ボタンを生成します。
        /// </summary>
        internal RibbonToggleButton CreateRibbonToggleButton(uint cid)
        {
            return new RibbonToggleButton(ribbon, cid);
        }

        /// <summary>
        /// チェックボタンを生成します。
        /// </summary>
        internal RibbonCheckBox CreateRibbonCheckBox(uint cid)
        {
            return new RibbonCheckBox(this.ribbon, cid);
        }

        /// <summary>
        /// ドロップダウンを生成します。
        /// </summary>
        internal RibbonComboBox CreateRibbonComboBox(uint cid)
        {
            return new RibbonComboBox(this.ribbon, cid);
        }

        /// <summary>
        /// スプリット・ボタンを生成します。
        /// </summary>
        internal RibbonSplitButtonGallery CreateRibbonSplitGallery(uint cid)
        {
            return new RibbonSplitButtonGallery(this.ribbon, cid);
        }

        internal RibbonDropDownColorPicker CreateRibbonColorPicker(uint cid)
        {
            return new RibbonDropDownColorPicker(this.ribbon, cid);
        }

        internal RibbonSpinner CreateRibbonSpinner(uint cid)
        {
            return new RibbonSpinner(ribbon, cid);
        }

        private IUIImage ConvertToUIImage(Bitmap bmp)
        {
            // MakeTransparent changes the passed bitmap in place, so the caller's bitmap keeps the
            // transparency after this call.
            bmp.MakeTransparent(Color.Transparent);
            return ribbon.ConvertToUIImage(bmp);
        }
        #endregion

        #region メニュー

        private void OnBeginInvokeA(object sender, EventArgs e)
        {
            // BeginInvoke queues DeferredActionA on the message loop, so it runs after this ribbon
            // event handler has returned.
            this.BeginInvoke(new BoolActionEventHandler(DeferredActionA));
        }

        private void OnCloseToMenuClicked(object sender, EventArgs e)
        {
            var msg = LocalizedMessage.CreateMessage(1005, "業務アプリを閉じて、業務メニューを表示しますか?");
            // The second button, index 1, is "キャンセル", so choosing it leaves the current app open.
            if (Startup.ShowChoiceDialog(msg, null, Startup.ProductCaption, new string[] { "業務メニューへ(&Y)", "キャンセル(&C)" }) == 1)
                return;

            // The ribbon is reset and a new project started only after CloseProject agrees to
            // close the current one.
            if (!CloseProject())
                return;
            ApplyRibbonModes();
            StartProject();
            // When the session has a phone value, a "site:" command built from it is executed to
            // open that site after the restart.
            if (!String.IsNullOrEmpty(SiteContext.session.phone))
            {
                var openSiteCommand = AppRuntime.FromPath("site:" + SiteContext.session.phone);
                ExecuteCommand(openSiteCommand);
            }
        }

        void orbBack_Click(object sender, EventArgs e)
        {
            // The return to the menu is deferred until the orb click handler has finished.
            this.BeginInvoke(new MethodInvoker(ReturnToMenu));
        }

        void orbQuit_Click(object sender, EventArgs e)
        {
            Shutdown();
        }

        private void OnBeginInvokeB(object sender, EventArgs e)
        {
            this.BeginInvoke(new BoolActionEventHandler(DeferredActionB));
        }

        private void OnBeginInvokeC(object sender, EventArgs e)
        {
            this.BeginInvoke(new BoolActionEventHandler(DeferredActionC));
        }

        void orbNew_Click(object sender, EventArgs e)
        {
            NewProject();
        }

        void mcDataSource_Click(object sender, EventArgs e)
        {
            // Opens the RDB connection settings without an owner window and ignores the dialog's
            // result.
            var dialog = new DbSettingForm(Project, Context.ConnectionClass.InputType.RDB);
            dialog.ShowDialog();
        }

        void mcPreference_Click(object sender, EventArgs e)
        {
            var dialog = new PreferenceForm(Project, this);
            // OpenLastedFrame runs after the preferences dialog closes, whatever its result.
            dialog.ShowDialog(this);
            OpenLastedFrame();
        }

        void mbAbout_Click(object sender, EventArgs e)
        {
            var dialog = new ProductInfo();
            dialog.ShowDialog(this);
        }

        private void OnStatusNotified(object sender, RecentFilesMenu.ValueEventArgs<string> e)
        {
            // The handler body is queued onto the UI thread before any ribbon property is touched.
            BeginInvokeOnUi(() =>
            {
                if (e.Value == tip_DataSource.Name)
                {
                    // The caption falls back to CompositionContext.ViewName when there is no
                    // session, no frame, or a null title.
                    var name = currentSession?.Frame?.Title ?? CompositionContext.ViewName;
                    var names = Project.DataSourceList
                        .Where(z => z.Id != tip_DataSource.Name)
                        .Select(z => z.Name);
                    tip_DataSource_CaptionAdmin.Value = name;
                }
            });
        }

        void mcConnectionSetting_Click(object sender, EventArgs e)
        {
            PreferenceForm.ShowConnectionSettings();
        }

        void mbProductInfo_Click(object sender, EventArgs e)
        {
            var productInfo = new ProductInfo();
            productInfo.ShowDialog();
        }

        void mbHelp_Click(object sender, EventArgs e)
        {
            Startup.OpenManualPage("");
        }

        void mbContextHelp_Click(object sender, EventArgs e)
        {
            // The manual topic follows the first active tab group, checked in this order. When
            // none is active, the empty topic is opened.
            if (tabGroupGeneral.ContextAvailable == ContextAvailability.Active)
                Startup.OpenManualPage("tabFormDesign");
            else if (contextTabGroup.ContextAvailable == ContextAvailability.Active)
                Startup.OpenManualPage("tabGroupProperty");
            else if (tabGroupConnection.ContextAvailable == ContextAvailability.Active)
                Startup.OpenManualPage("tabConnect");
            else
                Startup.OpenManualPage("");
        }

        void mbCheckLicense_Click(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(CheckLicenseUpdate));
        }

        internal void CheckLicenseUpdate()
        {
            // The key is recorded before the dialog so that a changed license can be detected
            // afterwards.
            var oldLicenseKey = Startup.LicenseService.LicenseKey;
            var licenseForm = new LicenseForm();
            licenseForm.SetLicenseInfo(Startup.LicenseService);
            if (licenseForm.ShowDialog() == DialogResult.Cancel)
                return;
            // License, ribbon state and ribbon modes are reloaded only when the key actually
            // changed. The information message is shown only when the new status is Licensed.
            if (oldLicenseKey != Startup.LicenseService.LicenseKey)
            {
                if (Startup.LicenseService.Status == LicenseStatus.Licensed)
                    Startup.ShowInformation((LocalizedMessage)"ライセンスを取得しました。", "すべての機能を利用するには、" + Startup.ProductName + "を再起動してください。", "ライセンス認証");
                // InitLicense runs before the two ribbon updates so that they see the reloaded
                // license.
                InitLicense();
                UpdateRibbonState();
                ApplyRibbonModes();
            }
        }

        /// <summary>
        /// フォントサイズのコンボボックスを初期化します。
        /// </summary>
        void fmFontSize_InitializeComboData(object sender, EventArgs e)
        {
            // The four labels map in order to indices 0 to 3, which SyncFontSizeSelection relies
            // on. "中" is the default and matches SizeLevel2.Middle.
            PanelRibbonController.FillCollection(fontSizeCombo.ItemsSource, new string[] { "小", "中", "大", "特大" });
            fontSizeCombo.StringValue = "中";
        }

        void fmFontSize_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;
            ContextLayout.SizeLevel2 size;
            // Unknown text falls back to Middle. Example: "大" maps to Big, and
            // SyncFontSizeSelection then selects index 2.
            switch (fontSizeCombo.StringValue)
            {
                case "小":
                    size = ContextLayout.SizeLevel2.Small;
                    break;
                case "中":
                    size = ContextLayout.SizeLevel2.Middle;
                    break;
                case "大":
                    size = ContextLayout.SizeLevel2.Big;
                    break;
                case "特大":
                    size = ContextLayout.SizeLevel2.Huge;
                    break;
                default:
                    size = ContextLayout.SizeLevel2.Middle;
                    break;
            }
            var builder = context.GetCachedSource();
            builder.FontSize = size;
            // The combo is re-synced from the stored size before Formating lays the context out
            // again with that size.
            SyncFontSizeSelection();
            builder.Formating();
        }

        void fmLogVisible_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // Only the flag is toggled; nothing in this handler shows or hides the panel.
            sidePanelOpen = !sidePanelOpen;
        }

        void mcDetachPanel_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var frame = GetActiveView();
            if (frame == null)
                return;
            // Only the user filters are released before detaching. tsRecordResetFilter_Click
            // instead resets every filter.
            frame.Context.ReleaseUserFilters();
            frame.DetachComponent();
        }

        void mcNewDataSet_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            RedrawScreen();
        }

        private void RedrawScreen()
        {
            // The steps run in order: procedures are rebuilt, connections validated, the document
            // refreshed, and then the sheet data reloaded in the background if a session exists.
            Progress((string)LocalizedMessage.CreateSystemMessage(15, "画面を再表示しています..."), null);
            SetWating(true);
            MakeProcedures();
            Project.ValidateConnections();
            RefreshCurrentDoc();
            if (currentSession != null)
            {
                var worker = new ParameterizedThreadStart(ReloadSheetDataSafely);
                RunInBackground(worker);
            }
            // SetWating(false) runs right after the background work is queued, so that reload is
            // not counted in pendingTaskCount.
            SetWating(false);
            ProgressClear();
        }

        void fmShowStatusbar_Click(object sender, EventArgs e)
        {
            IsStatusBarVisible = !IsStatusBarVisible;
        }

        void fmShowRibbon_Click(object sender, EventArgs e)
        {
            IsRibbonExpanded = !IsRibbonExpanded;
        }

        void fmVisiblePanel_Click(object sender, EventArgs e)
        {
            // The toggle button is set from the panel's resulting visibility, so the two stay in
            // step.
            SetSidePaneVisible(!sideBarPanel.Visible);
            sidePaneToggle.BooleanValue = sideBarPanel.Visible;
        }

        void fmFontSelect_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var dlg = new FontDialog();
            // The dialog starts from the current project font. Nothing changes unless OK is
            // pressed.
            dlg.Font = projectFont;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                projectFont = dlg.Font;
                // Only the font name is saved to the project, while the full Font object is kept
                // in projectFont.
                Project.TextFontName = dlg.Font.Name;
                RefreshCurrentDoc();
            }
        }

        void fmDevelop_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // Both the design capability and the project's develop permission must hold, otherwise
            // the click does nothing.
            if (!IsDesignable)
                return;

            if (!Project.AllowDevelop)
                return;

            // The toggle's value is read after the click. The true branch restores the default
            // startup kind. The false branch must acquire the develop lock first.
            if (developModeToggle.BooleanValue)
            {
                StartupKind = developModeDefault;
            }
            else
            {
                if (!LockDevelopMode())
                {
                    // When the lock is not acquired, the toggle is set back to true and nothing
                    // else changes.
                    developModeToggle.BooleanValue = true;
                    return;
                }
                StartupKind = ContextKind.LocalDevelop;
                UnlockDataProtect();
                VisibleDavelopTab();
            }
            //ロック状態の表示反映
            UpdateRibbonState();
            // The ribbon is updated for the new mode, and the current frame is shown again so it
            // reflects that mode.
            ApplyRibbonModes();
            if (currentSession != null)
                ShowFrame(currentSession.Frame);
        }

        void fmsCheckVersion_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            CheckVersion();
        }

        private void SyncFontSizeSelection()
        {
            if (Project.SelectedContext == null)
                return;
            // Indices follow the order of the list built in fmFontSize_InitializeComboData. Any
            // other size leaves the selection unchanged.
            switch (Project.SelectedContext.GetCachedSource().FontSize)
            {
                case ContextLayout.SizeLevel2.Small:
                    fontSizeCombo.SelectedItem = 0u;
                    break;
                case ContextLayout.SizeLevel2.Middle:
                    fontSizeCombo.SelectedItem = 1u;
                    break;
                case ContextLayout.SizeLevel2.Big:
                    fontSizeCombo.SelectedItem = 2u;
                    break;
                case ContextLayout.SizeLevel2.Huge:
                    fontSizeCombo.SelectedItem = 3u;
                    break;
            }
        }

        void fmsVersion_Click(object sender, EventArgs e)
        {
            UpdateManager.RunUpdateCheck();
        }

        void fmsDevelopUpdate_Click(object sender, EventArgs e)
        {
            // The argument true is passed to the add-in update check.
            new UpdateManager().CheckAddinUpdates(true);
        }

        void mcAddinManager_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            var dialog = new AddinManagerForm(this);
            dialog.ShowDialog();
        }

        void mcEditContext_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // The context is captured now and edited later through BeginInvoke, so a selection
            // change in between does not alter the target.
            var context = Project.SelectedContext;
            if (context == null)
                return;
            BeginInvoke((MethodInvoker)(() => EditContext(context)));
        }

        void mcUserGroup_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // The using blocks dispose these modal dialogs, because ShowDialog does not dispose a
            // form when it closes.
            using (var dialog = new UserGroupForm(Project))
            {
                dialog.ShowDialog(this);
            }
        }

        void mcSearchVolume_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            using (var dialog = new ResourceForm(Project))
            {
                dialog.ShowDialog(this);
            }
        }

        private void RunAppTests(object sender, ExecuteEventArgs e)
        {
            // Test commands are gathered into a list sorted by Id, so they run in Id order; for
            // example "T2" and "T1" run as T1 then T2. Two commands with the same Id make Add
            // throw.
            var testIds = new SortedList<string, UserCommand>();

            foreach (var cmd in Project.userCommands)
            {
                if (cmd.Trigger == UserCommand.TriggerType.Test)
                    testIds.Add(cmd.Id, cmd);
            }
            // Without any test commands, only a warning is shown and the busy state is never
            // entered.
            if (testIds.Count == 0)
            {
                Startup.ShowWarning((LocalizedMessage)"テストコマンドを定義してください。", "アプリテスト");
                return;
            }

            var notificationService = GetService<IProgressNotifier>();
            // SetWating(true) and SetWating(false) bracket all the runs on the notifier service.
            notificationService.SetWating(true);
            var result = new Dictionary<UserCommand, bool>();
            foreach (var pair in testIds)
            {
                var command = pair.Value;

                notificationService.SetProgressMessage("[テスト開始]" + command.Id);
                try
                {
                    // The result of each command is recorded. An exception counts as a failure and
                    // is reported right away with its details.
                    result[command] = userCommandService.ExecuteCommand(command);
                }
                catch (Exception ex)
                {
                    result[command] = false;
                    notificationService.SetErrorMessage("[テスト失敗]" + command.Id, ex);
                }
            }
            // A second pass reports every command in the same Id order, so the summary follows the
            // start messages.
            foreach (var pair in testIds)
            {
                var command = pair.Value;

                if (result[command])
                {
                    notificationService.SetLogMessage("[テスト成功]" + command.Id);
                }
                else
                {
                    notificationService.SetErrorMessage("[テスト失敗]" + command.Id);
                }
            }

            notificationService.SetWating(false);
        }

        void mtt_Click(object sender, EventArgs e)
        {
            // The panel is shown after the ribbon click handler has returned.
            BeginInvoke((MethodInvoker)(() => ShowPropertyPanel()));
        }

        internal EnumerationDialog ShowPropertyPanel()
        {
            // A single EnumerationDialog is reused. It is recreated only when it was never made or
            // has been disposed, for example after the user closed it.
            if (sheetPanelController == null || sheetPanelController.IsDisposed)
                sheetPanelController = new EnumerationDialog(Project);
            // An already visible dialog is brought to the front; otherwise it is shown modeless
            // with this form as its owner.
            if (sheetPanelController.Visible)
                sheetPanelController.Activate();
            else
                sheetPanelController.Show(this);
            Context.Property property = ribbonController.SelectedProperty;
            // When the ribbon has a property with an enumeration selected, that enumeration is
            // preselected in the dialog.
            if (property != null && property.Enumeration != null)
                sheetPanelController.SelectEnumeration(property.Enumeration);
            return sheetPanelController;
        }

        void mvSmallest_Click(object sender, EventArgs e)
        {
            // The view-size handlers differ only in the ActionKind they pass to SetViewSize.
            SetViewSize(ActionKind.Smallest);
        }

        void mvSmall_Click(object sender, EventArgs e)
        {
            SetViewSize(ActionKind.Small);
        }

        void mvNormal_Click(object sender, EventArgs e)
        {
            SetViewSize(ActionKind.Normal);
        }

        void mvLayout_Click(object sender, EventArgs e)
        {
            // The layout and style designers open after the click handler returns.
            BeginInvoke(new MethodInvoker(OpenLayoutDesigner));
        }

        void mvStyle_Click(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(OpenStyleDesigner));
        }

        void mvLarge_Click(object sender, EventArgs e)
        {
            SetViewSize(ActionKind.Large);
        }

        void mvLargest_Click(object sender, EventArgs e)
        {
            SetViewSize(ActionKind.Largest);
        }

        void mvFit_Click(object sender, EventArgs e)
        {
            SetViewSize(ActionKind.Fit);
        }

        private void SetViewSize(ActionKind kind)
        {
            // Without an active view, no size is applied.
            var frame = GetActiveView();
            if (frame == null)
                return;
            frame.ApplyViewSize(kind);
        }

        void mcAddChildren_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            // With nothing selected, the user is first offered to create a column through
            // NewResourceColumn. Declining aborts the handler, and if creation still leaves no
            // selection, a warning is shown.
            if (context == null)
            {
                if (!NewResourceColumn())
                    return;
                context = Project.SelectedContext;
                if (context == null)
                {
                    Startup.ShowWarning((LocalizedMessage)"親となるパネルを事前に作成する必要があります。", this);
                    return;
                }
            }
            // The frame is shown again only when the wizard ends with OK.
            var dialog = new WzChildrenForm(context);
            if (dialog.ShowDialog() == DialogResult.OK)
                ShowFrame(context.Frame);
        }

        void mcAddAssist_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
            {
                Startup.ShowWarning((LocalizedMessage)"補助入力の対象となるパネルを事前に作成する必要があります。", this);
                return;
            }
            // Assist input needs a Panel context plus at least one other context that is not
            // Connect. Example: a selected panel and a single Connect context give count 0, so the
            // warning is shown.
            if (context.ContextType != Context.UseType.Panel)
            {
                Startup.ShowWarning((LocalizedMessage)"パネル用コンテキストを選択してください。", this);
                return;
            }
            var count = 0;
            foreach (Context other in context.Project.ContextClassList)
            {
                if (other != context && other.ContextType != Context.UseType.Connect)
                    count++;
            }
            if (count == 0)
            {
                Startup.ShowWarning((LocalizedMessage)"補助入力する入力候補を持つ、もう一つのコンテキストが必要です。", this);
                return;
            }
            var dialog = new AssistWizardForm(context);
            if (dialog.ShowDialog() == DialogResult.OK)
                ShowFrame(context.Frame);
        }

        void mcAddSearch_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
            {
                Startup.ShowWarning((LocalizedMessage)"検索の対象となるパネルを事前に作成する必要があります。", this);
                return;
            }
            // Only a selected context is required here; unlike the assist wizard, its type is not
            // checked.
            var dialog = new SearchWizardForm(context);
            if (dialog.ShowDialog() == DialogResult.OK)
                ShowFrame(context.Frame);
        }

        void mcAddSpecEntity_Click(object sender, EventArgs e)
        {
            var dialog = new SpecEntityForm(Project, this);
            // On OK, ShowFrame is called with null.
            if (dialog.ShowDialog() == DialogResult.OK)
                ShowFrame(null);
        }

        void mcTools_Click(object sender, EventArgs e)
        {
            var dialog = new PreferenceForm(Project, this);
            dialog.ShowDialog(this);
            // The dialog is disposed explicitly, since ShowDialog does not dispose it.
            dialog.Dispose();
            StartTimerHideCoodination();
        }

        void orbContextOptions_Click(object sender, EventArgs e)
        {
            OpenContextOptions();
        }

        private void OpenContextOptions()
        {
            var document = GetActiveView();
            // The options dialog is blocked only when an active view exists and refuses filter
            // editing; with no active view it opens.
            if (document != null && !document.IsFilterEditAvailabel())
                return;
            var dialog = new WriteContextDialog(Project);
            dialog.ShowDialog(this);
            dialog.Dispose();
        }

        private void OnCollectGarbage(object sender, EventArgs e)
        {
            // The memory cleanup runs before the forced collection, so anything it releases can be
            // collected in the same pass.
            CleanRamStrategy();
            GC.Collect();
        }
        #endregion

        #region DataSet(DB)
        private void OpenRdbConnection(object sender, EventArgs e)
        {
            // The two connection openers differ only in InputType. OnDataSourceRetry picks between
            // them by the failing source's type.
            var dialog = new DbSettingForm(Project, Context.ConnectionClass.InputType.RDB);
            dialog.ShowDialog(this);
        }

        private void OpenAwkvsConnection(object sender, EventArgs e)
        {
            var dialog = new DbSettingForm(Project, Context.ConnectionClass.InputType.Awkvs);
            dialog.ShowDialog(this);
        }

        void tss_DataSourceReload_Click(object sender, EventArgs e)
        {
            var frame = GetActiveView();
            if (frame == null)
                return;
            // Data is read for the active view's context, then the procedures are rebuilt. The
            // update handler below does the same after writing.
            dataManager.ReadData(frame.Context);
            MakeProcedures();
        }

        void tss_DataSourceUpdate_Click(object sender, EventArgs e)
        {
            var frame = GetActiveView();
            if (frame == null)
                return;
            dataManager.WriteData(frame.Context);
            MakeProcedures();
        }

        #endregion

        #region ファイル

        private void OpenXmlFile(object sender, EventArgs e)
        {
            try
            {
                // The project is closed first. Refusal or any exception aborts silently, before
                // the file dialog is shown.
                if (!CloseProject())
                    return;
            }
            catch
            {
                return;
            }
            var openDlg = new OpenFileDialog();
            // The dialog starts at the current project's XML path and folder. RestoreDirectory
            // restores the working directory when the dialog closes.
            openDlg.FileName = Project.XmlPath;
            openDlg.InitialDirectory = Path.GetDirectoryName(Project.XmlPath);
            openDlg.Filter = "XMLファイル(.xml)|*.xml|すべてのファイル|*.*";
            openDlg.RestoreDirectory = true;

            if (openDlg.ShowDialog() == DialogResult.OK)
            {
                var source = openDlg.FileName;
                ImportXmlFile(source);
            }
        }

        void orbWorkspaceSave_Click(object sender, EventArgs e)
        {
            ExportXmlFile();
        }

        private void ExportToExcel(object sender, EventArgs e)
        {
            var frame = currentSession?.Frame;
            if (frame == null)
                return;
            // The export receives this TaskWorld counter, created from the current frame.
            var counter = new TaskWorld(frame);
            try
            {
                var book = new ExcelBookService(Project);
                book.ExportFrame(frame, null, null, counter, null);
            }
            catch (COMException exception)
            {
                loggingService.Alart("CTX-19X", "Excel出力に失敗しました。", "Excel", frame, exception);
            }
            catch (Exception exception)
            {
                loggingService.Fail("CTX-08X", "Excelエクスポートに失敗しました。\nExcelを完全に終了するかPCを再起動して下さい。", frame, exception);
            }
            // The hide timer is started after both success and failure.
            StartTimerHideCoodination();
        }

        void tmSearchExcel_Click(object sender, EventArgs e)
        {
            ImportExcelFile();
        }

        internal void ImportExcelFile()
        {
            var excel = new ExcelBookService(Project);
            var openDlg = new OpenFileDialog();
            openDlg.Filter = "Excelブック|*.xlsx;*.xls;*.xlsm|すべてのファイル|*.*";
            openDlg.RestoreDirectory = true;
            openDlg.InitialDirectory = Project.GetExcelFolder();
            if (openDlg.ShowDialog() == DialogResult.OK)
            {
                var source = openDlg.FileName;
                var name = Path.GetFileNameWithoutExtension(source);
                // The import may return no frame. Only a returned frame is saved and shown.
                var frame = excel.ImportFrameFromFile(Project, source);
                if (frame != null)
                {
                    frame.SaveAccessFrame();
                    ShowFrame(frame);
                }
            }
        }

        void fmRawFolderOpen_Click(object sender, EventArgs e)
        {
            // A folder path given to Process.Start opens in the shell's file browser. A linked
            // file opens its own location; otherwise the files directory is ensured and opened.
            if (currentTask is ContextLinkFile)
                Process.Start(currentTask.Location);
            else
                Process.Start(ContextFile.EnsureFilesDirectory());
        }

        void orbSaveAs_Click(object sender, EventArgs e)
        {
            var document = GetActiveView();
            if (document == null)
                return;

            // Save As needs an active view and acts on its context.
            OpenSaveAsExcelFileDialog(document.Context, null);
        }
        #endregion

        #region テーブル

        private void OnFilterGalleryLoaded(object sender, EventArgs e)
        {
            var cE = this.exportXmlGallery.Categories;
            cE.Clear();
            // Category IDs 1 and 2 are the ones OnPersistenceGalleryLoaded assigns to each
            // persistence button.
            cE.Add(new GalleryItemPropertySet() { Label = "データソース", CategoryID = 1 });
            cE.Add(new GalleryItemPropertySet() { Label = "ファイル", CategoryID = 2 });
        }

        private void OnPersistenceGalleryLoaded(object sender, EventArgs e)
        {
            var cE = this.exportXmlGallery.ItemsSource;
            // Nothing is added while the gallery's item source is still null.
            if (cE == null)
                return;
            uint cid = 1;
            foreach (DataPersistence p in dataManager.GetAllPersistences())
            {
                // Command IDs start at 0x2008 + 1 and rise by one per persistence. Example: three
                // persistences get 0x2009, 0x200A and 0x200B.
                var button = new RibbonButton(ribbon, 0x2008 + cid);
                button.Label = p.DisplayName + "から";
                button.TooltipTitle = p.DisplayName + "から";
                // The persistence is stored in Tag so OnPersistenceButtonExecuted can read it
                // back. The buttons are kept in commandButtonList so their handlers stay
                // reachable.
                button.Tag = p;
                button.ExecuteEvent += new EventHandler<ExecuteEventArgs>(OnPersistenceButtonExecuted);
                cid++;
                commandButtonList.Add(button);
                uint category;
                // File-system persistences go under the "ファイル" category (2); all others go under
                // "データソース" (1).
                if (p.IsFileSystem)
                    category = 2;
                else
                    category = 1;
                cE.Add(new GalleryCommandPropertySet()
                {
                    CommandID = button.CommandID,
                    CommandType = CommandType.Action,
                    CategoryID = category,
                });
            }
        }

        private void OnPersistenceButtonExecuted(object sender, ExecuteEventArgs e)
        {
            var button = sender as RibbonButton;
            // Tag holds the DataPersistence assigned in OnPersistenceGalleryLoaded.
            NewResourceColumn((DataPersistence)button.Tag);
        }


        /// <summary>
        /// カラムインポート処理の起動
        /// </summary>
        void mcConvert_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            // The overload without arguments starts the column import without a preselected
            // persistence.
            NewResourceColumn();
        }

        private void OnPanelCommandA(object sender, EventArgs e)
        {
            // The four panel commands capture the active view now and run their action after the
            // click handler returns.
            var currentPanel = GetActiveView();
            if (currentPanel == null)
                return;
            BeginInvoke((MethodInvoker)(() => ShowContextPage(currentPanel.Context, null)));
        }

        private void OnPanelCommandB(object sender, EventArgs e)
        {
            var currentPanel = GetActiveView();
            if (currentPanel == null)
                return;
            BeginInvoke((MethodInvoker)(() => CurrentCellEditFormOpen(currentPanel)));
        }

        private void OnPanelCommandC(object sender, EventArgs e)
        {
            var currentPanel = GetActiveView();
            if (currentPanel == null)
                return;
            BeginInvoke((MethodInvoker)(() => ribbonController.OnAddLabelExecute(currentPanel, EventArgs.Empty)));
        }

        private void OnPanelCommandD(object sender, EventArgs e)
        {
            var currentPanel = GetActiveView();
            if (currentPanel == null)
                return;
            BeginInvoke((MethodInvoker)(() => ribbonController.OnAddLinkedExecute(currentPanel, EventArgs.Empty)));
        }
        #endregion

        #region レコード

        void tsRecordUp_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;
            // Moving up needs a selected record, which is passed to MoveRecord. Moving down works
            // from the builder alone.
            var record = context.SelectedRecord;
            if (record == null)
                return;
            var builder = context.GetCachedSource();
            if (builder == null)
                return;
            builder.MoveRecord(record);
            // The ribbon state is refreshed after each record operation.
            UpdateRibbonState();
        }

        void tsRecordDown_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;
            var builder = context.GetCachedSource();
            if (builder == null)
                return;
            builder.MoveNextRecord();
            UpdateRibbonState();
        }

        void tmAddIdColumn_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;
            var builder = context.GetCachedSource();
            if (builder == null)
                return;
            builder.AddIdColumn();
            UpdateRibbonState();
        }

        /// <summary>
        /// 一括修正ウィンドウを開きます。
        /// </summary>
        void tmUpdateData_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            // Bulk update is allowed only when the context permits inserts.
            if (context == null || !context.AllowInsert)
                return;

            // A null TableView means the context is not shown as a table, so a different warning
            // is shown.
            var builder = context.GetCachedSource().TableView;
            if (builder != null)
            {
                // A current field must be selected. Its column property is what gets bulk updated.
                if (builder.HasCurrentField)
                {
                    contextLogicService.BulkUpdateProperty((builder.CurrentFieldData as PropertyField).ColumnProperty);
                    return;
                }
                Startup.ShowWarning((LocalizedMessage)"一括修正する項目を選択してください。", this);
                return;
            }
            Startup.ShowWarning((LocalizedMessage)"表形式で項目を選択した場合のみ一括修正できます。", this);
        }

        void tsLineDelete_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;

            // All rows shown in the context are deleted only after the user confirms with the
            // context's display name in the question.
            if (!Startup.AskYesNo(LocalizedMessage.CreateMessage(1204, "「{0}」に表示されている行をすべて削除しますか?", context.DisplayName), this.Text, "削除"))
                return;

            contextLogicService.DeleteAllRecords(context);
            UpdateRibbonState();
        }

        void fmDocFind_Click(object sender, EventArgs e)
        {
            // The next and store buttons are disabled before the search or replace starts.
            SwitchorFindMenu();
            _incrementalSearch.StartTextSearch();
        }

        void fmDocReplace_Click(object sender, EventArgs e)
        {
            SwitchorFindMenu();
            _incrementalSearch.StartTextReplace();
        }


        void SwitchorFindMenu()
        {
            this.searchNextButton.Enabled = false;
            this.storeValueButton.Enabled = false;
        }


        void tsRecordUncheckAll_Click(object sender, EventArgs e)
        {
            var context = Project.SelectedContext;
            if (context == null)
                return;
            // The builder's TextFilter is called with true.
            context.GetCachedSource().TextFilter(true);
        }

        void tsRecordResetFilter_Click(object sender, EventArgs e)
        {
            var frame = GetActiveView();
            if (frame == null)
                return;
            // All filters are reset and then the component is detached. mcDetachPanel_ExecuteEvent
            // releases only the user filters.
            frame.Context.ResetFilters();
            frame.DetachComponent();
        }
        #endregion

        #region コンクルージョン

        void tmAddAggregate_Click(object sender, EventArgs e)
        {
            // The studios and the cross frame open after the click handler has returned.
            BeginInvoke(new MethodInvoker(CreateCrossFrame));
        }

        void tmAppendSummury_Click(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(OpenConcludeStudio));
        }

        void tmAppendAnalysis_Click(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(OpenAnalysisStudio));
        }

        void tmAppendReport_ExecuteEvent(object sender, ExecuteEventArgs e)
        {
            BeginInvoke(new MethodInvoker(OpenReportStudio));
        }

        void tm_ReloadAllTemplate_Click(object sender, EventArgs e)
        {
            var panel = GetActiveView();
            if (panel == null)
                return;
            // The layout is rebuilt before the views are refreshed; false is passed to
            // RefreshViews.
            panel.RebuildLayout();
            panel.RefreshViews(false);
        }

        #endregion
    }
}
