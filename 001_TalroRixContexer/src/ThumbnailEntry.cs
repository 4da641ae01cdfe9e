/*
 * Keeps a copy of one image file's picture under its path; Load returns false for a missing path
 * and also clears Thumbnail when reading fails.
 */
using System;
using System.Drawing;
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 画像ファイルの縮小表示用の画像をパスごとに覚えておく項目
	/// </summary>
	internal class ThumbnailEntry
	{
		internal ThumbnailEntry(string path)
		{
			Path = path;
		}

		/// <summary>
		/// 画像ファイルのパス
		/// </summary>
		internal string Path { get; private set; }

		/// <summary>
		/// 読み込んだ画像（まだ読んでいないか読めなければnull）
		/// </summary>
		internal Image Thumbnail { get; set; }

		/// <summary>
		/// ファイルから画像を読み込む。ファイルを掴んだままにしないよう、複製を持つ。
		/// </summary>
		internal bool Load()
		{
			if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
				return false;
			try
			{
				using (Image image = Image.FromFile(Path))
				{
					// Copying into a new Bitmap lets the using block release the file that
					// Image.FromFile holds open.
					Thumbnail = new Bitmap(image);
				}
				return true;
			}
			catch (Exception)
			{
				Thumbnail = null;
				return false;
			}
		}
	}
}
