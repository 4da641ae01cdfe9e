/*
 * A base dialog that edits a relation from the home context to another context. The constructor
 * fixes the relation type and whether value correspondences are shown. Load fills the away-context
 * list and copies an existing relation into the controls. Register checks the name, the away
 * context and every correspondence row before it writes anything back. Derived classes supply
 * LoadOptions and SaveOptions for their own controls in OptionPanel. EditingRelation must be set
 * before the form loads for an existing relation to appear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストの関連(限定・入力補助・転記)を編集するダイアログの共通部分です。
	/// 関連の名前、相手のコンテキスト、キーの対応、値の対応を編集し、種類ごとの指定は
	/// 派生クラスが optionPanel に並べます。関連を渡さずに開いたときは、登録時に新しく作ります。
	/// </summary>
	internal abstract class RelationEditorForm : ContexerDialog
	{
		protected RelationEditorForm(Context homeContext, Context.Relation.RelationTypes relationType, bool hasValues)
			: base(homeContext.Project)
		{
			this.homeContext = homeContext;
			this.relationType = relationType;
			this.InitializeComponent();
			// RegisterButton_Click later checks valueGroupBox.Visible to decide whether value
			// correspondences are collected and overwritten.
			this.valueGroupBox.Visible = hasValues;
			if (!hasValues)
			{
				// 値の対応がない関連では、キーの対応を下まで広げます。
				this.keyGroupBox.Height = this.valueGroupBox.Bottom - this.keyGroupBox.Top;
			}
			// For example, the title becomes the type label followed by "[home id]".
			this.Text = Context.Relation.RelationTypeLabel(relationType) + " [" + homeContext.Id + "]";
		}

		/// <summary>
		/// 編集する関連。null のときは新しい関連を作ります。
		/// </summary>
		protected Context.Relation EditingRelation
		{
			// This is read only in the Load handler, so setting it after the form is shown does
			// not refresh the controls.
			get
			{
				return this.relation;
			}
			set
			{
				this.relation = value;
			}
		}

		/// <summary>
		/// 関連に固有の指定を画面に読み込みます。
		/// </summary>
		protected abstract void LoadOptions(Context.Relation relation);

		/// <summary>
		/// 画面の固有の指定を関連に書き込みます。
		/// </summary>
		protected abstract void SaveOptions(Context.Relation relation);

		/// <summary>
		/// 種類ごとの指定を並べるパネル
		/// </summary>
		protected FlowLayoutPanel OptionPanel
		{
			get
			{
				return this.optionPanel;
			}
		}

		private void RelationEditorForm_Load(object sender, EventArgs e)
		{
			this.awayComboBox.BeginUpdate();
			// The home context is left out, so this dialog never offers a relation back to its own
			// context.
			foreach (Context context in this.project.ContextClassList)
			{
				if (context != this.homeContext)
				{
					this.awayComboBox.Items.Add(context.Id);
				}
			}
			this.awayComboBox.EndUpdate();
			if (this.relation != null)
			{
				this.nameTextBox.Text = this.relation.Id;
				this.ignoreNullCheckBox.Checked = this.relation.IgnoreNullValue;
				// Options are loaded before the away context is bound, so derived classes must not
				// depend on the condition panels here.
				this.LoadOptions(this.relation);
				if (this.relation.AwayContext != null)
				{
					// 選び直すと対応が組み直されるので、読み込み中はイベントを止めます。
					this.isLoading = true;
					this.awayComboBox.SelectedItem = this.relation.AwayContext.Id;
					this.isLoading = false;
					// SetAwayContext is called directly, without clearing rows, because the
					// correspondences are loaded right after.
					this.SetAwayContext(this.relation.AwayContext);
				}
			}
			else
			{
				// A new relation defaults to the home id plus the type label, and the project
				// makes that name unique.
				this.nameTextBox.Text = this.project.MakeUniqueRelationName2(this.homeContext.Id + Context.Relation.RelationTypeLabel(this.relationType));
			}
			// 相手が決まるまでは対応の行を作れません。
			this.keyGroupBox.Enabled = this.awayContext != null;
			this.valueGroupBox.Enabled = this.awayContext != null;
			// This must follow SetAwayContext, because LoadCorrespondences leaves a panel empty
			// while awayContext is null.
			this.LoadCorrespondences(this.keyPanel, this.relation == null ? null : this.relation.KeyCorrespondences);
			this.LoadCorrespondences(this.valuePanel, this.relation == null ? null : this.relation.ValueCorrespondences);
		}

		private void AwayComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isLoading)
			{
				return;
			}
			// The combo items are context ids, so the selected string is looked up in the project.
			this.SetAwayContext(this.project.GetContext((string)this.awayComboBox.SelectedItem));
			// 相手が変わると以前の対応は使えないので空にします。
			this.keyPanel.ClearConditionRows();
			this.valuePanel.ClearConditionRows();
			this.keyPanel.LayoutConditionRows();
			this.valuePanel.LayoutConditionRows();
		}

		/// <summary>
		/// Both panels switch to correspondence mode, with the home context as primary and the away
		/// context as secondary; a null away context disables both groups.
		/// </summary>
		private void SetAwayContext(Context awayContext)
		{
			this.awayContext = awayContext;
			this.keyGroupBox.Enabled = awayContext != null;
			this.valueGroupBox.Enabled = awayContext != null;
			foreach (ConditionPanel panel in new ConditionPanel[] { this.keyPanel, this.valuePanel })
			{
				panel.Mode = ConditionPanelMode.Correspondence;
				panel.SetContext(this.homeContext);
				panel.SetSecondaryContext(awayContext);
			}
		}

		/// <summary>
		/// 対応を一つ一行として条件パネルに並べます。相手がまだ決まっていなければ空にします。
		/// </summary>
		private void LoadCorrespondences(ConditionPanel panel, List<Context.Relation.Correspondence> correspondences)
		{
			panel.ClearConditionRows();
			if (this.awayContext == null || correspondences == null)
			{
				panel.LayoutConditionRows();
				return;
			}
			// Layout is suspended while rows are added, so the rows are positioned once by
			// LayoutConditionRows at the end.
			panel.SuspendLayout();
			foreach (Context.Relation.Correspondence correspondence in correspondences)
			{
				ConditionBar row = panel.AddConditionRow();
				row.LoadCorrespondence(correspondence);
				row.LayoutControls();
			}
			panel.ResumeLayout();
			panel.LayoutConditionRows();
		}

		/// <summary>
		/// 条件パネルの行から対応を作ります。項目が決まっていない行があれば、その行番号を知らせて null を返します。
		/// </summary>
		private List<Context.Relation.Correspondence> CollectCorrespondences(ConditionPanel panel, string caption)
		{
			// Any undefined row aborts the whole collection with null, while an empty panel yields
			// an empty list. The number shown is list.Count + 1, so a failure after two accepted
			// rows reports "3番目".
			List<Context.Relation.Correspondence> list = new List<Context.Relation.Correspondence>();
			foreach (ConditionBar row in panel.GetConditionRows())
			{
				Context.Relation.Correspondence correspondence = new Context.Relation.Correspondence();
				row.ApplyToCorrespondence(correspondence);
				if (correspondence.Home == null || !correspondence.IsDefined)
				{
					Startup.ShowWarning((LocalizedMessage)(caption + "の項目を指定してください。\n" + (list.Count + 1) + "番目"), this);
					return null;
				}
				list.Add(correspondence);
			}
			return list;
		}

		private void KeyPanel_AutoAppending(object sender, EventArgs e)
		{
			if (this.awayContext != null)
			{
				// The last argument is true for the key panel and false for the value panel.
				ContextLinker.AppendAwayProperty(this.keyPanel, this.awayContext, this.homeContext, true);
			}
		}

		private void ValuePanel_AutoAppending(object sender, EventArgs e)
		{
			if (this.awayContext != null)
			{
				ContextLinker.AppendAwayProperty(this.valuePanel, this.awayContext, this.homeContext, false);
			}
		}

		/// <summary>
		/// 入力を確かめてから関連に書き戻します。誤りがあればダイアログを閉じません。
		/// </summary>
		private void RegisterButton_Click(object sender, EventArgs e)
		{
			// DialogResult is reset first so that every early return keeps the dialog open; OK is
			// set only after all writes succeed.
			DialogResult = DialogResult.None;
			string name = this.nameTextBox.Text.Trim();
			if (name.Length == 0)
			{
				Startup.ShowWarning((LocalizedMessage)"関連の名前を入力してください。", this);
				this.nameTextBox.Select();
				return;
			}
			Context.Relation other = this.project.FindContextRelation(name);
			// A name that matches the relation being edited is allowed, so keeping its current
			// name passes.
			if (other != null && other != this.relation)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}という関連名は、既に業務アプリで定義されています。", new object[] { name }), this);
				this.nameTextBox.Select();
				return;
			}
			if (this.awayContext == null)
			{
				Startup.ShowWarning((LocalizedMessage)"相手のコンテキストを選択してください。", this);
				return;
			}
			List<Context.Relation.Correspondence> keys = this.CollectCorrespondences(this.keyPanel, "キー");
			if (keys == null)
			{
				return;
			}
			// When the value group is hidden, no rows are checked and the relation's value
			// correspondences are left untouched below.
			List<Context.Relation.Correspondence> values = this.valueGroupBox.Visible ? this.CollectCorrespondences(this.valuePanel, "値") : new List<Context.Relation.Correspondence>();
			if (values == null)
			{
				return;
			}

			// A new relation is added to the project only after every check has passed, so a
			// rejected registration adds nothing.
			if (this.relation == null)
			{
				this.relation = this.project.AddContextRelation(this.homeContext, this.awayContext, name, this.relationType);
			}
			else if (this.relation.AwayContext != this.awayContext)
			{
				// The relation's away context is replaced before its correspondences are rewritten
				// to match the new pair.
				this.relation.SetAwayContext(this.awayContext);
			}
			this.relation.Id = name;
			this.relation.IgnoreNullValue = this.ignoreNullCheckBox.Checked;
			// The correspondence lists are cleared and refilled, replacing the old entries rather
			// than merging with them.
			this.relation.KeyCorrespondences.Clear();
			this.relation.KeyCorrespondences.AddRange(keys);
			if (this.valueGroupBox.Visible)
			{
				this.relation.ValueCorrespondences.Clear();
				this.relation.ValueCorrespondences.AddRange(values);
			}
			// SaveOptions runs after the relation surely exists, so derived classes always get a
			// non-null relation.
			this.SaveOptions(this.relation);
			this.project.MarkDirty();
			DialogResult = DialogResult.OK;
		}

		private void RelationEditorForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Startup.OpenManualPage(this.GetType().Name);
			// Cancelling the event stops the default context-help cursor mode after the manual
			// page is opened.
			e.Cancel = true;
		}

		private void InitializeComponent()
		{
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.awayLabel = new System.Windows.Forms.Label();
			this.awayComboBox = new System.Windows.Forms.ComboBox();
			this.ignoreNullCheckBox = new System.Windows.Forms.CheckBox();
			this.optionPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.keyGroupBox = new System.Windows.Forms.GroupBox();
			this.keyPanel = new ConditionPanel();
			this.valueGroupBox = new System.Windows.Forms.GroupBox();
			this.valuePanel = new ConditionPanel();
			this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.registerButton = new System.Windows.Forms.Button();
			this.keyGroupBox.SuspendLayout();
			this.valueGroupBox.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();

			//
			// nameLabel
			//
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(12, 15);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "関連名";

			//
			// nameTextBox
			//
			this.nameTextBox.Location = new System.Drawing.Point(120, 12);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(250, 19);
			this.nameTextBox.TabIndex = 1;

			//
			// awayLabel
			//
			this.awayLabel.AutoSize = true;
			this.awayLabel.Location = new System.Drawing.Point(12, 43);
			this.awayLabel.Name = "awayLabel";
			this.awayLabel.TabIndex = 2;
			this.awayLabel.Text = "相手のコンテキスト";

			//
			// awayComboBox
			//
			this.awayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.awayComboBox.Location = new System.Drawing.Point(120, 40);
			this.awayComboBox.Name = "awayComboBox";
			this.awayComboBox.Size = new System.Drawing.Size(250, 20);
			this.awayComboBox.TabIndex = 3;
			this.awayComboBox.SelectedIndexChanged += new System.EventHandler(this.AwayComboBox_SelectedIndexChanged);

			//
			// ignoreNullCheckBox
			//
			this.ignoreNullCheckBox.AutoSize = true;
			this.ignoreNullCheckBox.Location = new System.Drawing.Point(390, 42);
			this.ignoreNullCheckBox.Name = "ignoreNullCheckBox";
			this.ignoreNullCheckBox.TabIndex = 4;
			this.ignoreNullCheckBox.Text = "空の値は対象にしない";
			this.ignoreNullCheckBox.UseVisualStyleBackColor = true;

			//
			// optionPanel
			//
			this.optionPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.optionPanel.AutoSize = true;
			this.optionPanel.Location = new System.Drawing.Point(12, 68);
			this.optionPanel.Name = "optionPanel";
			this.optionPanel.Size = new System.Drawing.Size(676, 24);
			this.optionPanel.TabIndex = 5;

			//
			// keyGroupBox
			//
			this.keyGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.keyGroupBox.Controls.Add(this.keyPanel);
			this.keyGroupBox.Location = new System.Drawing.Point(12, 100);
			this.keyGroupBox.Name = "keyGroupBox";
			this.keyGroupBox.Size = new System.Drawing.Size(676, 170);
			this.keyGroupBox.TabIndex = 6;
			this.keyGroupBox.TabStop = false;
			this.keyGroupBox.Text = "キーの対応";

			//
			// keyPanel
			//
			this.keyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.keyPanel.Name = "keyPanel";
			this.keyPanel.TabIndex = 0;
			this.keyPanel.AutoAppending += new System.EventHandler(this.KeyPanel_AutoAppending);

			//
			// valueGroupBox
			//
			this.valueGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.valueGroupBox.Controls.Add(this.valuePanel);
			this.valueGroupBox.Location = new System.Drawing.Point(12, 276);
			this.valueGroupBox.Name = "valueGroupBox";
			this.valueGroupBox.Size = new System.Drawing.Size(676, 170);
			this.valueGroupBox.TabIndex = 7;
			this.valueGroupBox.TabStop = false;
			this.valueGroupBox.Text = "値の対応";

			//
			// valuePanel
			//
			this.valuePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.valuePanel.Name = "valuePanel";
			this.valuePanel.TabIndex = 0;
			this.valuePanel.AutoAppending += new System.EventHandler(this.ValuePanel_AutoAppending);

			//
			// buttonPanel
			//
			this.buttonPanel.Controls.Add(this.closeButton);
			this.buttonPanel.Controls.Add(this.registerButton);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(700, 33);
			this.buttonPanel.TabIndex = 8;

			//
			// closeButton
			//
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 25);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "閉じる";
			this.closeButton.UseVisualStyleBackColor = true;

			//
			// registerButton
			//
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(75, 25);
			this.registerButton.TabIndex = 0;
			this.registerButton.Text = "登録";
			this.registerButton.UseVisualStyleBackColor = true;
			this.registerButton.Click += new System.EventHandler(this.RegisterButton_Click);

			//
			// RelationEditorForm
			//
			this.CancelButton = this.closeButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(700, 490);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.awayLabel);
			this.Controls.Add(this.awayComboBox);
			this.Controls.Add(this.ignoreNullCheckBox);
			this.Controls.Add(this.optionPanel);
			this.Controls.Add(this.keyGroupBox);
			this.Controls.Add(this.valueGroupBox);
			this.Controls.Add(this.buttonPanel);
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RelationEditorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.RelationEditorForm_HelpButtonClicked);
			this.Load += new System.EventHandler(this.RelationEditorForm_Load);
			this.keyGroupBox.ResumeLayout(false);
			this.valueGroupBox.ResumeLayout(false);
			this.buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private readonly Context homeContext;
		private readonly Context.Relation.RelationTypes relationType;
		/// <summary>
		/// This stays null while a new relation is being created, until RegisterButton_Click stores
		/// the relation it adds.
		/// </summary>
		private Context.Relation relation;
		private Context awayContext;
		/// <summary>
		/// This is true only while Load selects the existing away context, so
		/// AwayComboBox_SelectedIndexChanged does not clear the rows.
		/// </summary>
		private bool isLoading;
		private Label nameLabel;
		private TextBox nameTextBox;
		private Label awayLabel;
		private ComboBox awayComboBox;
		private CheckBox ignoreNullCheckBox;
		private FlowLayoutPanel optionPanel;
		private GroupBox keyGroupBox;
		private ConditionPanel keyPanel;
		private GroupBox valueGroupBox;
		private ConditionPanel valuePanel;
		private FlowLayoutPanel buttonPanel;
		private Button closeButton;
		private Button registerButton;
	}
}
