namespace TalroRix.Contexer
{
	/// <summary>
	/// パネルの部品の変更を取り消し・再実行する操作の基底クラスです。
	/// </summary>
	/// <remarks>
	/// 部品の状態を記録しておく操作は、取り消しで記録した状態を適用(<see cref="Apply"/>)し、
	/// 再実行で適用前の状態に戻し(<see cref="Revert"/>)ます。
	/// </remarks>
	abstract class PartChangeCommand : Command
	{
		protected Context context;

		protected PartChangeCommand(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// 記録した部品の状態を適用します。
		/// </summary>
		/// <remarks>
		/// 部品の追加・削除のように取り消しと再実行を直接定義する操作では使われません。
		/// </remarks>
		internal virtual void Apply()
		{
		}

		/// <summary>
		/// <see cref="Apply"/>で適用する前の状態に戻します。
		/// </summary>
		internal virtual void Revert()
		{
		}

		//取り消し
		internal override void Undo()
		{
			Apply();
		}

		//再実行
		internal override void Redo()
		{
			Revert();
		}

		/// <summary>
		/// 部品の配置が変わったので、パネルの設計画面を描き直します。
		/// </summary>
		internal override void Save()
		{
			AddinView view = context.GetCachedSource();
			if (view != null && view.DesignerPanel != null)
			{
				view.DesignerPanel.RefreshView();
			}
		}
	}
}
