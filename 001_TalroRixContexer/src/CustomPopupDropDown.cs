/*
 * A ToolStripDropDown that holds one control through PopupControlItem and keeps it stretched over
 * its DisplayRectangle. With Resizable on, it reserves a GripSize strip at the bottom and paints a
 * grip in the bottom-right corner. Hit tests there are answered as the bottom-right sizing border,
 * so dragging resizes the window, and OnSizeChanged then stretches the content again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コントロールを一つ載せて表示するドロップダウン。
	/// 載せたコントロールからは Parent としてこのドロップダウンが見えます。
	/// </summary>
	public class CustomPopupDropDown : ToolStripDropDown
	{
		/// <param name="content">ドロップダウンに載せるコントロール</param>
		/// <param name="owner">ドロップダウンを開くコントロール</param>
		public CustomPopupDropDown(Control content, Control owner)
		{
			// AutoSize is off so the size set by the opener is kept rather than fitted to the
			// item. Padding and margin are zero so the content fills the whole window.
			this.AutoSize = false;
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.Padding = Padding.Empty;
			this.Margin = Padding.Empty;
			this.popupControl = new PopupControlItem(content, owner);
			this.Items.Add(this.popupControl);
		}

		/// <summary>
		/// 載せたコントロールを包む項目を取得します。
		/// </summary>
		public PopupControlItem PopupControl
		{
			get
			{
				return this.popupControl;
			}
		}

		/// <summary>
		/// 右下のつまみでサイズを変えられるかどうか。
		/// </summary>
		public bool Resizable
		{
			get
			{
				return this.resizable;
			}
			set
			{
				this.resizable = value;
				// つまみの分だけ下端を空けます。
				this.Padding = value ? new Padding(0, 0, 0, GripSize) : Padding.Empty;
				// The content is laid out again because the padding change shrinks or grows
				// DisplayRectangle.
				this.LayoutContent();
				this.Invalidate();
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.LayoutContent();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (this.resizable)
			{
				// The grip is drawn inside GripBounds, at the right end of the bottom padding
				// strip.
				GripRenderer.Render(e.Graphics, this.GripBounds.Location, this.GripBounds.Size, GripAlignMode.BottomRight);
			}
		}

		/// <summary>
		/// つまみの上ではウィンドウ枠の右下として扱わせ、ドラッグでサイズを変えられるようにします。
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (this.resizable && m.Msg == WM_NCHITTEST)
			{
				// lParam holds screen coordinates, with x in the low word and y in the high word.
				// The short casts keep them signed, so positions left of or above the primary
				// screen stay negative.
				long lparam = m.LParam.ToInt64();
				Point point = this.PointToClient(new Point((short)(lparam & 0xFFFF), (short)((lparam >> 16) & 0xFFFF)));
				if (this.GripBounds.Contains(point))
				{
					// Returning HTBOTTOMRIGHT makes Windows treat the grip as the bottom-right
					// border and resize the window on drag. Other points fall through to the base.
					m.Result = (IntPtr)HTBOTTOMRIGHT;
					return;
				}
			}
			base.WndProc(ref m);
		}

		private Rectangle GripBounds
		{
			get
			{
				// A GripSize square in the bottom-right corner of the client area; for a 200x150
				// client it is 16x16 at (184,134).
				return new Rectangle(this.ClientSize.Width - GripSize, this.ClientSize.Height - GripSize, GripSize, GripSize);
			}
		}

		/// <summary>
		/// 載せたコントロールをドロップダウンの内側いっぱいに広げます。
		/// </summary>
		private void LayoutContent()
		{
			// Does nothing until the constructor has created the item.
			if (this.popupControl == null)
			{
				return;
			}
			Rectangle area = this.DisplayRectangle;
			// Only the size is set. DisplayRectangle excludes the grip padding, so the content
			// stops above the grip.
			this.popupControl.Size = area.Size;
		}

		private const int WM_NCHITTEST = 0x0084;
		private const int HTBOTTOMRIGHT = 17;
		private const int GripSize = 16;
		private PopupControlItem popupControl;
		private bool resizable;

		/// <summary>
		/// ドロップダウンにコントロールを載せる項目。
		/// </summary>
		public class PopupControlItem : ToolStripControlHost
		{
			public PopupControlItem(Control content, Control owner)
				: base(content)
			{
				// AutoSize is off so the size set by LayoutContent is kept.
				this.AutoSize = false;
				this.Margin = Padding.Empty;
				this.Padding = Padding.Empty;
				// Keeps the control that opened the drop-down, exposed through PopupControlHost.
				this.popupControlHost = owner;
			}

			/// <summary>
			/// ドロップダウンを開いたコントロールを取得します。
			/// </summary>
			public Control PopupControlHost
			{
				get
				{
					return this.popupControlHost;
				}
			}

			private Control popupControlHost;
		}
	}
}
