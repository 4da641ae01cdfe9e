/*
 * Draws a project's contexts and entities as boxes in four columns: panel, connection, logic and
 * entity. Gray lines show relations and entity references, and a red polyline is built from
 * mAddConnection steps. mAfterLoadProcess rebuilds the boxes, and positions are recomputed at
 * every paint. Boxes are hidden by key string in hiddenKeys; mDeleteSelectedBox records each
 * hiding on undoStack for mRollBack. DiagramPages stores hidden-key sets as XML pages, and
 * mSetCurrentPage and mRegister copy keys between a page and hiddenKeys. Methods that change
 * hiding or steps do not repaint, so their effect shows at the next paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 業務アプリの構成(パネル・入出力・作業用のコンテキストとエンティティ)を箱と線で描くパネル。
	/// 箱は種類ごとの列に並び、関連とエンティティの参照を線で結びます。
	/// 消した箱の組はページとして mDiagram に登録できます。
	/// </summary>
	public class DesignPanel : UserControl
	{
		/// <summary>
		/// DebugMessage で渡すメッセージ
		/// </summary>
		public class DsArgs : EventArgs
		{
			/// <summary>
			/// Carries one message text for DebugMessage.
			/// </summary>
			public DsArgs(string message)
			{
				this.mMessage = message;
			}

			/// <summary>
			/// メッセージ
			/// </summary>
			public string mMessage { get; private set; }
		}

		/// <summary>
		/// mAddConnection で線を伸ばす向き
		/// </summary>
		public enum InputBin
		{
			/// <summary>右へ</summary>
			RIGHT,
			/// <summary>下へ</summary>
			BOTTOM,
		}

		/// <summary>
		/// ページ(消した箱の組)の一覧。ファイルに XML で保存します。
		/// ページ番号は 1 から数えます。
		/// </summary>
		public class DiagramPages
		{
			/// <summary>
			/// ページの数。増やすと空のページを足し、減らすと後ろのページを捨てます。
			/// </summary>
			public int Count
			{
				get
				{
					return this.pages.Count;
				}
				// Example: with 3 pages, setting 5 appends two empty pages, and setting 1 removes
				// pages 2 and 3. A negative value removes all pages because of the Math.Max clamp.
				set
				{
					while (this.pages.Count < value)
					{
						this.pages.Add(new List<string>());
					}
					if (this.pages.Count > value)
					{
						this.pages.RemoveRange(Math.Max(value, 0), this.pages.Count - Math.Max(value, 0));
					}
				}
			}

			/// <summary>
			/// ページのファイルを読み込みます。ファイルがなければページのない状態にします。
			/// </summary>
			public void Load(string fileName, Project project)
			{
				// The file name is stored before the existence check, so Save() later writes to it
				// even when it did not exist yet. Pages are read in document order, each hidden
				// element's text becomes a key, and elements with other names are ignored.
				this.fileName = fileName;
				this.pages.Clear();
				if (!File.Exists(fileName))
				{
					return;
				}
				XDocument document = XDocument.Load(fileName);
				foreach (XElement pageElement in document.Root.Elements(PageTag))
				{
					List<string> keys = new List<string>();
					foreach (XElement hiddenElement in pageElement.Elements(HiddenTag))
					{
						keys.Add(hiddenElement.Value);
					}
					this.pages.Add(keys);
				}
			}

			/// <summary>
			/// 読み込んだファイルに保存します。まだ読み込んでいなければ何もしません。
			/// </summary>
			public void Save()
			{
				// Does nothing until Load has set a file name.
				if (!string.IsNullOrEmpty(this.fileName))
				{
					this.Save(this.fileName);
				}
			}

			/// <summary>
			/// 指定したファイルに保存します。
			/// </summary>
			public void Save(string fileName)
			{
				// Writes one page element per page, each holding one hidden element per key, and
				// replaces the whole file.
				XElement root = new XElement(RootTag);
				foreach (List<string> keys in this.pages)
				{
					XElement pageElement = new XElement(PageTag);
					foreach (string key in keys)
					{
						pageElement.Add(new XElement(HiddenTag, key));
					}
					root.Add(pageElement);
				}
				new XDocument(root).Save(fileName);
			}

			internal List<string> GetPage(int page)
			{
				// Any out-of-range number, including 0, gives a new empty list that is not stored,
				// so page 0 hides nothing. For a valid page the stored list itself is returned.
				if (page < 1 || page > this.pages.Count)
				{
					return new List<string>();
				}
				return this.pages[page - 1];
			}

			internal void SetPage(int page, IEnumerable<string> keys)
			{
				// The keys are copied, so later changes to hiddenKeys do not alter the stored
				// page. Out-of-range numbers add no page, so the page must already exist through
				// Count.
				if (page < 1 || page > this.pages.Count)
				{
					return;
				}
				this.pages[page - 1] = new List<string>(keys);
			}

			/// <summary>
			/// ページを末尾に移し、後ろのページを一つずつ前に詰めます。
			/// </summary>
			internal void MoveToEnd(int page)
			{
				if (page < 1 || page > this.pages.Count)
				{
					return;
				}
				// Example: for pages [A,B,C], MoveToEnd(1) gives [B,C,A].
				List<string> keys = this.pages[page - 1];
				this.pages.RemoveAt(page - 1);
				this.pages.Add(keys);
			}

			private const string RootTag = "diagram";
			private const string PageTag = "page";
			private const string HiddenTag = "hidden";
			private readonly List<List<string>> pages = new List<List<string>>();
			private string fileName;
		}

		public DesignPanel()
		{
			// Double buffering avoids flicker when the whole diagram is repainted, and
			// ResizeRedraw repaints it on resize.
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
		}

		/// <summary>
		/// メッセージを出すときに発生します。
		/// </summary>
		public event EventHandler<DsArgs> DebugMessage;

		/// <summary>
		/// 箱を作り直したときに発生します。
		/// </summary>
		public event EventHandler Reloaded;

		/// <summary>
		/// 描く業務アプリ。設定すると箱を作り直します。
		/// </summary>
		public Project mProject
		{
			get
			{
				return this.project;
			}
			set
			{
				// Any assignment, even of the same project, rebuilds all boxes.
				this.project = value;
				this.mAfterLoadProcess();
			}
		}

		/// <summary>
		/// ページの一覧
		/// </summary>
		public DiagramPages mDiagram
		{
			get
			{
				return this.diagram;
			}
		}

		/// <summary>
		/// 指定したシートのコンテキストだけを描きます。null のときはすべて。
		/// </summary>
		public Frame mSelectedFrame { get; set; }

		/// <summary>パネル用のコンテキストを描くか</summary>
		public bool mIsPanel { get; set; } = true;

		/// <summary>入出力のコンテキストを描くか</summary>
		public bool mIsConnection { get; set; } = true;

		/// <summary>作業用のコンテキストを描くか</summary>
		public bool mIsLogic { get; set; } = true;

		/// <summary>エンティティを描くか</summary>
		public bool mIsEntity { get; set; } = true;

		/// <summary>メッセージを表示するか</summary>
		public bool mIsMessage { get; set; }

		/// <summary>
		/// 業務アプリから箱を作り直します。消した箱の組はそのままです。
		/// </summary>
		public void mAfterLoadProcess()
		{
			// Clears boxes, selection and connection steps but keeps hiddenKeys and undoStack, so
			// hidden boxes stay hidden after a reload as long as their keys match.
			this.boxes.Clear();
			this.selection.Clear();
			this.connectionSteps.Clear();
			if (this.project != null)
			{
				foreach (Context context in this.project.ContextClassList)
				{
					// Panel contexts go to the Panel column, Connect contexts to Connection, and
					// every other use type to Logic.
					BoxKind kind = context.ContextType == Context.UseType.Panel ? BoxKind.Panel : context.ContextType == Context.UseType.Connect ? BoxKind.Connection : BoxKind.Logic;
					// The key prefixes keep a context and an entity with the same Id apart, for
					// example context:A and entity:A.
					this.boxes.Add(new Box(ContextKeyPrefix + context.Id, context.Id, kind, context, null));
				}
				foreach (Entity entity in this.project.EntityList)
				{
					this.boxes.Add(new Box(EntityKeyPrefix + entity.Id, entity.Id, BoxKind.Entity, null, entity));
				}
			}
			if (this.Reloaded != null)
			{
				// Reloaded is raised before the per-box messages.
				this.Reloaded(this, EventArgs.Empty);
			}
			foreach (Box box in this.boxes)
			{
				this.RaiseMessage(KindLabels[(int)box.Kind] + ": " + box.Text);
			}
			this.Invalidate();
		}

		/// <summary>
		/// 指定したページの消した箱の組を表示に使います。0 のときは何も消していない状態です。
		/// </summary>
		public void mSetCurrentPage(int page)
		{
			// The undo history is dropped because it refers to the previous hidden set.
			this.currentPage = page;
			this.hiddenKeys.Clear();
			this.hiddenKeys.UnionWith(this.diagram.GetPage(page));
			this.undoStack.Clear();
			this.selection.Clear();
		}

		/// <summary>
		/// 今の消した箱の組を指定したページとして登録します。
		/// </summary>
		public void mRegister(int page)
		{
			// Stores a copy of hiddenKeys; currentPage and the message change even when the page
			// number is outside the stored pages.
			this.diagram.SetPage(page, this.hiddenKeys);
			this.currentPage = page;
			this.RaiseMessage("ページ " + page + " を登録しました。");
		}

		/// <summary>
		/// ページを登録し直すため、末尾に移します。
		/// </summary>
		public void mReregister(int page)
		{
			// Only reorders the stored pages; hiddenKeys and currentPage stay as they are.
			this.diagram.MoveToEnd(page);
		}

		/// <summary>
		/// 表示中のページの登録を外し、何も消していない状態に戻します。
		/// </summary>
		public void mUnregister(int page)
		{
			// Acts only on the page being shown. The stored page list is left unchanged and only
			// the displayed state is reset.
			if (page != this.currentPage)
			{
				return;
			}
			this.currentPage = 0;
			this.hiddenKeys.Clear();
			this.undoStack.Clear();
			this.RaiseMessage("ページ " + page + " を削除しました。");
		}

		/// <summary>
		/// 選んでいる箱を消します。mRollBack で戻せます。
		/// </summary>
		public void mDeleteSelectedBox()
		{
			if (this.selection.Count == 0)
			{
				return;
			}
			// Records only the keys this call newly hides, so mRollBack does not reveal boxes
			// hidden earlier. Example: if A is already hidden and A and B are selected, the entry
			// holds only B.
			List<string> keys = new List<string>();
			foreach (Box box in this.selection)
			{
				if (this.hiddenKeys.Add(box.Key))
				{
					keys.Add(box.Key);
				}
			}
			// An entry is pushed even when every selected box was already hidden; rolling back
			// such an entry changes nothing.
			this.undoStack.Push(keys);
			this.selection.Clear();
		}

		/// <summary>
		/// keep が false のときは、描く対象のうち消した箱と残した箱を入れ替えます(選んだ箱だけを残す操作になります)。
		/// 箱は描くたびに詰めて並べ直されます。
		/// </summary>
		public void mChangeBox(bool keep)
		{
			if (keep)
			{
				return;
			}
			// Flips each target box: Remove succeeds for a hidden box, which is then shown, and
			// any other box is hidden. Example: with A hidden and B and C shown, the result has A
			// shown and B and C hidden.
			foreach (Box box in this.boxes)
			{
				if (this.IsTarget(box) && !this.hiddenKeys.Remove(box.Key))
				{
					this.hiddenKeys.Add(box.Key);
				}
			}
			// Undo entries no longer match the flipped set, so the stack is cleared.
			this.undoStack.Clear();
		}

		/// <summary>
		/// 描いている箱をすべて選びます。
		/// </summary>
		public void mSelectAll()
		{
			// Only boxes that are currently visible are selected.
			this.selection.Clear();
			foreach (Box box in this.boxes)
			{
				if (this.IsVisible(box))
				{
					this.selection.Add(box);
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// 消した箱をすべて戻します。
		/// </summary>
		public void mSetVisibleAll()
		{
			this.hiddenKeys.Clear();
			this.undoStack.Clear();
		}

		/// <summary>
		/// 直前に消した箱を戻します。
		/// </summary>
		public void mRollBack()
		{
			if (this.undoStack.Count == 0)
			{
				return;
			}
			// Shows again exactly the keys of the latest mDeleteSelectedBox call.
			foreach (string key in this.undoStack.Pop())
			{
				this.hiddenKeys.Remove(key);
			}
		}

		/// <summary>
		/// 選んでいる最初の箱の右端から引く線に一区切りを足します。
		/// InputBin は向き、整数はその向きに伸ばす長さです。
		/// </summary>
		public void mAddConnection(object step)
		{
			// A step that is an InputBin sets the direction, and any other step is converted by
			// Convert.ToInt32 when painting. Steps stay until mAfterLoadProcess clears them.
			this.connectionSteps.Add(step);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Layout runs first so every visible box has current Bounds before lines are drawn
			// from them.
			this.LayoutBoxes();
			Graphics g = e.Graphics;
			// AutoScrollPosition is negative when scrolled, so translating by it draws in content
			// coordinates.
			g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
			using (Pen linePen = new Pen(Color.Gray))
			{
				foreach (Box box in this.boxes)
				{
					if (!this.IsVisible(box) || box.Context == null)
					{
						continue;
					}
					// 関連は本コンテキストから相手へ、エンティティは参照元から引きます。
					foreach (Context.Relation relation in this.project.contextRelations)
					{
						if (relation.HomeContext == box.Context && relation.AwayContext != null)
						{
							this.DrawLink(g, linePen, box, this.FindBox(ContextKeyPrefix + relation.AwayContext.Id));
						}
					}
					if (box.Context.EntityClass != null)
					{
						this.DrawLink(g, linePen, box, this.FindBox(EntityKeyPrefix + box.Context.EntityClass.Id));
					}
				}
			}
			// Boxes are drawn after the lines so they cover the line ends.
			foreach (Box box in this.boxes)
			{
				if (!this.IsVisible(box))
				{
					continue;
				}
				bool selected = this.selection.Contains(box);
				using (Brush fill = new SolidBrush(selected ? SystemColors.Highlight : KindColors[(int)box.Kind]))
				{
					g.FillRectangle(fill, box.Bounds);
				}
				g.DrawRectangle(SystemPens.WindowFrame, box.Bounds);
				TextRenderer.DrawText(g, box.Text, this.Font, box.Bounds, selected ? SystemColors.HighlightText : SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
			this.DrawConnection(g);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.Focus();
			// Converts the click to content coordinates. Bounds are those of the last paint, and
			// the first visible box in list order wins.
			Point point = new Point(e.X - this.AutoScrollPosition.X, e.Y - this.AutoScrollPosition.Y);
			Box hit = null;
			foreach (Box box in this.boxes)
			{
				if (this.IsVisible(box) && box.Bounds.Contains(point))
				{
					hit = box;
					break;
				}
			}
			if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				// Ctrl を押しながらのクリックは選択に足したり外したりします。
				if (hit != null && !this.selection.Remove(hit))
				{
					this.selection.Add(hit);
				}
			}
			else
			{
				// A plain click replaces the selection; a click on empty space clears it.
				this.selection.Clear();
				if (hit != null)
				{
					this.selection.Add(hit);
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// 描く箱を種類ごとの列に上から詰めて並べ、スクロールの範囲を決めます。
		/// </summary>
		private void LayoutBoxes()
		{
			// Example: a box's left edge is 12 + column*200 and its top is 12 + row*40, so the
			// third Logic box (column 2, row 2) sits at (412,92). The scroll width is 12 + 4*200 =
			// 812. Hidden boxes keep their old Bounds.
			int[] rows = new int[KindLabels.Length];
			int bottom = 0;
			foreach (Box box in this.boxes)
			{
				if (!this.IsVisible(box))
				{
					continue;
				}
				int column = (int)box.Kind;
				box.Bounds = new Rectangle(Spacing + column * (BoxWidth + ColumnGap), Spacing + rows[column] * (BoxHeight + Spacing), BoxWidth, BoxHeight);
				rows[column]++;
				bottom = Math.Max(bottom, box.Bounds.Bottom);
			}
			this.AutoScrollMinSize = new Size(Spacing + KindLabels.Length * (BoxWidth + ColumnGap), bottom + Spacing);
		}

		/// <summary>
		/// 種類とシートの指定で描く対象になるかどうか(消したかどうかは問わない)。
		/// </summary>
		private bool IsTarget(Box box)
		{
			// The default case covers entity boxes.
			switch (box.Kind)
			{
				case BoxKind.Panel:
					if (!this.mIsPanel) return false;
					break;
				case BoxKind.Connection:
					if (!this.mIsConnection) return false;
					break;
				case BoxKind.Logic:
					if (!this.mIsLogic) return false;
					break;
				default:
					if (!this.mIsEntity) return false;
					break;
			}
			if (this.mSelectedFrame == null)
			{
				return true;
			}
			if (box.Context != null)
			{
				// A context box is a target only when its Frame is the selected sheet.
				return box.Context.Frame == this.mSelectedFrame;
			}
			// エンティティは、そのシートのコンテキストが参照しているときだけ描きます。
			foreach (Context context in this.mSelectedFrame.ContextList)
			{
				if (context.EntityClass == box.Entity)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsVisible(Box box)
		{
			// Hiding applies only on top of the target test, so a hidden key for a non-target box
			// has no effect.
			return this.IsTarget(box) && !this.hiddenKeys.Contains(box.Key);
		}

		private Box FindBox(string key)
		{
			// Linear search that returns the first box with the key, or null.
			foreach (Box box in this.boxes)
			{
				if (box.Key == key)
				{
					return box;
				}
			}
			return null;
		}

		private void DrawLink(Graphics g, Pen pen, Box from, Box to)
		{
			// Skips a missing target, a link to itself, and a box that is not visible. The line
			// runs from the right middle of one box to the left middle of the other.
			if (to == null || to == from || !this.IsVisible(to))
			{
				return;
			}
			g.DrawLine(pen, from.Bounds.Right, from.Bounds.Top + from.Bounds.Height / 2, to.Bounds.Left, to.Bounds.Top + to.Bounds.Height / 2);
		}

		/// <summary>
		/// mAddConnection で足した区切りに沿って線を引きます。
		/// </summary>
		private void DrawConnection(Graphics g)
		{
			if (this.connectionSteps.Count == 0)
			{
				return;
			}
			// The line starts at the right middle of the first selected box, or at (12,12) when
			// nothing is selected.
			Point point = new Point(Spacing, Spacing);
			foreach (Box box in this.selection)
			{
				point = new Point(box.Bounds.Right, box.Bounds.Top + box.Bounds.Height / 2);
				break;
			}
			InputBin direction = InputBin.RIGHT;
			List<Point> points = new List<Point>();
			points.Add(point);
			foreach (object step in this.connectionSteps)
			{
				if (step is InputBin)
				{
					direction = (InputBin)step;
					continue;
				}
				int length = Convert.ToInt32(step);
				// Example: starting at (152,26), the steps [40, BOTTOM, 30] give (152,26),
				// (192,26) and (192,56). Negative lengths run left or up.
				point = direction == InputBin.RIGHT ? new Point(point.X + length, point.Y) : new Point(point.X, point.Y + length);
				points.Add(point);
			}
			// Nothing is drawn unless at least one length step was given.
			if (points.Count > 1)
			{
				g.DrawLines(Pens.Red, points.ToArray());
			}
		}

		private void RaiseMessage(string message)
		{
			if (this.DebugMessage != null)
			{
				this.DebugMessage(this, new DsArgs(message));
			}
		}

		/// <summary>
		/// 箱の種類(列の並び順)
		/// </summary>
		private enum BoxKind
		{
			/// <summary>
			/// The order is the column index and also indexes KindLabels and KindColors, so all
			/// three must stay aligned.
			/// </summary>
			Panel,
			Connection,
			Logic,
			Entity,
		}

		/// <summary>
		/// 箱一つ。キーはページに記録する名前です。
		/// </summary>
		private class Box
		{
			internal Box(string key, string text, BoxKind kind, Context context, Entity entity)
			{
				this.Key = key;
				this.Text = text;
				this.Kind = kind;
				this.Context = context;
				this.Entity = entity;
			}

			internal string Key { get; private set; }
			internal string Text { get; private set; }
			internal BoxKind Kind { get; private set; }
			internal Context Context { get; private set; }
			internal Entity Entity { get; private set; }
			/// <summary>
			/// Set by LayoutBoxes at each paint and used for hit tests and lines.
			/// </summary>
			internal Rectangle Bounds { get; set; }
		}

		private const string ContextKeyPrefix = "context:";
		private const string EntityKeyPrefix = "entity:";
		private const int BoxWidth = 140;
		private const int BoxHeight = 28;
		private const int ColumnGap = 60;
		private const int Spacing = 12;
		private static readonly string[] KindLabels = new string[] { "パネル用", "入出力", "作業用", "エンティティ" };
		private static readonly Color[] KindColors = new Color[] { Color.LightSteelBlue, Color.LightGreen, Color.Khaki, Color.MistyRose };

		private Project project;
		private readonly DiagramPages diagram = new DiagramPages();
		private readonly List<Box> boxes = new List<Box>();
		private readonly List<Box> selection = new List<Box>();
		/// <summary>
		/// Keys of hidden boxes, which stay valid across reloads because they are built from Ids.
		/// </summary>
		private readonly HashSet<string> hiddenKeys = new HashSet<string>();
		/// <summary>
		/// One entry per mDeleteSelectedBox call, holding the keys that call hid.
		/// </summary>
		private readonly Stack<List<string>> undoStack = new Stack<List<string>>();
		private readonly List<object> connectionSteps = new List<object>();
		/// <summary>
		/// The page currently shown; 0 means no page.
		/// </summary>
		private int currentPage;
	}
}
