/*
 * Undoes a bulk part deletion by adding each recorded layout item back to the context's store
 * state, and redoes it by removing each again through RemoveItem.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// 選択した部品の一括削除を取り消し・再実行する操作です。
	/// </summary>
	/// <remarks>
	/// 部品がパネルから取り除かれた後に記録されます。
	/// </remarks>
	class PartBulkDeleteCommand : MultiPartCommand
	{
		public PartBulkDeleteCommand(Context context, ContextLayout.LayoutItem[] parts) : base(context, parts) { }

		//取り消し
		internal override void Undo()
		{
			foreach (var v in parts)
			{
				this.context.StoreState.Items.Add(v);
			}
		}

		//再実行
		internal override void Redo()
		{
			foreach (var v in parts)
			{
				this.context.StoreState.RemoveItem(v);
			}
		}

		public override string DisplayName { get { return "部品一括削除"; } }

		/// <summary>
		/// Yields the display name followed by the runtime type name in parentheses, for example
		/// 部品一括削除(PartBulkDeleteCommand).
		/// </summary>
		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}
}
