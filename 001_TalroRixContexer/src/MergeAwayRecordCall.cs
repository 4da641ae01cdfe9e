namespace TalroRix.Contexer
{
	/// <summary>
	/// 補助関連のリンク先で選択されたレコードの値を、追加する新しいレコードへ反映する呼び出しです。
	/// </summary>
	internal sealed class MergeAwayRecordCall
	{
		/// <summary>
		/// 反映に使う補助関連。
		/// </summary>
		internal Context.AssistRelation relation;

		/// <summary>
		/// 評価に使用する評価器。
		/// </summary>
		internal TaskWorld world;

		/// <summary>
		/// 呼び出し元のコンテキスト。
		/// </summary>
		internal Context context;

		/// <summary>
		/// リンク先で選択されたレコード。
		/// </summary>
		internal ContextData awayRecord;

		/// <summary>
		/// 新しいレコードへリンク先の値を反映します。<see cref="RecordInitializer"/> として使います。
		/// </summary>
		internal void Merge(ContextData record)
		{
			record.ApplyRelation(awayRecord, relation, world, false);
		}
	}
}
