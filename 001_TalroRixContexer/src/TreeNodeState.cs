/*
 * Keeps the open or closed state of tree rows, linked as parents and children. SetParent makes
 * every link change and updates both the old and the new parent's Children lists. Expand and
 * Collapse can pass a state on to all descendants.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ツリー表示の行の開閉状態（親子のつながりを持つ）
	/// </summary>
	internal class TreeNodeState
	{
		private readonly List<TreeNodeState> children = new List<TreeNodeState>();
		private TreeNodeState parent;

		/// <summary>
		/// 子が開いているか
		/// </summary>
		internal bool IsExpanded { get; set; } = true;

		/// <summary>
		/// 親の状態（最上位ならnull）
		/// </summary>
		internal TreeNodeState Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// 子の状態
		/// </summary>
		internal List<TreeNodeState> Children
		{
			get { return children; }
		}

		/// <summary>
		/// 子を加える（前の親からは外す）
		/// </summary>
		internal void AddChild(TreeNodeState child)
		{
			child.SetParent(this);
		}

		/// <summary>
		/// 親を付け替える（nullなら親から外す）
		/// </summary>
		internal void SetParent(object newParent)
		{
			// Anything that is not a TreeNodeState, null included, detaches the node from its
			// parent.
			TreeNodeState node = newParent as TreeNodeState;
			if (parent == node)
				return;
			// 自分の子孫を親にすると輪になるので付け替えない
			for (TreeNodeState ancestor = node; ancestor != null; ancestor = ancestor.parent)
			{
				// Found while walking up from the new parent, e.g. when it is this node itself or
				// a grandchild, so the move is skipped.
				if (ancestor == this)
					return;
			}
			if (parent != null)
				parent.children.Remove(this);
			parent = node;
			if (node != null)
				node.children.Add(this);
		}

		/// <summary>
		/// 開く（recursiveなら子孫もすべて開く）
		/// </summary>
		internal void Expand(bool recursive)
		{
			IsExpanded = true;
			if (!recursive)
				return;
			foreach (TreeNodeState child in children)
				child.Expand(true);
		}

		/// <summary>
		/// 閉じる（recursiveなら子孫もすべて閉じる）
		/// </summary>
		internal void Collapse(bool recursive)
		{
			IsExpanded = false;
			if (!recursive)
				return;
			foreach (TreeNodeState child in children)
				child.Collapse(true);
		}
	}
}
