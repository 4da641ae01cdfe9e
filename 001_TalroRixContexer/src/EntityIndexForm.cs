/*
 * Edits the indexes of one entity in a dialog: a combo box picks an existing index or a new one, a
 * grid lists its key attributes, and a check box sets uniqueness. Choosing an entry loads it into
 * the grid through LoadIndex. Register and Apply write the grid back through ApplyData, which
 * validates the keys, creates or updates the index and marks the project dirty. Grid events set a
 * dirty flag, and CheckPendingEdit checks it before switching entries or closing, so unsaved key
 * edits are offered for saving first. Combo position 0 is the new-index entry, so list position n
 * maps to combo position n + 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
    internal class EntityIndexForm:Form
    {
        /// <summary>
        /// Entity whose IndexList and AttributeList the dialog reads and changes in place.
        /// </summary>
        private Entity entity;
        /// <summary>
        /// Index currently shown; null means the new-index entry, and ApplyData then creates one
        /// and appends it.
        /// </summary>
        private Entity.Index index;

        /// <summary>
        /// Set by grid edits and cleared by a successful ApplyData, a delete, or a No answer in
        /// CheckPendingEdit; toggling the uniqueness check box does not set it.
        /// </summary>
        private bool dirty;

        /// <summary>
        /// Width taken by the other visible controls and all margins in the top panel, measured
        /// once on load and reused on resize so the combo box fills the rest.
        /// </summary>
        private int offsetWidthForIndexIdComboBox;

        /// <summary>
        /// Caption from the designer, kept so LoadIndex can append a position suffix without
        /// stacking suffixes.
        /// </summary>
        private string origText;

        private TableGrid.GridColumn col_Attribute;

        private IContainer components;
        private Button DeleteButton;
        private Button RegisterButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private ComboBox IndexIdComboBox;
        private CheckBox UniqueCheckBox;
        private FlowLayoutPanel flowLayoutPanel2;
        private Button CloseButton;
        private Button ApplyButton;
        private Panel panel1;
        private TableGrid AttrListGrid;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EntityIndexForm(Entity entity)
        {
            this.entity = entity;

            InitializeComponent();
        }

        /// <summary>
        /// Setting this true makes the next selection change or close ask whether to save.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
            }
        }


        /// <summary>
        /// Order matters: the key column must exist before rows load, and the combo items before a
        /// selection is set. Selecting position 1 raises the selection event, which shows the first
        /// index; with no indexes, index stays null and LoadIndex shows the new entry.
        /// </summary>
        private void EntityIndex_Load(object sender, EventArgs e)
        {
            origText = this.Text;
            CreateKeyColumns();
            InitializeIndexIdComboBoxItems();
            if (entity.IndexList.Count > 0)
            {
                IndexIdComboBox.SelectedIndex = 1;
            }
            LoadIndex();

            // For example, a visible 82-wide button with 8 of horizontal margin adds 90 to the
            // offset.
            offsetWidthForIndexIdComboBox = 0;
            foreach (Control ctrl in flowLayoutPanel1.Controls)
            {
                if (ctrl != IndexIdComboBox && ctrl.Visible)
                {
                    offsetWidthForIndexIdComboBox += ctrl.Width + ctrl.Margin.Horizontal;
                }
            }
            offsetWidthForIndexIdComboBox += IndexIdComboBox.Margin.Horizontal;
            IndexIdComboBox.Width = flowLayoutPanel1.ClientSize.Width - offsetWidthForIndexIdComboBox;
        }

        /// <summary>
        /// 属性一覧のキー列にあたるカラムを作成する。
        /// </summary>
        private void CreateKeyColumns()
        {
            // Options follow AttributeList order, so the drop-down lists attribute ids in
            // definition order.
            col_Attribute = AttrListGrid.AddColumn("attr", "属性", DataTypes.String, ContextLayout.ControlKind.ComboBox, 200, true);

            AttrListGrid.ScaleColumns(CurrentAutoScaleDimensions);
            List<string> list = new List<string>();
            foreach (Entity.Attribute attribute in entity.AttributeList)
            {
                list.Add(attribute.Id);
            }
            col_Attribute.Options = list.ToArray();

            AttrListGrid.RefreshView();
        }

        /// <summary>
        /// インデックス定義リストのコンボボックス項目を初期化する。
        /// </summary>
        private void InitializeIndexIdComboBoxItems()
        {
            // Rebuilt after every apply and delete so that display strings and numbering stay
            // current.
            IndexIdComboBox.BeginUpdate();
            IndexIdComboBox.Items.Clear();
            IndexIdComboBox.Items.Add("(新規)");
            foreach (Entity.Index index in entity.IndexList)
            {
                IndexIdComboBox.Items.Add(index.DisplayString);
            }
            IndexIdComboBox.EndUpdate();
            // Re-selects the current index at combo position i + 1, after the leading new entry;
            // if the selection changes, the handler reloads it. A new index stays unselected here.
            List<Entity.Index> al = entity.IndexList;
            for (int i = 0; i < al.Count; i++)
            {
                Entity.Index index = al[i];
                if (this.index == index)
                {
                    IndexIdComboBox.SelectedIndex = i + 1;
                    break;
                }
            }
        }

        /// <summary>
        /// The Register button's designer DialogResult is OK, which would close the modal dialog;
        /// resetting it to None on a failed apply keeps the dialog open with the edits intact.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            if (ApplyData())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Applies without closing, then rebuilds the combo box and reloads, so a newly created
        /// index appears and is selected.
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            if (ApplyData())
            {
                InitializeIndexIdComboBoxItems();
                LoadIndex();
            }
        }


        /// <summary>
        /// Returns false and leaves the index untouched when no valid key is given or another index
        /// already uses the same keys.
        /// </summary>
        private bool ApplyData()
        {
            // Keys follow grid row order. Empty cells and ids not found on the entity are skipped,
            // and a repeated attribute keeps only its first row. Example: rows A, blank, B, A give
            // keys [A, B].
            List<Entity.Attribute> keyList = new List<Entity.Attribute>();
            List<Entity.Attribute> duplicateChecker = new List<Entity.Attribute>();

            // キー属性のクリア
            keyList.Clear();

            // キー属性の取得
            foreach (TableGrid.GridRow row in AttrListGrid.RowItems)
            {
                string key_attr_id = row.GetString(col_Attribute);
                if (!String.IsNullOrEmpty(key_attr_id))
                {
                    Entity.Attribute attr = entity.GetAttribute(key_attr_id);
                    if (attr != null)
                    {
                        if (!duplicateChecker.Contains(attr))
                        {
                            keyList.Add(attr);
                            duplicateChecker.Add(attr);
                        }
                    }
                }
            }

            // 検査::属性必須
            if (keyList.Count == 0)
            {
                Startup.ShowWarning((LocalizedMessage)"属性を指定してください。");
                return false;
            }

            // 検査::属性重複なし
            Entity.Index conflictingIndex = entity.FindConflictingIndex(keyList);
            // Finding the edited index itself is not a conflict, so re-saving an unchanged index
            // succeeds.
            if (conflictingIndex != null && conflictingIndex != index)
            {
                Startup.ShowWarning((LocalizedMessage)"同一の属性が指定されているインデックスが既に定義されています。");
                return false;
            }

            // 登録データの作成
            if (index == null)
            {
                // A new index gets Id = count + 1 and goes to the end; with two existing indexes
                // it becomes Id 3, shown as 3/3.
                index = new Entity.Index(entity);
                index.Keys = keyList;
                index.Id = entity.IndexList.Count + 1;
                entity.IndexList.Add(index);
            }
            else
            {
                index.Keys.Clear();
                index.Keys.AddRange(keyList);
            }
            index.IsUnique = UniqueCheckBox.Checked;
            entity.Project.MarkDirty();

            // フラグのクリア
            dirty = false;

            return true;
        }

        /// <summary>
        /// 表示用情報にインデックスの情報を設定する。
        /// </summary>
        private void LoadIndex()
        {
            AttrListGrid.ClearRows();
            if (index == null)
            {
                // 新規時
                this.Text = origText + " [新規]";
                // Setting position 0 may raise the selection event, whose handler sets index to
                // null and reloads again.
                IndexIdComboBox.SelectedIndex = 0;
                UniqueCheckBox.Checked = false;
            }
            else
            {
                // The title shows the 1-based position; for example, the second of three indexes
                // gives "  2/3".
                int index_no = entity.IndexList.IndexOf(index);
                this.Text = origText + "  " + (index_no + 1).ToString()
                    + "/" + entity.IndexList.Count.ToString();

                for (int rowNo = 0; rowNo < index.Keys.Count; rowNo++)
                {
                    AttrListGrid.AppendRow()[col_Attribute] = index.Keys[rowNo].Id;
                }
                UniqueCheckBox.Checked = index.IsUnique;
            }
            AttrListGrid.RefreshView();
            // Register and Apply stay disabled while the grid has no rows, which matches
            // ApplyData's rule that at least one key is required.
            UpdateRegisterButtonLock(AttrListGrid.RowItems.Count > 0);
            // Template indexes cannot be deleted. The new entry leaves the button enabled, and the
            // click handler ignores it.
            DeleteButton.Enabled = ((index == null || !index.IsTemplate));
        }

        /// <summary>
        /// After deletion the remaining ids are renumbered 1..n in list order, so deleting Id 2 of
        /// 1, 2, 3 leaves 1, 2. The first remaining index, or the new entry, is then shown.
        /// Clearing dirty stops the discarded edits from being offered for saving.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (index == null)
            {
                return;
            }

            if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のインデックスを削除しますか?",
                index.DisplayString, this.Text,
                true, "削除"))
            {
                return;
            }
            entity.DeleteIndex(index);
            dirty = false;
            //シリアルNoの連番
            int serialNo = 1;
            foreach (Entity.Index idx in entity.IndexList)
            {
                idx.Id = serialNo++;
            }
            if (entity.IndexList.Count > 0)
            {
                index = entity.IndexList[0];
            }
            else
            {
                index = null;
            }
            entity.Project.MarkDirty();
            InitializeIndexIdComboBoxItems();
            LoadIndex();
        }

        /// <summary>
        /// Pending edits are resolved first; if the user cancels or saving fails, the shown index
        /// is kept. Position 0 is the new entry, position n is IndexList[n - 1], and -1 is ignored.
        /// </summary>
        private void IndexIdComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<Entity.Index> l_idx = entity.IndexList;
            if (!CheckPendingEdit())
            {
                return;
            }

            if (IndexIdComboBox.SelectedIndex == -1)
            {
                return;
            }
            if (IndexIdComboBox.SelectedIndex == 0)
            {
                index = null;
            }
            else
            {
                index = l_idx[IndexIdComboBox.SelectedIndex - 1];
            }
            LoadIndex();
        }

        /// <summary>
        /// Activating a row counts as an edit and enables Register and Apply.
        /// </summary>
        private void AttrListGrid_RowActivated(TableGrid.GridRow row)
        {
            dirty = true;
            UpdateRegisterButtonLock(true);
        }

        private void AttrListGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
        {
            //属性ひも付け行を編集、追加したらデータに変更あり
            dirty = true;
        }

        /// <summary>
        /// Button state uses the row count as it stands when this event fires.
        /// </summary>
        private void AttrListGrid_RowDeleting(TableGrid.GridRow row, CancelEventArgs e)
        {
            dirty = true;
            UpdateRegisterButtonLock(AttrListGrid.RowItems.Count > 0);
        }

        private void UpdateRegisterButtonLock(bool enabled)
        {
            RegisterButton.Enabled = enabled;
            ApplyButton.Enabled = enabled;
        }

        /// <summary>
        /// Every close route, including the close button, Escape and the title bar, passes through
        /// here; the close is canceled while edits remain unsaved.
        /// </summary>
        private void EntityIndex_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!CheckPendingEdit())
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Escape goes through Close, so FormClosing still checks for pending edits.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }
            else
            {
                return base.ProcessDialogKey(keyData);
            }
        }

        private void IndexForm_Resize(object sender, EventArgs e)
        {
            IndexIdComboBox.Width = flowLayoutPanel1.ClientSize.Width - offsetWidthForIndexIdComboBox;
        }

        /// <summary>
        /// Canceling the event suppresses the default context-help cursor after the manual page
        /// opens.
        /// </summary>
        private void EntityIndex_HelpButtonClicked(Object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("EntityIndexForm");
            e.Cancel = true;
        }

        /// <summary>
        /// Returns true when nothing is pending. On Yes it saves and returns true only if ApplyData
        /// cleared dirty; No discards the edits; Cancel leaves dirty set, so the caller aborts.
        /// </summary>
        private bool CheckPendingEdit()
        {
            if (!dirty)
            {
                return true;
            }
            DialogResult answer = Startup.AskYesNoCancel(
                (LocalizedMessage)"修正されています。\n登録しますか?",
                null, this.Text, "登録");
            if (answer == DialogResult.Yes)
            {
                ApplyData();
            }
            else if (answer == DialogResult.No)
            {
                dirty = false;
            }
            return !dirty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region デザイナが生成したコード

        /// <summary>
        /// The top panel holds the combo box and delete button, and the grid fills the middle. The
        /// check box panel and a right-to-left button row sit at the bottom, and CloseButton also
        /// serves as the form's cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            this.DeleteButton = new System.Windows.Forms.Button();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.IndexIdComboBox = new System.Windows.Forms.ComboBox();
            this.UniqueCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.CloseButton = new System.Windows.Forms.Button();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.AttrListGrid = new TalroRix.Contexer.TableGrid();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // DeleteButton
            // 
            this.DeleteButton.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
            this.DeleteButton.Location = new System.Drawing.Point(235, 4);
            this.DeleteButton.Margin = new System.Windows.Forms.Padding(4);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(82, 34);
            this.DeleteButton.TabIndex = 2;
            this.DeleteButton.Text = "削除";
            this.DeleteButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // RegisterButton
            // 
            this.RegisterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.RegisterButton.Location = new System.Drawing.Point(355, 4);
            this.RegisterButton.Margin = new System.Windows.Forms.Padding(4);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Size = new System.Drawing.Size(112, 34);
            this.RegisterButton.TabIndex = 0;
            this.RegisterButton.Text = "登録";
            this.RegisterButton.UseVisualStyleBackColor = true;
            this.RegisterButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.IndexIdComboBox);
            this.flowLayoutPanel1.Controls.Add(this.DeleteButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(471, 42);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // IndexIdComboBox
            // 
            this.IndexIdComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.IndexIdComboBox.FormattingEnabled = true;
            this.IndexIdComboBox.Location = new System.Drawing.Point(4, 4);
            this.IndexIdComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.IndexIdComboBox.Name = "IndexIdComboBox";
            this.IndexIdComboBox.Size = new System.Drawing.Size(223, 31);
            this.IndexIdComboBox.TabIndex = 5;
            this.IndexIdComboBox.SelectedIndexChanged += new System.EventHandler(this.IndexIdComboBox_SelectedIndexChanged);
            // 
            // UniqueCheckBox
            // 
            this.UniqueCheckBox.AutoSize = true;
            this.UniqueCheckBox.Location = new System.Drawing.Point(13, 8);
            this.UniqueCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.UniqueCheckBox.Name = "UniqueCheckBox";
            this.UniqueCheckBox.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.UniqueCheckBox.Size = new System.Drawing.Size(421, 37);
            this.UniqueCheckBox.TabIndex = 2;
            this.UniqueCheckBox.Text = "この組み合わせを持つ要素は1件に維持する(ユニーク)";
            this.UniqueCheckBox.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.RegisterButton);
            this.flowLayoutPanel2.Controls.Add(this.CloseButton);
            this.flowLayoutPanel2.Controls.Add(this.ApplyButton);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 264);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(471, 45);
            this.flowLayoutPanel2.TabIndex = 3;
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(235, 4);
            this.CloseButton.Margin = new System.Windows.Forms.Padding(4);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(112, 34);
            this.CloseButton.TabIndex = 10;
            this.CloseButton.Text = "閉じる";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new System.Drawing.Point(115, 4);
            this.ApplyButton.Margin = new System.Windows.Forms.Padding(4);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(112, 34);
            this.ApplyButton.TabIndex = 11;
            this.ApplyButton.Text = "適用";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.UniqueCheckBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 220);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(471, 44);
            this.panel1.TabIndex = 4;
            // 
            // AttrListGrid
            // 
            this.AttrListGrid.InsertEnabled = true;
            this.AttrListGrid.DeleteEnabled = true;
            this.AttrListGrid.BackColor = System.Drawing.Color.LightGray;
            this.AttrListGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AttrListGrid.RowHeaderVisible = true;
            this.AttrListGrid.CopyEnabled = true;
            this.AttrListGrid.PasteEnabled = true;
            this.AttrListGrid.Location = new System.Drawing.Point(0, 42);
            this.AttrListGrid.Margin = new System.Windows.Forms.Padding(4);
            this.AttrListGrid.ReadOnly = false;
            this.AttrListGrid.Name = "AttrListGrid";
            this.AttrListGrid.Size = new System.Drawing.Size(471, 178);
            this.AttrListGrid.TabIndex = 5;
            this.AttrListGrid.TabStop = false;
            this.AttrListGrid.CellActivated += new TalroRix.Contexer.TableGrid.CellEventHandler(this.AttrListGrid_CellActivated);
            this.AttrListGrid.RowActivated += new TalroRix.Contexer.TableGrid.RowEventHandler(this.AttrListGrid_RowActivated);
            this.AttrListGrid.RowDeleting += new TalroRix.Contexer.TableGrid.RowCancelEventHandler(this.AttrListGrid_RowDeleting);
            // 
            // EntityIndexForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(471, 309);
            this.Controls.Add(this.AttrListGrid);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EntityIndexForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "インデックス";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.EntityIndex_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EntityIndex_FormClosing);
            this.Load += new System.EventHandler(this.EntityIndex_Load);
            this.Resize += new System.EventHandler(this.IndexForm_Resize);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
