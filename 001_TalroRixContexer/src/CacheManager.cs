/*
 * Copies a cache file to the project's local settings path, creating its folder first, and then
 * has ProjectSerializer load the cache into the project.
 */
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 業務アプリのキャッシュファイル（ローカル設定）を取り込みます。
	/// </summary>
	internal class CacheManager
	{
		private Project project;

		internal CacheManager(Project project)
		{
			this.project = project;
		}

		/// <summary>
		/// キャッシュファイルをローカル設定として取り込み、業務アプリに反映します。
		/// </summary>
		/// <param name="fileName">キャッシュファイルのパス</param>
		/// <param name="overwrite">true ならローカル設定があっても置き換えます。false なら既存のローカル設定を優先します。</param>
		internal void Load(string fileName, bool overwrite)
		{
			string localPath = this.project.LocalSettingsPath;
			// With overwrite false an existing local file is kept, and the load below still runs
			// on it.
			if (overwrite || !File.Exists(localPath))
			{
				PermissionHelper.EnsureDirectoryExists(Path.GetDirectoryName(localPath));
				// The true argument lets the copy replace an existing file when overwrite is set.
				File.Copy(fileName, localPath, true);
			}
			new ProjectSerializer(this.project).LoadCache();
		}
	}
}
