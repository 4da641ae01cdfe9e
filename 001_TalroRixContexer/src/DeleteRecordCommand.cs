/*
 * Undo entry recorded after a row has left its context. Undo puts the same record back into the
 * context and calls EntityClass.Fix. Redo removes the record again through RemoveFromContext.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// 行の削除を取り消し・再実行する操作です。
	/// </summary>
	/// <remarks>
	/// 行がコンテキストから取り除かれた後に記録されます。
	/// </remarks>
	class DeleteRecordCommand : ContextDataCommand
	{
		public DeleteRecordCommand(ContextData record) : base(record) { }

		//取り消し
		internal override void Undo()
		{
			// 削除済みの印を外してから行を戻し、エンティティを確定させる
			ContextData rec = Data;
			rec.Element.IsFixed = false;
			context.AddData(rec);
			context.EntityClass.Fix();
		}

		//再実行
		internal override void Redo() { Data.RemoveFromContext(); }

		public override string DisplayName { get { return "行削除"; } }

		public override string ToString()
		{
			return DisplayName + string.Format("({0})", GetType().Name);
		}
	}
}
