/*
 * Holds a command's own copy of one context's selected record and last added record. Setting
 * SelectedRecord changes only this copy. Select writes to both the copy and the context, so the
 * two can differ until Select is called.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// コマンド実行中の、1つのコンテキストの選択状態を表します。
	/// </summary>
	public class ContextState
	{
		private readonly Context context;
		private ContextData selectedRecord;
		private ContextData addedRecord;

		/// <summary>
		/// コンストラクタ。コンテキストで今選択されているレコードを初期の選択とします。
		/// </summary>
		public ContextState(Context context)
		{
			this.context = context;
			// The constructor reads context.SelectedRecord, so context must not be null.
			// AddedRecord starts as null.
			this.selectedRecord = context.SelectedRecord;
		}

		/// <summary>
		/// 対象のコンテキストを取得します。
		/// </summary>
		public Context Context
		{
			get { return context; }
		}

		/// <summary>
		/// 選択中のレコードを取得・設定します。設定してもコンテキストの選択は変わりません。
		/// </summary>
		public ContextData SelectedRecord
		{
			get { return selectedRecord; }
			set { selectedRecord = value; }
		}

		/// <summary>
		/// 最後に追加したレコードを取得・設定します。
		/// </summary>
		public ContextData AddedRecord
		{
			get { return addedRecord; }
			set { addedRecord = value; }
		}

		/// <summary>
		/// レコードを選択し、コンテキストの選択にも反映します。null なら選択を解除します。
		/// </summary>
		public void Select(ContextData record)
		{
			selectedRecord = record;
			context.SelectedRecord = record;
		}
	}
}
