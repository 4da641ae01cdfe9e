/*
 * Binds an action's modifier text to a context of the command's project. Setting Modifier resolves
 * the context and keeps the text. Reading it prefers the resolved context's current Id.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストを指定して操作を定義するためのクラスです。
	/// </summary>
	class ContextUserAction : UserAction
	{
		private Context targetContext;

		internal ContextUserAction(UserCommand userCommand)
			: base(userCommand)
		{
		}

		public override string Modifier
		{
			get
			{
				// 解決済みのコンテキストがあれば現在のIdを返し、なければ設定されたテキストをそのまま返す
				return (this.targetContext == null) ? this.modifier : this.targetContext.Id;
			}
			set
			{
				// 見つからない名前も保存し、読み書きで失われないようにする
				this.targetContext = this.command.Project.GetContext(value);
				this.modifier = value;
			}
		}

		/// <summary>
		/// 操作の対象となるコンテキストを取得もしくは設定します。
		/// </summary>
		public Context TargetContext
		{
			get { return this.targetContext; }
			// Setting this leaves the stored text unchanged. Modifier then reports the new
			// context's Id, or the old text when this is set to null.
			set { this.targetContext = value; }
		}
	}
}
