/*
 * Builds a modal credentials form in code, with a name box and a masked password box prefilled
 * from the ref arguments. OK and Cancel are the form's accept and cancel buttons, so Enter and Esc
 * also close it. The ref values are overwritten only when the form closes with OK; otherwise the
 * caller keeps its own values. The using block disposes the form and its controls on every return
 * path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Web サーバーの認証に使うユーザー名とパスワードを利用者に尋ねます。
	/// </summary>
	internal static class AuthenticationHelper
	{
		/// <summary>
		/// 接続先を示してユーザー名とパスワードを入力させ、OK で確定した値を name と password に返します。
		/// </summary>
		/// <param name="host">認証を求めている接続先</param>
		/// <param name="name">ユーザー名(初期値)</param>
		/// <param name="password">パスワード(初期値)</param>
		/// <returns>OK で閉じたとき true、キャンセルで false。</returns>
		internal static bool PromptCredentials(string host, ref string name, ref string password)
		{
			using (Form dialog = new Form())
			{
				Label messageLabel = new Label();
				messageLabel.AutoSize = true;
				messageLabel.Location = new Point(12, 12);
				// The host is shown so the user can tell which server is asking.
				messageLabel.Text = host + " に接続するための認証情報を入力してください。";

				Label nameLabel = new Label();
				nameLabel.AutoSize = true;
				nameLabel.Location = new Point(12, 43);
				nameLabel.Text = "ユーザー名";

				TextBox nameTextBox = new TextBox();
				nameTextBox.Location = new Point(100, 40);
				nameTextBox.Size = new Size(230, 19);
				nameTextBox.Text = name;

				Label passwordLabel = new Label();
				passwordLabel.AutoSize = true;
				passwordLabel.Location = new Point(12, 71);
				passwordLabel.Text = "パスワード";

				TextBox passwordTextBox = new TextBox();
				passwordTextBox.Location = new Point(100, 68);
				passwordTextBox.Size = new Size(230, 19);
				// Masks the typed characters; the real text is still read back from Text below.
				passwordTextBox.UseSystemPasswordChar = true;
				passwordTextBox.Text = password;

				Button okButton = new Button();
				// A button with a DialogResult closes the modal form with that result, with no
				// click handler needed.
				okButton.DialogResult = DialogResult.OK;
				okButton.Location = new Point(174, 102);
				okButton.Size = new Size(75, 23);
				okButton.Text = "OK";
				okButton.UseVisualStyleBackColor = true;

				Button cancelButton = new Button();
				cancelButton.DialogResult = DialogResult.Cancel;
				cancelButton.Location = new Point(255, 102);
				cancelButton.Size = new Size(75, 23);
				cancelButton.Text = "キャンセル";
				cancelButton.UseVisualStyleBackColor = true;

				dialog.Text = "認証";
				dialog.AcceptButton = okButton;
				dialog.CancelButton = cancelButton;
				// The layout is given in pixels at 96 DPI and scaled to the screen's DPI.
				dialog.AutoScaleDimensions = new SizeF(96F, 96F);
				dialog.AutoScaleMode = AutoScaleMode.Dpi;
				dialog.ClientSize = new Size(344, 137);
				dialog.Controls.AddRange(new Control[] { messageLabel, nameLabel, nameTextBox, passwordLabel, passwordTextBox, okButton, cancelButton });
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MaximizeBox = false;
				dialog.MinimizeBox = false;
				dialog.ShowIcon = false;
				dialog.ShowInTaskbar = false;
				dialog.StartPosition = FormStartPosition.CenterScreen;
				// ユーザー名が分かっていればパスワードから入力させる
				dialog.Shown += (sender, e) => (string.IsNullOrEmpty(nameTextBox.Text) ? nameTextBox : passwordTextBox).Focus();

				// Closing from the title bar also gives Cancel, so it returns false as well.
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				// Written only after OK, so a cancelled prompt cannot clear the caller's
				// credentials.
				name = nameTextBox.Text;
				password = passwordTextBox.Text;
				return true;
			}
		}
	}
}
