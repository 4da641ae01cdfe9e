using System;

namespace TalroRix.Contexer
{
    /// <summary>
    /// タスクキューに格納した関数の実行要求と他スレッドによるUIスレッドへの実行要求を行う機能を、
    /// <see cref="Main"/> メインフォームの <see cref="MainForm.InvokeRequired"/> 関数、
    /// <see cref="MainForm.Invoke"/> 関数、および
    /// <see cref="MainForm.BeginInvoke"/> 関数により提供する処理系サービスです。
    /// </summary>
    public class UIInvokeService : EmptyService
    {
        internal UIInvokeService(MainForm main)
        {
            this.Main = main;
        }

        /// <summary>
        /// 指定された処理を実行するためのタスクを追加します。
        /// この処理はUIスレッドによって実行されます。
        /// </summary>
        /// <param name="action">実行されるタスク</param>
        public void QueueUITask(System.Windows.Forms.MethodInvoker action)
        {
            // Queued work runs later on the UI thread; the caller does not wait for it.
            this.Main.KnockBeforeMeasureCollect(action);
        }
        /// <summary>
        /// UIスレッドで指定されたデリゲートを同期的に実行し、その戻り値を返却します。
        /// </summary>
        /// <param name="action">実行するデリゲート</param>
        /// <returns>指定デリゲートの戻り値</returns>
        public object InvokeUI(Delegate action)
        {
            // Always marshals through Invoke, even when already on the UI thread.
            return this.Main.Invoke(action);
        }
        /// <summary>
        /// UIスレッドで指定されたデリゲートを同期的に実行します。
        /// </summary>
        /// <param name="action">実行デリゲート</param>
        public void InvokeUI(System.Windows.Forms.MethodInvoker action)
        {
            // Runs inline on the UI thread and marshals only from other threads, so calls from the
            // UI thread do not re-enter through Invoke.
            if (this.Main.InvokeRequired)
            {
                this.Main.Invoke(action);
                return;
            }
            action();
        }
        /// <summary>
        /// このサービスが所属する <see cref="MainForm"/> 
        /// メインフォームオブジェクトを取得します。
        /// </summary>
        public MainForm Main { get; private set; }

        /// <summary>
        /// このオブジェクトのメソッドを呼び出す呼び出し側
        /// スレッドが、処理を UIスレッドにマーシャリングしなければならない場合は true
        /// </summary>
        public bool InvokeRequired
        {
            get { return this.Main.InvokeRequired; }
        }
    }
}
