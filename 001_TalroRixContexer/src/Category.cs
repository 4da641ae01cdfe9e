/*
 * Holds a named menu group of frames in a list that callers reach and edit directly through
 * Frames, and can reorder that same list in place by each frame's Index.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// フレーム（シート）をまとめるメニューの分類を表します。
	/// </summary>
	public class Category
	{
		private string name;
		private readonly List<Frame> frames = new List<Frame>();

		/// <summary>
		/// 名前を指定して作成します。
		/// </summary>
		public Category(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// 名前を取得・設定します。
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// 分類に属するフレームの一覧を取得します。
		/// </summary>
		public List<Frame> Frames
		{
			get { return frames; }
		}

		/// <summary>
		/// フレームの一覧をフレームの並び順（Index）で並べ直します。同じ並び順のフレームは元の順を保ちます。
		/// </summary>
		internal void SortFramesByIndex()
		{
			List<Frame> sorted = new List<Frame>(frames);
			int[] order = new int[sorted.Count];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			// Array.Sort is not stable, so ties on Index fall back to original position. For Index
			// values 2, 1, 2 the order becomes positions 1, 0, 2.
			System.Array.Sort(order, (a, b) =>
			{
				int result = sorted[a].Index.CompareTo(sorted[b].Index);
				return result != 0 ? result : a.CompareTo(b);
			});
			// The same list object is refilled rather than replaced, so any reference obtained
			// from Frames sees the new order.
			frames.Clear();
			foreach (int i in order)
			{
				frames.Add(sorted[i]);
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
