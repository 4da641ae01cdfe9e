/*
 * Resolves the context property that a user action works on: each read takes the action's target
 * context and looks up the name given as the first parameter, so renamed or removed properties are
 * noticed at once.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストとその項目を指定して操作を定義するためのクラスです。
	/// </summary>
	/// <remarks>
	/// 変数情報にコンテキストを、先頭のパラメータに項目名を指定します。
	/// </remarks>
	class ContextPropertyUserAction : ContextUserAction
	{
		internal ContextPropertyUserAction(UserCommand userCommand)
			: base(userCommand)
		{
		}

		/// <summary>
		/// 先頭のパラメータで指定された、対象コンテキストの項目を取得します。
		/// </summary>
		/// <remarks>
		/// 実行のたびに名前で引き直すため、項目が見つからない場合はnullを返します。
		/// </remarks>
		internal Context.Property TargetProperty
		{
			get
			{
				Context context = this.TargetContext;
				if (context == null)
				{
					// A missing target context gives null before the parameter is read.
					return null;
				}
				return context.GetProperty(this.GetParameterString(0));
			}
		}
	}
}
