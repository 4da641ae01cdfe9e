namespace TalroRix.Contexer
{
	/// <summary>
	/// レコードの選択解除（取り除き）を各通知先へ伝える呼び出しです。
	/// </summary>
	internal sealed class AffectUnselectedCall
	{
		/// <summary>
		/// 選択が外れたレコード。
		/// </summary>
		internal ContextData record;

		/// <summary>
		/// 通知先へ選択解除を伝えます。
		/// </summary>
		internal void ApplyUnselected(IAffectTarget target)
		{
			((IRecordAffectListener)target).AffectUnselected(record);
		}
	}
}
