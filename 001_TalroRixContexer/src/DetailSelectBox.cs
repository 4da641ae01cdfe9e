/*
 * A text box paired with a "..." button. Pressing the button raises SelectDetail so the subscriber
 * can run its own chooser, such as a folder browser, and write the result back through Text. Text
 * reads and writes the inner text box directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 入力欄と「...」ボタンを並べたコントロール。ボタンで SelectDetail を発生させ、
	/// 詳しい選択(フォルダの参照など)は受け取った側が行って Text に書き戻します。
	/// </summary>
	public class DetailSelectBox : UserControl
	{
		public DetailSelectBox()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// 「...」ボタンが押されたときに発生します。
		/// </summary>
		public event EventHandler SelectDetail;

		/// <summary>
		/// 入力欄の文字列を取得または設定します。
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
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

		private void DetailButton_Click(object sender, EventArgs e)
		{
			// When no handler is attached, the event is not raised, so pressing the button does
			// nothing.
			if (this.SelectDetail != null)
			{
				this.SelectDetail(this, EventArgs.Empty);
			}
		}

		private void InitializeComponent()
		{
			this.valueTextBox = new System.Windows.Forms.TextBox();
			this.detailButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// valueTextBox
			//
			this.valueTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.valueTextBox.Name = "valueTextBox";
			this.valueTextBox.TabIndex = 0;

			//
			// detailButton
			//
			this.detailButton.Dock = System.Windows.Forms.DockStyle.Right;
			this.detailButton.Name = "detailButton";
			this.detailButton.Size = new System.Drawing.Size(26, 20);
			this.detailButton.TabIndex = 1;
			this.detailButton.Text = "...";
			this.detailButton.UseVisualStyleBackColor = true;
			this.detailButton.Click += new System.EventHandler(this.DetailButton_Click);

			//
			// DetailSelectBox
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Controls.Add(this.valueTextBox);
			this.Controls.Add(this.detailButton);
			this.Name = "DetailSelectBox";
			this.Size = new System.Drawing.Size(240, 20);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private TextBox valueTextBox;
		private Button detailButton;
	}
}
