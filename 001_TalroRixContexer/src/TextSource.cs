/*
 * Opens a project file from a local path: Open loads it as a section file, DisplayName is the full
 * path and Location is its directory.
 */
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ローカルの業務アプリファイル（.ctp）を表現します。
	/// </summary>
	internal class TextSource : AppRuntime
	{
		/// <summary>ファイルパス</summary>
		private string filePath;

		/// <summary>
		/// ファイルパスを指定して作ります。
		/// </summary>
		/// <param name="path">業務アプリファイルのパス</param>
		internal TextSource(string path)
		{
			filePath = path;
		}

		internal override ProjectSerializer.SectionFile Open()
		{
			return ProjectSerializer.SectionFile.Load(filePath);
		}

		public override string DisplayName
		{
			get { return filePath; }
		}

		public override string Location
		{
			get { return Path.GetDirectoryName(filePath); }
		}
	}
}
