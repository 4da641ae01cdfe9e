namespace TalroRix.Contexer
{
	/// <summary>
	/// レコードの選択状態の変化の通知を受け取ります。
	/// </summary>
	internal interface IRecordAffectListener : IAffectTarget
	{
		/// <summary>
		/// レコードの表示を更新します。
		/// </summary>
		void AffectRefresh(ContextData record);

		/// <summary>
		/// レコードが選択されました。
		/// </summary>
		/// <param name="record">選択されたレコード。</param>
		/// <param name="primary">主たる選択（表示の切り替えを伴う選択）の場合 true。</param>
		void AffectSelected(ContextData record, bool primary);

		/// <summary>
		/// レコードの選択が外れました（レコードが取り除かれました）。
		/// </summary>
		void AffectUnselected(ContextData record);

		/// <summary>
		/// 選択が全て解除されました。
		/// </summary>
		void AffectClearSelection();
	}
}
