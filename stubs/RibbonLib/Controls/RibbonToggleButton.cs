// Stand-in for RibbonLib.Controls.RibbonToggleButton and RibbonCheckBox: a command with an on/off
// state (BooleanValue), shown as a checkable tool strip button or menu item; a click switches the
// state and raises ExecuteEvent.
using System;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンのトグルボタン。</summary>
	public class RibbonToggleButton : BaseRibbonControl
	{
		private bool booleanValue;

		private IUIImage smallImage;

		public RibbonToggleButton(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>押されている (チェックされている) ならtrue。</summary>
		public bool BooleanValue
		{
			get
			{
				return this.booleanValue;
			}
			set
			{
				this.booleanValue = value;
				CheckableItem.SetChecked(this.Item, value);
			}
		}

		public IUIImage SmallImage
		{
			get
			{
				return this.smallImage;
			}
			set
			{
				this.smallImage = value;
				if (this.Item != null)
				{
					this.Item.Image = value == null ? null : value.Bitmap;
				}
			}
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripItem item = CheckableItem.Create(inMenu, this.booleanValue, () =>
			{
				this.booleanValue = !this.booleanValue;
				CheckableItem.SetChecked(this.Item, this.booleanValue);
				this.Execute(null);
			});
			this.InitializeItem(item);
			return item;
		}
	}

	/// <summary>リボンのチェックボックス。</summary>
	public class RibbonCheckBox : BaseRibbonControl
	{
		private bool booleanValue;

		public RibbonCheckBox(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>チェックされているならtrue。</summary>
		public bool BooleanValue
		{
			get
			{
				return this.booleanValue;
			}
			set
			{
				this.booleanValue = value;
				CheckableItem.SetChecked(this.Item, value);
			}
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			// Drawn the same as a toggle button, as a checked tool strip button or menu item, not
			// as the check box that the Windows Ribbon framework draws.
			ToolStripItem item = CheckableItem.Create(inMenu, this.booleanValue, () =>
			{
				this.booleanValue = !this.booleanValue;
				CheckableItem.SetChecked(this.Item, this.booleanValue);
				this.Execute(null);
			});
			this.InitializeItem(item);
			return item;
		}
	}

	/// <summary>チェック状態を持つツールストリップ項目の扱い。</summary>
	internal static class CheckableItem
	{
		internal static ToolStripItem Create(bool inMenu, bool isChecked, Action clicked)
		{
			ToolStripItem item;
			if (inMenu)
			{
				item = new ToolStripMenuItem();
			}
			else
			{
				item = new ToolStripButton();
			}
			SetChecked(item, isChecked);
			item.Click += (sender, e) => clicked();
			return item;
		}

		internal static void SetChecked(ToolStripItem item, bool isChecked)
		{
			if (item is ToolStripButton)
			{
				((ToolStripButton)item).Checked = isChecked;
			}
			else if (item is ToolStripMenuItem)
			{
				((ToolStripMenuItem)item).Checked = isChecked;
			}
		}
	}
}
