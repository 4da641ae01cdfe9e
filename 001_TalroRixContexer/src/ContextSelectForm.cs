/*
 * Shows a project's contexts as a checked list of Ids and hands the checked ones back as Context
 * objects. The list holds either the contexts of one Context.UseType or every context, and a
 * search box narrows it further. The list is built only in Filtering, first at Load and again on
 * each search edit, so uncheckedIds carries the user's check marks across rebuilds. The search box
 * uses grey text to mark its placeholder, and the filter ignores grey text. Set SelectedContexts
 * only after the form has loaded, and read it after the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    class ContextSelectForm : Form
    {
        /// <summary>
        /// Supplies ContextClassList for building the list and GetContext for turning a checked Id
        /// back into a Context.
        /// </summary>
        Project project;
        /// <summary>
        /// Usage type a context must match to be listed; ignored when all is true.
        /// </summary>
        Context.UseType use;
        /// <summary>
        /// When true, every context is listed whatever its type.
        /// </summary>
        bool all;
        /// <summary>
        /// Trimmed search text; null or empty means no text filter.
        /// </summary>
        string searchSubString;
        /// <summary>
        /// Ids the user has left unchecked. Any Id not in this set is listed as checked, so a
        /// context shown for the first time starts checked.
        /// </summary>
        HashSet<string> uncheckedIds = new HashSet<string>();

        /// <summary>
        /// The type filter is assigned after the chained constructor has built the controls. This
        /// works because the list is not filled until Load.
        /// </summary>
        public ContextSelectForm(Project p, Context.UseType ut)
            : this(p, false)
        {
            use = ut;
        }

        public ContextSelectForm(Project p, bool align)
        {
            this.project = p;
            this.all = align;
            InitComponent();
        }

        /// <summary>
        /// Fills the list for the first time, once use and all have their final values.
        /// </summary>
        private void FormWindow_Load(object sender, EventArgs e)
        {
            Filtering();
        }
        /// <summary>
        /// Rebuilds the list from scratch, keeping the check state of items the user has already
        /// seen.
        /// </summary>
        private void Filtering()
        {
            ContextCheckedListBox.BeginUpdate();
            // Records the state of every listed item before the list is cleared. Items hidden by
            // the search keep the state recorded for them earlier: uncheck B, filter B out, then
            // clear the search, and B comes back unchecked.
            for (int i = 0; i < ContextCheckedListBox.Items.Count; i++)
            {
                string id = (string)ContextCheckedListBox.Items[i];
                if (ContextCheckedListBox.GetItemChecked(i))
                    uncheckedIds.Remove(id);
                else
                    uncheckedIds.Add(id);
            }
            ContextCheckedListBox.Items.Clear();
            foreach (Context context in project.ContextClassList)
            {
                // Case-insensitive substring match on the Id under the current culture; an empty
                // search string skips this test.
                if (!string.IsNullOrEmpty(searchSubString)
                    && context.Id.IndexOf(searchSubString, StringComparison.CurrentCultureIgnoreCase) == -1)
                    continue;
                // Items are added in ContextClassList order; the second argument gives each item
                // its starting check state.
                if (all || context.ContextType == use)
                    ContextCheckedListBox.Items.Add(context.Id, !uncheckedIds.Contains(context.Id));
            }
            ContextCheckedListBox.EndUpdate();
        }
        private void SelectAllButton_Click(object sender, EventArgs e)
        {
            // Changes only the items currently listed; uncheckedIds picks up the change at the
            // next rebuild.
            for (int index = 0; index < ContextCheckedListBox.Items.Count; ++index)
                ContextCheckedListBox.SetItemChecked(index, true);
        }
        private void ResetButton_Click(object sender, EventArgs e)
        {
            for (int index = 0; index < ContextCheckedListBox.Items.Count; ++index)
                ContextCheckedListBox.SetItemChecked(index, false);
        }
        private void WriteButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog. Enter runs this handler too, because
            // this button is the AcceptButton.
            this.DialogResult = DialogResult.OK;
        }

        public List<Context> SelectedContexts
        {
            get
            {
                // Only listed items are read, so a checked context hidden by the search text is
                // not returned. Each checked Id is resolved with GetContext, in list order.
                List<Context> selection = new List<Context>();
                CheckedListBox.ObjectCollection items = ContextCheckedListBox.Items;
                for (int i = 0; i < items.Count; i++)
                {
                    if (ContextCheckedListBox.GetItemChecked(i))
                    {
                        string name = (string)(items[i]);
                        Context context = project.GetContext(name);
                        selection.Add(context);
                    }
                }
                return selection;
            }
            // The setter unchecks the given contexts that are currently listed.
            set
            {
                // Has an effect only after Load has filled the list, because the list is empty
                // before that. The unchecked state reaches uncheckedIds at the next Filtering
                // pass.
                CheckedListBox.ObjectCollection items = ContextCheckedListBox.Items;
                foreach (Context context in value)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (context.Id == (string)items[i])
                            ContextCheckedListBox.SetItemChecked(i, false);
                    }
                }
            }
        }

        /// <summary>
        /// このフォームの表示中の入力キーオーバーライド。
        /// </summary>
        /// <param name="keyData">押された状態のキー。</param>
        /// <returns>キーメッセージが処理された場合は true。</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape closes the form without setting DialogResult, so a modal ShowDialog returns
            // Cancel.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            // Grey text means the placeholder is showing, so neither writing nor clearing the
            // placeholder filters the list.
            if (SearchTextBox.ForeColor == SystemColors.GrayText)
                return;
            // The text box keeps what was typed; only the search string is trimmed.
            searchSubString = SearchTextBox.Text.Trim();
            Filtering();
        }

        void SearchTextBox_Enter(object sender, EventArgs e)
        {
            if (SearchTextBox.ForeColor != SystemColors.GrayText)
                return;
            // The box is cleared while its text is still grey, so the resulting TextChanged
            // returns early; only then does the colour switch to normal.
            SearchTextBox.Clear();
            SearchTextBox.ForeColor = SystemColors.WindowText;
        }

        void SearchTextBox_Leave(object sender, EventArgs e)
        {
            // The placeholder returns only when the box loses focus while empty. Nothing sets it
            // at load, so the box starts blank.
            if (SearchTextBox.TextLength > 0)
                return;
            // The colour is set before the text, so the placeholder's own TextChanged is ignored
            // and the filter keeps its last value.
            SearchTextBox.ForeColor = SystemColors.GrayText;
            SearchTextBox.Text = ContexerDialog.SearchIcon + "検索";
        }

        /// <summary>
        /// 使用しているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true、破棄しない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitComponent()
        {
            this.ContextCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.SelectAllButton = new System.Windows.Forms.Button();
            this.ResetButton = new System.Windows.Forms.Button();
            this.WriteButton = new System.Windows.Forms.Button();
            this.SearchTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // ContextCheckedListBox
            // 
            this.ContextCheckedListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            // CheckOnClick toggles an item on a single click; IntegralHeight false lets the list
            // fill its anchored area exactly.
            this.ContextCheckedListBox.CheckOnClick = true;
            this.ContextCheckedListBox.FormattingEnabled = true;
            this.ContextCheckedListBox.IntegralHeight = false;
            this.ContextCheckedListBox.Location = new System.Drawing.Point(12, 37);
            this.ContextCheckedListBox.Name = "ContextCheckedListBox";
            this.ContextCheckedListBox.Size = new System.Drawing.Size(280, 183);
            this.ContextCheckedListBox.TabIndex = 0;
            // 
            // SelectAllButton
            // 
            this.SelectAllButton.Image = global::TalroRix.Contexer.Properties.Resources.checkbox_16xLG;
            this.SelectAllButton.Location = new System.Drawing.Point(12, 226);
            this.SelectAllButton.Name = "SelectAllButton";
            this.SelectAllButton.Size = new System.Drawing.Size(40, 23);
            this.SelectAllButton.TabIndex = 1;
            this.SelectAllButton.UseVisualStyleBackColor = true;
            this.SelectAllButton.Click += new System.EventHandler(this.SelectAllButton_Click);
            // 
            // ResetButton
            // 
            this.ResetButton.Image = global::TalroRix.Contexer.Properties.Resources.ControlIcon_16xLG;
            this.ResetButton.Location = new System.Drawing.Point(58, 226);
            this.ResetButton.Name = "ResetButton";
            this.ResetButton.Size = new System.Drawing.Size(40, 23);
            this.ResetButton.TabIndex = 2;
            this.ResetButton.UseVisualStyleBackColor = true;
            this.ResetButton.Click += new System.EventHandler(this.ResetButton_Click);
            // 
            // WriteButton
            // 
            this.WriteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.WriteButton.Location = new System.Drawing.Point(217, 226);
            this.WriteButton.Name = "WriteButton";
            this.WriteButton.Size = new System.Drawing.Size(75, 23);
            this.WriteButton.TabIndex = 0;
            this.WriteButton.Text = "OK";
            this.WriteButton.UseVisualStyleBackColor = true;
            this.WriteButton.Click += new System.EventHandler(this.WriteButton_Click);
            // 
            // SearchTextBox
            // 
            this.SearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchTextBox.Location = new System.Drawing.Point(12, 12);
            this.SearchTextBox.Name = "searchTextBox";
            this.SearchTextBox.Size = new System.Drawing.Size(280, 19);
            this.SearchTextBox.TabIndex = 3;
            this.SearchTextBox.TextChanged += new EventHandler(SearchTextBox_TextChanged);
            this.SearchTextBox.Enter += new EventHandler(SearchTextBox_Enter);
            this.SearchTextBox.Leave += new EventHandler(SearchTextBox_Leave);
            // 
            // ContextSelectForm
            // 
            this.AcceptButton = this.WriteButton;
            // Layout values are in 96-DPI units and are scaled to the screen's DPI.
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(304, 261);
            this.Controls.Add(this.ResetButton);
            this.Controls.Add(this.SelectAllButton);
            this.Controls.Add(this.WriteButton);
            this.Controls.Add(this.ContextCheckedListBox);
            this.Controls.Add(this.SearchTextBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContextSelectForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "コンテキストの選択";
            // Load triggers the first Filtering call.
            this.Load += new System.EventHandler(this.FormWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private CheckedListBox ContextCheckedListBox;
        private Button SelectAllButton;
        private Button ResetButton;
        private Button WriteButton;
        private TextBox SearchTextBox;
    }

}
