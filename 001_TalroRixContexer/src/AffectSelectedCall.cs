namespace TalroRix.Contexer
{
	/// <summary>
	/// レコードの選択を各通知先へ伝える呼び出しです。
	/// </summary>
	internal sealed class AffectSelectedCall
	{
		/// <summary>
		/// 選択されたレコード。
		/// </summary>
		internal ContextData record;

		/// <summary>
		/// 主たる選択かどうか。
		/// </summary>
		internal bool primary;

		/// <summary>
		/// 通知先へ選択を伝えます。
		/// </summary>
		internal void ApplySelected(IAffectTarget target)
		{
			((IRecordAffectListener)target).AffectSelected(record, primary);
		}
	}
}
