/*
 * Edits one user command's button settings in a fixed-layout dialog. The constructor fills the
 * trigger list from CommandTriggerTable, and Load copies the command's current values into the
 * controls. The OK button's click handler writes the values back before the OK DialogResult closes
 * the form, so Cancel or closing the window writes nothing.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コマンドのボタン設定(表示名・幅・起動タイミング・説明)を編集するダイアログです。
	/// OK で閉じたときだけコマンドに書き戻します。
	/// </summary>
	internal class CommandEditorForm : Form
	{
		internal CommandEditorForm(UserCommand command)
		{
			this.command = command;
			this.InitializeComponent();
			foreach (UserCommand.CommandTriggerInfo info in UserCommand.CommandTriggerTable)
			{
				this.triggerComboBox.Items.Add(info.DisplayName);
			}
		}

		private void CommandEditorForm_Load(object sender, EventArgs e)
		{
			this.Text = "コマンドの設定 [" + this.command.Id + "]";
			this.buttonTextBox.Text = this.command.ButtonText;
			// NumericUpDown.Value throws when given a value outside Minimum..Maximum, so the width
			// is clamped first; for example, 2500 becomes 2000 and a negative width becomes 0.
			this.widthUpDown.Value = Math.Max(this.widthUpDown.Minimum, Math.Min(this.widthUpDown.Maximum, this.command.ButtonWidth));
			// The selection is made by display name; a name that is not in the list leaves nothing
			// selected.
			this.triggerComboBox.SelectedItem = this.command.TriggerDisplayName;
			this.showButtonCheckBox.Checked = this.command.ShowButton;
			this.descriptionTextBox.Text = this.command.Description;
			// 編集できないコマンドは内容を見せるだけにします。
			bool editable = this.command.IsEditable;
			this.buttonTextBox.ReadOnly = !editable;
			this.widthUpDown.Enabled = editable;
			this.triggerComboBox.Enabled = editable;
			this.showButtonCheckBox.Enabled = editable;
			this.descriptionTextBox.ReadOnly = !editable;
			// With OK disabled, a command that cannot be edited can only be closed.
			this.okButton.Enabled = editable;
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			this.command.ButtonText = this.buttonTextBox.Text;
			this.command.ButtonWidth = (int)this.widthUpDown.Value;
			// With no trigger selected, the command keeps its current trigger.
			if (this.triggerComboBox.SelectedItem != null)
			{
				this.command.TriggerDisplayName = (string)this.triggerComboBox.SelectedItem;
			}
			this.command.ShowButton = this.showButtonCheckBox.Checked;
			this.command.Description = this.descriptionTextBox.Text;
		}

		private void InitializeComponent()
		{
			this.buttonTextLabel = new System.Windows.Forms.Label();
			this.buttonTextBox = new System.Windows.Forms.TextBox();
			this.widthLabel = new System.Windows.Forms.Label();
			this.widthUpDown = new System.Windows.Forms.NumericUpDown();
			this.triggerLabel = new System.Windows.Forms.Label();
			this.triggerComboBox = new System.Windows.Forms.ComboBox();
			this.showButtonCheckBox = new System.Windows.Forms.CheckBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).BeginInit();
			this.SuspendLayout();

			//
			// buttonTextLabel
			//
			this.buttonTextLabel.AutoSize = true;
			this.buttonTextLabel.Location = new System.Drawing.Point(12, 15);
			this.buttonTextLabel.Name = "buttonTextLabel";
			this.buttonTextLabel.TabIndex = 0;
			this.buttonTextLabel.Text = "ボタン名";

			//
			// buttonTextBox
			//
			this.buttonTextBox.Location = new System.Drawing.Point(110, 12);
			this.buttonTextBox.Name = "buttonTextBox";
			this.buttonTextBox.Size = new System.Drawing.Size(220, 19);
			this.buttonTextBox.TabIndex = 1;

			//
			// widthLabel
			//
			this.widthLabel.AutoSize = true;
			this.widthLabel.Location = new System.Drawing.Point(12, 43);
			this.widthLabel.Name = "widthLabel";
			this.widthLabel.TabIndex = 2;
			this.widthLabel.Text = "ボタンの幅";

			//
			// widthUpDown
			//
			this.widthUpDown.Location = new System.Drawing.Point(110, 40);
			this.widthUpDown.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.widthUpDown.Name = "widthUpDown";
			this.widthUpDown.Size = new System.Drawing.Size(80, 19);
			this.widthUpDown.TabIndex = 3;

			//
			// triggerLabel
			//
			this.triggerLabel.AutoSize = true;
			this.triggerLabel.Location = new System.Drawing.Point(12, 71);
			this.triggerLabel.Name = "triggerLabel";
			this.triggerLabel.TabIndex = 4;
			this.triggerLabel.Text = "起動のタイミング";

			//
			// triggerComboBox
			//
			this.triggerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.triggerComboBox.Location = new System.Drawing.Point(110, 68);
			this.triggerComboBox.Name = "triggerComboBox";
			this.triggerComboBox.Size = new System.Drawing.Size(220, 20);
			this.triggerComboBox.TabIndex = 5;

			//
			// showButtonCheckBox
			//
			this.showButtonCheckBox.AutoSize = true;
			this.showButtonCheckBox.Location = new System.Drawing.Point(110, 96);
			this.showButtonCheckBox.Name = "showButtonCheckBox";
			this.showButtonCheckBox.TabIndex = 6;
			this.showButtonCheckBox.Text = "ボタンを表示する";
			this.showButtonCheckBox.UseVisualStyleBackColor = true;

			//
			// descriptionLabel
			//
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new System.Drawing.Point(12, 124);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.TabIndex = 7;
			this.descriptionLabel.Text = "説明";

			//
			// descriptionTextBox
			//
			this.descriptionTextBox.AcceptsReturn = true;
			this.descriptionTextBox.Location = new System.Drawing.Point(110, 121);
			this.descriptionTextBox.Multiline = true;
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.descriptionTextBox.Size = new System.Drawing.Size(220, 80);
			this.descriptionTextBox.TabIndex = 8;

			//
			// okButton
			//
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(174, 212);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 9;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(255, 212);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 10;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// CommandEditorForm
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(344, 247);
			this.Controls.Add(this.buttonTextLabel);
			this.Controls.Add(this.buttonTextBox);
			this.Controls.Add(this.widthLabel);
			this.Controls.Add(this.widthUpDown);
			this.Controls.Add(this.triggerLabel);
			this.Controls.Add(this.triggerComboBox);
			this.Controls.Add(this.showButtonCheckBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CommandEditorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.CommandEditorForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private UserCommand command;
		private Label buttonTextLabel;
		private TextBox buttonTextBox;
		private Label widthLabel;
		private NumericUpDown widthUpDown;
		private Label triggerLabel;
		private ComboBox triggerComboBox;
		private CheckBox showButtonCheckBox;
		private Label descriptionLabel;
		private TextBox descriptionTextBox;
		private Button okButton;
		private Button cancelButton;
	}
}
