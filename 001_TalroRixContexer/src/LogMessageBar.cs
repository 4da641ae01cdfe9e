/*
 * Keeps a bar that lists log entries in a ListView and offers a context menu to copy, filter,
 * clear, save and jump to the declaration an entry points at. The main form's LoggingService holds
 * the entries. The list is rebuilt from the service when the bar is shown, when the filter
 * changes, or when the list grows past a limit, while Add appends single entries as they arrive.
 * Two static flags shared by every instance steer this: logging, set from Visible in
 * ToggleBarVisibility, decides whether Add touches the list, and shows_errors_only drops entries
 * whose CanBeShow is false. Add moves onto the UI thread before changing the list, and it follows
 * the newest row only when the last row or no row was selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{

    /// <summary>
    /// ログメッセージをためるバーを示すための UserControl を従えたクラスです。
    /// </summary>
    partial class LogMessageBar : UserControl, ILogSink
    {
        /// <summary>
        /// Static and false until ToggleBarVisibility shows the bar; while false, Add leaves the
        /// list unchanged.
        /// </summary>
        private static bool logging = false;
        /// <summary>
        /// メインフォームのインスタンスを取得します。
        /// </summary>
        private MainForm Main;
        /// <summary>
        /// Set while the constructor copies the static filter into the menu item's Checked state,
        /// so OnlyErrorMenuItemClicked ignores that change.
        /// </summary>
        private bool IsUIInitializing;
        /// <summary>
        /// Static, so a filter chosen in one bar carries over to instances created later.
        /// </summary>
        private static bool shows_errors_only;
        private System.ComponentModel.IContainer components;
        private ListView LogListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ContextMenuStrip CmsLogMenu;
        private ToolStripMenuItem CmHideBarMenuItem;
        private ToolStripMenuItem CmClearLogsMenuItem;
        private ToolStripMenuItem CmShowOnlyErrorMenuItem;
        private ToolStripMenuItem CmCopyLogMenuItem;
        private ToolStripMenuItem CmCopyAllLogsMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripSeparator toolStripMenuItem1;
        private ImageList imageList1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ToolStripMenuItem CmSaveLogMenuItem;
        private ToolStripMenuItem CmShowDeclearMenuItem;
        private ToolStripMenuItem CmErrorToolStripMenuItem;

        /// <summary>
        /// Raised by ToggleBarVisibility with the new Visible value.
        /// </summary>
        internal event VisibilityHandler VisibilityChanged;

        /// <summary>
        /// LogMessageBar クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="main">メインフォーム。</param>
        internal LogMessageBar(MainForm main)
        {
            InitializeComponent();
            this.TabStop = false;
            this.Main = main;
            this.IsUIInitializing = true;
            this.CmShowOnlyErrorMenuItem.Checked = LogMessageBar.shows_errors_only;
            this.IsUIInitializing = false;
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.LogListView.Columns[0].Width
                = MainForm.ScaleValue(this.LogListView.Columns[0].Width);

            CmShowDeclearMenuItem.Visible = main.Designable;
        }

        /// <summary>
        /// ログを表示しているリストビューがフォーカスを持っているかどうかを取得します。
        /// </summary>
        public bool IsListFocused
        {
            get
            {
                return this.LogListView.Focused;
            }
        }

        /// <summary>
        /// ログメッセージのリストビュー項目を更新します。
        /// </summary>
        private void UpdateListViewItems()
        {
            // Copied to an array before the list is cleared, so the rebuild iterates a fixed
            // snapshot rather than the live collection.
            LogEntry[] logs = this.Main.GetService<LoggingService>().Logs.ToArray();

            // BeginUpdate and EndUpdate suppress repainting for the whole rebuild instead of once
            // per row.
            this.LogListView.BeginUpdate();
            this.LogListView.Items.Clear();

            foreach (LogEntry log in logs)
            {
                if (LogMessageBar.shows_errors_only && !log.CanBeShow) continue;
                AddTo(log);
            }

            this.LogListView.EndUpdate();
        }

        private void CmShowHideBarMenuItem_Click(object sender, EventArgs e)
        {
            this.ToggleBarVisibility();
        }

        /// <summary>
        /// バーの表示・非表示を切り替えます。
        /// 表示したときはサービスに貯まったログから一覧を作り直します。
        /// </summary>
        internal void ToggleBarVisibility()
        {
            // logging follows visibility, so a hidden bar skips per-entry list work. Showing the
            // bar rebuilds the list to catch up and then scrolls to the last row.
            this.Visible = !this.Visible;
            logging = this.Visible;
            if (this.Visible)
            {
                this.UpdateListViewItems();
                this.ScrollOnNextLog();
            }
            if (this.VisibilityChanged != null)
            {
                this.VisibilityChanged(this.Visible);
            }
        }

        /// <summary>
        /// エラーのみ表示の切り替えを一覧に反映します。
        /// </summary>
        internal void RefreshLogFilter()
        {
            this.UpdateListViewItems();
            this.ScrollOnNextLog();
        }

        /// <summary>
        /// ログを消去します。
        /// </summary>
        internal void ResetLogs()
        {
            // Clears both the service's stored entries and the list, then syncs the save-log check
            // with the project's Logging flag.
            this.Main.GetService<LoggingService>().Reset();
            this.ClearLogs();

            Project project = this.Main.Project;
            if (project != null)
            {
                this.CmSaveLogMenuItem.Checked = project.Logging;
            }
        }

        /// <summary>
        /// ListView にログ情報を新たに追加します。
        /// </summary>
        internal void AddMessage(string text, LogType category)
        {
            LogEntry e = new LogEntry(text, category);
            Add(e);
        }

        public void Add(LogEntry log)
        {
            // Filtered entries are dropped before the thread check, so they never cost a
            // cross-thread Invoke.
            if (LogMessageBar.shows_errors_only && !log.CanBeShow)
                return;

            // Invoke is synchronous: the calling thread waits while the UI thread runs Add again
            // with the same entry.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => this.Add(log)));
                return;
            }

            if (logging && !this.IsDisposed)
            {
                ListViewItem selectedItem = null;
                foreach (ListViewItem item in LogListView.SelectedItems)
                {
                    selectedItem = item;
                    break;
                }

                // Auto-scroll happens only when nothing is selected or the first selected row is
                // the last one. For example, with 10 rows and index 9 selected, the new row
                // becomes selected and is scrolled into view; with index 3 selected, the view
                // stays where it is.
                bool requiresToScroll = selectedItem != null
                    ? selectedItem.Index == LogListView.Items.Count - 1
                    : true;
                ListViewItem addition = AddTo(log);
                if (requiresToScroll)
                {
                    LogListView.SelectedIndices.Clear();
                    addition.Selected = true;
                    addition.EnsureVisible();
                }

                // Past 11000 rows, the whole list is rebuilt from the service's entries under the
                // current filter.
                if (this.LogListView.Items.Count > 11000)
                    this.UpdateListViewItems();

                // DoEvents processes pending window messages so the new row paints, but other
                // queued input can also run inside Add.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Empties only the list; the service keeps its entries, and ResetLogs clears both.
        /// </summary>
        public void ClearLogs()
        {
            this.LogListView.Items.Clear();
        }

        private ListViewItem AddTo(LogEntry log)
        {
            // Columns are time, message, code and declaration id; the id stays null when the entry
            // has no Place.
            string[] values = new string[4];
            values[0] = log.TimeStamp.ToLongTimeString();
            values[1] = log.Message;
            values[2] = log.Code;
            if (log.Place != null)
            {
                values[3] = log.Place.Id;
            }

            ListViewItem item = new ListViewItem(values);
            item.Tag = log;
            // Indexes follow imageList1: 0 critical for Error and Fail, 2 warning for Warning and
            // Alert, and 1 info for Log or any other category.
            switch (log.Category)
            {
            case LogType.Error:
            case LogType.Fail:
                item.ImageIndex = 0;
                break;
            case LogType.Warning:
            case LogType.Alert:
                item.ImageIndex = 2;
                break;
            default:
            case LogType.Log:
                item.ImageIndex = 1;
                break;
            }

            item.ToolTipText = log.Message;

            this.LogListView.BeginUpdate();
            this.LogListView.Items.Add(item);
            this.LogListView.EndUpdate();
            return item;
        }

        private void ScrollOnNextLog()
        {
            // Without this guard, Count - 1 would be -1 on an empty list.
            if (this.LogListView.Items.Count == 0)
                return;

            this.LogListView.Items[this.LogListView.Items.Count - 1].EnsureVisible();
        }

        private void MenuClearLogs(object sender, EventArgs e)
        {
            this.ResetLogs();
            // The status bar is reset only when the bar sits directly in a MainForm; ParentForm
            // may be another form or null.
            MainForm form = this.ParentForm as MainForm;
            if (form != null)
            {
                form.ResetStatusBar();
            }
        }

        private void OnlyErrorMenuItemClicked(object sender, EventArgs e)
        {
            if (this.IsUIInitializing)
                return;

            // Toggles from the item's current check state, writes the result back, and then
            // rebuilds the list under the new filter.
            shows_errors_only = !this.CmShowOnlyErrorMenuItem.Checked;
            this.CmShowOnlyErrorMenuItem.Checked = shows_errors_only;
            RefreshLogFilter();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Main is null while InitializeComponent runs ahead of the constructor's assignment,
            // so resizes during that time are skipped. The message column then takes the remaining
            // width; for example, a list 800 wide with the other columns at 100, 80 and 120 and
            // ScaleValue(20) giving 20 leaves 480.
            if(Main != null)
            this.columnHeader2.Width = this.LogListView.Width
                            - this.columnHeader1.Width
                            - columnHeader4.Width
                            - columnHeader5.Width
                            - MainForm.ScaleValue(20);

        }


        private void CmCopyLogsMenuItem_Click(object sender, EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Copies the selected rows one line each through ToLogString.
            foreach (ListViewItem item in LogListView.SelectedItems)
            {
                LogEntry log = item.Tag as LogEntry;
                sb.AppendLine(log.ToLogString());
            }
            Clipboard.Clear();
            Clipboard.SetText(sb.ToString());
        }

        private void CoCopyAllLogsMenuItem_Click(object sender, EventArgs e)
        {
            LoggingService service = Main.GetService<LoggingService>();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Reads the service rather than the list and applies the same errors-only filter, so
            // entries cleared from the view can still be copied.
            foreach (LogEntry log in service.Logs)
            {
                if (LogMessageBar.shows_errors_only && !log.CanBeShow)
                    continue;
                sb.AppendLine(log.ToLogString());
            }
            Clipboard.Clear();
            Clipboard.SetText(sb.ToString());
        }

        private void CmSaveLogMenuItem_Click(object sender, EventArgs e)
        {
            Project project = Main.Project;
            if (project != null)
            {
                // Toggles the project's Logging flag, mirrors it in the check mark and has the
                // main form apply the log file; nothing happens without a project.
                project.Logging = !project.Logging;
                this.CmSaveLogMenuItem.Checked = project.Logging;
                Main.ApplyLogFile();
            }
        }

        private void LogListView_DoubleClick(object sender, EventArgs e)
        {
            if (this.LogListView.SelectedItems.Count == 0)
                return;

            // Type checks run top to bottom and the first match wins. A context is popped up; a
            // property pops up its owning context; a frame is shown; a relation pops up its home
            // context and is then dispatched; any other non-null declaration is dispatched
            // directly; no Place does nothing.
            IContexerDeclaration target = (this.LogListView.SelectedItems[0].Tag as LogEntry).Place;
            if (target is Context)
                Main.Popup(target as Context);
            else if (target is Context.Property)
                Main.Popup((target as Context.Property).Context);
            else if (target is Frame)
                Main.ShowWindow(target as Frame, true);
            else if (target is Context.Relation)
            {
                Main.Popup((target as Context.Relation).HomeContext);
                Main.DispatchRelation(target as Context.Relation, Main);
            }
            else if (target != null)
            {
                Main.DispatchRelation(target, Main);
            }
        }

        private void CmShowDeclearMenuItem_Click(object sender, EventArgs e)
        {
            if (this.LogListView.SelectedItems.Count == 0)
                return;

            IContexerDeclaration target = (this.LogListView.SelectedItems[0].Tag as LogEntry).Place;
            // Unlike the double-click handler, this passes the declaration to DispatchRelation
            // without checking its kind.
            Main.DispatchRelation(target, Main);
        }

        private void CmErrorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.LogListView.SelectedItems.Count == 0)
                return;
            LogEntry selectedLog = this.LogListView.SelectedItems[0].Tag as LogEntry;
            // Opens the manual's error page for the selected entry's code.
            Startup.OpenManualPage("Error", selectedLog.Code);
        }

        private void CmsLogMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items for a single entry are hidden when no row is selected, and their handlers also
            // check the selection count.
            bool aItemIsSelected = this.LogListView.SelectedItems.Count > 0;
            CmCopyLogMenuItem.Visible = aItemIsSelected;
            CmErrorToolStripMenuItem.Visible = aItemIsSelected;
            CmShowDeclearMenuItem.Visible = aItemIsSelected;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogMessageBar));
            this.LogListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.CmsLogMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.CmShowDeclearMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CmCopyLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CmCopyAllLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CmErrorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.CmShowOnlyErrorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CmSaveLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.CmClearLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CmHideBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.CmsLogMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // LogListView
            // 
            this.LogListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader4,
            this.columnHeader5});
            this.LogListView.ContextMenuStrip = this.CmsLogMenu;
            resources.ApplyResources(this.LogListView, "LogListView");
            this.LogListView.FullRowSelect = true;
            this.LogListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.LogListView.HideSelection = false;
            this.LogListView.Name = "LogListView";
            this.LogListView.SmallImageList = this.imageList1;
            this.LogListView.UseCompatibleStateImageBehavior = false;
            this.LogListView.View = System.Windows.Forms.View.Details;
            this.LogListView.DoubleClick += new System.EventHandler(this.LogListView_DoubleClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "TimeStampColumnHeader");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "MessageColumnHeader");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "CodeColumnHeader");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "PlaceColumnHeader");
            // 
            // CmsLogMenu
            // 
            this.CmsLogMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.CmsLogMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CmShowDeclearMenuItem,
            this.CmCopyLogMenuItem,
            this.CmErrorToolStripMenuItem,
            this.toolStripMenuItem2,
            this.CmCopyAllLogsMenuItem,
            this.CmShowOnlyErrorMenuItem,
            this.CmClearLogsMenuItem,
            this.toolStripMenuItem1,
            this.CmSaveLogMenuItem,
            this.CmHideBarMenuItem});
            this.CmsLogMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.CmsLogMenu, "contextMenuStrip1");
            this.CmsLogMenu.Opening += new System.ComponentModel.CancelEventHandler(this.CmsLogMenu_Opening);
            // 
            // CmShowDeclearMenuItem
            // 
            this.CmShowDeclearMenuItem.Name = "CmShowDeclearMenuItem";
            resources.ApplyResources(this.CmShowDeclearMenuItem, "CmShowDeclearMenuItem");
            this.CmShowDeclearMenuItem.Click += new System.EventHandler(this.CmShowDeclearMenuItem_Click);
            // 
            // CmCopyLogMenuItem
            // 
            this.CmCopyLogMenuItem.Name = "CmCopyLogsMenuItem";
            resources.ApplyResources(this.CmCopyLogMenuItem, "CmCopyLogsMenuItem");
            this.CmCopyLogMenuItem.Click += new System.EventHandler(this.CmCopyLogsMenuItem_Click);
            // 
            // CmCopyAllLogsMenuItem
            // 
            this.CmCopyAllLogsMenuItem.Name = "CmCopyAllLogsMenuItem";
            resources.ApplyResources(this.CmCopyAllLogsMenuItem, "CmCopyAllLogsMenuItem");
            this.CmCopyAllLogsMenuItem.Click += new System.EventHandler(this.CoCopyAllLogsMenuItem_Click);
            // 
            // CmErrorToolStripMenuItem
            // 
            this.CmErrorToolStripMenuItem.Name = "CmErrorToolStripMenuItem";
            resources.ApplyResources(this.CmErrorToolStripMenuItem, "CmErrorToolStripMenuItem");
            this.CmErrorToolStripMenuItem.Click += new System.EventHandler(this.CmErrorToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // CmShowOnlyErrorMenuItem
            // 
            this.CmShowOnlyErrorMenuItem.Name = "CmShowOnlyErrorMenuItem";
            resources.ApplyResources(this.CmShowOnlyErrorMenuItem, "CmShowOnlyErrorMenuItem");
            this.CmShowOnlyErrorMenuItem.Click += new System.EventHandler(this.OnlyErrorMenuItemClicked);
            // 
            // CmSaveLogMenuItem
            // 
            this.CmSaveLogMenuItem.Name = "CmSaveLogMenuItem";
            resources.ApplyResources(this.CmSaveLogMenuItem, "CmSaveLogMenuItem");
            this.CmSaveLogMenuItem.Click += new System.EventHandler(this.CmSaveLogMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // CmClearLogsMenuItem
            // 
            this.CmClearLogsMenuItem.Name = "CmClearLogsMenuItem";
            resources.ApplyResources(this.CmClearLogsMenuItem, "CmClearLogsMenuItem");
            this.CmClearLogsMenuItem.Click += new System.EventHandler(this.MenuClearLogs);
            // 
            // CmHideBarMenuItem
            // 
            this.CmHideBarMenuItem.Name = "CmHideBarMenuItem";
            resources.ApplyResources(this.CmHideBarMenuItem, "CmHideBarMenuItem");
            this.CmHideBarMenuItem.Click += new System.EventHandler(this.CmShowHideBarMenuItem_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "StatusAnnotations_Critical_16xLG_color.png");
            this.imageList1.Images.SetKeyName(1, "InfoTooltip_16xLG.png");
            this.imageList1.Images.SetKeyName(2, "StatusAnnotations_Warning_16xLG_color.png");
            // 
            // LogMessageBar
            // 
            this.Controls.Add(this.LogListView);
            this.Name = "LogMessageBar";
            resources.ApplyResources(this, "$this");
            this.CmsLogMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Handler type for VisibilityChanged; it receives the bar's new Visible value.
        /// </summary>
        internal delegate void VisibilityHandler(bool status);
    }
}
