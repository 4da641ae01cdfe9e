/*
 * A ComboBox that, once DropDownControl is set, opens a CustomPopupDropDown holding that control
 * below itself instead of its own list. Clicks, F4 and Alt+Up/Down are intercepted to call
 * ShowDropDown. The popup's size comes from ControlSize or DropSize, chosen by DropDownSizeMode,
 * and is written back into the same one when the popup closes, so a size the user drags with the
 * grip is kept for the next opening. closedTick stops the click that closed the popup from
 * reopening it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 一覧の代わりに任意のコントロールをドロップダウン表示するコンボボックス。
	/// DropDownControl が null の間は通常のコンボボックスとして動きます。
	/// </summary>
	public class CustomComboBox : ComboBox
	{
		/// <summary>
		/// ドロップダウンの大きさの決め方
		/// </summary>
		public enum SizeMode
		{
			/// <summary>DropSize の大きさで開く</summary>
			UseDropDownSize,
			/// <summary>ControlSize (載せたコントロールの大きさ) で開く</summary>
			UseControlSize,
		}

		public CustomComboBox()
		{
			// This is the starting size for UseDropDownSize. ControlSize stays empty until a
			// control is set.
			this.dropSize = new Size(121, 106);
		}

		/// <summary>
		/// ドロップダウンに表示するコントロールを取得または設定します。
		/// 設定したコントロールの大きさは ControlSize に記録されます。
		/// </summary>
		public Control DropDownControl
		{
			get
			{
				return this.dropDownControl;
			}
			set
			{
				// Setting the same control again keeps the existing popup.
				if (this.dropDownControl == value)
				{
					return;
				}
				// The old popup is unhooked and disposed before a new one is made, so Popup_Closed
				// only ever hears from the current popup.
				if (this.popup != null)
				{
					this.popup.Closed -= this.Popup_Closed;
					this.popup.Dispose();
					this.popup = null;
				}
				this.dropDownControl = value;
				if (value == null)
				{
					return;
				}
				// ControlSize takes the control's size at the moment it is assigned.
				this.controlSize = value.Size;
				this.popup = new CustomPopupDropDown(value, this);
				// The new popup takes the current resize setting, because AllowResizeDropDown may
				// have been set before the control was.
				this.popup.Resizable = this.allowResizeDropDown;
				this.popup.Closed += this.Popup_Closed;
			}
		}

		/// <summary>
		/// ドロップダウンの右下のつまみで大きさを変えられるかどうか。
		/// </summary>
		public bool AllowResizeDropDown
		{
			get
			{
				return this.allowResizeDropDown;
			}
			set
			{
				this.allowResizeDropDown = value;
				if (this.popup != null)
				{
					this.popup.Resizable = value;
				}
			}
		}

		/// <summary>
		/// SizeMode.UseControlSize のときのドロップダウンの大きさ。
		/// </summary>
		public Size ControlSize
		{
			get
			{
				return this.controlSize;
			}
			set
			{
				this.controlSize = value;
			}
		}

		/// <summary>
		/// SizeMode.UseDropDownSize のときのドロップダウンの大きさ。
		/// </summary>
		public Size DropSize
		{
			get
			{
				return this.dropSize;
			}
			set
			{
				this.dropSize = value;
			}
		}

		/// <summary>
		/// ドロップダウンの大きさの決め方を取得または設定します。
		/// </summary>
		public SizeMode DropDownSizeMode { get; set; }

		/// <summary>
		/// ドロップダウンを開きます。幅はコンボボックスより狭くしません。
		/// </summary>
		public void ShowDropDown()
		{
			if (this.popup == null || this.popup.Visible)
			{
				return;
			}
			// Example: with UseControlSize, ControlSize 200x150, a combo 250 wide and resizing on,
			// the popup opens at 250x166. The extra 16 pixels are the grip padding.
			Size size = this.DropDownSizeMode == SizeMode.UseControlSize ? this.controlSize : this.dropSize;
			size.Width = Math.Max(size.Width, this.Width);
			if (this.allowResizeDropDown)
			{
				size.Height += this.popup.Padding.Vertical;
			}
			this.popup.Size = size;
			// The popup is shown at the combo's bottom-left corner, in the combo's own
			// coordinates.
			this.popup.Show(this, new Point(0, this.Height));
			this.dropDownControl.Focus();
		}

		/// <summary>
		/// 開いているドロップダウンを閉じます。
		/// </summary>
		public void CloseDropDown()
		{
			if (this.popup != null && this.popup.Visible)
			{
				this.popup.Close(ToolStripDropDownCloseReason.CloseCalled);
			}
		}

		/// <summary>
		/// 利用者がつまみで変えた大きさを、今の SizeMode の大きさとして覚えます。
		/// </summary>
		private void Popup_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// Records the closing time, which WndProc reads to ignore the click that closed the
			// popup.
			this.closedTick = Environment.TickCount;
			Size size = this.popup.Size;
			if (this.allowResizeDropDown)
			{
				// Removes the grip padding added in ShowDropDown, so the stored size is the
				// content size. In the example above, closing without dragging stores 250x150,
				// which includes the widened width.
				size.Height -= this.popup.Padding.Vertical;
			}
			if (this.DropDownSizeMode == SizeMode.UseControlSize)
			{
				this.controlSize = size;
			}
			else
			{
				this.dropSize = size;
			}
			// Focus returns to the combo after the popup closes.
			this.Focus();
		}

		/// <summary>
		/// F4 と Alt+↓/↑ で一覧の代わりにドロップダウンを開きます。
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The keys are only taken over while a popup exists; otherwise they reach the normal
			// ComboBox.
			if (this.popup != null && (e.KeyCode == Keys.F4 || (e.Alt && (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up))))
			{
				this.ShowDropDown();
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// ドロップダウンがあるときは、一覧を開くクリックを横取りしてドロップダウンを開きます。
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (this.popup != null && (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDBLCLK))
			{
				this.Focus();
				// 開いているドロップダウンをこのクリックで閉じた直後なら、開き直さずに閉じたままにします。
				if (Environment.TickCount - this.closedTick > ReopenInterval)
				{
					this.ShowDropDown();
				}
				// The base WndProc is skipped for these clicks, so the native list never opens.
				// That is also why Focus is called by hand above.
				return;
			}
			base.WndProc(ref m);
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the popup together with the combo and clears the field.
			if (disposing && this.popup != null)
			{
				this.popup.Dispose();
				this.popup = null;
			}
			base.Dispose(disposing);
		}

		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_LBUTTONDBLCLK = 0x0203;
		private const int ReopenInterval = 200;
		private Control dropDownControl;
		private CustomPopupDropDown popup;
		private bool allowResizeDropDown;
		private Size controlSize;
		private Size dropSize;
		private int closedTick;
	}
}
