/*
 * Hosts a variable list of ConditionBar rows in an inner scrolling panel and converts them to and
 * from filter conditions on an assigned Context. Rows are pooled in conditionItems.
 * AddConditionRow reuses the first spare bar before it creates a new one, and RebuildConditionRows
 * redraws the rows from the context's user-editable conditions. ApplyQuery and CollectConditions
 * work the other way: they replace conditions in the context with ones built from the shown rows,
 * and TouchConditions then notifies through Context.Touch and the QueryApplyed event. The Mode
 * property picks which buttons show and pushes the mode to each shown row, and LayoutConditionRows
 * stacks the rows by hand and sizes the panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer {
    /// <summary>
    /// フィルタ条件コントロールを複数保持するパネル。
    /// </summary>
    public class ConditionPanel : UserControl {
        // テンプレートのRowアイテムのインスタンス。
        // 再利用するために保持している。
        readonly List<ConditionBar> conditionItems = new List<ConditionBar> ();
        /// <summary>
        /// Primary context whose ConditionList the rows are read from and written to. It stays null
        /// until SetContext is called; ApplyQuery returns early in that case, while
        /// RebuildConditionRows, CollectConditions and the clear button read it without a check.
        /// </summary>
        Context context;
        /// <summary>
        /// Secondary context stored by SetSecondaryContext and handed to every row through
        /// SetAwayContext each time the row is added.
        /// </summary>
        Context catalog;

        /// <summary>
        /// Backing field for Mode. Assigning it directly would skip UpdatePanelLayout, so button
        /// visibility and the rows' modes would not follow.
        /// </summary>
        ConditionPanelMode mode;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is a plain Panel holding the ConditionBar rows, so rows do not flow on their own;
        /// LayoutConditionRows sets each row's Location.
        /// </summary>
        private Panel flowLayoutPanel1;
        /// <summary>
        /// Button strip. In Inquiry mode its height is added on top of the row area when the panel
        /// sizes itself.
        /// </summary>
        private FlowLayoutPanel flowLayoutPanel2;
        private Button ClearFilterButton;
        private Button SearchButton;
        private Button AddBarButton;
        private Button svAutoAppend;
        private Button svHighlight;

        public ConditionPanel () {
            this.InitializeComponent ();
        }

        /// <summary>
        /// このパネルのモード。
        /// </summary>
        public ConditionPanelMode Mode {
            get { return this.mode; }
            // Setting the mode reapplies button visibility at once and pushes the mode to every
            // row shown now; pooled rows that are not shown get it when AddConditionRow attaches
            // them.
            set {
                this.mode = value;
                this.UpdatePanelLayout ();
            }
        }

        /// <summary>
        /// このパネルに表示している条件項目の数。
        /// </summary>
        internal int ConditionCount {
            // Counts only ConditionBar children of the row panel, not the spare bars in
            // conditionItems. It walks the controls on every read, and callers use the result as
            // the index of the next row.
            get {
                int count = 0;

                foreach (Control control in this.flowLayoutPanel1.Controls) {
                    if (control is ConditionBar) {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Correspondence and Transcription show only the auto-append button, FilterList hides all
        /// four of these buttons, and any other mode shows search, highlight and clear but hides
        /// auto-append. AddBarButton is not touched here, so its visibility does not depend on the
        /// mode.
        /// </summary>
        private void UpdatePanelLayout () {
            // パネルのモードに応じた初期化処理を行う。
            if ((this.mode == ConditionPanelMode.Correspondence) || (this.mode == ConditionPanelMode.Transcription)) {
                // Means only svAppend button is shown. other buttons are hidden and minimized.
                this.SearchButton.Visible = false;
                this.svHighlight.Visible = false;
                this.ClearFilterButton.Visible = false;
                this.svAutoAppend.Visible = true;
            } else if ((this.mode == ConditionPanelMode.FilterList)) {
                // Means all buttons are hidden and minimized.
                this.SearchButton.Visible = false;
                this.svHighlight.Visible = false;
                this.ClearFilterButton.Visible = false;
                this.svAutoAppend.Visible = false;
            }else {
                // Means All buttons are show.
                this.SearchButton.Visible = true;
                this.svHighlight.Visible = true;
                this.ClearFilterButton.Visible = true;
                this.svAutoAppend.Visible = false;
            }

            foreach (ConditionBar control in this.GetConditionRows ()) {
                control.SetMode (this.mode);
            }
        }

        /// <summary>
        /// ConditionPanel内にRowアイテムを追加する。
        /// </summary>
        /// <returns>追加されたRowアイテム</returns>
        internal ConditionBar AddConditionRow () {
            // Relies on conditionItems listing the shown rows first, followed by spare ones, so
            // the entry at index ConditionCount is the first unused bar. Example: with three
            // pooled and two shown, conditionItems[2] is reused; with three pooled and three
            // shown, a fourth bar is created and appended.
            ConditionBar item;
            if (this.conditionItems.Count > this.ConditionCount) {
                // 追加領域があればそれを使う
                item = this.conditionItems[this.ConditionCount];
                // A reused bar is rebound to the current context and cleared, so no values from
                // its earlier use carry over.
                item.SetContext (this.context);
                item.Clear ();
            } else {
                // 再利用できるインスタンスが無ければ新規作成
                item = new ConditionBar (this.context);
                this.conditionItems.Add (item);
                // The ConditionChanged handler is attached once, at creation, so reused bars do
                // not pick up duplicate subscriptions.
                item.ConditionChanged += new EventHandler (this.ConditionItemClosedHandler);
            }
            // Mode and secondary context are applied on both the reuse and the create path, so an
            // attached row always reflects the panel's current settings.
            item.SetMode (this.mode);
            item.SetAwayContext (this.catalog);

            this.AttachConditionRow (item);
            return item;
        }

        /// <summary>
        /// AND条件のRowアイテムを追加する。
        /// </summary>
        /// <returns>追加されたRowアイテム</returns>
        internal ConditionBar AddEqualityCondition () {
            ConditionBar item = this.AddConditionRow ();
            item.Operator = ConditionOper.EQ;
            return item;
        }

        /// <summary>
        /// Reload runs before the row is placed. RowIndex is read from ConditionCount before the
        /// Add, so it equals the zero-based position the row takes at the end of the row panel.
        /// </summary>
        internal void AttachConditionRow (ConditionBar template) {
            template.Reload ();

            template.RowIndex = this.ConditionCount;
            this.flowLayoutPanel1.Controls.Add (template);
            template.Show ();
        }

        /// <summary>
        /// パネル内のアイテム変形時の挙動。
        /// </summary>
        internal void LayoutConditionRows () {
            // Stacks the visible rows top to bottom by hand: each row's top margin is added, the
            // row is placed, and the cursor moves past its height and bottom margin. Example at
            // scroll zero: margins of 3 and heights of 30 give tops of 3, 39 and 75, and a final Y
            // of 108.
            this.flowLayoutPanel1.SuspendLayout ();
            CustomPanel.BeginControlUpdate (this.flowLayoutPanel1);

            // The starting Y takes the scroll offset, which is negative once the row panel is
            // scrolled down, so rows are placed in scrolled coordinates.
            Point point = new Point ();

            // スクロール値を加算する。
            // これをしないと、スクロールする度に候補アイテムが縮んで見える。
            point.Y += this.flowLayoutPanel1.AutoScrollPosition.Y;

            // Widest visible row. Inquiry mode uses it for the horizontal scroll extent.
            int width = 0;
            int tabIndex = 0;
            // 各Containerのサイズと位置の再計算
            // Containerが一つ増えるごとにheightを増やす。
            foreach (Control item in this.flowLayoutPanel1.Controls) {
                // 非表示ならスキップする。
                if (item.Visible == false) {
                    // Hidden rows take no space and get no tab index, so the tab order counts only
                    // visible rows.
                    continue;
                }
                point.Y += item.Margin.Top;
                item.Location = point;
                // アイテムの高さ、下マージン分を移動
                point.Y += item.Height + item.Margin.Bottom;

                // アイテムの最大幅を記憶
                if (width < item.Width) {
                    width = item.Width;
                }

                // 表示順とタブ遷移順を合わせる
                item.TabIndex = tabIndex++;
            }
            CustomPanel.EndControlUpdate (this.flowLayoutPanel1);
            this.flowLayoutPanel1.ResumeLayout ();

            // コンテンツ全体のサイズを再計算
            int height = point.Y;
            // In Inquiry mode the panel sizes itself. If the rows are wider than the panel, a
            // project-scaled 17 is added to the height; otherwise the scroll width becomes the
            // panel width. The height is capped at a third of the parent's height. Example: a
            // parent 900 high and content 400 high give a panel of 300 plus the button strip, with
            // the rows scrolling over 400. In other modes only the vertical scroll extent is set,
            // with width 0, and the panel's height is left as it is.
            if (this.Mode == ConditionPanelMode.Inquiry) {
                // この時は利用者向けパネル
                // 自分の高さを必要最小限にし、ボタンを押しやすいに保つ。
                // パネルに全ての要素を表示できない場合、下の方にあるボタンほど押しづらくなるので、
                // パネル自身の高さは画面に対して一定比にまで制限する。表示しきれない要素はスクロールで操作する。
                if (this.Width < width) {
                    height += this.context.Project.Scale (17);
                } else {
                    width = this.Width;
                }

                // PARENT:MainFormの高さに対して、Panel自身の高さは1/3までしか許さない
                if ((this.Parent != null) && (this.Parent.Height / 3 < height)) {
                    this.Height = (this.Parent.Height / 3) + this.flowLayoutPanel2.Height;
                    this.flowLayoutPanel1.AutoScrollMinSize = new Size (width, height);
                } else {
                    this.Height = height + this.flowLayoutPanel2.Height;
                    this.flowLayoutPanel1.AutoScrollMinSize = new Size (width, 0);
                }
            } else {
                // この時はEditView:テーブルより下に常駐している編集向けパネル
                // 自信の高さを再計算しない。
                this.flowLayoutPanel1.AutoScrollMinSize = new Size (0, height);
                return;
            }
        }

        /// <summary>
        /// Runs when a row raises ConditionChanged, and the row is always cleared. If it is the
        /// only shown row, PanelClosed has a subscriber and the context holds no conditions, the
        /// whole panel reports itself closed. Otherwise the row is detached and reinserted in the
        /// pool just past the remaining shown rows, so it becomes the next bar that AddConditionRow
        /// reuses.
        /// </summary>
        void ConditionItemClosedHandler (object sender, EventArgs e) {
            ConditionBar item = (ConditionBar)sender;
            item.Clear ();

            if ((this.ConditionCount == 1) && (this.PanelClosed != null) && (this.context.ConditionList.Count == 0)) {
                //フィルタはすでに無いが、残っているパネルが一つならハイライトクリアとして閉じる
                this.PanelClosed (this, EventArgs.Empty);
            } else {
                // 入力済みのRowアイテムは、末尾に再配置しておく。
                this.flowLayoutPanel1.Controls.Remove (item);
                this.conditionItems.Remove (item);
                this.conditionItems.Insert (this.ConditionCount, item);
            }

            // Relayout runs on both branches, to close the gap left by a removed row or to redraw
            // a cleared one.
            this.LayoutConditionRows ();
        }

        /// <summary>
        /// ハイライトの可否を指定して、絞込処理を実行する。
        /// </summary>
        /// <param name="highlight">指定した条件に合致するレコードをハイライトするかどうか</param>
        internal void ApplyQuery (bool highlight) {
            // Replaces only the ByUser conditions and keeps those of other occasions. A row whose
            // built condition has no TargetProperty is skipped and uses up no priority number, so
            // priorities stay consecutive: rows A, empty, B get priorities 0 and 1.
            if (this.context == null) {
                return;
            }

            // ユーザが設定した条件を削除する。
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.ByUser);

            // フィルタ条件を組み立てる
            int incId = 0;
            foreach (ConditionBar item in this.GetConditionRows ()) {
                FilterCondition condition = item.CreateFilterCondition ();
                if (condition.TargetProperty != null) {
                    condition.Priority = incId++;
                    // The same highlight flag goes on every condition added in this pass.
                    condition.Highlighting = highlight;
                    this.context.ConditionList.Add (condition);
                }
            }

            // フィルタ条件の変更を通知
            this.TouchConditions ();
        }

        #region Public Method

        /// <summary>
        /// フィルタ条件項目を表示する。
        /// </summary>
        internal void RebuildConditionRows () {
            // Captures the current rows before the row panel is cleared, so the same bars are
            // re-attached in their old order. Only when there are more editable conditions than
            // captured rows does it add pooled or new bars. Priority is set to the condition's
            // index in the full ConditionList, so skipped conditions leave gaps: editable
            // conditions at indexes 0 and 2 keep priorities 0 and 2.
            List<ConditionBar> list = this.GetConditionRows ();
            this.flowLayoutPanel1.SuspendLayout ();
            CustomPanel.BeginControlUpdate (this.flowLayoutPanel1);

            // 表示領域を空にする。
            // 表示アイテムを使いまわすことにより、余計な複製を行わずに済む。
            this.ClearConditionRows ();
            List<FilterCondition> conditionList = this.context.ConditionList;
            // フィルタ条件を元に表示領域を組み立てる。
            for (int index = 0; index < conditionList.Count; index++) {
                FilterCondition condition = conditionList[index];

                // ユーザが編集できる条件だけを対象とする。
                if (condition.IsUserEditable == false) {
                    continue;
                }

                ConditionBar item;
                // ConditionCount grows by one with each attach, so it walks the captured list in
                // step with the editable conditions.
                int rowIndex = this.ConditionCount;
                if (rowIndex < list.Count) {
                    item = list[rowIndex];
                    this.AttachConditionRow (item);
                    item.SetMode (this.mode);
                } else {
                    // Rows beyond the captured ones come through AddEqualityCondition, already
                    // attached, set to the current mode and given the EQ operator before
                    // LoadFilterCondition fills them.
                    item = this.AddEqualityCondition ();
                }
                condition.Priority = index;
                item.LoadFilterCondition (condition);
                item.SetPanelVisible (true);
                item.Reload ();
            }
            CustomPanel.EndControlUpdate (this.flowLayoutPanel1);
            this.flowLayoutPanel1.ResumeLayout ();

            // Layout runs after the update and layout suspension end, so positions are computed
            // from the final set of rows.
            this.LayoutConditionRows ();
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// ハイライトせずに絞込を実行する。
        /// </summary>
        /// <param name="sender">イベントの発生主</param>
        /// <param name="e">汎用</param>
        void SearchButton_Click (object sender, EventArgs e) {
            this.ApplyQuery (false);
        }

        /// <summary>
        /// Execute highLighting from the set arguments.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HighlightButton_Click (object sender, EventArgs e) {
            this.ApplyQuery (true);
        }
        /// <summary>
        /// 条件欄に空き行を追加する。
        /// Add blank to the end of the conditional column.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AddBarButton_Click (object sender, EventArgs e) {
            // The new row is shown, laid out and focused before the panel relayout, so its final
            // size feeds the positions and the scroll extent.
            ConditionBar condition = this.AddEqualityCondition ();
            condition.SetPanelVisible (true);
            condition.LayoutControls ();
            condition.Focus ();
            // スクロール値を再計算する。
            this.LayoutConditionRows ();
        }

        /// <summary>
        /// ユーザが構成したフィルタ条件を削除する。
        /// Remove the filter conditions set by the user.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ClearFilterButton_Click (object sender, EventArgs e) {
            // ユーザが構成したフィルタだけを対象クリア
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.ByUser);
            // コマンド経由による絞込も同時に解除。
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.ByCommand);
            // Notifies even when nothing was removed, so listeners re-evaluate after every press.
            this.TouchConditions ();
        }

        private void svAutoAppend_Click (object sender, EventArgs e) {
            this.AutoAppending (this, e);
        }

        #endregion

        /// <summary>
        /// On load each shown row resizes its buttons and lays out its controls first, because the
        /// stacking in LayoutConditionRows depends on the rows' sizes.
        /// </summary>
        private void ConditionPanel_Load (object sender, EventArgs e) {
            foreach (ConditionBar item in this.GetConditionRows ()) {
                item.ResizeButtons ();
                item.Show ();
                item.LayoutControls ();
            }

            this.LayoutConditionRows ();
        }

        #region Inquiry Form Public Method
        /// <summary>
        /// Contextをパネルに割り当てる
        /// </summary>
        /// <param name="context">コンテキストオブジェクト</param>
        internal void SetContext (Context context) {
            // Only stores the reference. Rows already shown are not rebound here; AddConditionRow
            // rebinds a pooled bar when it reuses it.
            this.context = context;
        }
        /// <summary>
        /// 副コンテキストをConditionPanelにセットする。
        /// </summary>
        /// <param name="catalog">副コンテキスト</param>
        internal void SetSecondaryContext (Context catalog) {
            this.catalog = catalog;
        }

        /// <summary>
        /// Returns all filter semantics items inside the condition panel.
        /// </summary>
        /// <returns>all filter semantics items.</returns>
        internal List<ConditionBar> GetConditionRows () {
            // Returns a new list in display order, so callers can clear or rearrange the row panel
            // while still holding the rows.
            List<ConditionBar> list = new List<ConditionBar> (this.flowLayoutPanel1.Controls.Count);
            foreach (Control item in this.flowLayoutPanel1.Controls) {
                if (item is ConditionBar) {
                    list.Add (item as ConditionBar);
                }
            }
            return list;
        }

        /// <summary>
        /// なんらかの条件が変更された時の動作
        /// フィルタ条件を確定し、変更を通知する。
        /// </summary>
        private void TouchConditions () {
            // Context.Touch runs first, then QueryApplyed is raised if anything subscribed to it.
            this.context.Touch ();

            if (this.QueryApplyed != null) {
                this.QueryApplyed (this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clear Conditions panel
        /// </summary>
        internal void ClearConditionRows () {
            // Removes the rows from display only; they stay in conditionItems, ready for
            // AddConditionRow or RebuildConditionRows to reuse.
            this.flowLayoutPanel1.Controls.Clear ();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 現在パネルに表示されている条件でフィルタ条件を置き換える。
        /// </summary>
        internal void CollectConditions () {
            // Unlike ApplyQuery, this removes the Fixed and ByCommand conditions as well as the
            // ByUser ones. It then adds one condition from every enabled row, without checking
            // TargetProperty, setting priority or highlighting, or raising QueryApplyed.
            List<FilterCondition> conditionList = this.context.ConditionList;
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.Fixed);
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.ByCommand);
            this.context.RemoveConditionsByOccasion (FilterCondition.Occasion.ByUser);

            List<ConditionBar> controls = this.GetConditionRows ();
            foreach (ConditionBar condition in controls) {
                if (condition.Enabled == false) {
                    continue;
                }
                conditionList.Add (condition.CreateFilterCondition ());
            }
        }

        /// <summary>
        /// 保持するRowアイテムの一覧を解放する。
        /// </summary>
        /// <param name="disposing">マネージリソースを破棄するかどうか</param>
        protected override void Dispose (bool disposing) {
            // Clearing the pool only drops its references; bars still in the row panel are
            // disposed as child controls by the base call.
            if (disposing && (this.components != null)) {
                this.components.Dispose ();
            }
            if (this.conditionItems != null) {
                this.conditionItems.Clear ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// 条件を変更した時。
        /// </summary>
        public event EventHandler QueryApplyed;
        /// <summary>
        /// コントロールが終了する時。
        /// </summary>
        public event EventHandler PanelClosed;

        /// <summary>
        /// Append operator is clicked by user.
        /// </summary>
        public event EventHandler AutoAppending;

        #endregion

        private void InitializeComponent () {
            // Designer setup. Resources supply the layout and text, the click handlers are wired
            // here, and the strip holds search, highlight, clear, add and auto-append in that
            // order.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (ConditionPanel));
            this.flowLayoutPanel1 = new Panel ();
            this.flowLayoutPanel2 = new FlowLayoutPanel ();
            this.SearchButton = new Button ();
            this.ClearFilterButton = new Button ();
            this.AddBarButton = new Button ();
            this.svAutoAppend = new Button ();
            this.svHighlight = new Button ();
            this.flowLayoutPanel2.SuspendLayout ();
            this.SuspendLayout ();
            // 
            // panel1
            // 
            resources.ApplyResources (this.flowLayoutPanel1, "panel1");
            this.flowLayoutPanel1.Name = "panel1";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add (this.SearchButton);
            this.flowLayoutPanel2.Controls.Add (this.svHighlight);
            this.flowLayoutPanel2.Controls.Add (this.ClearFilterButton);
            this.flowLayoutPanel2.Controls.Add (this.AddBarButton);
            this.flowLayoutPanel2.Controls.Add (this.svAutoAppend);
            resources.ApplyResources (this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // SearchButton
            // 
            resources.ApplyResources (this.SearchButton, "SearchButton");
            this.SearchButton.Name = "SearchButton";
            this.SearchButton.UseVisualStyleBackColor = true;
            this.SearchButton.Click += new EventHandler (this.SearchButton_Click);
            // 
            // ClearFilterButton
            // 
            resources.ApplyResources (this.ClearFilterButton, "ClearFilterButton");
            this.ClearFilterButton.Name = "ClearFilterButton";
            this.ClearFilterButton.UseVisualStyleBackColor = true;
            this.ClearFilterButton.Click += new EventHandler (this.ClearFilterButton_Click);
            // 
            // AddBarButton
            // 
            resources.ApplyResources (this.AddBarButton, "AddBarButton");
            this.AddBarButton.Name = "AddBarButton";
            this.AddBarButton.UseVisualStyleBackColor = true;
            this.AddBarButton.Click += new EventHandler (this.AddBarButton_Click);
            // 
            // AutoAppendButton
            // 
            resources.ApplyResources (this.svAutoAppend, "AutoAppendButton");
            this.svAutoAppend.Name = "AutoAppendButton";
            this.svAutoAppend.UseVisualStyleBackColor = true;
            this.svAutoAppend.Click += new EventHandler (this.svAutoAppend_Click);
            // 
            // HighlightButton
            // 
            resources.ApplyResources (this.svHighlight, "HighlightButton");
            this.svHighlight.Name = "HighlightButton";
            this.svHighlight.UseVisualStyleBackColor = true;
            this.svHighlight.Click += new EventHandler (this.HighlightButton_Click);
            // 
            // ConditionPanel
            // 
            resources.ApplyResources (this, "$this");
            // Dpi scaling, so the resource sizes are adjusted to the display's DPI.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add (this.flowLayoutPanel1);
            this.Controls.Add (this.flowLayoutPanel2);
            this.Name = "ConditionPanel";
            this.Load += new EventHandler (this.ConditionPanel_Load);
            this.flowLayoutPanel2.ResumeLayout (false);
            this.ResumeLayout (false);
        }
    }
}
