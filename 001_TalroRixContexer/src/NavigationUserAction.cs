/*
 * Ties a user action's modifier text to a navigation of the command's project. Setting the text
 * looks the navigation up and also keeps the raw text.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// ナビゲーションを指定して操作を定義するためのクラスです。
	/// </summary>
	class NavigationUserAction : UserAction
	{
		private Navigation navigation;

		internal NavigationUserAction(UserCommand userCommand)
			: base(userCommand)
		{
		}

		public override string Modifier
		{
			get
			{
				// 解決済みのナビゲーションがあれば現在のIdを返し、なければ設定されたテキストをそのまま返す
				return (this.navigation == null) ? this.modifier : this.navigation.Id;
			}
			set
			{
				// The lookup may find nothing. The text is still kept, and the getter returns it
				// until a navigation is resolved. Once one is resolved, the getter returns that
				// navigation's current Id.
				this.navigation = this.command.Project.FindNavigation(value);
				this.modifier = value;
			}
		}

		/// <summary>
		/// 表示するナビゲーションを取得もしくは設定します。
		/// </summary>
		public Navigation Navigation
		{
			get { return this.navigation; }
			set { this.navigation = value; }
		}
	}
}
