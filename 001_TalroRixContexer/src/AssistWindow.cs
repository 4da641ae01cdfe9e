/*
 * Shows a context's cached table view in its own popup form by borrowing the grid from its usual
 * parent and handing it back when the form closes. The constructor opens the context's frame,
 * takes the grid, configures it from the assist relation and subscribes to its selection event.
 * Load then places and sizes the window from the relation's stored location and size, marks the
 * relation locked and regenerates the data. On closing, the location, taken relative to the main
 * form's screen, and the client size are written back to the relation, the lock is released, the
 * toggle button is unchecked, and the grid is reparented and unsubscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// アシスト画面を表示するためのフォームを示します。
    /// </summary>
    class AssistWindow : Form
    {
        private MainForm Main;
        private Context context;
        private TableChartView grid;
        /// <summary>
        /// グリッドの本来の親コントロールを保持してます。
        /// </summary>
        private Control gridOriginalParent;
        /// <summary>
        /// Source of the window's size, location, title and flags, and the place where placement is
        /// written back on close.
        /// </summary>
        private Context.AssistRelation assistRelation;
        private System.Windows.Forms.ToolStripButton ToolStripButton;
        private System.ComponentModel.IContainer components;

        public Context HostContext
        {
            get { return context; }
            set { context = value; }
        }

        internal Context.Relation AssistRelation
        {
            get { return this.assistRelation; }
        }

        /// <summary>
        /// Write-only; AssistFormFinalize unchecks this button when the window closes, and a null
        /// button is skipped.
        /// </summary>
        public System.Windows.Forms.ToolStripButton ToggleButton
        {
            set { this.ToolStripButton = value; }
        }

        /// <summary>
        /// AssistWindowクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="main">メインフォーム。</param>
        public AssistWindow(MainForm main, Context context, Context.AssistRelation r)
        {
            this.Main = main;
            this.context = context;
            this.assistRelation = r;
            InitializeComponent();


            // 現在アクティブなフレームを開いてから
            var cf = main.GetSheetEntry(context.Frame);
            cf.Show();
            var grid = context.GetCachedSource();
            this.grid = grid.TableView;
            // Remembered so FormClosing can return the grid to its original container, because
            // adding it to this form's Controls below removes it from that parent.
            this.gridOriginalParent = this.grid.Parent;
            this.grid.Dock = DockStyle.Fill;

            this.grid.FontSizeLevel = context.StoreState.SizeLevel;
            this.grid.ViewKind = GridBase.GridKind.Popup;
            this.grid.SetBackgroundColor(230, 255, 240);
            // Removed again in FormClosing, so the shared grid stops calling into this window
            // after it closes.
            this.grid.Selection += this.grid_Selection;
            this.grid.EditMode = r.FlagA;
            this.grid.EnableNewRecord = r.FlagB;
            context.IsLoaded = false;
            if (this.context.Project.sheetColors != null)
            {
                this.grid.ApplySheetColors(this.context.Project.sheetColors);
            }

            // 管理するコントロールにグリッドを追加する
            this.Controls.Add(this.grid);
        }

        /// <summary>
        /// AssistForm.Load イベントハンドラです。
        /// </summary>
        private void AssistForm_Load(object sender, EventArgs e)
        {
            PositionWindow();

            var size = this.assistRelation.Size2D;
            // A zero or negative width or height leaves the designer's 426 x 393 client size in
            // place.
            if (size.Height > 0 && size.Width > 0)
                this.ClientSize = size;

            if (!string.IsNullOrEmpty(this.assistRelation.PopupFormName))
                Text = assistRelation.PopupFormName;

            // Held while the window is open; AssistFormFinalize sets it back to false.
            this.assistRelation.IsLocked = true;

            RefreshContent();
        }

        internal void PositionWindow()
        {
            Size size = this.assistRelation.Size2D;
            Point pos = this.assistRelation.Location2D;

            // A location of (0,0) counts as empty and leaves the CenterParent start position in
            // effect.
            if (pos.IsEmpty) return;

            Screen parentScr = Screen.FromControl(this.Main);
            int baseX = parentScr.Bounds.X;
            int baseY = parentScr.Bounds.Y;

            int x = pos.X;
            int y = pos.Y;

            // The stored point is an offset from the top-left of the main form's screen; for
            // example, a stored (100, 50) on a screen whose bounds start at (1920, 0) becomes
            // (2020, 50).
            pos = new Point(x + baseX, y + baseY);

            Screen scr = Screen.FromPoint(pos);
            // Clamping happens only when the point falls outside its screen's working area. For
            // example, on a screen 1920 wide at X 0 with a saved width of 400, a pos.X of 1700
            // exceeds 1920 - 400 = 1520 and is pulled back to 1520.
            if (!scr.WorkingArea.Contains(pos))
            {
                Rectangle baseSrcBounds = scr.Bounds;
                if (pos.X < 0) pos.X = baseSrcBounds.X;
                if (baseSrcBounds.Width - size.Width < pos.X)
                    pos.X = baseSrcBounds.X + baseSrcBounds.Width - size.Width;

                if (pos.Y < 0) pos.Y = baseSrcBounds.Y;
                if (baseSrcBounds.Height - size.Height < pos.Y)
                    pos.Y = baseSrcBounds.Y + baseSrcBounds.Height - size.Height;
            }

            this.Location = pos;
        }

        internal void RefreshContent()
        {
            // Regenerates the context's data before redrawing; RefreshView below only redraws.
            this.context.GenerateData();
            this.grid.RefreshView();
        }

        internal void RefreshView()
        {
            this.grid.RefreshView();
        }

        // 選択が変更されたとき
        private void grid_Selection(GridBase sender, GridBase.GridColumnBase column, GridBase.GridRowBase row, GridBase.GridCellBase cell)
        {
            // Ignored when the home context has no cached view or nothing is selected in this
            // context.
            AddinView view = assistRelation.HomeContext.GetCachedSource();
            if (view == null || this.context.SelectedRecord == null)
                return;

            // If FlagA is set and Ctrl is the only modifier held, the home view navigates to the
            // selected record when it can. If it cannot, nothing happens, because the else branch
            // is not tried.
            if (assistRelation.FlagA
                && ModifierKeys == Keys.Control)
            {
                if (view.CanNavigate())
                {
                    view.NavigateTo(this.context.SelectedRecord);
                    return;
                }
            }
            else if (assistRelation.FlagB
                && view.BelongsTo(assistRelation)
                && assistRelation.FlagD)
            {
                this.SaveAndClose();
            }
        }

        private void AssistForm_Activated(object sender, EventArgs e)
        {
            AddinView view = this.Main.GetActiveView();
            // A view that fails to synchronize leaves the grid without a redraw.
            if (view != null && !view.Synchronize())
            {
                return;
            }

            this.grid.RefreshView();
        }

        /// <summary>
        /// 位置と大きさを保存して、このフォームを閉じます。
        /// </summary>
        internal void SaveAndClose()
        {
            this.AssistFormFinalize();
            this.Close();
        }

        private void AssistFormFinalize()
        {
            Point pos = Location;
            Screen parentScr = Screen.FromControl(this.Main);
            Screen scr = Screen.FromPoint(pos);

            // The inverse of PositionWindow: (2020, 50) on a screen starting at (1920, 0) is saved
            // as (100, 50).
            pos = new Point(pos.X - parentScr.Bounds.X,
                pos.Y - parentScr.Bounds.Y);

            this.assistRelation.Location2D = pos;
            this.assistRelation.Size2D = ClientSize;

            this.assistRelation.IsLocked = false;
            if (this.ToolStripButton != null)
                this.ToolStripButton.Checked = false;
        }

        // 終了操作が発生した時
        private void AssistForm_FormClosing(object sender,
            System.Windows.Forms.FormClosingEventArgs e)
        {
            // Runs on every close, including after SaveAndClose has already run it, so placement
            // is also saved when the user closes the window directly.
            AssistFormFinalize();
            this.grid.Parent = this.gridOriginalParent;
            this.grid.Selection -= this.grid_Selection;
        }

        private void AssistForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Startup.OpenManualPage("AssistForm");
            e.Cancel = true;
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
            this.SuspendLayout();
            // 
            // AssistForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(426, 393);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.DoubleBuffered = true;
            this.Name = "AssistForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "補助画面";
            this.Activated += new System.EventHandler(this.AssistForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AssistForm_FormClosing);
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.AssistForm_HelpButtonClicked);
            this.Load += new System.EventHandler(this.AssistForm_Load);
            this.ResumeLayout(false);
        }
    }
}
