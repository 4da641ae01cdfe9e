/*
 * User control with a palette tool strip above a canvas. The shape type list holds the built-in
 * types plus custom ones read from the diagram_toolbar parameter, and each palette button adds a
 * new shape of its type. RefreshView rebuilds every shape from the diagram context's view records
 * in two passes: first it creates the shapes and indexes them by key, then each shape type sets up
 * parts and line ends, which ResolveLineEnd looks up through shapesByKey. StorePosition writes a
 * moved shape's coordinates back to its record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TalroRix.Contexer.Diagram;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 図 (ダイアグラム) の画面。上に図形のパレット、その下にキャンバスを置き、図のコンテキストの
	/// レコード (1レコードが1図形) から図形を作って描きます。
	/// </summary>
	public class CanvasChart : UserControl
	{
		Context diagramContext;
		ModelBuilder modelBuilder;
		キャンバス canvas;
		ToolStrip palette;
		List<ShapeType> shapeTypeList = new List<ShapeType>();
		/// <summary>
		/// Holds only the types that got a palette button; InitializeShapeTypeList rebuilds it.
		/// </summary>
		Dictionary<ShapeType, ToolStripButton> toolbarShapeTypeList = new Dictionary<ShapeType, ToolStripButton>();
		//図形のキー (diagram_shapekeyprop の項目の値) → 図形
		Dictionary<string, キャンバス図形> shapesByKey = new Dictionary<string, キャンバス図形>();

		public CanvasChart(Context diagramContext)
		{
			this.diagramContext = diagramContext;
			this.modelBuilder = new ModelBuilder(diagramContext);
			this.canvas = new キャンバス(this);
			this.canvas.Dock = DockStyle.Fill;
			this.palette = new ToolStrip();
			this.palette.GripStyle = ToolStripGripStyle.Hidden;
			this.palette.Dock = DockStyle.Top;
			// The canvas is added first so the palette docks to the top before the fill control
			// takes the rest of the space.
			this.Controls.Add(this.canvas);
			this.Controls.Add(this.palette);
			// Runs last because it reads diagramContext and fills the palette, so both must
			// already be set.
			InitializeShapeTypeList();
		}

		//図形を描く面
		public キャンバス Canvas
		{
			get { return canvas; }
		}

		//図のコンテキストの、図形の読み込みに使う項目
		public ModelBuilder ModelBuilder
		{
			get { return modelBuilder; }
		}

		//使える図形の種類
		public List<ShapeType> ShapeTypeList
		{
			get { return shapeTypeList; }
		}

		//パレットに並べる図形の種類とそのボタン
		public Dictionary<ShapeType, ToolStripButton> ToolbarShapeTypeList
		{
			get { return toolbarShapeTypeList; }
		}

		//新しい形式の図ならtrue (図のコンテキストのパラメータ diagram_v2 に保存)
		public bool DiagramV2Mode
		{
			get { return diagramContext.GetParameter("diagram_v2", true); }
			set { diagramContext.SetParameter3("diagram_v2", value); }
		}

		//倍率をかけた値
		public static int Zooming(int value, float zoomFactor)
		{
			// Example: Zooming(15, 1.5f) rounds 22.5 and gives 22, because Math.Round rounds
			// halves to even by default.
			return (int)Math.Round(value * zoomFactor);
		}

		//図形の種類の一覧とパレットを作る (組み込みの種類と、diagram_toolbar に登録されたカスタム図形)
		void InitializeShapeTypeList()
		{
			shapeTypeList.Clear();
			shapeTypeList.AddRange(new ShapeType[] {
				四角形ShapeType.Instance,
				角丸矩形ShapeType.Instance,
				円ShapeType.Instance,
				円弧ShapeType.Instance,
				ラベルShapeType.ラベル,
				ラベルShapeType.見出し,
				吹き出しShapeType.Instance,
				関係線ShapeType.直線,
				関係線ShapeType.矢印,
				関係線ShapeType.矢印両方,
				接続関係線ShapeType.Instance,
				曲線ShapeType.Instance,
				フリーフォームShapeType.Instance,
				画像ShapeType.Instance,
				役者ShapeType.Instance,
				データベースShapeType.Instance,
				クラスShapeType.Instance,
				グループShapeType.Instance,
				IVIモノShapeType.Instance,
				IVI情報ShapeType.Instance,
				IVI機能ShapeType.Instance,
				IVI場所ShapeType.Instance,
			});
			// 保存したパレット: 「名前<TAB>bool」、カスタム図形は「表示名<TAB>bool<TAB>名前」
			Dictionary<ShapeType, bool> shown = new Dictionary<ShapeType, bool>();
			string saved = diagramContext.GetParameter("diagram_toolbar");
			if (saved != null)
			{
				Context editorContext = GetShapeEditorContext();
				// Lines are split on CRLF and empty lines are dropped.
				foreach (string line in saved.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] items = line.Split('\t');
					// True only when a second column exists and parses as true: "四角形\tTrue" gives
					// true, while "四角形" or "四角形\tx" gives false.
					bool check = items.Length > 1 && bool.TryParse(items[1], out check) && check;
					ShapeType type;
					if (items.Length > 2)
					{
						// Three columns mean a custom shape whose third column is the group;
						// EditCustomShape also appends the type to shapeTypeList, so the palette
						// loop below sees it.
						type = editorContext == null ? null : EditCustomShape(editorContext, items[2]);
						if (type != null)
						{
							type.DisplayName = items[0];
						}
					}
					else
					{
						// Built-in types are matched by Name; unknown names are ignored.
						type = shapeTypeList.Find(t => t.Name == items[0]);
					}
					if (type != null)
					{
						shown[type] = check;
					}
				}
			}
			palette.Items.Clear();
			toolbarShapeTypeList.Clear();
			foreach (ShapeType type in shapeTypeList)
			{
				bool check;
				if (!shown.TryGetValue(type, out check))
				{
					// Types the saved setting does not mention fall back to their own visible
					// flag.
					check = type.visible;
				}
				if (!check)
				{
					continue;
				}
				// Each button's handler captures its own copy, so every button adds its own type.
				ShapeType chosen = type;
				ToolStripButton button = new ToolStripButton(type.DisplayName, type.Image);
				// Shows the image alone when the type has one, otherwise the text.
				button.DisplayStyle = type.Image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
				button.ToolTipText = type.DisplayName;
				button.Click += (sender, e) => AddNewShape(chosen);
				palette.Items.Add(button);
				toolbarShapeTypeList[type] = button;
			}
		}

		//パレットで選んだ種類の図形をキャンバスに置く
		void AddNewShape(ShapeType type)
		{
			キャンバス図形 shape = type.CreateShapeObject(canvas);
			canvas.AddShape(shape);
		}

		//カスタム図形の定義を持つコンテキスト (diagram_class)。なければnull。
		public Context GetShapeEditorContext()
		{
			string id = diagramContext.GetParameter("diagram_class");
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			return diagramContext.Project.GetContext(id);
		}

		/// <summary>
		/// context の「グループ」が group のレコードを部品とするカスタム図形の種類を作り、図形の種類に加えます。
		/// 部品がなければnull。同じ名前の種類があれば置き換えます。
		/// </summary>
		public CustomShapeType EditCustomShape(Context context, string group)
		{
			Context.Property groupProperty = context.GetProperty("グループ");
			CustomShapeType shapeType = new CustomShapeType(context, group);
			// The base size is the furthest right and bottom edge of the parts: parts at
			// (0,0,40,20) and (30,10,50,30) as X, Y, W, H give 80 by 40.
			int right = 0, bottom = 0;
			foreach (ContextData record in context.ViewRecordList)
			{
				if (Model.CastString(record[groupProperty]) != group)
				{
					continue;
				}
				shapeType.ShapeRecordList.Add(record);
				right = Math.Max(right, Model.CastInt(record["X"]) + Model.CastInt(record["W"]));
				bottom = Math.Max(bottom, Model.CastInt(record["Y"]) + Model.CastInt(record["H"]));
			}
			if (shapeType.ShapeRecordList.Count == 0)
			{
				return null;
			}
			shapeType.BaseSize = new Size(right, bottom);
			shapeType.DisplayName = group;
			// An earlier custom type with the same name is removed first, so reloading a group
			// does not duplicate it.
			shapeTypeList.RemoveAll(t => t is CustomShapeType && t.Name == group);
			shapeTypeList.Add(shapeType);
			return shapeType;
		}

		/// <summary>
		/// 図形のレコードの property の値 (つながる図形のキー) から図形を探します。項目がないか図形にレコードが
		/// なければfalse。キーに当たる図形がなければ target はnullのままtrue。
		/// </summary>
		internal bool ResolveLineEnd(キャンバス図形 shape, Context.Property property, out キャンバス図形 target)
		{
			target = null;
			if (property == null || shape.Record == null)
			{
				return false;
			}
			string key = shape.GetStringValue(property);
			if (key != null)
			{
				// On a miss TryGetValue leaves target null, which the summary's "true with no
				// shape" case relies on.
				shapesByKey.TryGetValue(key, out target);
			}
			return true;
		}

		//図のコンテキストのレコードから図形を作り直して描く
		public void RefreshView()
		{
			canvas.ClearShapes();
			// Both are cleared so shapes and keys from a previous refresh cannot be matched again.
			shapesByKey.Clear();
			// 図形のキーの項目 (diagram_shapekeyprop)。指定がなければコンテキストのキー項目。
			Context.Property keyProperty = diagramContext.GetProperty(diagramContext.GetParameter("diagram_shapekeyprop")) ?? diagramContext.GetKeyProperty();
			List<キャンバス図形> created = new List<キャンバス図形>();
			foreach (ContextData record in diagramContext.ViewRecordList)
			{
				// Records whose type name matches no known type are skipped: they are neither
				// drawn nor indexed by key.
				ShapeType type = canvas.FindByName(Model.CastString(record[modelBuilder.diagramType]));
				if (type == null)
				{
					continue;
				}
				キャンバス図形 shape = type.CreateShapeObject(canvas);
				shape.Record = record;
				shape.AfterParse(modelBuilder);
				canvas.AddShape(shape);
				created.Add(shape);
				string key = shape.GetStringValue(keyProperty);
				// Empty keys are not indexed; when two records share a key, the later one wins.
				if (!string.IsNullOrEmpty(key))
				{
					shapesByKey[key] = shape;
				}
			}
			// つながる図形がそろってから、構成部品と線の端を設定する
			foreach (キャンバス図形 shape in created)
			{
				shape.ShapeType.AfterParse(shape, this);
				shape.ShapeType.SetLineEnd(shape, canvas);
			}
			// One repaint after all shapes and line ends are set.
			canvas.Invalidate();
		}

		//動かした図形の位置をレコードに書き戻す (レコードのない図形はそのまま)
		internal void StorePosition(キャンバス図形 shape)
		{
			if (shape.Record == null)
			{
				return;
			}
			// Only X and Y are written back; size and other values stay as they are in the record.
			shape.Record[modelBuilder.diagramX] = shape.横;
			shape.Record[modelBuilder.diagramY] = shape.縦;
		}
	}
}
