using System;
using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 図形を持つ入れ物 (キャンバス、子キャンバス)。図形の座標はこの入れ物に対する相対座標です。
	/// </summary>
	public interface ICanvasContainer
	{
		/// <summary>図形を最前面 (一覧の最後) に移します。</summary>
		void SetMostTop(キャンバス図形 shape);

		/// <summary>図形を最背面 (一覧の最初) に移します。</summary>
		void SetMostBottom(キャンバス図形 shape);

		/// <summary>図形を target のすぐ後ろ (一つ前面) に移します。</summary>
		void MoveOrderAfter(キャンバス図形 shape, キャンバス図形 target);

		/// <summary>図形を描いているキャンバス。</summary>
		キャンバス GetCanvas();

		/// <summary>キャンバスを描き直します。</summary>
		void AutoRedraw();

		/// <summary>表示倍率 (横・縦)。</summary>
		SizeF ZoomFactor { get; }

		/// <summary>入れ物内の座標をキャンバス上の座標にします。</summary>
		Point GetAbsolute(Point child);

		/// <summary>文字の既定フォント。</summary>
		Font フォント { get; set; }

		/// <summary>図形を取り除きます。</summary>
		void Remove(キャンバス図形 図形);

		/// <summary>図形がこの入れ物自身かその祖先ならtrue。</summary>
		bool IsAncestor(キャンバス図形 shape);

		/// <summary>座標にある最前面の図形 (なければnull)。</summary>
		キャンバス図形 GetShape(Point point);
	}
}
