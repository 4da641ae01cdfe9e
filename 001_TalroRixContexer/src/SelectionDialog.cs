/*
 * Modal pick-one dialog. List fills the list box with the given objects, and Selection preselects
 * the item whose display string matches exactly. OK stays disabled until an item is selected.
 * Pressing OK or double-clicking stores the item's ToString() in Selection, and the form then
 * closes with DialogResult.OK through the button's DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 一覧から一つを選ぶダイアログです。
	/// </summary>
	public class SelectionDialog : Form
	{
		public SelectionDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 一覧の上に表示する説明を取得または設定します。
		/// </summary>
		public string Message
		{
			get
			{
				return this.messageLabel.Text;
			}
			set
			{
				this.messageLabel.Text = value;
			}
		}

		/// <summary>
		/// 選択肢を取得または設定します。
		/// </summary>
		public List<object> List
		{
			get
			{
				return this.list;
			}
			set
			{
				this.list = value;
				this.itemListBox.BeginUpdate();
				this.itemListBox.Items.Clear();
				if (value != null)
				{
					this.itemListBox.Items.AddRange(value.ToArray());
				}
				this.itemListBox.EndUpdate();
				// Reapplies the remembered selection after refilling, so Selection and List can be
				// set in either order.
				this.SelectItem(this.selection);
			}
		}

		/// <summary>
		/// 選ばれた項目の文字列を取得します。設定するとその項目を選んだ状態で開きます。
		/// </summary>
		public string Selection
		{
			get
			{
				return this.selection;
			}
			set
			{
				this.selection = value;
				this.SelectItem(value);
			}
		}

		private void SelectItem(string text)
		{
			// FindStringExact returns -1 when no item matches, which clears the selection the same
			// way a null text does.
			this.itemListBox.SelectedIndex = text == null ? -1 : this.itemListBox.FindStringExact(text);
		}

		private void ItemListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Tracks the selection so that OK can only be pressed while an item is selected.
			this.okButton.Enabled = this.itemListBox.SelectedIndex != -1;
		}

		private void ItemListBox_DoubleClick(object sender, EventArgs e)
		{
			if (this.itemListBox.SelectedIndex != -1)
			{
				// PerformClick runs OKButton_Click and then closes the dialog, because okButton
				// carries DialogResult.OK.
				this.okButton.PerformClick();
			}
		}

		/// <summary>
		/// 選ばれた項目を Selection に控えてから閉じます。
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			this.selection = this.itemListBox.SelectedItem.ToString();
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.itemListBox = new System.Windows.Forms.ListBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// messageLabel
			//
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 9);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(0, 12);
			this.messageLabel.TabIndex = 0;

			//
			// itemListBox
			//
			this.itemListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.itemListBox.IntegralHeight = false;
			this.itemListBox.Location = new System.Drawing.Point(12, 28);
			this.itemListBox.Name = "itemListBox";
			this.itemListBox.Size = new System.Drawing.Size(290, 200);
			this.itemListBox.TabIndex = 1;
			this.itemListBox.SelectedIndexChanged += new System.EventHandler(this.ItemListBox_SelectedIndexChanged);
			this.itemListBox.DoubleClick += new System.EventHandler(this.ItemListBox_DoubleClick);

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Enabled = false;
			this.okButton.Location = new System.Drawing.Point(146, 236);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(227, 236);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// SelectionDialog
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(314, 271);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.itemListBox);
			this.Controls.Add(this.messageLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectionDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "選択";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private List<object> list;
		private string selection;
		private Label messageLabel;
		private ListBox itemListBox;
		private Button okButton;
		private Button cancelButton;
	}
}
