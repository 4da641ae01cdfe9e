/*
 * Paints its content through the MyPaint event into a cached bitmap and copies that bitmap to the
 * screen during background painting. The cache is redrawn only after a resize or invalidation
 * marks it stale, and only while no update batch is open. BeginUpdate and EndUpdate nest through a
 * counter. The outermost pair turns window redraw off and back on with a Win32 message, then
 * invalidates the panel and its children.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class CustomPanel : Panel
    {
        /// <summary>
        /// Nesting depth of BeginUpdate calls. While it is above zero, OnPaintBackground neither
        /// calls MyPaint nor draws the cached image.
        /// </summary>
        private int updateCount;
        private System.Drawing.Bitmap bufferBitmap;
        /// <summary>
        /// Cleared by every resize or invalidation while a MyPaint handler is attached, so the next
        /// background paint calls MyPaint again before drawing.
        /// </summary>
        private bool bufferValid;

        /// <summary>
        /// WM_SETREDRAW: a wParam of 0 stops the window from redrawing, and 1 lets it redraw again.
        /// </summary>
        private const int WmSetRedraw = 0xB;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public event PaintEventHandler MyPaint;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPanel"/> class.
        /// </summary>
        public CustomPanel()
        {
            DoubleBuffered = true;
        }


        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if ((updateCount == 0) && (this.MyPaint != null))
            {
                // A size change replaces the bitmap, and OnResize has already cleared bufferValid,
                // so the new bitmap is painted before it is shown.
                if ((bufferBitmap == null) || (bufferBitmap.Width != this.Width) || (bufferBitmap.Height != this.Height))
                {
                    bufferBitmap = new Bitmap(this.Width, this.Height);
                }
                if (!bufferValid)
                {
                    Graphics g = Graphics.FromImage(bufferBitmap);
                    g.Clear(this.BackColor);
                    MyPaint(this, new PaintEventArgs(g, this.ClientRectangle));
                    bufferValid = true;
                }
                e.Graphics.DrawImageUnscaled(bufferBitmap, 0, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        protected override void OnResize(System.EventArgs eventargs)
        {
            base.OnResize(eventargs);
            if (this.MyPaint != null)
            {
                bufferValid = false;
            }
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            if (this.MyPaint != null)
            {
                bufferValid = false;
            }
        }

        /// <summary>
        /// Returning the current position keeps the panel from scrolling when a child control
        /// receives focus.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return AutoScrollPosition;
        }

        internal void BeginUpdate()
        {
            if (updateCount == 0)
            {
                BeginControlUpdate(this);
            }
            updateCount++;
        }

        internal void EndUpdate()
        {
            // Each EndUpdate must pair with an earlier BeginUpdate. Redraw resumes and the panel
            // is invalidated only when the count returns to zero.
            updateCount--;
            if (updateCount == 0)
            {
                EndControlUpdate(this);
            }
        }

        public static void BeginControlUpdate(Control control)
        {
            SendMessage(new HandleRef(control, control.Handle), WmSetRedraw, IntPtr.Zero, IntPtr.Zero);
        }

        public static void EndControlUpdate(Control control)
        {
            SendMessage(new HandleRef(control, control.Handle), WmSetRedraw, new IntPtr(1), IntPtr.Zero);
            control.Invalidate(true);
        }

    }
}
