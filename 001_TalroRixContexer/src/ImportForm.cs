/*
 * Lets the user pick named items from a chosen project and hands them to an import enumerator.
 * Before showing the form, the caller sets SourceProject, which fills the project field, and
 * Enumerator. Load fills the project combo from that project's app templates, and the "…" button
 * can add a project read from a file through ProjectImporter. Choosing a project asks the
 * enumerator for its item names. These appear in a sorted checked list that a search box narrows,
 * while checkList holds the checked names across rebuilds. The Import button passes the form and
 * the chosen project to the enumerator, which reads the user's choices through the public
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	public class ImportForm : Form
	{
		/// <summary>
		/// Set through SourceProject. Its AppTemplateList seeds the combo, and its DataHub supplies
		/// the ProjectImporter.
		/// </summary>
		private Project project;
		/// <summary>
		/// Trimmed search text; null or empty lists every item.
		/// </summary>
		string filterSubString;
		/// <summary>
		/// Set through Enumerator. It lists the item names of a project and performs the import.
		/// </summary>
		IImportEnumerator itemEnumerator;
		/// <summary>
		/// Project chosen in the combo and handed to the enumerator on import; null until a project
		/// is chosen.
		/// </summary>
		private Project sourceProject;
		/// <summary>
		/// Parallel to ProjectComboBox.Items: entry i is the project for combo item i, so the two
		/// must always be appended together.
		/// </summary>
		List<Project> projectList = new List<Project>();
		/// <summary>
		/// Every item name of the chosen project; the list box shows only the names that match the
		/// search.
		/// </summary>
		List<string> itemList = new List<string>();
		/// <summary>
		/// Checked names, including those hidden by the search. ItemCheck keeps it up to date, and
		/// it is cleared whenever the chosen project changes.
		/// </summary>
		List<string> checkList = new List<string>();
		/// <summary>
		/// Used for the window caption and for the file dialog title.
		/// </summary>
		string title;

        public ImportForm()
		{
			InitComponent();
			// Restores saved form settings under the same key that ImportForm_FormClosing saves
			// to.
			SettingManager.RestoreObject<Form>("ImportForm.Region", this);
        }

        /// <summary>
        /// フォームがロードされた時に発生するイベント処理。
        /// </summary>
        private void ImportForm_Load(object sender, EventArgs e)
		{
			// The box starts empty, so this shows the grey placeholder before the user types
			// anything.
			SearchTextBox_Leave(SearchTextBox, EventArgs.Empty);

			// Templates with No 0 are skipped. Every other template adds its ImportProject and
			// Name at matching indexes. Adding combo items selects none, so the item list stays
			// empty until the user picks a project.
			foreach (AppTemplate link in project.AppTemplateList)
			{
				if (link.No != 0)
				{
					projectList.Add(link.ImportProject);
					ProjectComboBox.Items.Add(link.Name);
				}
			}
			// With no template projects, the file chooser opens at once. If that adds nothing
			// either (no enumerator, the dialog cancelled, or ReadProject returned null), setting
			// DialogResult closes the dialog as cancelled.
			if (projectList.Count == 0)
				SelectCtpButton_Click(SelectCtpButton, EventArgs.Empty);
			if (projectList.Count == 0)
				DialogResult = DialogResult.Cancel;
		}
		void ItemCheckedListBoxFilter()
		{
			// Clear raises no ItemCheck, so checkList keeps names that are filtered out, and they
			// come back checked. With checkList {Orders, Users} and the search "ord", only Orders
			// shows, checked; clearing the search shows both, checked.
			bool isFiltered = !string.IsNullOrEmpty(filterSubString);
			this.ItemCheckedListBox.BeginUpdate();
			ItemCheckedListBox.Items.Clear();
			foreach (string item in this.itemList)
			{
				if (isFiltered && item.IndexOf(filterSubString, StringComparison.CurrentCultureIgnoreCase) == -1)
					continue;
                ItemCheckedListBox.Items.Add(item);

                // 元に戻した場合はチェックも戻す
                if (checkList.Contains(item))
                {
                    // The list is Sorted, so a new item's index differs from its loop position and
                    // has to be looked up. Checking the item raises ItemCheck, whose Contains test
                    // stops checkList from getting a duplicate.
                    int i = ItemCheckedListBox.Items.IndexOf(item);
                    ItemCheckedListBox.SetItemChecked(i, true);
                }
            }
			ItemCheckedListBox.EndUpdate();
		}

		private void ImportButton_Click(object sender, EventArgs e)
		{
			// A null enumerator counts as complete. A false result from Import keeps the dialog
			// open so the user can change the selection and try again.
			bool complete = true;
			this.Cursor = Cursors.WaitCursor;
			if (itemEnumerator != null)
				complete = itemEnumerator.Import(this, sourceProject);
			this.Cursor = Cursors.Default;
            if (complete)
                this.DialogResult = DialogResult.OK;
        }
		private void SelectAllButton_Click(object sender, EventArgs e)
		{
			// SetItemChecked raises ItemCheck for each item, so checkList follows along. Only
			// listed items change, so names hidden by the search keep their state.
			for (int i = 0; i < ItemCheckedListBox.Items.Count; i++)
				ItemCheckedListBox.SetItemChecked(i, true);
		}
		private void ReleaseAllButton_Click(object sender, EventArgs e)
		{
			// Checked names hidden by the search stay in checkList after this.
			for (int i = 0; i < ItemCheckedListBox.Items.Count; i++)
				ItemCheckedListBox.SetItemChecked(i, false);
		}
		private void SearchTextBox_TextChanged(object sender, EventArgs e)
		{
			// Grey text means the placeholder is showing, so setting or clearing it does not
			// filter.
			if (SearchTextBox.ForeColor == SystemColors.GrayText)
				return;
			filterSubString = this.SearchTextBox.Text.Trim();
			ItemCheckedListBoxFilter();
		}

		private void SearchTextBox_Enter(object sender, EventArgs e)
		{
			if (SearchTextBox.ForeColor != SystemColors.GrayText)
				return;
			// The box is cleared while still grey, so the resulting TextChanged returns early.
			SearchTextBox.Clear();
			SearchTextBox.ForeColor = SystemColors.WindowText;
		}

		private void SearchTextBox_Leave(object sender, EventArgs e)
		{
			if (SearchTextBox.TextLength > 0)
				return;
			// Grey is set before the placeholder text, so that text's TextChanged does not filter.
			SearchTextBox.ForeColor = SystemColors.GrayText;
			SearchTextBox.Text = ContexerDialog.SearchIcon + "検索";
		}
		public List<string> CheckedList
		{
			// Returns the live list that ItemCheck keeps updated.
			get { return checkList; }
			// Replaces the live list. Choosing a project later clears whichever list is held,
			// including one passed in here. The list box shows the new checks only at the next
			// filter pass.
			set { checkList = value; }
        }
        public string TargetName { 
			get { return title; }
			set { 
				title = value;
				// The same title also heads the file chooser opened by SelectCtpButton_Click.
				this.Text = title + "のインポート";
			}
		}
		public string Prefix {
			// Read from the text box at the moment of the call.
			get { return PrefixTextBox.Text; }
		}
		public bool Overwrite {
			get { return OverwriteCheckBox.Checked; }
		}
		public bool ImportDepends
		{
			get { return ImportDependsCheckBox.Checked; }
		}

		/// <summary>
		/// Sets the project field, not sourceProject. It must be set before the form loads, because
		/// Load reads its AppTemplateList.
		/// </summary>
		internal Project SourceProject { get { return project; } set { project = value; } }
		/// <summary>
		/// Must be set before a project is chosen: the combo handler and LoadProject call Enumerate
		/// with no null check.
		/// </summary>
		internal IImportEnumerator Enumerator { get { return itemEnumerator; } set { itemEnumerator = value; } }

		private void SelectCtpButton_Click(object sender, EventArgs e)
        {
            // Without an enumerator nothing can list the file's items, so the chooser is not
            // shown.
            if (itemEnumerator == null)
                return;
			// true restricts the chooser's main filter to ctp and ctt files.
			string fileName = ShowOpenFileDialog(title, true);
			if (fileName == null)
				return;
			ProjectImporter store = project.DataHub.GetService<ProjectImporter>();

			this.Cursor = Cursors.WaitCursor;
			// Null from ReadProject leaves the dialog as it was.
			Project readProject = store.ReadProject(fileName);
			this.Cursor = Cursors.Default;
			if (readProject == null)
				return;
			this.sourceProject = readProject;
            LoadProject(sourceProject);
		}
        internal void LoadProject(Project newProject)
        {
            // Appends the project to the combo and selects it; null is ignored. Loading the same
            // project twice adds a second combo entry.
            if (newProject == null)
                return;
            this.itemList = itemEnumerator.Enumerate(newProject);
            checkList.Clear();
            ItemCheckedListBoxFilter();
            // The project must be appended to projectList before SelectedIndex is set. The new
            // last index always differs from the current one, so the SelectedIndexChanged handler
            // runs, reads projectList at that index and sets sourceProject. Callers other than
            // SelectCtpButton_Click therefore also get sourceProject set.
            projectList.Add(newProject);
            ProjectComboBox.Items.Add(newProject.Name);
            ProjectComboBox.SelectedIndex = projectList.Count - 1;
        }

        private void ProjectComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int index = ProjectComboBox.SelectedIndex;
			// -1 means no item is selected.
			if (index == -1) return;
            sourceProject = projectList[index];
			this.itemList = itemEnumerator.Enumerate(sourceProject);
            // Checks belong to the previous project's names, so they are dropped before the new
            // names are listed.
            checkList.Clear();
            ItemCheckedListBoxFilter();
        }

        private void ItemCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before the state changes, so NewValue is the state being set. The
			// Contains test keeps each name in checkList only once.
			string itemText = (string)ItemCheckedListBox.Items[e.Index];
			if (e.NewValue == CheckState.Checked)
			{
				if (!checkList.Contains(itemText))
				    checkList.Add(itemText);
			}
			else
                checkList.Remove(itemText);
        }


        /// <summary>
        /// このフォームの表示中の入力キーオーバーライド。
        /// </summary>
        /// <param name="keyData">押された状態のキー。</param>
        /// <returns>キーメッセージが処理された場合は true。</returns>
        protected override bool ProcessDialogKey(Keys keyData)
	    {
		    // No CancelButton is set, so Escape is handled here; closing without a DialogResult
		    // makes ShowDialog return Cancel.
		    if (keyData == Keys.Escape)
		    {
			    Close();
			    return true;
            }
		    return base.ProcessDialogKey(keyData);
	    }

        private void ImportForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            // Cancel stops the framework's default help mode once the manual page has been opened.
            Startup.OpenManualPage("ImportForm");
            e.Cancel = true;
        }

        private void ImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs however the dialog closes, saving under the key the constructor restores.
            SettingManager.SaveObject<Form>("ImportForm.Region", this);
        }

        /// <summary>
        /// ファイルダイアログで定義インポートファイル（.ctp, .csv）の名前を選択する。
        /// 選択された場合はそのファイル名を戻し、キャンセルされた場合はNullを戻す。
        /// </summary>
        /// <returns></returns>
        internal static string ShowOpenFileDialog(string title, bool exProjectFile)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = title + "のインポート";
            // true offers only ctp and ctt files; false also offers csv. Both filters keep an
            // all-files entry.
            if (exProjectFile)
            {
                dialog.Filter = "コンテキサー業務アプリ (ctp,ctt)|*.ctp;*.ctt|すべてのファイル|*.*";
            } else { 
            dialog.Filter = "インポート可能ファイル (ctp,csv,ctt)|*.ctp;*.csv;*.ctt|すべてのファイル|*.*";
            }
            // Any result other than Cancel returns the chosen path.
            if (dialog.ShowDialog() == DialogResult.Cancel)
                return null;
            return dialog.FileName;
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
            this.ItemCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.ImportButton = new System.Windows.Forms.Button();
            this.SelectAllButton = new System.Windows.Forms.Button();
            this.ReleaseAllButton = new System.Windows.Forms.Button();
            this.SearchTextBox = new System.Windows.Forms.TextBox();
            this.PrefixTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.OverwriteCheckBox = new System.Windows.Forms.CheckBox();
            this.ProjectComboBox = new System.Windows.Forms.ComboBox();
            this.SelectCtpButton = new System.Windows.Forms.Button();
            this.ImportDependsCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ItemCheckedListBox
            // 
            this.ItemCheckedListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ItemCheckedListBox.CheckOnClick = true;
            this.ItemCheckedListBox.FormattingEnabled = true;
            this.ItemCheckedListBox.IntegralHeight = false;
            this.ItemCheckedListBox.Location = new System.Drawing.Point(18, 98);
            this.ItemCheckedListBox.Margin = new System.Windows.Forms.Padding(4);
            this.ItemCheckedListBox.Name = "ItemCheckedListBox";
            this.ItemCheckedListBox.Size = new System.Drawing.Size(401, 174);
            // Keeps the names in alphabetical order, which is why ItemCheckedListBoxFilter looks
            // up each item's index.
            this.ItemCheckedListBox.Sorted = true;
            this.ItemCheckedListBox.TabIndex = 3;
            this.ItemCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ItemCheckedListBox_ItemCheck);
            // 
            // ImportButton
            // 
            this.ImportButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ImportButton.Location = new System.Drawing.Point(307, 400);
            this.ImportButton.Margin = new System.Windows.Forms.Padding(4);
            this.ImportButton.Name = "ImportButton";
            this.ImportButton.Size = new System.Drawing.Size(112, 34);
            this.ImportButton.TabIndex = 11;
            this.ImportButton.Text = "インポート";
            this.ImportButton.UseVisualStyleBackColor = true;
            this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
            // 
            // SelectAllButton
            // 
            this.SelectAllButton.AccessibleName = "すべてチェック";
            this.SelectAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.SelectAllButton.Image = global::TalroRix.Contexer.Properties.Resources.checkbox_16xLG;
            this.SelectAllButton.Location = new System.Drawing.Point(18, 282);
            this.SelectAllButton.Margin = new System.Windows.Forms.Padding(4);
            this.SelectAllButton.Name = "SelectAllButton";
            this.SelectAllButton.Size = new System.Drawing.Size(52, 34);
            this.SelectAllButton.TabIndex = 5;
            this.SelectAllButton.UseVisualStyleBackColor = true;
            this.SelectAllButton.Click += new System.EventHandler(this.SelectAllButton_Click);
            // 
            // ReleaseAllButton
            // 
            this.ReleaseAllButton.AccessibleName = "すべてのチェックを解除";
            this.ReleaseAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ReleaseAllButton.Image = global::TalroRix.Contexer.Properties.Resources.ControlIcon_16xLG;
            this.ReleaseAllButton.Location = new System.Drawing.Point(78, 282);
            this.ReleaseAllButton.Margin = new System.Windows.Forms.Padding(4);
            this.ReleaseAllButton.Name = "ReleaseAllButton";
            this.ReleaseAllButton.Size = new System.Drawing.Size(57, 34);
            this.ReleaseAllButton.TabIndex = 6;
            this.ReleaseAllButton.UseVisualStyleBackColor = true;
            this.ReleaseAllButton.Click += new System.EventHandler(this.ReleaseAllButton_Click);
            // 
            // SearchTextBox
            // 
            this.SearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchTextBox.Location = new System.Drawing.Point(18, 60);
            this.SearchTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.SearchTextBox.Name = "SearchTextBox";
            this.SearchTextBox.Size = new System.Drawing.Size(399, 30);
            this.SearchTextBox.TabIndex = 4;
            this.SearchTextBox.TextChanged += new System.EventHandler(this.SearchTextBox_TextChanged);
            this.SearchTextBox.Enter += new System.EventHandler(this.SearchTextBox_Enter);
            this.SearchTextBox.Leave += new System.EventHandler(this.SearchTextBox_Leave);
            // 
            // PrefixTextBox
            // 
            this.PrefixTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.PrefixTextBox.Location = new System.Drawing.Point(89, 358);
            this.PrefixTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.PrefixTextBox.Name = "PrefixTextBox";
            this.PrefixTextBox.Size = new System.Drawing.Size(329, 30);
            this.PrefixTextBox.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 362);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 23);
            this.label1.TabIndex = 9;
            this.label1.Text = "接頭詞";
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // Clicking closes the modal dialog with Cancel, without any handler.
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(187, 400);
            this.closeButton.Margin = new System.Windows.Forms.Padding(4);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(112, 34);
            this.closeButton.TabIndex = 12;
            this.closeButton.Text = "閉じる";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // OverwriteCheckBox
            // 
            this.OverwriteCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OverwriteCheckBox.AutoSize = true;
            this.OverwriteCheckBox.Location = new System.Drawing.Point(222, 287);
            this.OverwriteCheckBox.Name = "OverwriteCheckBox";
            this.OverwriteCheckBox.Size = new System.Drawing.Size(173, 27);
            this.OverwriteCheckBox.TabIndex = 7;
            this.OverwriteCheckBox.Text = "同名定義は上書き";
            this.OverwriteCheckBox.UseVisualStyleBackColor = true;
            // 
            // ProjectComboBox
            // 
            this.ProjectComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProjectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ProjectComboBox.FormattingEnabled = true;
            this.ProjectComboBox.Location = new System.Drawing.Point(136, 16);
            this.ProjectComboBox.Name = "ProjectComboBox";
            this.ProjectComboBox.Size = new System.Drawing.Size(233, 31);
            this.ProjectComboBox.TabIndex = 1;
            this.ProjectComboBox.SelectedIndexChanged += new System.EventHandler(this.ProjectComboBox_SelectedIndexChanged);
            // 
            // SelectCtpButton
            // 
            this.SelectCtpButton.AccessibleName = "すべてのチェックを解除";
            this.SelectCtpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectCtpButton.Location = new System.Drawing.Point(378, 16);
            this.SelectCtpButton.Margin = new System.Windows.Forms.Padding(4);
            this.SelectCtpButton.Name = "SelectCtpButton";
            this.SelectCtpButton.Size = new System.Drawing.Size(41, 34);
            this.SelectCtpButton.TabIndex = 2;
            this.SelectCtpButton.Text = "…";
            this.SelectCtpButton.UseVisualStyleBackColor = true;
            this.SelectCtpButton.Click += new System.EventHandler(this.SelectCtpButton_Click);
            // 
            // ImportDependsCheckBox
            // 
            this.ImportDependsCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ImportDependsCheckBox.AutoSize = true;
            // Dependent definitions are imported by default.
            this.ImportDependsCheckBox.Checked = true;
            this.ImportDependsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ImportDependsCheckBox.Location = new System.Drawing.Point(222, 320);
            this.ImportDependsCheckBox.Name = "ImportDependsCheckBox";
            this.ImportDependsCheckBox.Size = new System.Drawing.Size(184, 27);
            this.ImportDependsCheckBox.TabIndex = 8;
            this.ImportDependsCheckBox.Text = "関連定義も取り込む";
            this.ImportDependsCheckBox.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 19);
            this.label2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 23);
            this.label2.TabIndex = 0;
            // The ampersand makes Alt+P a mnemonic; it moves focus to the next control in tab
            // order, the project combo.
            this.label2.Text = "業務アプリ(&P)";
            // 
            // ImportForm
            // 
            this.AcceptButton = this.ImportButton;
            // Layout values are in 144-DPI units and are scaled to the screen's DPI.
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(438, 447);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.SelectCtpButton);
            this.Controls.Add(this.ProjectComboBox);
            this.Controls.Add(this.ImportDependsCheckBox);
            this.Controls.Add(this.OverwriteCheckBox);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PrefixTextBox);
            this.Controls.Add(this.SearchTextBox);
            this.Controls.Add(this.ReleaseAllButton);
            this.Controls.Add(this.SelectAllButton);
            this.Controls.Add(this.ImportButton);
            this.Controls.Add(this.ItemCheckedListBox);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            // The caption help button appears because MaximizeBox and MinimizeBox are both false;
            // its clicks go to ImportForm_HelpButtonClicked.
            this.HelpButton = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(340, 460);
            this.Name = "ImportForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "定義のインポート";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ImportForm_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportForm_FormClosing);
            this.Load += new System.EventHandler(this.ImportForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#endregion

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckedListBox ItemCheckedListBox;
		private System.Windows.Forms.Button ImportButton;
		private System.Windows.Forms.Button SelectAllButton;
		private System.Windows.Forms.Button ReleaseAllButton;
		private System.Windows.Forms.TextBox SearchTextBox;
		private System.Windows.Forms.TextBox PrefixTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.CheckBox OverwriteCheckBox;
        private ComboBox ProjectComboBox;
        private Button SelectCtpButton;
        private CheckBox ImportDependsCheckBox;
        private Label label2;
    }
}
