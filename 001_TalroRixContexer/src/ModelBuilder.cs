/*
 * Looks up, once, the diagram context's properties that shape loading reads from each record:
 * type, position and size, colours, line width, angle, text, link keys, arrow direction and child
 * acceptance. Callers read the resulting public fields instead of looking names up per record.
 * Every property is fetched by a fixed column name except the one a text shape copies. That name
 * comes from the context parameter "diagram_linkedprop" and defaults to "名前".
 */
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 図 (ダイアグラム) のコンテキストの項目のうち、図形の読み込みに使う項目をまとめます。
	/// 1レコードが1つの図形で、種別 (type) と位置・大きさ (X, Y, W, H) のほか、次の項目を使います。
	/// </summary>
	public class ModelBuilder
	{
		/// <summary>図のコンテキスト。</summary>
		private readonly Context context;

		/// <summary>
		/// All lookups go through GetProperty at construction, so columns added to the context
		/// later are not seen by an existing builder.
		/// </summary>
		public ModelBuilder(Context context)
		{
			this.context = context;
			// Each field depends only on its own name, so the order of these lookups does not
			// matter.
			diagramType = context.GetProperty("type");
			diagramX = context.GetProperty("X");
			diagramY = context.GetProperty("Y");
			diagramWidth = context.GetProperty("W");
			diagramHeight = context.GetProperty("H");
			diagramLineColor = context.GetProperty("線色");
			diagramFillColor = context.GetProperty("背景色");
			diagramLineWidth = context.GetProperty("太さ");
			diagramAngle = context.GetProperty("角度");
			diagramText = context.GetProperty("内容");
			diagramLinkedStart = context.GetProperty("開始");
			diagramLinkedEnd = context.GetProperty("終了");
			diagramLinkedCharacter = context.GetProperty("従属");
			diagramRelationDirection = context.GetProperty("向き");
			diagramAcceptChildren = context.GetProperty("子図形");
			// 文字図形に表示する、従属部品の項目 (コンテキストのパラメータで指定、既定は「名前」)
			diagramLinkedPropertyName = context.GetProperty(context.GetParameter("diagram_linkedprop", "名前"));
		}

		/// <summary>図のコンテキスト。</summary>
		internal Context Context
		{
			// Returns the same context the builder was created with.
			get { return context; }
		}

		/// <summary>図形の種別名。</summary>
		internal Context.Property diagramType;

		/// <summary>横位置。</summary>
		internal Context.Property diagramX;

		/// <summary>縦位置。</summary>
		internal Context.Property diagramY;

		/// <summary>幅。</summary>
		internal Context.Property diagramWidth;

		/// <summary>高さ。</summary>
		internal Context.Property diagramHeight;

		/// <summary>線色。</summary>
		internal Context.Property diagramLineColor;

		/// <summary>背景色。</summary>
		internal Context.Property diagramFillColor;

		/// <summary>線の太さ。</summary>
		internal Context.Property diagramLineWidth;

		/// <summary>回転角度。</summary>
		internal Context.Property diagramAngle;

		/// <summary>図形に表示する文字。</summary>
		internal Context.Property diagramText;

		/// <summary>線の始点・吹き出しの指示先・ドラムの従属先の図形のキー。</summary>
		internal Context.Property diagramLinkedStart;

		/// <summary>線の終点の図形のキー。</summary>
		internal Context.Property diagramLinkedEnd;

		/// <summary>文字図形が内容を写す図形のキー。</summary>
		internal Context.Property diagramLinkedCharacter;

		/// <summary>文字図形が写す、従属部品の項目。</summary>
		internal Context.Property diagramLinkedPropertyName;

		/// <summary>線の矢印の向き (「矢印」「矢印両方」…)。</summary>
		internal Context.Property diagramRelationDirection;

		/// <summary>子図形を受け入れるかどうか。</summary>
		internal Context.Property diagramAcceptChildren;
	}
}
