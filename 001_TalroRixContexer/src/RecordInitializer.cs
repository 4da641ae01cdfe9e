namespace TalroRix.Contexer
{
	/// <summary>
	/// 追加する前の新しいレコードに初期値を設定する処理を表します。
	/// </summary>
	/// <param name="record">初期値を設定するレコード。</param>
	internal delegate void RecordInitializer(ContextData record);
}
