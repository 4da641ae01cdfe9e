/*
 * Reads a project file into a new temporary Project without opening it on screen. Any exception
 * during loading is reported through Startup.ShowError and turns into a null result.
 */
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 定義を取り込むために、他の業務アプリファイルを読み込むサービスです。
	/// 読み込んだ業務アプリは画面には開かず、一時的なプロジェクトとして返します。
	/// </summary>
	public class ProjectImporter : EmptyService
	{
		private MainForm mainForm;

		internal ProjectImporter(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		/// <summary>
		/// 業務アプリファイル（テンプレートを含む）を読み込みます。
		/// </summary>
		/// <param name="fileName">ファイルのパス</param>
		/// <returns>読み込んだプロジェクト。読み込めなければ null</returns>
		internal Project ReadProject(string fileName)
		{
			try
			{
				// The file is loaded before the Project is created, so a file that fails to load
				// creates nothing.
				ProjectSerializer.SectionFile reader = ProjectSerializer.SectionFile.Load(fileName);
				Project importProject = new Project(this.mainForm.DataManager);
				importProject.IsTemporary = true;
				if (this.mainForm.Project != null)
				{
					// Takes the open project's scale factor when one is open; otherwise the new
					// project keeps its default.
					importProject.SetScaleFactor(this.mainForm.Project.ScaleFactor);
				}
				importProject.AppFullPath = fileName;
				new ProjectSerializer(importProject).ApplyReader(reader);
				return importProject;
			}
			catch (Exception ex)
			{
				Startup.ShowError("CTG-09X", "取り込み元の業務アプリファイルの読み込み", ex);
				return null;
			}
		}
	}
}
