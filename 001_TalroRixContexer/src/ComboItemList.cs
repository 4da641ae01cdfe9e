using System.Collections;

namespace TalroRix.Contexer
{
	/// <summary>
	/// セルの選択肢の一覧（項目ごとに1つ作り、表示のたびに中身を入れ替える）
	/// </summary>
	internal class ComboItemList
	{
		/// <summary>
		/// 選択肢（nullなら選択肢なし）
		/// </summary>
		internal IList Items { get; set; }
	}
}
