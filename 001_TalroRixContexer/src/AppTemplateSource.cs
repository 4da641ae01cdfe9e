namespace TalroRix.Contexer
{
	/// <summary>
	/// アプリケーションテンプレートソースクラスです。
	/// </summary>
	public class AppTemplateSource : AppTemplate
	{
		/// <summary>
		/// アプリケーションテンプレートソースクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="project">プロジェクトオブジェクト</param>
		internal AppTemplateSource( Project project ) : base( 0, project )
		{
		}

		/// <summary>
		/// アプリケーションコードを取得します。
		/// </summary>
		public override string AppCode {
			// The code always follows the project, and the setter ignores assignments so it cannot
			// diverge.
			get => project.AppCode;
			set {
			}
		}
	}
}
