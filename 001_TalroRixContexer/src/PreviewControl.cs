/*
 * Shows a file either as an image in a PictureBox or in a WebBrowser, keeping only one of the two
 * visible at a time. Both fill the control. ShowFile chooses by extension and existence, and a
 * failed image load falls through to the browser.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ファイルの内容を表示するプレビュー（HTMLや文書はブラウザで、画像は画像として表示する）
	/// </summary>
	internal class PreviewControl : UserControl
	{
		private readonly WebBrowser browser;
		private readonly PictureBox pictureBox;

		public PreviewControl()
		{
			browser = new WebBrowser();
			browser.Dock = DockStyle.Fill;
			// Script errors on the viewed page raise no dialogs.
			browser.ScriptErrorsSuppressed = true;
			browser.IsWebBrowserContextMenuEnabled = false;
			browser.AllowWebBrowserDrop = false;
			pictureBox = new PictureBox();
			pictureBox.Dock = DockStyle.Fill;
			pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			pictureBox.Visible = false;
			Controls.Add(browser);
			Controls.Add(pictureBox);
			BorderStyle = BorderStyle.FixedSingle;
		}

		/// <summary>
		/// 表示を消す
		/// </summary>
		internal void Clear()
		{
			pictureBox.Image = null;
			pictureBox.Visible = false;
			browser.Visible = true;
			// Navigating to about:blank empties the browser, which is the view left showing.
			browser.Navigate("about:blank");
		}

		/// <summary>
		/// ファイルを表示する（画像の拡張子なら画像として、それ以外はブラウザで開く）
		/// </summary>
		internal void ShowFile(object fileName)
		{
			string path = Model.CastString(fileName);
			if (string.IsNullOrEmpty(path))
			{
				Clear();
				return;
			}
			// For example, C:\x\photo.PNG has the extension .png after lowercasing, so it loads as
			// an image if the file exists.
			if (IsImageFile(path) && File.Exists(path))
			{
				try
				{
					pictureBox.Load(path);
					pictureBox.Visible = true;
					browser.Visible = false;
					return;
				}
				catch (Exception)
				{
					// The load failed, so the image is dropped and the path is opened in the
					// browser below.
					pictureBox.Image = null;
				}
			}
			pictureBox.Visible = false;
			browser.Visible = true;
			browser.Navigate(path);
		}

		private static bool IsImageFile(string path)
		{
			// A path with no extension gives an empty string, which matches no case, so it is not
			// treated as an image.
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".png":
				case ".jpg":
				case ".jpeg":
				case ".gif":
				case ".bmp":
					return true;
			}
			return false;
		}
	}
}
