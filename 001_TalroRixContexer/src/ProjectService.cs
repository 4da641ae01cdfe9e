/*
 * Builds the list of projects: the open project first, then each distinct non-null imported
 * project of its templates. With no project open, the list is empty.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 開いている業務アプリと、そのテンプレートとして取り込んだ業務アプリを提供するサービスです。
	/// </summary>
	public class ProjectService : EmptyService
	{
		private MainForm mainForm;

		internal ProjectService(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		/// <summary>
		/// 開いている業務アプリと、テンプレートとして読み込まれた業務アプリを返します。
		/// </summary>
		internal List<Project> GetProjects()
		{
			List<Project> projects = new List<Project>();
			Project project = this.mainForm.Project;
			if (project == null)
			{
				return projects;
			}
			projects.Add(project);
			foreach (AppTemplate template in project.AppTemplateList)
			{
				// The Contains check stops duplicates when several templates share one imported
				// project, or when one points back to the open project.
				if (template.ImportProject != null && !projects.Contains(template.ImportProject))
				{
					projects.Add(template.ImportProject);
				}
			}
			return projects;
		}
	}
}
