/*
 * Draws a row of tabs at the top of its parent and reports which one the user clicks. AddTab and
 * font changes call RelayoutTabs, which stores each tab's Bounds, and OnPaint and OnMouseDown both
 * use those Bounds. A tab whose Text changes therefore keeps its old size until RelayoutTabs runs
 * again. Selecting from code only repaints, while a left click on another tab also raises
 * TabSelected with its key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 横に並んだタブを描き、クリックされたタブを知らせるコントロール
	/// </summary>
	internal class TabStrip : Control
	{
		/// <summary>
		/// タブが選ばれたときのハンドラ
		/// </summary>
		internal delegate void TabSelectedHandler(string key);

		/// <summary>
		/// 利用者がタブを選んだ
		/// </summary>
		internal event TabSelectedHandler TabSelected;

		private readonly List<TabItem> tabs = new List<TabItem>();
		private TabItem selectedTab;

		public TabStrip()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			Dock = DockStyle.Top;
			Height = 28;
		}

		/// <summary>
		/// 並んでいるタブ
		/// </summary>
		internal List<TabItem> Tabs
		{
			get { return tabs; }
		}

		/// <summary>
		/// キーからタブを引く表（タブを作り直すときに使い回すため）
		/// </summary>
		internal Dictionary<string, TabItem> GetTabsByKey()
		{
			Dictionary<string, TabItem> map = new Dictionary<string, TabItem>();
			foreach (TabItem tab in tabs)
			{
				// Null keys are skipped and the first tab wins for a duplicate key, so
				// Dictionary.Add never throws here.
				if (tab.Key != null && !map.ContainsKey(tab.Key))
					map.Add(tab.Key, tab);
			}
			return map;
		}

		/// <summary>
		/// 選ばれているタブ（設定してもTabSelectedは起きない）
		/// </summary>
		internal TabItem SelectedTab
		{
			get { return selectedTab; }
			set
			{
				if (selectedTab == value)
					return;
				selectedTab = value;
				Invalidate();
			}
		}

		/// <summary>
		/// キーでタブを選ぶ（設定してもTabSelectedは起きない）
		/// </summary>
		internal void SelectTabByKey(string key)
		{
			foreach (TabItem tab in tabs)
			{
				if (tab.Key == key)
				{
					SelectedTab = tab;
					return;
				}
			}
		}

		/// <summary>
		/// すべてのタブを取り除く
		/// </summary>
		internal void ClearTabs()
		{
			tabs.Clear();
			selectedTab = null;
			Invalidate();
		}

		/// <summary>
		/// タブを末尾に加える
		/// </summary>
		internal void AddTab(TabItem tab, bool selected)
		{
			tabs.Add(tab);
			// Sets the field directly; RelayoutTabs below repaints anyway.
			if (selected)
				selectedTab = tab;
			RelayoutTabs();
		}

		/// <summary>
		/// キーと表示文字を指定してタブを末尾に加える
		/// </summary>
		internal void AddTab(string key, string text, bool selected)
		{
			AddTab(new TabItem(key, text), selected);
		}

		/// <summary>
		/// 文字の幅と高さからタブの位置を計算し直す
		/// </summary>
		internal void RelayoutTabs()
		{
			// Example: with a Font.Height of 12, tabs are 20 pixels tall starting at y=2 and the
			// strip becomes 23 pixels, leaving its bottom row for the baseline; a text 40 pixels
			// wide gives a tab 56 wide, and the next one starts 57 pixels further right.
			int height = Font.Height + 10;
			int x = 2;
			foreach (TabItem tab in tabs)
			{
				// A null Text is measured as empty, giving a 16-pixel tab.
				int width = TextRenderer.MeasureText(tab.Text ?? "", Font).Width + 16;
				tab.Bounds = new Rectangle(x, 2, width, height - 2);
				x += width + 1;
			}
			if (Height != height + 1)
				Height = height + 1;
			Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			RelayoutTabs();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics graphics = e.Graphics;
			graphics.Clear(BackColor);
			int bottom = ClientSize.Height - 1;
			graphics.DrawLine(SystemPens.ControlDark, 0, bottom, ClientSize.Width, bottom);
			foreach (TabItem tab in tabs)
			{
				bool selected = tab == selectedTab;
				Rectangle bounds = tab.Bounds;
				// The selected tab is one pixel taller so it covers the baseline, its outline
				// skips that extra row, and the Window-colored line erases the baseline under it
				// so the tab looks joined to the area below.
				if (selected)
					bounds.Height += 1;
				graphics.FillRectangle(selected ? SystemBrushes.Window : SystemBrushes.Control, bounds);
				graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width, bounds.Height - (selected ? 1 : 0));
				if (selected)
					graphics.DrawLine(SystemPens.Window, bounds.X + 1, bottom, bounds.Right - 1, bottom);
				TextRenderer.DrawText(graphics, tab.Text, Font, bounds, selected ? SystemColors.ControlText : SystemColors.GrayText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Only the left button selects, and clicking the tab that is already selected raises
			// nothing.
			if (e.Button != MouseButtons.Left)
				return;
			foreach (TabItem tab in tabs)
			{
				if (!tab.Bounds.Contains(e.Location))
					continue;
				if (tab != selectedTab)
				{
					SelectedTab = tab;
					if (TabSelected != null)
						TabSelected(tab.Key);
				}
				return;
			}
		}
	}
}
