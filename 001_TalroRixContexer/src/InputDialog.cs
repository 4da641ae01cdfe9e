/*
 * Shows a modal dialog with one text box and OK and Cancel buttons. ShowInput fills the box, shows
 * the dialog and copies the text back only on OK. OKButton_Click keeps the dialog open by
 * resetting DialogResult when a ValidateName handler rejects the text, or when the text is empty
 * and empty input is not allowed. Prompt wraps this in a disposed instance that accepts empty
 * input.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 文字列を一つ入力するダイアログです。
	/// </summary>
	public class InputDialog : Form
	{
		/// <summary>
		/// 入力された名前を検証します。受け付けない場合は false を返します。
		/// </summary>
		public delegate bool NameValidator(string name);

		/// <summary>
		/// OK ボタンで確定する前に入力文字列を検証するイベント。
		/// いずれかが false を返すとダイアログは閉じません。
		/// </summary>
		public event NameValidator ValidateName;

		/// <param name="caption">ダイアログの見出し</param>
		public InputDialog(string caption)
		{
			this.InitializeComponent();
			this.Text = caption;
		}

		/// <summary>
		/// 入力文字列を取得または設定します。
		/// </summary>
		public string InputText
		{
			get
			{
				return this.inputTextBox.Text;
			}
			set
			{
				this.inputTextBox.Text = value;
			}
		}

		/// <summary>
		/// 空文字列での確定を許すかどうか。
		/// </summary>
		public bool AllowEmpty { get; set; }

		/// <summary>
		/// 複数行の入力を受け付けるかどうか。改行は CRLF で入力されます。
		/// </summary>
		public bool Multiline
		{
			get
			{
				return this.inputTextBox.Multiline;
			}
			set
			{
				// Returns early so the height is not changed twice for the same state.
				if (this.inputTextBox.Multiline == value)
				{
					return;
				}
				// 複数行では Enter キーを改行に使い、入力欄を縦に広げます。
				int extra = value ? MultilineExtraHeight : -MultilineExtraHeight;
				this.inputTextBox.Multiline = value;
				this.inputTextBox.AcceptsReturn = value;
				this.inputTextBox.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None;
				// Without an accept button, Enter inserts a line break instead of pressing OK.
				this.AcceptButton = value ? null : this.okButton;
				// The form and the text box grow by 160 pixels together, and shrink by the same
				// amount when multiline is turned off.
				this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + extra);
				this.inputTextBox.Height += extra;
			}
		}

		/// <summary>
		/// text を初期値としてダイアログを表示し、OK で確定した文字列を text に返します。
		/// </summary>
		/// <returns>OK で閉じたとき true、キャンセルで false。</returns>
		public bool ShowInput(ref string text, IWin32Window owner = null)
		{
			this.inputTextBox.Text = text;
			// On Cancel or any close other than OK, text is left as it was passed in.
			if (this.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			text = this.inputTextBox.Text;
			return true;
		}

		/// <summary>
		/// caption を見出しとしてダイアログを表示し、空文字列も含めて確定した文字列を text に返します。
		/// </summary>
		/// <param name="multiline">複数行で入力させる場合 true</param>
		public static bool Prompt(string caption, ref string text, bool multiline = false)
		{
			using (InputDialog dialog = new InputDialog(caption))
			{
				dialog.Multiline = multiline;
				dialog.AllowEmpty = true;
				return dialog.ShowInput(ref text);
			}
		}

		private void InputDialog_Shown(object sender, EventArgs e)
		{
			// Selecting all the text lets the default value be replaced by typing.
			this.inputTextBox.SelectAll();
			this.inputTextBox.Focus();
		}

		/// <summary>
		/// 検証に通らない入力では DialogResult を None に戻してダイアログを開いたままにします。
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			string text = this.inputTextBox.Text;
			if (this.ValidateName != null)
			{
				// Handlers are called one by one so the first one that returns false stops the
				// check; invoking the event directly would keep only the last handler's result.
				foreach (NameValidator validator in this.ValidateName.GetInvocationList())
				{
					if (!validator(text))
					{
						this.inputTextBox.Select();
						// The OK button's DialogResult is OK, so setting None here stops the form
						// from closing.
						DialogResult = DialogResult.None;
						return;
					}
				}
			}
			// Runs after the validators, so with AllowEmpty false an empty string is rejected even
			// if every handler accepted it.
			if (!this.AllowEmpty && text.Length == 0)
			{
				this.inputTextBox.Select();
				DialogResult = DialogResult.None;
			}
		}

		private void InitializeComponent()
		{
			this.inputTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// inputTextBox
			//
			this.inputTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.inputTextBox.Location = new System.Drawing.Point(12, 12);
			this.inputTextBox.Name = "inputTextBox";
			this.inputTextBox.Size = new System.Drawing.Size(290, 19);
			this.inputTextBox.TabIndex = 0;

			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(146, 42);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OKButton_Click);

			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(227, 42);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;

			//
			// InputDialog
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(314, 77);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.inputTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Shown += new System.EventHandler(this.InputDialog_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private const int MultilineExtraHeight = 160;
		private TextBox inputTextBox;
		private Button okButton;
		private Button cancelButton;
	}
}
