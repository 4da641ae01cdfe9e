/*
 * Edits a Context.PeriodClass in a modal form: SetPeriod copies its values into the controls and
 * GetPeriod writes the controls back into a given instance. Both unit combo boxes list the Units
 * array in order, so a combo index maps straight to Units[index], while the origin combo index is
 * cast directly to OriginTypes. The choice comes back as the DialogResult: OK, Abort from the
 * clear button, or Cancel.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストの時系列(期間)の指定を編集するダイアログです。
	/// OK で確定、「解除」で DialogResult.Abort を返します。
	/// </summary>
	internal class PeriodDialog : Form
	{
		public PeriodDialog()
		{
			this.InitializeComponent();
			foreach (Context.PeriodClass.PeriodUnits unit in Units)
			{
				string label = Context.PeriodClass.PeriodUnitLabel(unit);
				this.periodUnitComboBox.Items.Add(label);
				this.termUnitComboBox.Items.Add(label);
			}
			this.originComboBox.Items.AddRange(OriginLabels);
			// InitializeComponent has already wired the handler, so this assignment also sets the
			// enabled state of the start date, offset and term unit controls.
			this.originComboBox.SelectedIndex = (int)Context.PeriodClass.OriginTypes.Relative;
			// Array.IndexOf turns the enum value into its combo index, since items were added in
			// Units order.
			this.periodUnitComboBox.SelectedIndex = Array.IndexOf(Units, Context.PeriodClass.PeriodUnits.Day);
			this.termUnitComboBox.SelectedIndex = Array.IndexOf(Units, Context.PeriodClass.PeriodUnits.Month);
			this.baseTimePicker.Value = DateTime.Today;
		}

		/// <summary>
		/// 周期的な期間として扱うかどうか。
		/// </summary>
		internal bool IsPeriodic
		{
			get
			{
				return this.periodicCheckBox.Checked;
			}
			set
			{
				this.periodicCheckBox.Checked = value;
			}
		}

		/// <summary>
		/// 期間の指定を画面に読み込みます。
		/// </summary>
		internal void SetPeriod(Context.PeriodClass period)
		{
			this.originComboBox.SelectedIndex = (int)period.Origin;
			this.periodUnitComboBox.SelectedIndex = Array.IndexOf(Units, period.PeriodUnit);
			// Setting NumericUpDown.Value outside its range throws, so the amount is clamped to
			// 1..100000; an Amount of 0 becomes 1 and 200000 becomes 100000.
			this.amountUpDown.Value = Math.Max(this.amountUpDown.Minimum, Math.Min(this.amountUpDown.Maximum, period.Amount));
			// A base time outside the picker's range is skipped, leaving the value already shown,
			// which is today from the constructor.
			if (period.BaseTime >= this.baseTimePicker.MinDate && period.BaseTime <= this.baseTimePicker.MaxDate)
			{
				this.baseTimePicker.Value = period.BaseTime;
			}
			// The offset is clamped the same way to -10000..10000.
			this.offsetUpDown.Value = Math.Max(this.offsetUpDown.Minimum, Math.Min(this.offsetUpDown.Maximum, period.Offset2));
			this.termUnitComboBox.SelectedIndex = Array.IndexOf(Units, period.TermUnit);
		}

		/// <summary>
		/// 画面の指定を period に書き込みます。
		/// </summary>
		internal void GetPeriod(Context.PeriodClass period)
		{
			period.Origin = (Context.PeriodClass.OriginTypes)this.originComboBox.SelectedIndex;
			period.PeriodUnit = Units[this.periodUnitComboBox.SelectedIndex];
			period.Amount = (int)this.amountUpDown.Value;
			// Only the date part is kept; any time of day from the picker is dropped.
			period.BaseTime = this.baseTimePicker.Value.Date;
			period.Offset2 = (int)this.offsetUpDown.Value;
			period.TermUnit = Units[this.termUnitComboBox.SelectedIndex];
		}

		/// <summary>
		/// 開始日は絶対指定のときだけ、起点のずれは相対指定と固定期間のときだけ入力できます。
		/// </summary>
		private void OriginComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The term unit combo follows the offset box, because both describe the offset.
			bool isAbsolute = this.originComboBox.SelectedIndex == (int)Context.PeriodClass.OriginTypes.Absolute;
			this.baseTimePicker.Enabled = isAbsolute;
			this.offsetUpDown.Enabled = !isAbsolute;
			this.termUnitComboBox.Enabled = !isAbsolute;
		}

		/// <summary>
		/// The offset minimum decimal sets the sign bit in its flags, so the lower bound is -10000.
		/// </summary>
		private void InitializeComponent()
		{
			this.originLabel = new System.Windows.Forms.Label();
			this.originComboBox = new System.Windows.Forms.ComboBox();
			this.periodUnitLabel = new System.Windows.Forms.Label();
			this.periodUnitComboBox = new System.Windows.Forms.ComboBox();
			this.amountLabel = new System.Windows.Forms.Label();
			this.amountUpDown = new System.Windows.Forms.NumericUpDown();
			this.baseTimeLabel = new System.Windows.Forms.Label();
			this.baseTimePicker = new System.Windows.Forms.DateTimePicker();
			this.offsetLabel = new System.Windows.Forms.Label();
			this.offsetUpDown = new System.Windows.Forms.NumericUpDown();
			this.termUnitComboBox = new System.Windows.Forms.ComboBox();
			this.periodicCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.amountUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.offsetUpDown)).BeginInit();
			this.SuspendLayout();

			//
			// originLabel
			//
			this.originLabel.AutoSize = true;
			this.originLabel.Location = new System.Drawing.Point(12, 15);
			this.originLabel.Name = "originLabel";
			this.originLabel.TabIndex = 0;
			this.originLabel.Text = "指定方法";

			//
			// originComboBox
			//
			this.originComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.originComboBox.Location = new System.Drawing.Point(100, 12);
			this.originComboBox.Name = "originComboBox";
			this.originComboBox.Size = new System.Drawing.Size(150, 20);
			this.originComboBox.TabIndex = 1;
			this.originComboBox.SelectedIndexChanged += new System.EventHandler(this.OriginComboBox_SelectedIndexChanged);

			//
			// periodUnitLabel
			//
			this.periodUnitLabel.AutoSize = true;
			this.periodUnitLabel.Location = new System.Drawing.Point(12, 43);
			this.periodUnitLabel.Name = "periodUnitLabel";
			this.periodUnitLabel.TabIndex = 2;
			this.periodUnitLabel.Text = "時間単位";

			//
			// periodUnitComboBox
			//
			this.periodUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.periodUnitComboBox.Location = new System.Drawing.Point(100, 40);
			this.periodUnitComboBox.Name = "periodUnitComboBox";
			this.periodUnitComboBox.Size = new System.Drawing.Size(150, 20);
			this.periodUnitComboBox.TabIndex = 3;

			//
			// amountLabel
			//
			this.amountLabel.AutoSize = true;
			this.amountLabel.Location = new System.Drawing.Point(12, 71);
			this.amountLabel.Name = "amountLabel";
			this.amountLabel.TabIndex = 4;
			this.amountLabel.Text = "期間の長さ";

			//
			// amountUpDown
			//
			this.amountUpDown.Location = new System.Drawing.Point(100, 68);
			this.amountUpDown.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
			this.amountUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.amountUpDown.Name = "amountUpDown";
			this.amountUpDown.Size = new System.Drawing.Size(80, 19);
			this.amountUpDown.TabIndex = 5;
			this.amountUpDown.Value = new decimal(new int[] { 30, 0, 0, 0 });

			//
			// baseTimeLabel
			//
			this.baseTimeLabel.AutoSize = true;
			this.baseTimeLabel.Location = new System.Drawing.Point(12, 99);
			this.baseTimeLabel.Name = "baseTimeLabel";
			this.baseTimeLabel.TabIndex = 6;
			this.baseTimeLabel.Text = "開始日";

			//
			// baseTimePicker
			//
			this.baseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.baseTimePicker.Location = new System.Drawing.Point(100, 96);
			this.baseTimePicker.Name = "baseTimePicker";
			this.baseTimePicker.Size = new System.Drawing.Size(150, 19);
			this.baseTimePicker.TabIndex = 7;

			//
			// offsetLabel
			//
			this.offsetLabel.AutoSize = true;
			this.offsetLabel.Location = new System.Drawing.Point(12, 127);
			this.offsetLabel.Name = "offsetLabel";
			this.offsetLabel.TabIndex = 8;
			this.offsetLabel.Text = "起点";

			//
			// offsetUpDown
			//
			this.offsetUpDown.Location = new System.Drawing.Point(100, 124);
			this.offsetUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
			this.offsetUpDown.Minimum = new decimal(new int[] { 10000, 0, 0, -2147483648 });
			this.offsetUpDown.Name = "offsetUpDown";
			this.offsetUpDown.Size = new System.Drawing.Size(80, 19);
			this.offsetUpDown.TabIndex = 9;

			//
			// termUnitComboBox
			//
			this.termUnitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.termUnitComboBox.Location = new System.Drawing.Point(186, 124);
			this.termUnitComboBox.Name = "termUnitComboBox";
			this.termUnitComboBox.Size = new System.Drawing.Size(64, 20);
			this.termUnitComboBox.TabIndex = 10;

			//
			// periodicCheckBox
			//
			this.periodicCheckBox.AutoSize = true;
			this.periodicCheckBox.Location = new System.Drawing.Point(14, 154);
			this.periodicCheckBox.Name = "periodicCheckBox";
			this.periodicCheckBox.TabIndex = 11;
			this.periodicCheckBox.Text = "周期的な期間として扱う";
			this.periodicCheckBox.UseVisualStyleBackColor = true;

			//
			// okButton
			//
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(14, 184);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 12;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;

			//
			// clearButton
			//
			this.clearButton.DialogResult = DialogResult.Abort;
			this.clearButton.Location = new System.Drawing.Point(95, 184);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(75, 23);
			this.clearButton.TabIndex = 13;
			this.clearButton.Text = "解除";
			this.clearButton.UseVisualStyleBackColor = true;

			//
			// cancelButton
			//
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(176, 184);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 14;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// PeriodDialog
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(264, 219);
			this.Controls.Add(this.originLabel);
			this.Controls.Add(this.originComboBox);
			this.Controls.Add(this.periodUnitLabel);
			this.Controls.Add(this.periodUnitComboBox);
			this.Controls.Add(this.amountLabel);
			this.Controls.Add(this.amountUpDown);
			this.Controls.Add(this.baseTimeLabel);
			this.Controls.Add(this.baseTimePicker);
			this.Controls.Add(this.offsetLabel);
			this.Controls.Add(this.offsetUpDown);
			this.Controls.Add(this.termUnitComboBox);
			this.Controls.Add(this.periodicCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PeriodDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "時系列";
			((System.ComponentModel.ISupportInitialize)(this.amountUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.offsetUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// 単位の選択肢の並び(コンボボックスの項目番号と対応)
		/// </summary>
		private static readonly Context.PeriodClass.PeriodUnits[] Units = (Context.PeriodClass.PeriodUnits[])Enum.GetValues(typeof(Context.PeriodClass.PeriodUnits));

		/// <summary>
		/// 指定方法の選択肢(OriginTypes の値の順)
		/// </summary>
		private static readonly string[] OriginLabels = new string[] { "相対指定", "絶対指定", "固定期間" };

		private Label originLabel;
		private ComboBox originComboBox;
		private Label periodUnitLabel;
		private ComboBox periodUnitComboBox;
		private Label amountLabel;
		private NumericUpDown amountUpDown;
		private Label baseTimeLabel;
		private DateTimePicker baseTimePicker;
		private Label offsetLabel;
		private NumericUpDown offsetUpDown;
		private ComboBox termUnitComboBox;
		private CheckBox periodicCheckBox;
		private Button okButton;
		private Button clearButton;
		private Button cancelButton;
	}
}
