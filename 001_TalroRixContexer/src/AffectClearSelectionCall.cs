/*
 * Passes a clear-selection notice to a target by casting it to IRecordAffectListener; the shared
 * instance has no fields, so one object serves every call.
 */
namespace TalroRix.Contexer
{
	/// <summary>
	/// 選択の全解除を各通知先へ伝える呼び出しです。状態を持たないため共有の1つを使います。
	/// </summary>
	internal sealed class AffectClearSelectionCall
	{
		/// <summary>
		/// 共有のインスタンス。
		/// </summary>
		internal static readonly AffectClearSelectionCall Instance = new AffectClearSelectionCall();

		/// <summary>
		/// The private constructor leaves Instance as the only way to get this object.
		/// </summary>
		private AffectClearSelectionCall()
		{
		}

		/// <summary>
		/// 通知先へ選択の全解除を伝えます。
		/// </summary>
		internal void ApplyClearSelection(IAffectTarget target)
		{
			((IRecordAffectListener)target).AffectClearSelection();
		}
	}
}
