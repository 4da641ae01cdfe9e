// Stand-in for RibbonLib's gallery controls (RibbonSplitButtonGallery, RibbonInRibbonGallery): a
// drop-down that lists Categories as headings with the ItemsSource items (GalleryItemPropertySet)
// under them, and the commands that a GalleryCommandPropertySet names. Choosing an item raises
// ExecuteEvent with that item as CommandExecutionProperties; a gallery command runs that command.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>ギャラリーの共通部分。</summary>
	public abstract class RibbonGallery : BaseRibbonControl
	{
		private readonly UICollection itemsSource = new UICollection();

		private readonly UICollection categories = new UICollection();

		private ToolStripDropDownItem dropDownItem;

		private bool dirty = true;

		private uint selectedItem = uint.MaxValue;

		protected RibbonGallery(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
			this.itemsSource.Changed += (sender, e) => this.dirty = true;
			this.categories.Changed += (sender, e) => this.dirty = true;
		}

		/// <summary>カテゴリの一覧を求めるときに発生します。</summary>
		public event EventHandler CategoriesReady;

		/// <summary>項目の一覧を求めるときに発生します。</summary>
		public event EventHandler ItemsSourceReady;

		/// <summary>カテゴリ (GalleryItemPropertySet の Label と CategoryID)。</summary>
		public IUICollection Categories
		{
			get { return this.categories; }
		}

		/// <summary>項目 (GalleryItemPropertySet または GalleryCommandPropertySet)。</summary>
		public IUICollection ItemsSource
		{
			get { return this.itemsSource; }
		}

		/// <summary>選ばれている項目の番号 (なければ uint.MaxValue)。</summary>
		public uint SelectedItem
		{
			get
			{
				return this.selectedItem;
			}
			set
			{
				this.selectedItem = value;
				this.dirty = true;
			}
		}

		/// <summary>
		/// カテゴリと項目を求め直します (CategoriesReady、ItemsSourceReady の順に発生させます。項目は
		/// カテゴリの番号を引くので、カテゴリも同じ時点の内容に作り直します)。
		/// </summary>
		public void InvalidateItems()
		{
			this.dirty = true;
			this.OnReady();
		}

		/// <summary>ドロップダウンを作り直します。</summary>
		public void RefreshGallery()
		{
			this.dirty = true;
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripDropDownItem item = this.CreateDropDownItem(inMenu);
			item.DropDownOpening += (sender, e) => this.Rebuild();
			this.dropDownItem = item;
			this.InitializeItem(item);
			// 空のままだとドロップダウンが開かないので、開く前に作り直すための空項目を置く
			item.DropDownItems.Add(new ToolStripMenuItem("(なし)") { Enabled = false });
			return item;
		}

		protected virtual ToolStripDropDownItem CreateDropDownItem(bool inMenu)
		{
			if (inMenu)
			{
				return new ToolStripMenuItem();
			}
			return new ToolStripDropDownButton();
		}

		protected override void OnReady()
		{
			EventHandler handler = this.CategoriesReady;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
			this.OnItemsSourceReady();
		}

		private void OnItemsSourceReady()
		{
			EventHandler handler = this.ItemsSourceReady;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void Rebuild()
		{
			if (!this.dirty || this.dropDownItem == null)
			{
				return;
			}
			this.dirty = false;
			ToolStripItemCollection target = this.dropDownItem.DropDownItems;
			target.Clear();
			List<uint> categoryIds = new List<uint>();
			foreach (object each in this.categories.Items)
			{
				GalleryItemPropertySet category = each as GalleryItemPropertySet;
				if (category != null)
				{
					categoryIds.Add(category.CategoryID);
				}
			}
			// カテゴリのない項目を先に、続いてカテゴリごとに見出しと項目を並べる
			this.AddItems(target, id => !categoryIds.Contains(id));
			foreach (object each in this.categories.Items)
			{
				GalleryItemPropertySet category = each as GalleryItemPropertySet;
				if (category == null)
				{
					continue;
				}
				if (target.Count > 0)
				{
					target.Add(new ToolStripSeparator());
				}
				ToolStripLabel heading = new ToolStripLabel(category.Label);
				heading.Font = new Font(heading.Font, FontStyle.Bold);
				target.Add(heading);
				uint categoryId = category.CategoryID;
				this.AddItems(target, id => id == categoryId);
			}
			if (target.Count == 0)
			{
				target.Add(new ToolStripMenuItem("(なし)") { Enabled = false });
			}
		}

		private void AddItems(ToolStripItemCollection target, Predicate<uint> inCategory)
		{
			IList<object> items = this.itemsSource.Items;
			for (int i = 0; i < items.Count; i++)
			{
				object each = items[i];
				GalleryItemPropertySet set = each as GalleryItemPropertySet;
				if (set != null)
				{
					if (!inCategory(set.CategoryID))
					{
						continue;
					}
					// Each item becomes a text menu entry with its image. The Windows Ribbon
					// framework lays gallery items out inside the gallery itself and raises
					// preview events while the pointer rests on one, which this stub does not.
					ToolStripMenuItem menuItem = new ToolStripMenuItem(set.Label);
					menuItem.Image = set.ItemImage == null ? null : set.ItemImage.Bitmap;
					menuItem.Checked = i == this.selectedItem;
					uint index = (uint)i;
					menuItem.Click += (sender, e) =>
					{
						this.selectedItem = index;
						this.dirty = true;
						this.Execute(set);
					};
					target.Add(menuItem);
					continue;
				}
				GalleryCommandPropertySet command = each as GalleryCommandPropertySet;
				if (command != null && inCategory(command.CategoryID))
				{
					BaseRibbonControl control = this.Ribbon.GetControl(command.CommandID);
					// With no control registered for the command, the entry shows the command id
					// as its text and does nothing when clicked. The framework shows the label
					// that the markup gives the command.
					ToolStripMenuItem menuItem = new ToolStripMenuItem(control == null ? command.CommandID.ToString() : control.Label);
					if (control != null)
					{
						menuItem.Enabled = control.Enabled;
						menuItem.ToolTipText = control.TooltipTitle;
						menuItem.Click += (sender, e) => control.Execute(null);
					}
					target.Add(menuItem);
				}
			}
		}
	}

	/// <summary>リボンのスプリットボタン・ギャラリー (本体のクリックでも実行します)。</summary>
	public class RibbonSplitButtonGallery : RibbonGallery
	{
		public RibbonSplitButtonGallery(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		protected override ToolStripDropDownItem CreateDropDownItem(bool inMenu)
		{
			if (inMenu)
			{
				return new ToolStripMenuItem();
			}
			ToolStripSplitButton button = new ToolStripSplitButton();
			button.ButtonClick += (sender, e) => this.Execute(null);
			return button;
		}
	}

	/// <summary>リボンのインリボン・ギャラリー。</summary>
	public class RibbonInRibbonGallery : RibbonGallery
	{
		/// <summary>
		/// Shown as a drop-down like the other galleries, not with its items laid out in the ribbon
		/// as the framework shows an in-ribbon gallery.
		/// </summary>
		public RibbonInRibbonGallery(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}
	}
}
