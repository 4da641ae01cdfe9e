/*
 * Abstract description of one shape kind. Subclasses must supply Name and CreateShapeObject. They
 * may override Image, IsBox, CheckShapeId, AfterParse and SetLineEnd; the base versions of the
 * last two do nothing. CheckShapeId matches a stored kind name against Name by plain string
 * equality, and DisplayName falls back to Name until it is set.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 図形の種類。パレットに並び、図形を生成し、図形データ (レコード) の種別名と照合します。
	/// </summary>
	public abstract class ShapeType
	{
		/// <summary>線の矢印の向き。</summary>
		public enum ArrowDirection
		{
			/// <summary>矢印なし</summary>
			なし,

			/// <summary>終点に矢印</summary>
			矢印,

			/// <summary>両端に矢印</summary>
			矢印両方,
		}

		/// <summary>パレットに最初から表示するならtrue。</summary>
		protected internal bool visible = true;

		/// <summary>
		/// Null means "use Name". Setting it back to null restores that fallback.
		/// </summary>
		private string displayName;

		/// <summary>図形名 (レコードの種別名)。</summary>
		public abstract string Name { get; }

		/// <summary>パレットのボタン画像。</summary>
		public virtual Bitmap Image
		{
			get { return null; }
		}

		/// <summary>矩形の枠を持つ図形ならtrue。</summary>
		public virtual bool IsBox
		{
			get { return false; }
		}

		/// <summary>パレットに表示する名前 (既定は図形名)。</summary>
		public virtual string DisplayName
		{
			get { return displayName ?? Name; }
			set { displayName = value; }
		}

		/// <summary>図形を生成します。</summary>
		internal abstract キャンバス図形 CreateShapeObject(ICanvasContainer container);

		/// <summary>レコードの種別名がこの種類を表すならtrue。</summary>
		internal virtual bool CheckShapeId(string shapeName)
		{
			// This is ordinal, case-sensitive equality, so a stored name must match Name exactly.
			return shapeName == Name;
		}

		/// <summary>
		/// 読み込んだ図形に構成部品 (つながる図形など) を設定します。構成部品を持たない種類は何もしません。
		/// </summary>
		internal virtual void AfterParse(キャンバス図形 shape, CanvasChart canvas)
		{
		}

		/// <summary>
		/// 線の端の形を図形の値から設定します。線でない種類は何もしません。
		/// </summary>
		internal virtual void SetLineEnd(キャンバス図形 shape, ICanvasContainer container)
		{
		}
	}
}
