/*
 * Shows one frame's panel views inside a scrollable control, placing them by the frame's
 * LayoutTree. BuildPanels gathers a view for each context of the frame, reusing the one cached on
 * the context while it is not disposed. It adds each view to both the panels list and Controls,
 * then sorts the list by FrameIndex. OnLayout sizes the tree's root to the client area, recomputes
 * the tree and moves each numbered leaf's view into that leaf's rectangle. RemoveContext drops a
 * view and lays the panels out again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// シート（フレーム）の画面
	/// フレームのパネルごとのビューを、フレームの区画の木（LayoutTree）に従って並べて表示する。
	/// 戻る・進むの履歴にもこの画面が記録される。
	/// </summary>
	internal class FrameEditor : UserControl
	{
		/// <summary>
		/// パネルの間の隙間
		/// </summary>
		private const int PanelGap = 3;

		private readonly MainForm mainForm;
		private readonly Frame frame;
		private readonly List<AddinView> panels = new List<AddinView>();
		private bool panelsBuilt;

		internal FrameEditor(MainForm mainForm, Frame frame)
		{
			this.mainForm = mainForm;
			this.frame = frame;
			this.AutoScroll = true;
			// A frame with an empty colour falls back to the system workspace colour.
			this.BackColor = frame.BackColor.IsEmpty ? SystemColors.AppWorkspace : frame.BackColor;
			this.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// 表示しているフレーム
		/// </summary>
		internal Frame Frame
		{
			get { return frame; }
		}

		/// <summary>
		/// シートに並ぶパネルのビュー（区画の番号順）
		/// </summary>
		internal List<AddinView> Panels
		{
			get { return panels; }
		}

		/// <summary>
		/// パネルのビューを作り終えているか
		/// </summary>
		internal bool PanelsBuilt
		{
			get { return panelsBuilt; }
		}

		/// <summary>
		/// フレームのコンテキストごとにパネルのビューを作って並べる
		/// </summary>
		internal void BuildPanels()
		{
			SuspendLayout();
			try
			{
				frame.RebuildContextList(true);
				foreach (Context context in frame.ContextList)
				{
					AddinView view = context.GetCachedSource();
					if (view == null || view.IsDisposed)
					{
						view = new AddinView(mainForm, context);
						context.SetCachedSource(view);
					}
					// Cached views are reused, so without this check a second BuildPanels call
					// would add the same view twice.
					if (!panels.Contains(view))
					{
						panels.Add(view);
						Controls.Add(view);
					}
				}
				// Sorting by FrameIndex makes list position follow slot order, which the
				// positional fallback in GetPanel relies on.
				panels.Sort((a, b) => a.Context.StoreState.FrameIndex.CompareTo(b.Context.StoreState.FrameIndex));
				panelsBuilt = true;
			}
			finally
			{
				ResumeLayout(true);
			}
		}

		/// <summary>
		/// 区画の番号（1から）に置かれたパネルのビュー
		/// </summary>
		internal AddinView GetPanel(int slot)
		{
			// An exact FrameIndex match wins; otherwise slot 2 with three panels returns the
			// second panel in sorted order.
			foreach (AddinView view in panels)
			{
				if (view.Context.StoreState.FrameIndex == slot)
					return view;
			}
			// 番号が振られていないときは並び順で返す
			if (slot >= 1 && slot <= panels.Count)
				return panels[slot - 1];
			return null;
		}

		/// <summary>
		/// コンテキストをシートとプロジェクトから削除する
		/// </summary>
		internal void RemoveContext(Context context, bool removeAloneEntity)
		{
			AddinView view = context.GetCachedSource();
			if (view != null && panels.Remove(view))
				Controls.Remove(view);
			frame.Project.RemoveContext(context, removeAloneEntity);
			PerformLayout();
		}

		/// <summary>
		/// すべてのパネルの表示を更新する
		/// </summary>
		public override void Refresh()
		{
			foreach (AddinView view in panels)
			{
				if (!view.IsDisposed)
					view.Refresh();
			}
			base.Refresh();
		}

		/// <summary>
		/// 区画の木に従ってパネルを並べる（番号のない区画は空けておく）
		/// </summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			if (panels.Count == 0)
				return;
			LayoutTree layout = frame.Layout;
			Size area = ClientSize;
			// The area never shrinks below CellSize: a 400x300 client with an 800x200 cell gives
			// 800x300, and AutoScrollMinSize below makes the extra width scrollable.
			if (!frame.CellSize.IsEmpty)
				area = new Size(Math.Max(area.Width, frame.CellSize.Width), Math.Max(area.Height, frame.CellSize.Height));
			layout.Root.Extent = area;
			layout.Reset();
			foreach (LayoutTree.LayoutNode node in layout.Nodes)
			{
				if (!node.IsLeaf)
					continue;
				AddinView view = GetPanel(node.Slot);
				if (view == null)
					continue;
				Rectangle bounds = new Rectangle(node.Origin, node.Extent);
				// Shrinking by the gap on every side turns a 200 wide leaf at x 0 into 194 wide at
				// x 3. Adding AutoScrollPosition, which is zero or negative, moves panels with the
				// scroll, and sizes are clamped for leaves narrower than twice the gap.
				bounds.Inflate(-PanelGap, -PanelGap);
				view.Bounds = new Rectangle(bounds.X + AutoScrollPosition.X, bounds.Y + AutoScrollPosition.Y, Math.Max(0, bounds.Width), Math.Max(0, bounds.Height));
				view.Visible = true;
			}
			AutoScrollMinSize = frame.CellSize;
		}
	}
}
