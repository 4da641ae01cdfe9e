/*
 * Shows a context's title and one grid row per property, and keeps edits in the controls until
 * AcceptEditContext copies them back. ShowContext loads under isLoading so the change events fired
 * by loading do not mark the pane as edited; Edited sets adjustable only for user changes.
 * AcceptEditContext commits the current cell, then writes each row's formula (only while the
 * formula column is shown), display name and description, then the title. NeedsTreeRefresh reports
 * whether the title changed.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストの詳細(名称と項目の一覧)を表示・編集するペインです。
	/// 編集内容は AcceptEditContext でコンテキストに書き戻すまで画面の中だけにあります。
	/// </summary>
	internal class ContextDetailPane : UserControl
	{
		public ContextDetailPane()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 上端にコンテキスト名の見出しを出すかどうか。
		/// </summary>
		public bool ShowCaption
		{
			get
			{
				return this.captionLabel.Visible;
			}
			set
			{
				this.captionLabel.Visible = value;
			}
		}

		/// <summary>
		/// 画面で編集され、まだコンテキストに書き戻していない内容があるかどうか。
		/// </summary>
		public bool adjustable { get; set; }

		/// <summary>
		/// 直前の AcceptEditContext でコンテキストの一覧表示に関わる変更(名称の変更)があったかどうか。
		/// </summary>
		public bool NeedsTreeRefresh { get; set; }

		/// <summary>
		/// 上級者向けの欄(式)も表示します。
		/// </summary>
		internal void ShowAdvanced(MainForm mainForm)
		{
			this.formulaColumn.Visible = true;
		}

		/// <summary>
		/// コンテキストの内容を表示します。null のときは空にします。
		/// </summary>
		internal void ShowContext(Context context)
		{
			this.context = context;
			// Rows.Add and setting the title text raise CellValueChanged and TextChanged; this
			// flag keeps those events from setting adjustable.
			this.isLoading = true;
			this.propertyGridView.Rows.Clear();
			this.captionLabel.Text = context == null ? "" : context.Id;
			this.titleTextBox.Text = context == null ? "" : context.Title;
			this.titleTextBox.Enabled = context != null;
			if (context != null)
			{
				foreach (Context.Property property in context.PropertyList)
				{
					int index = this.propertyGridView.Rows.Add(
						property.Id,
						property.DisplayName,
						Model.GetDataTypeDisplayName(property.DataType),
						property.FormulaText,
						property.Description);
					DataGridViewRow row = this.propertyGridView.Rows[index];
					// The Tag links the row back to its property; AcceptEditContext and
					// SelectProperty find the property through it.
					row.Tag = property;
					// The display name cell is editable only when the property allows editing.
					row.Cells[this.displayNameColumn.Index].ReadOnly = !property.AllowEdit;
				}
			}
			this.isLoading = false;
			this.adjustable = false;
		}

		/// <summary>
		/// 表示中のコンテキストを読み直します。
		/// </summary>
		internal void RefreshView()
		{
			// Reloading the same context discards any edits not yet written back.
			this.ShowContext(this.context);
		}

		/// <summary>
		/// 編集中のセルを確定します。
		/// </summary>
		internal void EndEdit()
		{
			this.propertyGridView.EndEdit();
		}

		/// <summary>
		/// 詳細ペインの説明を開きます。
		/// </summary>
		internal void ShowHelp()
		{
			Startup.OpenManualPage("ContextForm.DetailPane");
		}

		/// <summary>
		/// 指定した名前の項目の行を選んで見える位置に移します。
		/// </summary>
		internal void SelectProperty(string name)
		{
			foreach (DataGridViewRow row in this.propertyGridView.Rows)
			{
				Context.Property property = row.Tag as Context.Property;
				if (property != null && property.Id == name)
				{
					// Only the first row whose property Id matches is selected; if no Id matches,
					// nothing changes.
					this.propertyGridView.CurrentCell = row.Cells[this.displayNameColumn.Index];
					this.propertyGridView.FirstDisplayedScrollingRowIndex = row.Index;
					return;
				}
			}
		}

		/// <summary>
		/// 画面の内容をコンテキストに書き戻します。式に誤りがあるときは書き戻しを止めて false を返します。
		/// </summary>
		internal bool AcceptEditContext()
		{
			// Cleared first, so an early return leaves it false.
			this.NeedsTreeRefresh = false;
			if (this.context == null)
			{
				return true;
			}
			// Commits a cell that is still being typed in; otherwise its new value would not be
			// read below.
			this.propertyGridView.EndEdit();
			foreach (DataGridViewRow row in this.propertyGridView.Rows)
			{
				Context.Property property = row.Tag as Context.Property;
				if (property == null)
				{
					continue;
				}
				string formula = row.Cells[this.formulaColumn.Index].Value as string;
				// While the formula column is hidden, formulas are never written, so only the
				// advanced view can change them.
				if (this.formulaColumn.Visible && formula != property.FormulaText)
				{
					try
					{
						property.FormulaText = formula;
					}
					catch (ExpressionException x)
					{
						// Rows before the faulty one have already been written back, while the
						// title has not, and adjustable stays as it was.
						Startup.ShowWarning((LocalizedMessage)(property.Id + "の式に誤りがあります。\n" + x.Message), this.context.Id);
						this.propertyGridView.CurrentCell = row.Cells[this.formulaColumn.Index];
						return false;
					}
				}
				property.DisplayName = row.Cells[this.displayNameColumn.Index].Value as string;
				property.Description = row.Cells[this.descriptionColumn.Index].Value as string;
			}
			string title = this.titleTextBox.Text.Trim();
			// Trim never returns null, and a null Title is compared as "", so an empty box over a
			// null title counts as unchanged.
			if (title != (this.context.Title ?? ""))
			{
				this.context.Title = title;
				this.NeedsTreeRefresh = true;
			}
			this.adjustable = false;
			return true;
		}

		private void Edited(object sender, EventArgs e)
		{
			if (!this.isLoading)
			{
				this.adjustable = true;
			}
		}

		private void PropertyGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			this.Edited(sender, e);
		}

		private void InitializeComponent()
		{
			this.captionLabel = new System.Windows.Forms.Label();
			this.titlePanel = new System.Windows.Forms.Panel();
			this.titleLabel = new System.Windows.Forms.Label();
			this.titleTextBox = new System.Windows.Forms.TextBox();
			this.propertyGridView = new System.Windows.Forms.DataGridView();
			this.idColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.displayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.formulaColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.titlePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.propertyGridView)).BeginInit();
			this.SuspendLayout();

			//
			// captionLabel
			//
			this.captionLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.captionLabel.Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size * 1.2F, System.Drawing.FontStyle.Bold);
			this.captionLabel.Name = "captionLabel";
			this.captionLabel.Size = new System.Drawing.Size(400, 24);
			this.captionLabel.TabIndex = 0;
			this.captionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			//
			// titlePanel
			//
			this.titlePanel.Controls.Add(this.titleTextBox);
			this.titlePanel.Controls.Add(this.titleLabel);
			this.titlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.titlePanel.Name = "titlePanel";
			this.titlePanel.Size = new System.Drawing.Size(400, 26);
			this.titlePanel.TabIndex = 1;

			//
			// titleLabel
			//
			this.titleLabel.AutoSize = true;
			this.titleLabel.Location = new System.Drawing.Point(3, 6);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "表示名";

			//
			// titleTextBox
			//
			this.titleTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.titleTextBox.Location = new System.Drawing.Point(80, 3);
			this.titleTextBox.Name = "titleTextBox";
			this.titleTextBox.Size = new System.Drawing.Size(317, 19);
			this.titleTextBox.TabIndex = 1;
			this.titleTextBox.TextChanged += new System.EventHandler(this.Edited);

			//
			// propertyGridView
			//
			this.propertyGridView.AllowUserToAddRows = false;
			this.propertyGridView.AllowUserToDeleteRows = false;
			this.propertyGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.propertyGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.idColumn, this.displayNameColumn, this.dataTypeColumn, this.formulaColumn, this.descriptionColumn });
			this.propertyGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGridView.Name = "propertyGridView";
			this.propertyGridView.RowHeadersVisible = false;
			this.propertyGridView.TabIndex = 2;
			this.propertyGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.PropertyGridView_CellValueChanged);

			//
			// idColumn
			//
			this.idColumn.HeaderText = "項目名";
			this.idColumn.Name = "idColumn";
			this.idColumn.ReadOnly = true;

			//
			// displayNameColumn
			//
			this.displayNameColumn.HeaderText = "表示名";
			this.displayNameColumn.Name = "displayNameColumn";

			//
			// dataTypeColumn
			//
			this.dataTypeColumn.HeaderText = "データ型";
			this.dataTypeColumn.Name = "dataTypeColumn";
			this.dataTypeColumn.ReadOnly = true;

			//
			// formulaColumn
			//
			this.formulaColumn.HeaderText = "式";
			this.formulaColumn.Name = "formulaColumn";
			this.formulaColumn.Visible = false;

			//
			// descriptionColumn
			//
			this.descriptionColumn.HeaderText = "説明";
			this.descriptionColumn.Name = "descriptionColumn";

			//
			// ContextDetailPane
			//
			this.Controls.Add(this.propertyGridView);
			this.Controls.Add(this.titlePanel);
			this.Controls.Add(this.captionLabel);
			this.Name = "ContextDetailPane";
			this.Size = new System.Drawing.Size(400, 300);
			this.titlePanel.ResumeLayout(false);
			this.titlePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.propertyGridView)).EndInit();
			this.ResumeLayout(false);
		}

		private Context context;
		private bool isLoading;
		private Label captionLabel;
		private Panel titlePanel;
		private Label titleLabel;
		private TextBox titleTextBox;
		private DataGridView propertyGridView;
		private DataGridViewTextBoxColumn idColumn;
		private DataGridViewTextBoxColumn displayNameColumn;
		private DataGridViewTextBoxColumn dataTypeColumn;
		private DataGridViewTextBoxColumn formulaColumn;
		private DataGridViewTextBoxColumn descriptionColumn;
	}
}
