/*
 * Modal dialog with one text box for a value to apply to a single property. Setting TargetProperty
 * writes the property's display name into the caption through captionFormat, or clears it for
 * null. When the dialog is shown, the text is selected and focused so typing replaces it.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 表示中のレコードの一つの項目に、まとめて設定する値を入力するダイアログです。
	/// </summary>
	public class BulkEditDialog : Form
	{
		public BulkEditDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 一括修正する項目を取得または設定します。見出しに項目名を表示します。
		/// </summary>
		internal Context.Property TargetProperty
		{
			get
			{
				return this.targetProperty;
			}
			set
			{
				this.targetProperty = value;
				// Example: display name 単価 gives "単価 に設定する値". captionFormat is read only here, so
				// it has to be changed before TargetProperty is set.
				this.propertyLabel.Text = value == null ? "" : string.Format(this.captionFormat, value.DisplayName);
			}
		}

		/// <summary>
		/// 入力された値の文字列を取得または設定します。
		/// </summary>
		public string InputText
		{
			get
			{
				return this.valueTextBox.Text;
			}
			set
			{
				this.valueTextBox.Text = value;
			}
		}

		/// <summary>見出しの書式({0} は項目名)</summary>
		protected string captionFormat = "{0} に設定する値";

		private void BulkEditDialog_Shown(object sender, EventArgs e)
		{
			// Selecting all first means the first key typed replaces any preset InputText.
			this.valueTextBox.SelectAll();
			this.valueTextBox.Focus();
		}

		private void InitializeComponent()
		{
			this.propertyLabel = new System.Windows.Forms.Label();
			this.valueTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// propertyLabel
			//
			this.propertyLabel.AutoSize = true;
			this.propertyLabel.Location = new System.Drawing.Point(12, 9);
			this.propertyLabel.Name = "propertyLabel";
			this.propertyLabel.Size = new System.Drawing.Size(0, 12);
			this.propertyLabel.TabIndex = 0;

			//
			// valueTextBox
			//
			this.valueTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.valueTextBox.Location = new System.Drawing.Point(12, 28);
			this.valueTextBox.Name = "valueTextBox";
			this.valueTextBox.Size = new System.Drawing.Size(290, 19);
			this.valueTextBox.TabIndex = 1;

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(146, 60);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(227, 60);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// BulkEditDialog
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(314, 95);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.valueTextBox);
			this.Controls.Add(this.propertyLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BulkEditDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "一括修正";
			this.Shown += new System.EventHandler(this.BulkEditDialog_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private Context.Property targetProperty;
		private Label propertyLabel;
		private TextBox valueTextBox;
		private Button okButton;
		private Button cancelButton;
	}
}
