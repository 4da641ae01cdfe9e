/*
 * Defines a workflow as an ordered list of steps, each naming the sheet (Frame) to switch to, with
 * its own button name, icon and description. It also holds button widths, a colour number and a
 * style flag. ItemList hands out the live list, so callers edit steps in place; NavigationEditor
 * clears and refills it. IsNaviFrame and ItemFor both scan that list in order.
 */
namespace TalroRix.Contexer
{
	using System.Collections.Generic;

	/// <summary>
	/// ナビゲーションの定義クラスです。
	/// </summary>
	/// <remarks>
	/// ナビゲーションは、業務の流れに沿って切り替えるシートの並び(ワークフロー)を表します。
	/// </remarks>
	public class Navigation : IContexerDeclaration
	{
		/// <summary>
		/// ナビゲーションの一つの手順を表すクラスです。
		/// </summary>
		public class Item
		{
			/// <summary>
			/// The frame is fixed when the step is created; name, description and icon can change
			/// later.
			/// </summary>
			private Frame frame;
			private string name;
			private string description;
			private string icon;

			internal Item(Frame frame, string name)
			{
				this.frame = frame;
				this.name = name;
			}

			/// <summary>
			/// 切替え先のシートを取得します。
			/// </summary>
			public Frame Frame
			{
				get { return this.frame; }
			}

			/// <summary>
			/// ボタンに表示する名前を取得、設定します。
			/// </summary>
			public string Name
			{
				get { return this.name; }
				set { this.name = value; }
			}

			/// <summary>
			/// 手順の説明を取得、設定します。
			/// </summary>
			public string Description
			{
				get { return this.description; }
				set { this.description = value; }
			}

			/// <summary>
			/// ボタンに表示するアイコンの名前を取得、設定します。
			/// </summary>
			public string Icon
			{
				get { return this.icon; }
				set { this.icon = value; }
			}
		}

		private readonly Project project;
		private string id;
		private string name;
		private int width;
		private int menuWidth;
		/// <summary>
		/// Starts at -1, so a new navigation has no panel colour until one is set.
		/// </summary>
		private int colorNo = -1;
		private bool style;
		/// <summary>
		/// Readonly reference: the list itself is never replaced, only its contents change.
		/// </summary>
		private readonly List<Item> items = new List<Item>();

		internal Navigation(Project project)
		{
			this.project = project;
		}

		/// <summary>
		/// ナビゲーションの識別名を取得、設定します。
		/// </summary>
		public string Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// Returns the id, the same text as Id and ToString.
		/// </summary>
		public string Location
		{
			get { return this.id; }
		}

		/// <summary>
		/// ナビゲーションが属する業務アプリを取得します。
		/// </summary>
		public Project Project
		{
			get { return this.project; }
		}

		/// <summary>
		/// ナビゲーションボタンに表示する名前を取得、設定します。
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// ナビゲーションボタンの幅を取得、設定します。
		/// </summary>
		public int Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		/// <summary>
		/// ワークフローの各手順のボタンの幅を取得、設定します。
		/// </summary>
		public int MenuWidth
		{
			get { return this.menuWidth; }
			set { this.menuWidth = value; }
		}

		/// <summary>
		/// パネル色の番号を取得、設定します。負の値は色の指定なしを表します。
		/// </summary>
		public int ColorNo
		{
			get { return this.colorNo; }
			set { this.colorNo = value; }
		}

		/// <summary>
		/// ナビゲーションの表示スタイルを取得、設定します。
		/// </summary>
		public bool Style
		{
			get { return this.style; }
			set { this.style = value; }
		}

		/// <summary>
		/// 手順のリストを取得します。
		/// </summary>
		public List<Item> ItemList
		{
			get { return this.items; }
		}

		/// <summary>
		/// シートを切り替える手順を持ち、ワークフローとして表示できるときtrueを返します。
		/// </summary>
		internal bool IsNaviFrame()
		{
			// True as soon as one step has a sheet; an empty list, or steps whose frames are all
			// null, gives false.
			foreach (Item item in this.items)
			{
				if (item.Frame != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定したシートに切り替える手順を返します。
		/// </summary>
		/// <param name="frame">シート</param>
		/// <returns>最初に見つかった手順。なければnull</returns>
		internal Item ItemFor(Frame frame)
		{
			// A null frame returns null at once, so steps without a sheet are never matched.
			if (frame == null)
			{
				return null;
			}
			foreach (Item item in this.items)
			{
				// Compares references; if two steps point at the same sheet, the earlier one in
				// the list is returned.
				if (item.Frame == frame)
				{
					return item;
				}
			}
			return null;
		}

		public override string ToString()
		{
			// The editor's list box shows navigations through this text, so it displays the id.
			return this.id;
		}
	}
}
