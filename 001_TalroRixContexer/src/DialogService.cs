/*
 * Shows error and confirmation dialogs from any thread by running them on the main form's UI
 * thread and returning the dialog's bool result.
 */
using System;

namespace TalroRix.Contexer
{
    /// <summary>
    /// エラーや確認のメッセージボックスを UI スレッドで表示する機能を提供する処理系サービスです。
    /// </summary>
    class DialogService : EmptyService
    {
        private MainForm main;

        public DialogService(MainForm m)
        {
            main = m;
        }

        internal bool ShowDialog(string text, string caption, string detail, bool isModal, string helpTopic)
        {
            Func<bool> f = () =>
            {
                // The taskbar progress state is suspended while the dialog is up and updated again
                // once it closes.
                main.SuspendTaskbarProgressState();
                var g = Startup.ShowErrorWithVerification(text, caption, detail, helpTopic, isModal, main);
                main.UpdateTaskbarProgressState();
                return g;
            };

            if (main.InvokeRequired)
            {
                // Invoke runs the function on the UI thread and waits for it, so the caller blocks
                // until the dialog closes; the returned object is unboxed to bool.
                return (bool)main.Invoke(f);
            }
            else
            {
                return f();
            }
        }

        internal bool ShowI18Dialog(LocalizedMessage resource, string text, string caption, bool isModal, string helpTopic)
        {
            Func<bool> g = () =>
            {
                return Startup.AskConfirmOrCancel(resource, text, caption, isModal, helpTopic);
            };

            if (main.InvokeRequired)
            {
                return (bool)main.Invoke(g);
            }
            else
            {
                return g();
            }
        }
    }
}
