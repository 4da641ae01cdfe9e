/*
 * Models a sheet's layout as a tree of rectangles: leaves hold panel slots numbered from 1, and
 * branches lay their children side by side (Vertical) or stacked (any other kind), sizing them by
 * Share weights. Every change made through its splitting and removing methods edits parent and
 * child links, rebuilds the pre-order nodes list and calls Reset, which recomputes every Origin
 * and Extent from the root's Extent. Serialize and SaveOffsets write the shape and the weights in
 * that pre-order, so saved weights only line up after Deserialize has restored the same shape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace TalroRix.Contexer
{
	/// <summary>
	/// シートの区画の分割を表す木
	/// 葉が1つのパネルを置く区画で、Slotがパネルの番号（Context.StoreState.FrameIndex、1から）に対応する。
	/// 枝は子を左右（Vertical）または上下（Horizontal）に並べる。
	/// </summary>
	internal class LayoutTree
	{
		/// <summary>
		/// 分割の向き
		/// </summary>
		internal enum NodeKind
		{
			/// <summary>指定なし（木の形から決める）</summary>
			None,
			/// <summary>最上位の区画と同じ向き</summary>
			Primary,
			/// <summary>上下に分割</summary>
			Horizontal,
			/// <summary>左右に分割</summary>
			Vertical,
		}

		/// <summary>
		/// 区画
		/// </summary>
		internal class LayoutNode
		{
			private readonly List<LayoutNode> children = new List<LayoutNode>();

			/// <summary>子を持たない区画か</summary>
			internal bool IsLeaf
			{
				get { return children.Count == 0; }
			}

			/// <summary>左上の位置</summary>
			internal Point Origin { get; set; }

			/// <summary>大きさ</summary>
			internal Size Extent { get; set; }

			/// <summary>親の区画（最上位ならnull）</summary>
			internal LayoutNode Parent { get; set; }

			/// <summary>子を並べる向き</summary>
			internal NodeKind Kind { get; set; }

			/// <summary>葉の区画の番号</summary>
			internal int Slot { get; set; }

			/// <summary>中に置くパネルから求めた大きさ</summary>
			internal Size Bounds { get; set; }

			/// <summary>親の中で占める割合の重み</summary>
			internal int Share { get; set; } = 1000;

			internal List<LayoutNode> Children
			{
				get { return children; }
			}
		}

		private LayoutNode root;
		private readonly List<LayoutNode> nodes = new List<LayoutNode>();

		/// <summary>
		/// A fresh tree is a single leaf numbered 1; its 100x100 size lasts until the owner assigns
		/// Root.Extent and calls Reset.
		/// </summary>
		public LayoutTree()
		{
			root = new LayoutNode();
			root.Slot = 1;
			root.Extent = new Size(100, 100);
			nodes.Add(root);
		}

		/// <summary>
		/// 最上位の区画
		/// </summary>
		internal LayoutNode Root
		{
			get { return root; }
		}

		/// <summary>
		/// すべての区画（親が子より前に並ぶ）
		/// </summary>
		internal List<LayoutNode> Nodes
		{
			get { return nodes; }
		}

		#region 問い合わせ

		/// <summary>
		/// 葉の区画の数
		/// </summary>
		internal int CountLeaves()
		{
			int count = 0;
			foreach (LayoutNode node in nodes)
			{
				if (node.IsLeaf)
					count++;
			}
			return count;
		}

		/// <summary>
		/// 葉の区画の番号の最大値
		/// </summary>
		internal int MaxSlot()
		{
			int max = 0;
			foreach (LayoutNode node in nodes)
			{
				if (node.IsLeaf && node.Slot > max)
					max = node.Slot;
			}
			return max;
		}

		private LayoutNode FindSlot(int slot)
		{
			foreach (LayoutNode node in nodes)
			{
				if (node.IsLeaf && node.Slot == slot)
					return node;
			}
			return null;
		}

		#endregion

		#region 分割と削除

		/// <summary>
		/// 番号の最も大きい区画を分割して区画を1つ増やす
		/// </summary>
		internal void Split(NodeKind kind)
		{
			// When no leaf carries the highest number, the last leaf in pre-order is split
			// instead.
			LayoutNode target = FindSlot(MaxSlot()) ?? LastLeaf();
			SplitLeaf(target, kind);
		}

		/// <summary>
		/// 最初の区画を分割して区画を1つ増やす
		/// </summary>
		internal void SplitFirst(NodeKind kind)
		{
			LayoutNode target = null;
			foreach (LayoutNode node in nodes)
			{
				if (node.IsLeaf && (target == null || node.Slot < target.Slot))
					target = node;
			}
			SplitLeaf(target, kind);
		}

		/// <summary>
		/// 指定した区画を指定した向きに2つに分ける（向きの指定がなければ分けない）
		/// </summary>
		internal bool SplitNode(LayoutNode node, NodeKind kind)
		{
			if (node == null || !node.IsLeaf || (kind != NodeKind.Horizontal && kind != NodeKind.Vertical))
				return false;
			SplitLeaf(node, kind);
			return true;
		}

		private LayoutNode LastLeaf()
		{
			for (int i = nodes.Count - 1; i >= 0; i--)
			{
				if (nodes[i].IsLeaf)
					return nodes[i];
			}
			return root;
		}

		/// <summary>
		/// 向きの指定を実際の向きにする。Primaryは最上位の向き、Noneは親と交互の向き。
		/// </summary>
		private NodeKind ResolveKind(LayoutNode node, NodeKind kind)
		{
			// None on a leaf under a Vertical branch resolves to Horizontal, and a lone root leaf
			// resolves to Vertical, so repeated splits alternate directions.
			if (kind == NodeKind.Horizontal || kind == NodeKind.Vertical)
				return kind;
			if (kind == NodeKind.Primary && !root.IsLeaf)
				return root.Kind;
			if (node.Parent != null)
				return node.Parent.Kind == NodeKind.Vertical ? NodeKind.Horizontal : NodeKind.Vertical;
			return NodeKind.Vertical;
		}

		/// <summary>
		/// 葉を分割する。親が同じ向きなら兄弟として並べ、違えば葉を枝にして2つの子を持たせる。
		/// </summary>
		private void SplitLeaf(LayoutNode leaf, NodeKind kind)
		{
			if (leaf == null)
				return;
			NodeKind direction = ResolveKind(leaf, kind);
			LayoutNode added = new LayoutNode();
			added.Slot = MaxSlot() + 1;
			LayoutNode parent = leaf.Parent;
			if (parent != null && parent.Kind == direction)
			{
				added.Parent = parent;
				// Halving the split leaf's weight leaves its siblings untouched: 1000 becomes 500
				// and 500, and 1001 becomes 501 for the old leaf and 500 for the new one.
				added.Share = leaf.Share / 2;
				leaf.Share -= added.Share;
				parent.Children.Insert(parent.Children.IndexOf(leaf) + 1, added);
			}
			else
			{
				// Otherwise the leaf turns into a branch: its first child takes over its number,
				// both children keep the default weight so they split it evenly, and the branch
				// keeps its own weight in its parent.
				LayoutNode first = new LayoutNode();
				first.Slot = leaf.Slot;
				first.Parent = leaf;
				added.Parent = leaf;
				leaf.Children.Add(first);
				leaf.Children.Add(added);
				leaf.Kind = direction;
				leaf.Slot = 0;
			}
			RebuildNodeList();
			Reset();
		}

		/// <summary>
		/// 区画を取り除き、残った兄弟が1つなら親と置き換える
		/// </summary>
		internal void Collapse(LayoutNode node)
		{
			LayoutNode parent = node == null ? null : node.Parent;
			if (parent == null)
				return;
			// Only a removed leaf frees a number; removing a branch leaves the numbering alone.
			int removedSlot = node.IsLeaf ? node.Slot : 0;
			parent.Children.Remove(node);
			// The one remaining child is merged into the parent, which takes its kind, number and
			// children but keeps its own weight, so the area stays the same size in the
			// grandparent.
			if (parent.Children.Count == 1)
			{
				LayoutNode only = parent.Children[0];
				parent.Children.Clear();
				parent.Kind = only.Kind;
				parent.Slot = only.Slot;
				foreach (LayoutNode child in only.Children)
				{
					child.Parent = parent;
					parent.Children.Add(child);
				}
			}
			if (removedSlot > 0)
			{
				// 後ろの番号を詰める
				foreach (LayoutNode item in nodes)
				{
					// This walks the list from before the removal, so a parent that just became a
					// leaf is renumbered too; removing 2 from 1, 2, 3 turns 3 into 2.
					if (item.IsLeaf && item.Slot > removedSlot)
						item.Slot--;
				}
			}
			RebuildNodeList();
			Reset();
		}

		/// <summary>
		/// 指定した番号の区画を取り除く
		/// </summary>
		internal void RemoveSlot(int slot)
		{
			LayoutNode node = FindSlot(slot);
			if (node == null)
				return;
			if (node.Parent == null)
			{
				// 最後の区画は残す
				return;
			}
			Collapse(node);
		}

		/// <summary>
		/// 区画の数を指定した数に合わせ、配置を計算し直す
		/// </summary>
		internal void Arrange(int count)
		{
			if (count < 1)
				count = 1;
			// Growing one leaf with Arrange(3): the root becomes a Vertical branch holding 1 and
			// 2, then leaf 2 becomes a Horizontal branch holding 2 and 3.
			while (CountLeaves() < count)
				Split(NodeKind.None);
			while (CountLeaves() > count)
			{
				int before = CountLeaves();
				RemoveSlot(MaxSlot());
				// A removal can take no leaf away, for instance when the removed leaf was its
				// parent's only child and the parent becomes a leaf, so the loop stops instead of
				// spinning.
				if (CountLeaves() == before)
					break;
			}
			Renumber();
			Reset();
		}

		/// <summary>
		/// 葉の番号を、今の番号の順に1から振り直す（番号のない区画は後ろ）
		/// </summary>
		internal void Renumber()
		{
			// Numbered leaves sort by number, those with zero or negative numbers go last, and
			// pre-order breaks ties, so leaves numbered 3, 0, 1 in tree order become 2, 3, 1.
			List<LayoutNode> leaves = new List<LayoutNode>();
			foreach (LayoutNode node in nodes)
			{
				if (node.IsLeaf)
					leaves.Add(node);
			}
			List<LayoutNode> ordered = new List<LayoutNode>(leaves);
			ordered.Sort((a, b) =>
			{
				int sa = a.Slot > 0 ? a.Slot : int.MaxValue;
				int sb = b.Slot > 0 ? b.Slot : int.MaxValue;
				int result = sa.CompareTo(sb);
				return result != 0 ? result : leaves.IndexOf(a).CompareTo(leaves.IndexOf(b));
			});
			for (int i = 0; i < ordered.Count; i++)
				ordered[i].Slot = i + 1;
		}

		/// <summary>
		/// 区画の一覧を木の順（親が先）に作り直す
		/// </summary>
		private void RebuildNodeList()
		{
			nodes.Clear();
			AddNodes(root);
		}

		private void AddNodes(LayoutNode node)
		{
			nodes.Add(node);
			foreach (LayoutNode child in node.Children)
				AddNodes(child);
		}

		/// <summary>
		/// 最上位の大きさから各区画の位置と大きさを計算し直す
		/// </summary>
		internal void Reset()
		{
			root.Origin = Point.Empty;
			Place(root);
		}

		private void Place(LayoutNode node)
		{
			if (node.IsLeaf)
				return;
			// Weights below 1 count as 1, so the total is at least the number of children and
			// never zero.
			int total = 0;
			foreach (LayoutNode child in node.Children)
				total += Math.Max(1, child.Share);
			bool sideBySide = node.Kind == NodeKind.Vertical;
			// A branch of any kind other than Vertical, including None or Primary read from a
			// saved string, stacks its children top to bottom.
			int length = sideBySide ? node.Extent.Width : node.Extent.Height;
			int position = 0;
			for (int i = 0; i < node.Children.Count; i++)
			{
				LayoutNode child = node.Children[i];
				// The last child takes what is left so rounding leaves no gap: width 300 with
				// weights 1000, 500 and 500 gives 150, 75 and 300 - 225 = 75.
				int size = i == node.Children.Count - 1 ? length - position : length * Math.Max(1, child.Share) / total;
				if (sideBySide)
				{
					child.Origin = new Point(node.Origin.X + position, node.Origin.Y);
					child.Extent = new Size(size, node.Extent.Height);
				}
				else
				{
					child.Origin = new Point(node.Origin.X, node.Origin.Y + position);
					child.Extent = new Size(node.Extent.Width, size);
				}
				position += size;
				Place(child);
			}
		}

		#endregion

		#region 保存と復元

		/// <summary>
		/// 木の形を文字列にする。区画ごとに「深さ-葉なら1-番号（枝なら向き）」を木の順に「,」でつなぐ。
		/// 区画1つだけなら "0-1-1"。
		/// </summary>
		internal string Serialize()
		{
			// A Vertical root over leaves 1 and 2 gives 0-0-3,1-1-1,1-1-2, where 3 is the enum
			// value of Vertical.
			StringBuilder builder = new StringBuilder();
			foreach (LayoutNode node in nodes)
			{
				if (builder.Length > 0)
					builder.Append(',');
				int depth = 0;
				for (LayoutNode parent = node.Parent; parent != null; parent = parent.Parent)
					depth++;
				builder.Append(depth).Append('-').Append(node.IsLeaf ? 1 : 0).Append('-').Append(node.IsLeaf ? node.Slot : (int)node.Kind);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Serializeの文字列から木を作り直す（読めなければ区画1つにする）
		/// </summary>
		internal void Deserialize(string text)
		{
			Size extent = root.Extent;
			// path holds the latest node at each depth, so a token's parent is the entry one level
			// up; depth may rise by at most one per token, and only the first token may have depth
			// 0.
			List<LayoutNode> path = new List<LayoutNode>();
			HashSet<LayoutNode> leaves = new HashSet<LayoutNode>();
			LayoutNode newRoot = null;
			bool valid = !string.IsNullOrEmpty(text);
			if (valid)
			{
				foreach (string token in text.Split(','))
				{
					string[] parts = token.Split('-');
					int depth, leaf, value;
					if (parts.Length != 3
						|| !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out depth)
						|| !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out leaf)
						|| !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
						|| depth > path.Count || (depth == 0) != (newRoot == null))
					{
						valid = false;
						break;
					}
					// Any middle value other than 1 makes a branch, and a branch that never gets
					// children ends up as a leaf numbered 0.
					LayoutNode node = new LayoutNode();
					if (leaf == 1)
					{
						node.Slot = value;
						leaves.Add(node);
					}
					else
					{
						node.Kind = (NodeKind)value;
					}
					if (depth == 0)
					{
						newRoot = node;
					}
					else
					{
						LayoutNode parent = path[depth - 1];
						if (leaves.Contains(parent))
						{
							valid = false;
							break;
						}
						node.Parent = parent;
						parent.Children.Add(node);
					}
					// For 0-0-3,1-1-1,1-1-2 the path grows to root then root and leaf 1, and the
					// third token cuts it back to root before adding leaf 2.
					path.RemoveRange(depth, path.Count - depth);
					path.Add(node);
				}
			}
			// On any bad token the partly built tree is dropped for a single leaf numbered 1,
			// while the old root's size is carried over.
			if (!valid || newRoot == null)
			{
				newRoot = new LayoutNode();
				newRoot.Slot = 1;
			}
			newRoot.Extent = extent;
			root = newRoot;
			RebuildNodeList();
			Reset();
		}

		/// <summary>
		/// 区画ごとの割合を「,」区切りの文字列にする
		/// </summary>
		internal string SaveOffsets()
		{
			StringBuilder builder = new StringBuilder();
			foreach (LayoutNode node in nodes)
			{
				if (builder.Length > 0)
					builder.Append(',');
				builder.Append(node.Share.ToString(CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}

		/// <summary>
		/// SaveOffsetsの文字列から割合を戻す（数が合わなければ均等にする）
		/// </summary>
		internal void LoadOffsets(string text)
		{
			string[] parts = string.IsNullOrEmpty(text) ? new string[0] : text.Split(',');
			for (int i = 0; i < nodes.Count; i++)
			{
				int share;
				// Weights match nodes by position, so a count mismatch resets every node to 1000
				// for even splits, and a bad or non-positive entry resets only that node.
				if (parts.Length == nodes.Count && int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out share) && share > 0)
					nodes[i].Share = share;
				else
					nodes[i].Share = 1000;
			}
			Reset();
		}

		/// <summary>
		/// 保存する区画の数
		/// </summary>
		internal string FormatLeafCount()
		{
			return CountLeaves().ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 保存した区画の数に合わせる
		/// </summary>
		internal void ApplyLeafCount(string text)
		{
			int count;
			// Invalid, non-positive or unchanged counts do nothing, so Arrange does not renumber
			// leaves needlessly.
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out count) && count > 0 && count != CountLeaves())
				Arrange(count);
		}

		#endregion
	}
}
