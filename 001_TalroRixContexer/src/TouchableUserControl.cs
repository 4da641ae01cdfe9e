/*
 * Adds horizontal mouse-wheel scrolling and touch panning to a user control by catching the raw
 * window messages in WndProc. A horizontal wheel turn goes to OnMouseHWheel, which scrolls only
 * when AutoScroll is on. Pan gestures become per-step pixel deltas passed to OnGesturePan, which
 * does nothing unless a subclass overrides it. HandleGesture keeps the last pan point between
 * messages, so the first delta is right only after a begin message.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 横ホイールとタッチのパン操作を受け取るユーザーコントロール
	/// </summary>
	internal class TouchableUserControl : UserControl
	{
		private const int WM_MOUSEHWHEEL = 0x020E;
		private const int WM_GESTURE = 0x0119;
		private const uint GID_BEGIN = 1;
		private const uint GID_PAN = 4;

		[StructLayout(LayoutKind.Sequential)]
		private struct GESTUREINFO
		{
			public uint cbSize;
			public uint dwFlags;
			public uint dwID;
			public IntPtr hwndTarget;
			public short x;
			public short y;
			public uint dwInstanceID;
			public uint dwSequenceID;
			public ulong ullArguments;
			public uint cbExtraArgs;
		}

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetGestureInfo(IntPtr hGestureInfo, ref GESTUREINFO pGestureInfo);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseGestureInfoHandle(IntPtr hGestureInfo);

		/// <summary>
		/// パン操作の移動量
		/// </summary>
		internal class GesturePanEventArgs : EventArgs
		{
			internal GesturePanEventArgs(int deltaX, int deltaY)
			{
				DeltaX = deltaX;
				DeltaY = deltaY;
			}

			/// <summary>前回からの横の移動量（ピクセル）</summary>
			internal int DeltaX { get; private set; }

			/// <summary>前回からの縦の移動量（ピクセル）</summary>
			internal int DeltaY { get; private set; }
		}

		private Point lastPanPoint;

		/// <summary>
		/// 横ホイールが回された（rightなら右方向）。自動スクロールなら横にスクロールする。
		/// </summary>
		protected virtual void OnMouseHWheel(bool right)
		{
			if (!AutoScroll)
				return;
			int amount = right ? SystemInformation.MouseWheelScrollDelta : -SystemInformation.MouseWheelScrollDelta;
			Point position = AutoScrollPosition;
			// AutoScrollPosition reads back negative offsets but is set with positive ones, hence
			// the sign flips: with a delta of 120 and a position of (-300, -50), turning right
			// sets (420, 50).
			AutoScrollPosition = new Point(-position.X + amount, -position.Y);
		}

		/// <summary>
		/// タッチのパン操作で指が動いた（派生クラスが移動量に応じて表示を動かす）
		/// </summary>
		protected virtual void OnGesturePan(GesturePanEventArgs e)
		{
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_MOUSEHWHEEL:
					{
						// The wheel distance is the signed high word of WParam; positive means
						// turned right.
						int delta = (short)((m.WParam.ToInt64() >> 16) & 0xFFFF);
						if (delta != 0)
							OnMouseHWheel(delta > 0);
						m.Result = IntPtr.Zero;
						return;
					}
				case WM_GESTURE:
					if (HandleGesture(m.LParam))
					{
						m.Result = IntPtr.Zero;
						return;
					}
					break;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// パンの開始位置を覚え、以後の移動量を知らせる（処理したらtrue）
		/// </summary>
		private bool HandleGesture(IntPtr handle)
		{
			GESTUREINFO info = new GESTUREINFO();
			info.cbSize = (uint)Marshal.SizeOf(typeof(GESTUREINFO));
			// On failure the message goes on to base.WndProc.
			if (!GetGestureInfo(handle, ref info))
				return false;
			Point point = new Point(info.x, info.y);
			bool handled = false;
			if (info.dwID == GID_BEGIN)
			{
				lastPanPoint = point;
			}
			else if (info.dwID == GID_PAN)
			{
				OnGesturePan(new GesturePanEventArgs(point.X - lastPanPoint.X, point.Y - lastPanPoint.Y));
				lastPanPoint = point;
				handled = true;
			}
			// Only handled messages close the handle here; the others go on to base.WndProc.
			if (handled)
				CloseGestureInfoHandle(handle);
			return handled;
		}
	}
}
