namespace TalroRix.Contexer
{
	/// <summary>
	/// 取り消しと再実行ができる操作の基底クラスです。
	/// </summary>
	/// <remarks>
	/// 操作は実行された後に<see cref="UndoService"/>へ記録され、取り消しと再実行で行き来します。
	/// </remarks>
	abstract class Command
	{
		//取り消し
		internal abstract void Undo();

		//再実行
		internal abstract void Redo();

		/// <summary>
		/// 取り消し・再実行の後に、操作の対象の表示を作り直します。
		/// </summary>
		internal virtual void Save()
		{
		}

		/// <summary>
		/// 取り消し・再実行の後に、操作の対象を画面に表示します。
		/// </summary>
		/// <param name="service">メインフォームのサービス</param>
		internal virtual void Attach(MainFormService service)
		{
		}

		/// <summary>
		/// 操作の表示名を取得します。
		/// </summary>
		public virtual string DisplayName { get { return GetType().Name; } }
	}
}
