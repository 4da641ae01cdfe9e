/*
 * Shows a panel as a dialog by moving its sheet control into this form above a bottom bar holding
 * 確定 and 取消. The constructor records the sheet's parent and dock style; OnFormClosed uses them to
 * put the sheet back. 確定 closes only when the panel's cached view accepts the editing record. 取消
 * cancels the editing and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// パネルをダイアログ画面として表示するフォームです。
	/// </summary>
	/// <remarks>
	/// パネルのあるシートの画面を借りて表示し、[確定]もしくは[取消]ボタンで閉じます。
	/// 閉じると、借りた画面は元の場所に戻します。
	/// </remarks>
	internal class PanelDialogForm : Form
	{
		private readonly Context panel;
		private readonly Control sheet;
		private readonly Control sheetParent;
		private readonly DockStyle sheetDock;
		private readonly Panel buttonPanel;
		private readonly Button decideButton;
		private readonly Button cancelButton;

		/// <summary>
		/// パネルダイアログを作成します。
		/// </summary>
		/// <param name="mainForm">メインフォーム</param>
		/// <param name="panel">表示するパネルのコンテキスト</param>
		/// <param name="sheet">パネルのあるシートの画面</param>
		internal PanelDialogForm(MainForm mainForm, Context panel, Control sheet)
		{
			this.panel = panel;
			this.sheet = sheet;

			this.Text = panel.DisplayName;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ShowInTaskbar = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Font = mainForm.Font;

			decideButton = new Button();
			decideButton.Text = "確定";
			decideButton.Size = new Size(80, 26);
			decideButton.Click += new EventHandler(DecideButton_Click);

			cancelButton = new Button();
			cancelButton.Text = "取消";
			cancelButton.Size = new Size(80, 26);
			cancelButton.Click += new EventHandler(CancelButton_Click);

			buttonPanel = new Panel();
			buttonPanel.Dock = DockStyle.Bottom;
			// With 26-pixel buttons the bar is 38 pixels high, leaving a 6-pixel margin above and
			// below.
			buttonPanel.Height = decideButton.Height + 12;
			buttonPanel.Controls.Add(decideButton);
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Resize += new EventHandler(ButtonPanel_Resize);
			this.Controls.Add(buttonPanel);
			this.CancelButton = cancelButton;

			if (sheet != null)
			{
				// シートの画面を借りる。閉じたときに元へ戻すため、親と配置を覚えておく
				sheetParent = sheet.Parent;
				sheetDock = sheet.Dock;
				// The client area is the sheet's height plus the button bar, so the sheet keeps
				// its size once docked to fill.
				this.ClientSize = new Size(sheet.Width, sheet.Height + buttonPanel.Height);
				sheet.Dock = DockStyle.Fill;
				this.Controls.Add(sheet);
				// Bringing the sheet to the front makes it docked last, so it fills only the space
				// left above the bottom bar.
				sheet.BringToFront();
				sheet.Visible = true;
			}
		}

		private void ButtonPanel_Resize(object sender, EventArgs e)
		{
			// ボタンは右下に [確定] [取消] の順に並べる
			int top = (buttonPanel.Height - cancelButton.Height) / 2;
			// Example: a 400-pixel bar puts 取消 at x 312 and 確定 at x 226, both at y 6.
			cancelButton.Location = new Point(buttonPanel.Width - cancelButton.Width - 8, top);
			decideButton.Location = new Point(cancelButton.Left - decideButton.Width - 6, top);
		}

		/// <summary>
		/// 編集中の行を確定してから閉じます。確定できないときは閉じません。
		/// </summary>
		private void DecideButton_Click(object sender, EventArgs e)
		{
			AddinView view = panel.GetCachedSource();
			// With no cached view there is nothing to confirm, and the dialog closes directly.
			if (view != null && !view.ConfirmRecord(view.EditingRecord))
			{
				return;
			}
			// With ShowDialog, setting DialogResult closes the form, which then runs OnFormClosed.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// 編集中の内容を取り消して閉じます。
		/// </summary>
		private void CancelButton_Click(object sender, EventArgs e)
		{
			AddinView view = panel.GetCachedSource();
			if (view != null)
			{
				view.CancelEditing();
			}
			this.DialogResult = DialogResult.Cancel;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// 借りたシートの画面を元の場所に戻す。フォームと一緒に破棄されないよう、親がなくても外す
			if (sheet != null)
			{
				this.Controls.Remove(sheet);
				sheet.Dock = sheetDock;
				// If the old parent is gone or disposed, the sheet stays detached with its dock
				// style restored.
				if (sheetParent != null && !sheetParent.IsDisposed)
				{
					sheetParent.Controls.Add(sheet);
				}
			}
			base.OnFormClosed(e);
		}
	}
}
