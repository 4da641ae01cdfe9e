/*
 * Runs the main window's side pane, ribbon gallery, status-bar and menu handlers, and a background
 * work queue for a partial form class. ResetSidePanel, SetSidePaneVisible and ReorderSidePane
 * share activePanel, isSidebarVisible and the child order of mainPanel. Showing the pane may
 * instead hand off to ViewCanvas to choose a panel. Several helpers reread frame contexts through
 * dataManager and then refresh the view. Queued ThreadUnit items are dequeued under a lock and run
 * in order until the queue is empty, then backgroundThread is cleared, and Dispose aborts that
 * thread if it is still set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Microsoft.Win32;

namespace TalroRix.Contexer
{
    public partial class MainForm : Form, IServiceHost, IAddinHost, IAddinBase, ILogSink, FormBase
    {
        #region サイドペインの操作

        ///<summary>右ペインを非表示にします。</summary>
        internal void ResetSidePanel()
        {
            // Hiding the pane, emptying its controls, dropping activePanel and clearing the toggle
            // all happen together so the pane state and the ribbon toggle agree.
            sideBarPanel.Visible = false;
            sideBarPanel.Controls.Clear();
            leftSplitter.Visible = false;
            this.activePanel = null;
            this.sidePaneToggle.BooleanValue = false;

            // GetSheetEntry may return null for the selected frame, which is why the null check
            // below comes before any use.
            FrameEditor currentView = this.GetSheetEntry(this.project.SelectedFrame);

            // Panels.Count > 0 is checked before GetPanel(1), so a frame with no panels shows
            // nothing.
            if (currentView != null && currentView.Panels.Count > 0)
            {
                //先頭サーフェスを表示しておく
                AddinView panel = currentView.GetPanel(1);
                this.ViewCanvas(panel.Context);
            }
        }

        /// <summary>
        /// Read-only view of the panel held in the side pane; ResetSidePanel sets it back to null.
        /// </summary>
        internal AddinView ActivePanel
        {
            get
            {
                return this.activePanel;
            }
        }

        ///<summary>右ペインを表示します。</summary>
        internal void SetSidePaneVisible(bool visible)
        {
            // Without a session there is nothing to place in the pane, so any request becomes a
            // request to hide it.
            if (this.currentSession == null)
            {
                visible = false;
            }

            if (visible && this.currentSession != null)
            {
                // If the pane holds a panel from another frame, or is empty, it is rebuilt
                // instead. The first Information context at StoreState.Level 0 goes to ViewCanvas,
                // and the method returns without setting Visible or the toggle here. If no context
                // matches, nothing is shown and the method still returns.
                if ((this.activePanel != null && this.activePanel.Context.Frame != this.currentSession.Frame) || this.sideBarPanel.Controls.Count == 0)
                {
                    foreach (AddinView canvasPanel in this.currentSession.Panels)
                    {
                        Context context = canvasPanel.Context;

                        if (context.ContextType == Context.UseType.Information && context.StoreState.Level == 0)
                        {
                            this.ViewCanvas(context);
                            break;
                        }
                    }

                    return;
                }
            }

            if (visible)
            {
                // The pane is reordered before it becomes visible, so it appears on the side
                // chosen by isSidebarVisible.
                ReorderSidePane();
            }

            sideBarPanel.Visible = visible;
            leftSplitter.Visible = visible;

            this.sidePaneToggle.BooleanValue = visible;
        }

        internal void ToggleSidePaneSwap()
        {
            // Flips the side flag and applies the new order at once, whether or not the pane is
            // visible.
            this.isSidebarVisible = !this.isSidebarVisible;
            ReorderSidePane();
        }

        internal void ReorderSidePane()
        {
            // Docking in WinForms follows child order, so moving the pane and splitter within
            // mainPanel.Controls changes where they dock. IndexOf gives -1 when the pane is not a
            // child of mainPanel.
            int index = this.mainPanel.Controls.IndexOf(this.sideBarPanel);

            if (this.isSidebarVisible)
            {
                if (index == 1)
                {
                    int splitterIndex = this.mainPanel.Controls.IndexOf(this.headerPanel);
                    // Both go to headerPanel's index, splitter first. Inserting the pane at the
                    // same index pushes the splitter one place back. For example, with headerPanel
                    // at 2 the pane ends at 2 and the splitter at 3.
                    this.mainPanel.Controls.SetChildIndex(this.leftSplitter, splitterIndex);
                    this.mainPanel.Controls.SetChildIndex(this.sideBarPanel, splitterIndex);
                }
            }
            else
            {
                if (index != 1)
                {
                    // BringToFront moves each control to index 0. Doing the pane first and the
                    // splitter second leaves the splitter at 0 and the pane at 1, which is the
                    // position the other branch tests for.
                    this.sideBarPanel.BringToFront();
                    this.leftSplitter.BringToFront();
                }
            }
        }

        #endregion

        #region リボン

        /// <summary>
        /// A null collection is ignored. Otherwise the gallery is cleared and refilled with one
        /// item per label in array order, so an empty array leaves it empty.
        /// </summary>
        internal static void FillGallery(RibbonLib.Interop.IUICollection collection, string[] labels)
        {
            if (collection == null)
            {
                return;
            }

            collection.Clear();

            foreach (string label in labels)
            {
                collection.Add(new RibbonLib.GalleryItemPropertySet() { Label = label, CategoryID = uint.MaxValue });
            }
        }

        internal void UpdateContextAvailability(Context.Property property)
        {
            // Before the form has loaded, the ribbon is not touched.
            if (!this.isLoaded)
            {
                return;
            }

            // The context tabs are only switched from NotAvailable to Available, never back. A
            // null property leaves them as they are.
            if (property != null && this.contextTabGroup.ContextAvailable == RibbonLib.Interop.ContextAvailability.NotAvailable)
            {
                this.contextTabGroup.ContextAvailable = RibbonLib.Interop.ContextAvailability.Available;
            }
        }

        #endregion

        #region イベント

        private void OnCommandStopClick(object sender, System.EventArgs e)
        {
            // Only raises the flag; stopping the running command is left to the code that reads
            // cancelRequested.
            this.userCommandService.cancelRequested = true;
        }

        private void GoToRecordNumber(object sender, System.EventArgs e)
        {
            AddinView panel = this.GetActiveView();

            if (panel == null)
            {
                return;
            }

            Context context = panel.Context;
            InputDialog dialog = new InputDialog(context.DisplayName + "の行番号");
            // The dialog is prefilled with the 1-based position of the selected record, or left
            // empty when there is none.
            string input = context.SelectedRecord != null ? (context.SelectedRecord.ViewIndex + 1).ToString() : null;

            // Cancelling the dialog leaves the selection unchanged.
            if (!dialog.ShowInput(ref input, this))
            {
                return;
            }

            int number;

            if (int.TryParse(input, out number))
            {
                int count = context.ViewRecordList.Count;

                // Out-of-range input is clamped. With 40 records, 0 becomes 1 and 99 becomes 40,
                // and record 40 is read from index 39. With no records, number ends at 0 and the
                // range check below skips the selection. Input that does not parse as an integer
                // is ignored.
                if (number < 1)
                {
                    number = 1;
                }
                if (count < number)
                {
                    number = count;
                }
                if (number >= 1 && number <= count)
                {
                    context.SelectedRecord = context.ViewRecordList[number - 1];
                    panel.RefreshSelection();
                }
            }
        }

        #endregion

        #region 破棄・終了関連メソッド

        /// <summary>
        /// リソースを破棄。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The background thread is stopped before the components are disposed, and only
                // when disposing with components present.
                if (backgroundThread != null)
                {
                    backgroundThread.Abort();
                }

                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region デザイナで生成

        /// <summary>
        /// デザイナのサポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.dbErrorLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.commandStopLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.clockLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusMessageLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusClearLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.errorStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.dataSyncLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.recordLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.accountStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.headerPanel = new System.Windows.Forms.Panel();
            this.leftSplitter = new System.Windows.Forms.Splitter();
            this.sideBarPanel = new System.Windows.Forms.Panel();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.mainPanel = new System.Windows.Forms.Panel();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dockPositionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firstSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSeparatorB = new System.Windows.Forms.ToolStripSeparator();
            this.dockToggleMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ribbon = new RibbonLib.Ribbon();
            this.statusStrip.SuspendLayout();
            this.headerPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            this.statusStrip.AutoSize = false;
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dbErrorLabel,
            this.commandStopLabel,
            this.clockLabel,
            this.statusMessageLabel,
            this.statusClearLabel,
            this.progressBar,
            this.errorStatusLabel,
            this.dataSyncLabel,
            this.recordLabel,
            this.accountStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 360);
            this.statusStrip.Name = "statusStrip1";
            this.statusStrip.Padding = new System.Windows.Forms.Padding(2, 0, 21, 0);
            this.statusStrip.Size = new System.Drawing.Size(992, 44);
            this.statusStrip.TabIndex = 0;
            this.statusStrip.Text = "statusStrip1";
            // 
            // dbErrorLabel
            // 
            this.dbErrorLabel.AutoToolTip = true;
            this.dbErrorLabel.BackColor = System.Drawing.Color.Red;
            this.dbErrorLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.dbErrorLabel.DoubleClickEnabled = true;
            this.dbErrorLabel.ForeColor = System.Drawing.Color.White;
            this.dbErrorLabel.Name = "DbErrorLabel";
            this.dbErrorLabel.Size = new System.Drawing.Size(35, 39);
            this.dbErrorLabel.Text = "DB";
            this.dbErrorLabel.Visible = false;
            this.dbErrorLabel.DoubleClick += new System.EventHandler(this.OnDataSourceRetry);
            // 
            // commandStopLabel
            // 
            this.commandStopLabel.BackColor = System.Drawing.Color.Blue;
            this.commandStopLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.commandStopLabel.ForeColor = System.Drawing.Color.White;
            this.commandStopLabel.Name = "CommandStopLabel";
            this.commandStopLabel.Size = new System.Drawing.Size(48, 39);
            this.commandStopLabel.Text = "中止";
            this.commandStopLabel.Visible = false;
            this.commandStopLabel.Click += new System.EventHandler(this.OnCommandStopClick);
            // 
            // clockLabel
            // 
            this.clockLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom;
            this.clockLabel.DoubleClickEnabled = true;
            this.clockLabel.Name = "CurrentTimeStripStatusLabel";
            this.clockLabel.Size = new System.Drawing.Size(94, 39);
            this.clockLabel.Text = "xxxx/xx/xx";
            this.clockLabel.Visible = false;
            this.clockLabel.DoubleClick += new System.EventHandler(this.OnDataSourceCheck);
            // 
            // statusMessageLabel
            // 
            this.statusMessageLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom;
            this.statusMessageLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.statusMessageLabel.DoubleClickEnabled = true;
            this.statusMessageLabel.Name = "StatusMessageLabel";
            this.statusMessageLabel.Size = new System.Drawing.Size(657, 39);
            this.statusMessageLabel.Spring = true;
            this.statusMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.statusMessageLabel.DoubleClick += new System.EventHandler(this.StatusMessageLabel_DoubleClick);
            // 
            // statusClearLabel
            // 
            this.statusClearLabel.AutoSize = false;
            this.statusClearLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusClearLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
            this.statusClearLabel.Image = global::TalroRix.Contexer.Properties.Resources.Delete;
            this.statusClearLabel.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.statusClearLabel.Name = "StatusClearLabel";
            this.statusClearLabel.Size = new System.Drawing.Size(23, 39);
            this.statusClearLabel.Visible = false;
            this.statusClearLabel.Click += new System.EventHandler(this.StatusClearLabel_Click);
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar1";
            this.progressBar.Size = new System.Drawing.Size(150, 38);
            // 
            // errorStatusLabel
            // 
            this.errorStatusLabel.Image = global::TalroRix.Contexer.Properties.Resources.Timer_16x;
            this.errorStatusLabel.Name = "RunningTimerLabel";
            this.errorStatusLabel.Size = new System.Drawing.Size(24, 39);
            this.errorStatusLabel.Visible = false;
            // 
            // dataSyncLabel
            // 
            this.dataSyncLabel.AutoSize = false;
            this.dataSyncLabel.Image = global::TalroRix.Contexer.Properties.Resources.arrow_Sync_16xLG;
            this.dataSyncLabel.Name = "DataSyncLabel";
            this.dataSyncLabel.Size = new System.Drawing.Size(23, 39);
            this.dataSyncLabel.ToolTipText = "データ同期";
            this.dataSyncLabel.Visible = false;
            // 
            // recordLabel
            // 
            this.recordLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom;
            this.recordLabel.Name = "RecordCounterLabel";
            this.recordLabel.Size = new System.Drawing.Size(71, 39);
            this.recordLabel.Text = "0 / 0行";
            // 
            // accountStatusLabel
            // 
            this.accountStatusLabel.Name = "AccountStatusLabel";
            this.accountStatusLabel.Size = new System.Drawing.Size(89, 39);
            this.accountStatusLabel.Text = "user@site";
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.leftSplitter);
            this.headerPanel.Controls.Add(this.sideBarPanel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Margin = new System.Windows.Forms.Padding(4);
            this.headerPanel.Name = "mainPanel";
            this.headerPanel.Size = new System.Drawing.Size(992, 404);
            this.headerPanel.TabIndex = 0;
            // 
            // leftSplitter
            // 
            this.leftSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.leftSplitter.Location = new System.Drawing.Point(754, 0);
            this.leftSplitter.Name = "SideSplitter";
            this.leftSplitter.Size = new System.Drawing.Size(3, 404);
            this.leftSplitter.TabIndex = 2;
            this.leftSplitter.TabStop = false;
            // 
            // sideBarPanel
            // 
            this.sideBarPanel.BackColor = System.Drawing.Color.White;
            this.sideBarPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.sideBarPanel.Location = new System.Drawing.Point(757, 0);
            this.sideBarPanel.Name = "SidePanePanel";
            this.sideBarPanel.Padding = new System.Windows.Forms.Padding(10);
            this.sideBarPanel.Size = new System.Drawing.Size(235, 404);
            this.sideBarPanel.TabIndex = 0;
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 5000;
            this.refreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.statusStrip);
            this.mainPanel.Controls.Add(this.headerPanel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 174);
            this.mainPanel.Margin = new System.Windows.Forms.Padding(6);
            this.mainPanel.Name = "panel1";
            this.mainPanel.Size = new System.Drawing.Size(992, 404);
            this.mainPanel.TabIndex = 0;
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dockPositionMenuItem,
            this.helpMenuItem,
            this.firstSeparator,
            this.contextMenuItem,
            this.editMenuItem,
            this.exitMenuItem,
            this.menuSeparatorB,
            this.dockToggleMenuItem,
            this.fileMenuItem});
            this.contextMenu.Name = "contextMenuStrip1";
            this.contextMenu.Size = new System.Drawing.Size(200, 130);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.CmSideMenuStripOpening);
            // 
            // dockPositionMenuItem
            // 
            this.dockPositionMenuItem.Name = "CmSwitchAlignMenuItem";
            this.dockPositionMenuItem.Size = new System.Drawing.Size(220, 30);
            this.dockPositionMenuItem.Text = "側へ配置する";
            this.dockPositionMenuItem.Click += new System.EventHandler(this.CmSwitchAlignMenuItem_Click);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.Name = "CmHiddenPanelMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(220, 30);
            this.helpMenuItem.Text = "非表示パネル(&H)";
            // 
            // firstSeparator
            // 
            this.firstSeparator.Name = "CmSpliter1";
            this.firstSeparator.Size = new System.Drawing.Size(196, 6);
            // 
            // contextMenuItem
            // 
            this.contextMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.gear_16xLG;
            this.contextMenuItem.Name = "CmShowSheetDeclearMenuItem";
            this.contextMenuItem.Size = new System.Drawing.Size(199, 30);
            this.contextMenuItem.Text = "シート定義(&D)";
            this.contextMenuItem.Click += new System.EventHandler(this.CmShowSheetDeclearMenuItem_Click);
            // 
            // editMenuItem
            // 
            this.editMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
            this.editMenuItem.Name = "CmRemoveSheetMenuItem";
            this.editMenuItem.Size = new System.Drawing.Size(199, 30);
            this.editMenuItem.Text = "シート削除(&E)";
            this.editMenuItem.Click += new System.EventHandler(this.CmRemoveSheet_MenuItem_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "CmHiddenSheetMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(220, 30);
            this.exitMenuItem.Text = "シート表示非表示";
            this.exitMenuItem.Click += new System.EventHandler(this.CmHiddenSheetMenuItem_Click);
            // 
            // menuSeparatorB
            // 
            this.menuSeparatorB.Name = "CmSpliter2";
            this.menuSeparatorB.Size = new System.Drawing.Size(217, 6);
            // 
            // dockToggleMenuItem
            // 
            this.dockToggleMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Help_16xLG_color;
            this.dockToggleMenuItem.Name = "CmShowGuideMenuItem";
            this.dockToggleMenuItem.Size = new System.Drawing.Size(199, 30);
            this.dockToggleMenuItem.Text = "ガイドを見る(&U)";
            this.dockToggleMenuItem.Click += new System.EventHandler(this.CmShowGuideMenuItem_Click);
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.refresh_16xLG;
            this.fileMenuItem.Name = "Cm_RefreshSheetMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(199, 30);
            this.fileMenuItem.Text = "シート更新(&R)";
            this.fileMenuItem.Click += new System.EventHandler(this.Cm_RefreshSheetMenuItem_Click);
            // 
            // ribbon
            // 
            this.ribbon.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.ribbon.Location = new System.Drawing.Point(0, 0);
            this.ribbon.Margin = new System.Windows.Forms.Padding(6);
            this.ribbon.Minimized = false;
            this.ribbon.Name = "ribbon1";
            this.ribbon.ResourceName = "TalroRix.Contexer.Ribbon.RibbonMarkup.ribbon";
            this.ribbon.ShortcutTableResourceName = null;
            this.ribbon.Size = new System.Drawing.Size(992, 174);
            this.ribbon.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(992, 578);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.ribbon);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.headerPanel.ResumeLayout(false);
            this.mainPanel.ResumeLayout(false);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region プライベート メソッド

        private void CloseCurrentSession()
        {
            // OpenSession is given the static CurrentSession and the project. Only on success is
            // the session applied, added to the recent list and configured. The static field is
            // cleared whatever the outcome.
            if (this.OpenSession(MainForm.CurrentSession, this.project))
            {
                this.ApplySession();
                this.recentItemsMenu.AddRecent(MainForm.CurrentSession);

                if (MainForm.CurrentSession != null)
                {
                    MainForm.CurrentSession.Configure(this);
                }
            }

            MainForm.CurrentSession = null;
        }

        private void ReloadCurrentSheet()
        {
            try
            {
                // Read errors are ignored so the view is still refreshed with whatever data is
                // loaded.
                this.dataManager.ReadFrameContexts(this.currentSession.Frame);
            }
            catch (Exception)
            {
            }

            this.RefreshAll();
            // Unlike ReloadSheetData, this also retries failed syncs once the refresh is done.
            this.dataManager.RetryFailedSyncs();
        }

        private void ReloadSheetData()
        {
            try
            {
                this.dataManager.ReadFrameContexts(this.currentSession.Frame);
            }
            catch (Exception)
            {
            }

            this.RefreshAll();
        }

        private void RefreshAll2()
        {
            this.RefreshFrame();
        }

        private void ResetMaximumSize()
        {
            // Size.Empty removes the form's maximum size limit.
            this.MaximumSize = Size.Empty;
        }

        private void ClearStatusMessage()
        {
            this.SetStatusText("");
        }

        private void ApplyStatusLayout()
        {
            this.IncrementProgress();
        }

        private void ApplyGridLayout()
        {
            this.PopProgressRange();
        }

        private void ShowBusyCursor()
        {
            // DoEvents pumps pending messages so the wait cursor and the indeterminate taskbar
            // state show before the following work holds the UI thread.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Indeterminate);
            System.Windows.Forms.Application.DoEvents();
        }

        private void HideBusyCursor()
        {
            // Mirrors ShowBusyCursor, restoring the taskbar and cursor and letting the change
            // paint.
            TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.NoProgress);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            System.Windows.Forms.Application.DoEvents();
        }

        private bool TryCommitPending()
        {
            // When CollapseCancelableMoving returns false, the context menu state is not saved and
            // false is passed back to the caller.
            if (!this.CollapseCancelableMoving())
            {
                return false;
            }

            this.SaveContextMenuState();

            return true;
        }

        private bool TrySaveCurrent()
        {
            // Passes false; TrySaveAs passes true to the same UpdateSaving call.
            return this.UpdateSaving(false);
        }

        private bool TrySaveAs()
        {
            return this.UpdateSaving(true);
        }

        /// <summary>
        /// バック スレッドで行われる処理群であること。
        /// </summary>
        private void ReloadSheetDataSafely(object state)
        {
            // A disposed object during the read ends the work silently. Any other failure is
            // logged with the frame it was reading.
            try
            {
                this.dataManager.ReadFrameContexts(this.currentSession.Frame);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                this.loggingService.Fail("CTU-38X", "データ読込みに失敗しました。", this.currentSession.Frame, ex);
            }
        }

        private void ShowLogViewer()
        {
            // One instance is reused and only rebuilt once it has been disposed. If it is already
            // visible it is activated rather than shown again.
            if (this.commandPanelController == null || this.commandPanelController.IsDisposed)
            {
                this.commandPanelController = new EntityForm(this.project);
            }
            if (this.commandPanelController.Visible)
            {
                this.commandPanelController.Activate();
                return;
            }

            this.commandPanelController.Show(this);
        }

        private void ShowContextEditor()
        {
            if (this.contextEditor == null || this.contextEditor.IsDisposed)
            {
                this.contextEditor = new ContextForm(this.project);
            }
            // A null SelectedContext keeps whatever context the editor already had.
            if (this.project.SelectedContext != null)
            {
                this.contextEditor.CurrentContext = this.project.SelectedContext;
            }
            if (this.contextEditor.Visible)
            {
                this.contextEditor.Activate();
                return;
            }

            this.contextEditor.Show(this);
        }

        private void OpenSheetSettings()
        {
            this.ShowSheetSettingsPanel();
        }

        private void ShowSidePaneView()
        {
            this.DisplaySidePaneView();
        }

        private void ResetFilters()
        {
            this.ShowPropertyPanel();
        }

        private void ShowPropertyDialog()
        {
            NavigationEditor form = new NavigationEditor(this.project);

            // Modal; the call returns only after the dialog closes.
            form.ShowDialog(this);
        }

        private void ShowOptionsDialog()
        {
            MenuDesignForm form = new MenuDesignForm(this.project);

            form.ShowDialog(this);
        }

        private void ZoomChartToFit()
        {
            CanvasChart view = this.GetCanvasChartPanel();

            // With no chart panel nothing changes. Otherwise the zoom box is set from the canvas
            // zoom width.
            if (view != null)
            {
                this.SetVectixCanvasZoomInputBox(view.Canvas.ZoomFactor.Width);
            }
        }

        private void ProcessBackgroundQueue()
        {
            // Items run one at a time in queue order until the queue is empty, each receiving its
            // queuedTick as its argument.
            while (threadQueue.Count > 0)
            {
                ThreadUnit current;
                lock (threadQueue)
                {
                    current = threadQueue.Dequeue();
                }

                // Once the form is disposed, items are still dequeued but skipped, so the queue
                // drains.
                if (!this.IsDisposed)
                {
                    try
                    {
                        current.Action(current.queuedTick);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged only while the form is alive, and the loop goes on
                        // to the next item.
                        if (!this.IsDisposed)
                        {
                            this.loggingService.Fail("CTX-11X", "バックグラウンド処理で失敗しました。", null, ex);
                        }
                    }
                }
            }

            // Null marks that no worker thread is running, which Dispose checks before aborting.
            this.backgroundThread = null;
        }

        private void ReloadLayout()
        {
            this.AccessRefreshTimer();
        }

        private void StartSyncTimer()
        {
            this.refreshTimer.Start();
        }

        #endregion

        #region ユーザーインターフェース構造体

        private class ProgressPair
        {
            internal int Begin;
            internal int End;

            internal ProgressPair(int begin, int end)
            {
                this.Begin = begin;
                this.End = end;
            }

            /// <summary>範囲の最大値(Begin に保持)</summary>
            internal int MaxValue
            {
                get { return this.Begin; }
                set { this.Begin = value; }
            }

            /// <summary>範囲の現在値(End に保持)</summary>
            internal int CurrentValue
            {
                get { return this.End; }
                set { this.End = value; }
            }
        }

        /// <summary>
        /// Pairs a work delegate with the tick at which it was queued. ProcessBackgroundQueue
        /// passes that tick to the delegate as its object argument.
        /// </summary>
        internal struct ThreadUnit
        {
            internal System.Threading.ParameterizedThreadStart Action;
            internal uint queuedTick;
            public ThreadUnit(System.Threading.ParameterizedThreadStart action, uint queuedTimeTick)
            {
                this.Action = action;
                this.queuedTick = queuedTimeTick;
            }
        }

        /// <summary>
        /// A parameterless callback that reports success or failure as a bool.
        /// </summary>
        internal delegate bool BoolActionEventHandler();

        #endregion
    }
}
