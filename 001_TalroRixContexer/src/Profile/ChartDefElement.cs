/*
 * Holds one element of an auto-layout definition. The text, shape and tag come from the
 * constructor, while start, end, group, caption and font are set later through plain get/set
 * properties over private fields. The app name is not stored; it is read through the inherited
 * EntityClass, and the tag is exposed only through the internal Tag override.
 */
namespace TalroRix.Contexer.Profile
{
	/// <summary>
	///		オートレイアウト定義内の個々の要素。</summary>
	public class ChartDefElement
		: SpecEntityData
	{
		/// <summary>
		/// Kept only so the internal Tag override can return it. The constructor stores whatever it
		/// is given, null included.
		/// </summary>
		private object tag; // Diagram.Elementからの処理のための構造体
		private string text; // 要素内の文字列
		private string shape; // 要素図形の種類

		private object startObj; // 対象項目への枝の開始要素
		/// <summary>
		/// Typed as object so it can hold either a single end element or a set of elements. Nothing
		/// here checks which kind it holds.
		/// </summary>
		private object endObj; // 対象値への枝の終了要素または終了集合
		private object group; // 同一枝を含む要素の所属
		private string caption; // 要素の見出し
		private string font; // 要素内文字列のフォント指定

		/// <summary>
		///		オートレイアウト定義内の個々の要素を初期化する。</summary>
		/// <param name="entity">
		///		この構造体の種となる対象エンティティ。</param>
		/// <param name="text">
		///		そのときの要素内文字列。</param>
		/// <param name="shape">
		///		要素図形の種類。</param>
		/// <param name="tag">
		///		要素タグ。Diagram.Element構造体からの処理でなければnull。</param>
		public ChartDefElement(
			Entity entity,
			string text,
			string shape,
			object tag)
			: base(entity)
		{
			this.text = text;
			this.shape = shape;
			this.tag = tag;
		}

		// *************************************************

		/// <summary>
		///		要素のタイプを参照する。</summary>
		public string type
		{
			// Returns the shape passed to the constructor. There is no setter, so the type stays
			// fixed for the element's lifetime.
			get
			{
				return this.shape;
			}
		}

		/// <summary>
		///		要素内の文字列を設定または参照する。</summary>
		public string 内容
		{
			set
			{
				this.text = value;
			}
			get
			{
				return this.text;
			}
		}

		/// <summary>
		///		要素の所属アプリを参照する。</summary>
		public string 業務アプリ
		{
			get
			{
				// Walks EntityClass to its Project on every call and returns that project's Name,
				// so the value follows whatever project the entity class belongs to at the time.
				return this.EntityClass.Project.Name;
			}
		}

		/// <summary>
		///		対象項目への枝の開始要素を設定または参照する。
		///		対象項目は始点経路の要素となる。</summary>
		public object 開始点
		{
			get
			{
				return this.startObj;
			}
			set
			{
				this.startObj = value;
			}
		}

		/// <summary>
		///		対象値の枝の終点要素または終点集合を設定または参照する。
		///		対象値は終点経路の要素となる。
		///		起点と終点以外の手続き型要素を含む集合も終点集合となりえる。</summary>
		public object 終了点
		{
			get
			{
				return this.endObj;
			}
			set
			{
				this.endObj = value;
			}
		}

		/// <summary>
		///		同一枝を含む要素の所属グループを設定または参照する。</summary>
		public object グループ
		{
			get
			{
				return this.group;
			}
			set
			{
				this.group = value;
			}
		}

		/// <summary>
		///		要素の見出しを設定または参照する。</summary>
		public string 見出し
		{
			get
			{
				return this.caption;
			}
			set
			{
				this.caption = value;
			}
		}

		/// <summary>
		///		要素内文字列のフォント指定（名前・サイズ・スタイルを改行で区切る）を設定または参照する。</summary>
		public string フォント
		{
			// Stored exactly as given. Splitting the value into name, size and style at the line
			// breaks is left to the reader of the value.
			get
			{
				return this.font;
			}
			set
			{
				this.font = value;
			}
		}

		// *************************************************

		/// <summary>
		///		ローカルのタグを参照する。</summary>
		internal override object Tag
		{
			// Overrides the base Tag so callers inside the assembly get the object passed at
			// construction rather than anything held by the base class.
			get
			{
				return this.tag;
			}
		}
	}
}
