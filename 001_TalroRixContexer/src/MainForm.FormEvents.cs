/*
 * Partial MainForm members that build the sheet tab strip and the hidden-sheet menu from the
 * project's frames, handle context-menu, key, timer, resize and close events, save the sidebar and
 * log bar sizes to settings, re-lay out the open sheet's panels, set command button emphasis, and
 * place the diagram canvas. Sheet-level menu handlers find their target through
 * GetContextMenuFrame, and after changing the project they call ResetSheets or RebuildLayout to
 * redraw. Many paths return early while currentSession is null, which is the case when no business
 * app is open. Closing the form unsubscribes its system event handlers and stops every timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region 画面の初期化

        /// <summary>
        /// シートのタブを並べるサイドバーを作ります。
        /// </summary>
        private void InitializeSidebar()
        {
            // The strip starts docked at the bottom; CmSwitchAlignMenuItem_Click moves it between
            // Bottom and Left.
            sidebarPanel = new TabStrip();
            sidebarPanel.Dock = DockStyle.Bottom;
            sidebarPanel.ContextMenuStrip = contextMenu;
            // InitializeMenus uses each frame's title as the tab key, so the key passed to
            // OnSheetTabSelected is a frame title.
            sidebarPanel.TabSelected += new TabStrip.TabSelectedHandler(OnSheetTabSelected);
        }

        private void OnSheetTabSelected(string key)
        {
            // The tab key is resolved back to a frame by its title, then that frame is shown.
            ShowWindow(project.FindFrameByTitle(key), true);
        }

        /// <summary>
        /// ボタンバーとナビゲーションバーの配置を決めます。
        /// </summary>
        private void InitializePanels()
        {
            logPanel.Dock = DockStyle.Top;
            sideInfoPanel.Dock = DockStyle.Top;
            // The side info panel starts hidden and is only shown when something explicitly makes
            // it visible.
            sideInfoPanel.Visible = false;
        }

        /// <summary>
        /// シートのタブを業務アプリのシートから作り直します。
        /// </summary>
        private void InitializeMenus()
        {
            // Returns quietly if InitializeSidebar has not created the tab strip yet.
            if (sidebarPanel == null)
                return;
            // All tabs are cleared first so that calling this again does not add duplicates.
            sidebarPanel.ClearTabs();
            Frame selected = project.SelectedFrame;
            foreach (Frame frame in project.GetRankedFrames())
            {
                // Tabs follow the project's ranked order. Only the frame that equals SelectedFrame
                // is added as the selected tab.
                sidebarPanel.AddTab(frame.Title, frame.Title, frame == selected);
            }
            // Layout is recalculated once, after every tab has been added.
            sidebarPanel.RelayoutTabs();
        }

        private static void AddControls(Control.ControlCollection collection, Control[] controls)
        {
            collection.AddRange(controls);
        }

        /// <summary>
        /// プロファイルの場所が変わったら、その場所を設定に保存します。
        /// </summary>
        private void ProfilePath_Changed(object sender, EventArgs e)
        {
            string path = profileService.ProfilePath;
            // A null or empty path is not saved, so the previously stored ProfilePath is kept.
            if (!string.IsNullOrEmpty(path))
                SettingManager.SetValue("ProfilePath", path);
        }

        /// <summary>
        /// 起動処理の終わり。業務アプリを開いていなければスタート画面を表示します。
        /// </summary>
        private void ProductionCompleted()
        {
            isLoaded = true;
            isStartupComplete = true;
            if (currentSession == null)
                ShowStartupPanel();
            // The sync timer starts whether or not a business app is open.
            StartSyncTimer();
        }

        /// <summary>
        /// 非表示のシートを「非表示パネル」メニューへ並べます。
        /// </summary>
        private void SetHelpNodes()
        {
            // Rebuilt from scratch each time the context menu opens, so the list matches the
            // current IsActive flags.
            helpMenuItem.DropDownItems.Clear();
            foreach (Frame frame in project.FrameList)
            {
                // Only inactive (hidden) frames are listed.
                if (frame.IsActive)
                    continue;
                ToolStripMenuItem item = new ToolStripMenuItem(frame.Title);
                item.Tag = frame;
                // The click handler reads the frame back from the clicked item's Tag and shows it.
                item.Click += (sender, e) => ShowWindow((Frame)((ToolStripItem)sender).Tag, true);
                helpMenuItem.DropDownItems.Add(item);
            }
            // The menu is disabled when no frame is hidden.
            helpMenuItem.Enabled = helpMenuItem.DropDownItems.Count > 0;
        }

        private void ApplyPreferences()
        {
            InitProjectFont();
            RefreshAll();
        }

        #endregion

        #region イベント

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // 失敗したデータ同期を再試行し、時計を更新する
            dataManager.RetryFailedSyncs();
            RefreshTitle();
        }

        /// <summary>
        /// 同期タイマーを最初から数え直します。
        /// </summary>
        private void AccessRefreshTimer()
        {
            // Stop followed by Start restarts the interval from zero. Calling Start alone on a
            // running WinForms timer would not reset it.
            refreshTimer.Stop();
            refreshTimer.Start();
        }

        private Frame GetContextMenuFrame()
        {
            TabItem tab = sidebarPanel.SelectedTab;
            // With no tab selected, the project's selected frame is used. The result can be null,
            // and callers check for that.
            return tab == null ? project.SelectedFrame : project.FindFrameByTitle(tab.Key);
        }

        private void CmSideMenuStripOpening(object sender, CancelEventArgs e)
        {
            bool hasFrame = GetContextMenuFrame() != null;
            // These three items need both a target sheet and Designable. fileMenuItem only needs a
            // target sheet.
            contextMenuItem.Enabled = hasFrame && Designable;
            editMenuItem.Enabled = hasFrame && Designable;
            exitMenuItem.Enabled = hasFrame && Designable;
            fileMenuItem.Enabled = hasFrame;
            SetHelpNodes();
        }

        private void CmSwitchAlignMenuItem_Click(object sender, EventArgs e)
        {
            // Bottom becomes Left. Any other dock, including Left, becomes Bottom.
            DockStyle side = sidebarPanel.Dock == DockStyle.Bottom ? DockStyle.Left : DockStyle.Bottom;
            // The dock is stored in the project as its enum name, for example "Left".
            project.ExtraSetting = side.ToString();
            SetSidebarDock(side);
        }

        private void CmShowSheetDeclearMenuItem_Click(object sender, EventArgs e)
        {
            ShowSheetSettingsPanel();
        }

        private void CmRemoveSheet_MenuItem_Click(object sender, EventArgs e)
        {
            Frame frame = GetContextMenuFrame();
            // Stops if there is no target sheet or the user declines the delete confirmation.
            if (frame == null || !SheetDesignForm.ConfirmDeleteFrame(frame))
                return;
            // The frame's editor is closed before the frame is removed from the project. The tabs
            // are then rebuilt and no sheet is shown.
            CloseFrameEditor(frame);
            project.RemoveFrame(frame, null);
            ResetSheets();
            ShowWindow(null, false);
        }

        private void CmHiddenSheetMenuItem_Click(object sender, EventArgs e)
        {
            Frame frame = GetContextMenuFrame();
            if (frame == null)
                return;
            // Toggles whether the sheet is hidden. MarkDirty records the project as modified, and
            // ResetSheets refreshes the tabs.
            frame.IsActive = !frame.IsActive;
            project.MarkDirty();
            ResetSheets();
        }

        private void CmShowGuideMenuItem_Click(object sender, EventArgs e)
        {
            Startup.OpenManualPage("sheet");
        }

        private void Cm_RefreshSheetMenuItem_Click(object sender, EventArgs e)
        {
            if (currentSession == null)
                return;
            ReloadSheetData();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // These are static events, so the form stays subscribed until it removes delegates
            // made from the same methods.
            NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(OnPowerModeChanged);
            refreshTimer.Stop();
            userCommandService.StopAllTimers();
        }

        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            // Size is recorded only in the Normal state, so maximized or minimized dimensions are
            // never stored.
            if (WindowState == FormWindowState.Normal)
                previousSize = Size;
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Minimizing leaves previousWindowState unchanged. On restore, the new state is
            // compared with the state before minimizing: Maximized→Minimized→Maximized gives
            // isRestoring false, while Normal→Maximized gives true.
            if (WindowState == FormWindowState.Minimized)
                return;
            // 最小化から戻ったときは以前の状態を引き継ぐ
            isRestoring = previousWindowState != WindowState;
            previousWindowState = WindowState;
            if (WindowState == FormWindowState.Normal)
                previousSize = Size;
        }

        /// <summary>
        /// Alt+←/→ でシートの履歴を移動し、F5 でシートを読み直します。
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set only for the keys acted on. F5 is ignored when no business app is
            // open.
            if (e.Alt && e.KeyCode == Keys.Left)
            {
                sheetHistoryService.GoBack();
                e.Handled = true;
            }
            else if (e.Alt && e.KeyCode == Keys.Right)
            {
                sheetHistoryService.GoForward();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F5 && currentSession != null)
            {
                ReloadSheetData();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Esc で実行中のコマンドを中止します。
        /// </summary>
        private void MainForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Only acts while the stop label is visible. It sets the service's cancelRequested
            // flag rather than stopping the command directly.
            if (e.KeyCode == Keys.Escape && commandStopLabel.Visible)
            {
                userCommandService.cancelRequested = true;
                e.Handled = true;
            }
        }

        #endregion

        #region 終了前の処理

        /// <summary>
        /// 編集中の入力を確定します。
        /// </summary>
        private bool CollapseCancelableMoving()
        {
            // Always returns true: with no session there is nothing to commit, and otherwise every
            // panel's current edit is ended.
            if (currentSession == null)
                return true;
            foreach (AddinView view in currentSession.Panels)
            {
                view.EndCurrentEdit();
            }
            return true;
        }

        /// <summary>
        /// サイドバー・ログバーの状態を設定へ保存します。
        /// </summary>
        private void SaveContextMenuState()
        {
            // Sizes are divided by scaleFactor so unscaled values are stored, and a zero factor is
            // treated as 1. Example: a width of 150 at factor 1.5 is stored as 100.
            SettingManager.SetValue("SidebarWidth", (int)(sideBarPanel.Width / (scaleFactor == 0 ? 1 : scaleFactor)));
            SettingManager.SetValue("SidebarVisible", sideBarPanel.Visible);
            SettingManager.SetValue("LogbarHeight", (int)(logbarPanel.Height / (scaleFactor == 0 ? 1 : scaleFactor)));
            SettingManager.SetValue("LogbarVisible", logbarPanel.Visible);
        }

        /// <summary>
        /// サイドバー・ログバーの配置を既定に戻します。
        /// </summary>
        internal void ResetLayout()
        {
            sideBarPanel.Width = ScaleValue(100);
            logbarPanel.Height = ScaleValue(100);
            SetSidePaneVisible(false);
            // Setting this to false hides the log bar and its splitter, and clears the log bar
            // toggle.
            sidePanelOpen = false;
            SetSidebarDock(DockStyle.Bottom);
        }

        #endregion

        #region シートの設定

        private void ShowSheetSettingsPanel()
        {
            // The dialog is disposed when it closes, and the layout is rebuilt whatever the
            // dialog's result.
            using (SheetDesignForm form = new SheetDesignForm(project))
            {
                form.ShowDialog(this);
            }
            RebuildLayout();
        }

        private void DisplaySidePaneView()
        {
            SetSidePaneVisible(!sideBarPanel.Visible);
        }

        #endregion

        #region 表とボタン

        /// <summary>
        /// 表示中のシートのパネルを並べ直します。
        /// </summary>
        internal void RearrangeTableView()
        {
            if (currentSession == null)
                return;
            foreach (AddinView view in currentSession.Panels)
            {
                // Each panel is rebuilt first, then the session is laid out once, then the button
                // bar is rebuilt for the current session.
                view.RebuildLayout();
            }
            currentSession.PerformLayout();
            logPanel.RebuildButtons(project, currentSession);
        }

        /// <summary>
        /// 表示中のシートのパネルの項目(列)を表示し直します。
        /// </summary>
        internal void RearrangeTableViewField()
        {
            if (currentSession == null)
                return;
            foreach (AddinView view in currentSession.Panels)
            {
                view.RefreshViews(true);
            }
        }

        /// <summary>
        /// レイアウト設計用のリボンタブを表示します。
        /// </summary>
        internal void ShowColumns()
        {
            contextTabGroup.ContextAvailable = RibbonLib.Interop.ContextAvailability.Active;
        }

        /// <summary>
        /// レイアウト設計用のリボンタブを隠します。
        /// </summary>
        internal void HideColumns()
        {
            contextTabGroup.ContextAvailable = RibbonLib.Interop.ContextAvailability.NotAvailable;
        }

        /// <summary>
        /// 選択したレイアウト項目に合わせてリボンの設定項目を切り替えます(null は選択なし)。
        /// </summary>
        internal void ApplyFilter(ContextLayout.LayoutItem item)
        {
            ribbonController.RefreshElementState(item);
        }

        /// <summary>
        /// コマンドボタンの強調表示条件を評価し、条件に合えばボタンを使用不可または太字にします。
        /// </summary>
        internal void CheckAccessibleRole(UserCommand command, Button button, ExpressionEvaluator evaluator)
        {
            bool enabled = true;
            bool bold = false;
            foreach (ButtonEmphasizeConstraint constraint in command.BelongsContext.ButtonEmphasizeConstraints)
            {
                // Only constraints that target this command and whose condition matches the
                // evaluator are applied.
                if (constraint.UserCommand != command || !constraint.Condition.Matches(evaluator))
                    continue;
                // A Disabled constraint does not also apply its own bold setting, but another
                // matching constraint can still make the button bold. A button can therefore end
                // up both disabled and bold.
                if (constraint.Disabled)
                    enabled = false;
                else if (constraint.IsBold)
                    bold = true;
            }
            button.Enabled = enabled;
            // A new Font is made from the current one on each call, so the style resets to Regular
            // when no bold constraint matches.
            button.Font = new Font(button.Font, bold ? FontStyle.Bold : FontStyle.Regular);
        }

        #endregion

        #region ダイアグラム

        /// <summary>
        /// 選択中のダイアグラムのパネルの図を用意します。
        /// </summary>
        private CanvasChart InitializeActiveChartSheet()
        {
            Context context = project.SelectedContext;
            if (context == null)
                return null;
            // The cached chart is reused unless it is missing, disposed, or built for a different
            // context. Tag is compared by reference.
            if (canvasChart == null || canvasChart.IsDisposed || canvasChart.Tag != context)
            {
                canvasChart = new CanvasChart(context);
                canvasChart.Tag = context;
                canvasChart.Dock = DockStyle.Fill;
            }
            return canvasChart;
        }

        /// <summary>
        /// 図をパネルの画面へ置いて、倍率を表示します。
        /// </summary>
        private void ActionCanvasChart(CanvasChart chart)
        {
            AddinView view = ((Context)chart.Tag).GetCachedSource();
            // The chart is added to the panel only when that panel exists and is not already the
            // chart's parent. Zoom-to-fit runs in every case.
            if (view != null && chart.Parent != view)
            {
                view.Controls.Add(chart);
                chart.BringToFront();
            }
            ZoomChartToFit();
        }

        private CanvasChart GetCanvasChartPanel()
        {
            // Returns null rather than a disposed chart.
            if (canvasChart == null || canvasChart.IsDisposed)
                return null;
            return canvasChart;
        }

        /// <summary>
        /// 図の表示倍率をリボンとステータスバーへ表示します。
        /// </summary>
        private void SetVectixCanvasZoomInputBox(float zoomFactor)
        {
            // The zoom check box is on whenever the factor is not 1. Example: 1.5 sets it on and
            // shows "表示倍率 150%". The {0:0} format rounds to a whole percent.
            zoomCheckBox.BooleanValue = zoomFactor != 1f;
            SetStatusText(string.Format("表示倍率 {0:0}%", zoomFactor * 100));
        }

        #endregion
    }
}
