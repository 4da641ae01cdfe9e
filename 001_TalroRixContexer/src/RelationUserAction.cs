/*
 * A UserAction whose Modifier names a context relation. Setting Modifier looks the name up and
 * keeps both the text and the relation. Reading it returns the relation's current Id, or the
 * stored text when no relation was found.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキスト連携を指定して操作を定義するためのクラスです。
	/// </summary>
	class RelationUserAction : UserAction
	{
		private Context.Relation relation;

		internal RelationUserAction(UserCommand userCommand)
			: base(userCommand)
		{
		}

		public override string Modifier
		{
			get
			{
				// 解決済みの連携があれば現在のIdを返し、なければ設定されたテキストをそのまま返す
				return (this.relation == null) ? this.modifier : this.relation.Id;
			}
			set
			{
				this.relation = this.command.Project.FindContextRelation(value);
				this.modifier = value;
			}
		}

		/// <summary>
		/// 呼び出す連携を取得もしくは設定します。
		/// </summary>
		public Context.Relation Relation
		{
			get { return this.relation; }
			// Setting Relation leaves the stored modifier text unchanged, so clearing it makes
			// Modifier fall back to that text.
			set { this.relation = value; }
		}
	}
}
