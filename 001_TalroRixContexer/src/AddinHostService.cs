/*
 * Routes redraw and refresh requests onto the UI thread of the main form given at construction.
 * Each method checks InvokeRequired; off that thread it calls itself again through Invoke and
 * returns, so the real work runs only on the form's thread. Redraw() redraws the whole form, while
 * the Context overloads take the context's cached view and, if there is one, suspend its layout
 * and redraw its content.
 */
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public class AddinHostService : EmptyService
    {
        private MainForm _mainform;

        public AddinHostService(MainForm mainform)
        {
            _mainform = mainform;
        }

        public void Redraw()
        {
            if (_mainform.InvokeRequired)
            {
                // Invoke waits until the UI thread has run the delegate, so the caller returns
                // only after the redraw is done.
                _mainform.Invoke((MethodInvoker)delegate
                                                {
                                                  this.Redraw();
                                                });
                return;
            }
            _mainform.Redraw();
        }

        public void Redraw(Context context)
        {
            if (_mainform.InvokeRequired)
            {
                _mainform.Invoke((MethodInvoker)delegate
                {
                    this.Redraw(context);
                });
                return;
            }
            AddinView window = context.GetCachedSource();
            // A context with no cached view is skipped without error.
            if (window != null)
            {
                window.MySuspendLayout();
                window.RedrawContent();
            }
        }

        public void Refresh(Context context)
        {
            if (_mainform.InvokeRequired)
            {
                _mainform.Invoke((MethodInvoker)delegate
                {
                    this.Refresh(context);
                });
                return;
            }
            AddinView window = context.GetCachedSource();
            if (window != null)
            {
                // As in Redraw(Context), the view's layout is suspended before its content is redrawn.
                window.MySuspendLayout();
                window.RedrawContent();
            }
        }

    }
}
