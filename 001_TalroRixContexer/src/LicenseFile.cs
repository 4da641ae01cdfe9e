/*
 * Opens an application file stored at a URL by downloading it into the "Downloads" data subfolder
 * with downloadNetworkFile. A downloaded .ctplnk file is followed through ContextLinkFile, and any
 * other file is loaded as a SectionFile. Open sets downloadFolder, so Location returns null until
 * Open has run, while DisplayName needs only the URL. A download exception is shown to the user
 * and Open returns null instead of throwing.
 */
using System;
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Web サーバー上の業務アプリファイル（.ctp / .ctplnk）を表現します。
	/// 開くときにデータフォルダへダウンロードして読み込みます。
	/// </summary>
	internal class LicenseFile : AppRuntime
	{
		/// <summary>ダウンロード先のデータフォルダ名</summary>
		private const string DownloadFolderName = "Downloads";

		/// <summary>URL</summary>
		private string address;

		/// <summary>ダウンロードしたフォルダ</summary>
		private string downloadFolder;

		/// <summary>
		/// URL を指定して作ります。
		/// </summary>
		/// <param name="url">業務アプリファイルの URL</param>
		internal LicenseFile(string url)
		{
			address = url;
		}

		internal override ProjectSerializer.SectionFile Open()
		{
			downloadFolder = Startup.GetDataSubfolder(DownloadFolderName);
			string path;
			try
			{
				path = downloadNetworkFile(address, downloadFolder);
			}
			catch (Exception x)
			{
				Startup.ShowError("CTG-08X", "業務アプリネットワークファイル読み込み処理", x);
				return null;
			}
			// A null path means DownloadFileIfModified returned false. The File.Exists check also
			// covers a path that was returned but has no file on disk.
			if (path == null || !File.Exists(path))
			{
				return null;
			}
			// リンクファイルならリンク先を読み込む
			if (path.EndsWith(".ctplnk", StringComparison.OrdinalIgnoreCase))
			{
				return new ContextLinkFile(path).Open();
			}
			return ProjectSerializer.SectionFile.Load(path);
		}

		public override string DisplayName
		{
			get { return GetFileName(address); }
		}

		public override string Location
		{
			get { return downloadFolder; }
		}

		/// <summary>
		/// 指定した URL のファイルを指定したフォルダへダウンロードします。
		/// 手元のファイルが最新なら、ダウンロードせずにそのファイルを使います。
		/// </summary>
		/// <param name="url">ファイルの URL</param>
		/// <param name="folder">保存先のフォルダ</param>
		/// <returns>保存したファイルのパス。取得できなければ null</returns>
		internal static string downloadNetworkFile(string url, string folder)
		{
			PermissionHelper.EnsureDirectoryExists(folder);
			// The local file name is the URL's last path segment passed through MakeSafeFileName,
			// placed inside the given folder.
			string path = Path.Combine(folder, MakeSafeFileName(GetFileName(url)));
			ProgressWebClient webClient = new ProgressWebClient();
			if (!webClient.DownloadFileIfModified(url, path))
			{
				return null;
			}
			return path;
		}

		/// <summary>
		/// URL のパスの最後の部分（ファイル名）を返します。
		/// </summary>
		private static string GetFileName(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				// For an absolute URL the name comes from the local path, so a query string or
				// fragment is not part of it and escapes are decoded. For example, a path ending
				// in /My%20App.ctp?x=1 gives "My App.ctp". Strings that are not absolute URLs are
				// treated as plain paths.
				return Uri.UnescapeDataString(Path.GetFileName(uri.LocalPath));
			}
			return Path.GetFileName(url);
		}
	}
}
