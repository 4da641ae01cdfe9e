using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ほかの図形を中に入れられる図形 (子キャンバス)。キャンバス上で図形をこの上に落とすと中に移ります。
	/// </summary>
	public interface ICanvasParent
	{
		/// <summary>図形を中に受け入れるならtrue。</summary>
		bool IsAcceptChildren { get; }

		/// <summary>図形をこの中に移します (画面上の位置は変わりません)。</summary>
		void MoveToMe(キャンバス図形 shape);
	}
}
