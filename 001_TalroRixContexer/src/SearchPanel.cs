/*
 * A user control holding a vertical list of condition bars for one context, with buttons to
 * search, clear the user filter and add a bar. Searching rebuilds each visible bar's condition,
 * replaces the context's user-made conditions with copies of those conditions, resets the filters,
 * refreshes the records and raises QueryApplyed. In correspondence mode the search and clear
 * buttons are hidden and the bars scroll, while in search mode the control grows to fit them.
 * SetContext and SetLinkedContext must be called before bars are added, because each new bar takes
 * both contexts when it is created.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class SearchPanel : UserControl
    {
        private Context context;
        private Context linkedContext;
        /// <summary>
        /// Read when a bar is created and when sizing, so bars created before a mode change keep
        /// the mode they were created with.
        /// </summary>
        private bool correspondenceMode;
        private List<ConditionBar> conditionBars = new List<ConditionBar>();
        private IContainer components;
        private FlowLayoutPanel conditionPanel;
        private FlowLayoutPanel buttonPanel;
        private Button clearFilterButton;
        private Button searchButton;
        private Button addBarButton;

        public SearchPanel()
        {
            this.InitializeComponent();
        }

        public bool CorrespondenceMode
        {
            get
            {
                return this.correspondenceMode;
            }
            set
            {
                this.correspondenceMode = value;
                this.UpdateButtons();
            }
        }

        /// <summary>
        /// The add button stays visible in both modes; only search and clear are hidden in
        /// correspondence mode.
        /// </summary>
        private void UpdateButtons()
        {
            this.searchButton.Visible = !this.correspondenceMode;
            this.clearFilterButton.Visible = !this.correspondenceMode;
        }

        internal ConditionBar AddNewBar()
        {
            var bar = new ConditionBar(this.context);

            bar.SetMode(this.correspondenceMode ? ConditionPanelMode.Correspondence : ConditionPanelMode.Search);
            bar.SetAwayContext(this.linkedContext);
            // New bars start with the equality operator.
            bar.Operator = ConditionOper.EQ;
            this.AddBar(bar);

            return bar;
        }

        internal void AddBar(ConditionBar e)
        {
            // RowIndex is the bar's 0-based position, taken before the bar is added: the first bar
            // gets 0 and the second gets 1.
            e.RowIndex = this.conditionBars.Count;
            // Any ConditionChanged from a bar is handled as a request to close that bar.
            e.ConditionChanged += new EventHandler(this.OnBarClosed);

            this.conditionBars.Add(e);
            this.conditionPanel.Controls.Add(e);
            e.Visible = true;

            int bottom = e.Bottom;

            // Correspondence mode lets the control scroll down to the newest bar; search mode
            // instead sets the height to that bar's bottom plus the button row.
            if (this.correspondenceMode)
            {
                this.AutoScrollMinSize = new System.Drawing.Size(0, bottom);
            }
            else
            {
                this.Height = bottom + this.buttonPanel.Height;
            }
        }

        #region イベント処理

        private void OnBarClosed(object sender, EventArgs e)
        {
            ConditionBar bar = (ConditionBar)sender;
            bar.Clear();

            // The last bar is kept and PanelClosed is raised instead, so the owner can close the
            // whole panel; if no one listens, even the last bar is removed.
            if (this.conditionBars.Count == 1 && this.PanelClosed != null)
            {
                this.PanelClosed(this, EventArgs.Empty);
            }
            else
            {
                this.conditionBars.Remove(bar);
                bar.Dispose();
            }

            // The height is rebuilt from the lowest remaining bar; with no bars left, num stays 0
            // and only the button row's height remains.
            if (!this.correspondenceMode)
            {
                int num = 0;

                foreach (ConditionBar other in this.conditionBars)
                {
                    if (other.Bottom > num)
                    {
                        num = other.Bottom;
                    }
                }

                Height = num + this.buttonPanel.Height;
            }
        }

        internal void ApplyConditions()
        {
            // With no context there is nothing to filter, and no records are refreshed and
            // QueryApplyed is not raised.
            if (this.context == null)
            {
                return;
            }

            // Removes only user-made conditions, so conditions from other sources stay in the
            // list.
            this.context.RemoveConditionsByOccasion(FilterCondition.Occasion.ByUser);

            int num = 0;

            foreach (ConditionBar bar in this.conditionBars)
            {
                if (bar.Visible)
                {
                    bar.RebuildCondition();
                    // Bars with no target property add no condition and do not use up a priority:
                    // for bars A, B and C where B has none, A gets 0 and C gets 1.
                    if (bar.CurrentCondition.TargetProperty != null)
                    {
                        bar.CurrentCondition.Priority = num++;

                        FilterCondition filterCondition = FilterCondition.Create(this.context, bar.CurrentCondition.Operator, FilterCondition.Occasion.ByUser);
                        filterCondition.Copy(bar.CurrentCondition);
                        this.context.ConditionList.Add(filterCondition);

                        // The second condition is added only when the bar's UseSecondCondition flag is set and it
                        // exists; it shares the first one's priority.
                        if (bar.UseSecondCondition)
                        {
                            if (bar.SecondCondition != null)
                            {
                                filterCondition = FilterCondition.Create(this.context, bar.SecondCondition.Operator, FilterCondition.Occasion.ByUser);
                                filterCondition.Copy(bar.SecondCondition);
                                this.context.ConditionList.Add(filterCondition);
                            }
                        }
                    }
                }
            }

            // ResetFilters runs after all conditions are in the list, so the filter is rebuilt
            // once from the full set.
            this.context.ResetFilters();
            this.RefreshRecords();
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            this.ApplyConditions();
        }

        private void AddBarButton_Click(object sender, EventArgs e)
        {
            ConditionBar bar = this.AddNewBar();
            bar.SetPanelVisible(true);
        }

        internal void SetContext(Context e)
        {
            this.context = e;
        }

        internal void SetLinkedContext(Context e)
        {
            this.linkedContext = e;
        }

        internal List<ConditionBar> ConditionBars
        {
            get
            {
                return this.conditionBars;
            }
        }

        private void ClearFilterButton_Click(object sender, EventArgs e)
        {
            // Unlike ApplyConditions, this does not check context for null and does not call
            // ResetFilters before refreshing.
            this.context.RemoveConditionsByOccasion(FilterCondition.Occasion.ByUser);
            this.RefreshRecords();
        }

        private void RefreshRecords()
        {
            this.context.RefreshRecords();

            // QueryApplyed follows every refresh, after both a search and a filter clear.
            if (this.QueryApplyed != null)
            {
                this.QueryApplyed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region カスタムイベント

        public event EventHandler QueryApplyed;
        public event EventHandler PanelClosed;

        #endregion

        internal void ClearBars()
        {
            // Empties the list and the layout panel together so that they keep the same bars.
            this.conditionBars.Clear();
            this.conditionPanel.Controls.Clear();
        }

        private void SearchPanel_Load(object sender, EventArgs e)
        {
            // Bars added before the control loaded are reloaded and shown here.
            foreach(ConditionBar bar in this.conditionBars)
            {
                bar.Reload();
                bar.Visible = true;
            }
        }

        #region Windows フォーム デザイナー で生成されたコード

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // Empties the bar list without disposing the bars it holds.
            if (this.conditionBars != null)
            {
                this.conditionBars.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The condition panel fills the control and the button row is docked at the bottom, so
        /// sizing in AddBar and OnBarClosed adds the button row's height to the bars' bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.conditionPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.searchButton = new System.Windows.Forms.Button();
            this.clearFilterButton = new System.Windows.Forms.Button();
            this.addBarButton = new System.Windows.Forms.Button();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();

            //
            // searchConditionPanel
            //
            this.conditionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.conditionPanel.Location = new System.Drawing.Point(0, 0);
            this.conditionPanel.Name = "flowLayoutPanel1";
            this.conditionPanel.Size = new System.Drawing.Size(666, 294);
            this.conditionPanel.TabIndex = 0;

            //
            // flowLayoutPanel2
            //
            this.buttonPanel.Controls.Add(this.searchButton);
            this.buttonPanel.Controls.Add(this.clearFilterButton);
            this.buttonPanel.Controls.Add(this.addBarButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 294);
            this.buttonPanel.Name = "flowLayoutPanel2";
            this.buttonPanel.Size = new System.Drawing.Size(666, 39);
            this.buttonPanel.TabIndex = 0;

            //
            // searchButton
            //
            this.searchButton.Location = new System.Drawing.Point(3, 3);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(128, 30);
            this.searchButton.TabIndex = 0;
            this.searchButton.Text = "検索";
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.SearchButton_Click);

            //
            // clearFilterButton
            //
            this.clearFilterButton.Location = new System.Drawing.Point(137, 3);
            this.clearFilterButton.Name = "clearFilterButton";
            this.clearFilterButton.Size = new System.Drawing.Size(112, 30);
            this.clearFilterButton.TabIndex = 1;
            this.clearFilterButton.Text = "フィルタ解除";
            this.clearFilterButton.UseVisualStyleBackColor = true;
            this.clearFilterButton.Click += new System.EventHandler(this.ClearFilterButton_Click);

            //
            // addBarButton
            //
            this.addBarButton.Location = new System.Drawing.Point(255, 3);
            this.addBarButton.Name = "addBarButton";
            this.addBarButton.Size = new System.Drawing.Size(112, 30);
            this.addBarButton.TabIndex = 2;
            this.addBarButton.Text = "条件追加";
            this.addBarButton.UseVisualStyleBackColor = true;
            this.addBarButton.Click += new System.EventHandler(this.AddBarButton_Click);

            //
            // SearchPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.conditionPanel);
            this.Controls.Add(this.buttonPanel);
            this.Name = "SearchPanel";
            this.Size = new System.Drawing.Size(666, 333);
            this.Load += new System.EventHandler(this.SearchPanel_Load);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
