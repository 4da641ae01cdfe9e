/*
 * MainForm members that derive the logged-in user's permitted feature flags and edition letter
 * from the effective license, and let add-ins call form methods and read or write form properties
 * by reflection. They also move work onto the UI thread, queue deferred UI work and background
 * work, and drive the status bar, log bar and ribbon toggles. Members that touch controls first
 * check IsDisposed, and when called off the UI thread they re-post themselves through
 * BeginInvokeOnUi. This lets add-ins and worker threads call them directly. Deferred UI actions go
 * through a locked queue that RunDeferredActions empties in FIFO order.
 */
using RibbonLib.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region ログインとライセンス

        /// <summary>
        /// ログインユーザーに許可されている機能。有効なライセンスのエディションから決まり、
        /// 販売店ライセンス(AccountMode.Dealer)では販売店と販売管理者の機能が加わります。
        /// 有効なエディションがなければ CONTEXER_PC_ERROR になります。
        /// </summary>
        internal static ContextKind LoginUserLevel
        {
            get
            {
                // The dealer flags are added to every edition's set only in Dealer mode.
                ContextKind dealer = Startup.LicenseMode == AccountMode.Dealer ? ContextKind.Talrorix | ContextKind.TalrorixBase : ContextKind.None;
                switch (GetEffectiveLicense())
                {
                    case LicenseLevel.Runtime:
                        return dealer | ContextKind.User;
                    case LicenseLevel.Standard:
                        return dealer | ContextKind.User | ContextKind.Write | ContextKind.Project;
                    case LicenseLevel.Professional:
                        return dealer | ContextKind.User | ContextKind.Write | ContextKind.Project | ContextKind.Master | ContextKind.Server | ContextKind.Plus;
                    case LicenseLevel.Developer:
                    // Developer and Modeler grant the same flags.
                    case LicenseLevel.Modeler:
                        return dealer | ContextKind.User | ContextKind.Write | ContextKind.Project | ContextKind.Master | ContextKind.Server | ContextKind.Plus
                            | ContextKind.Admin | ContextKind.Design | ContextKind.Debug;
                    default:
                        // With no recognised edition, only the error flag is returned, without the
                        // dealer flags.
                        return ContextKind.CONTEXER_PC_ERROR;
                }
            }
        }

        /// <summary>
        /// 起動モード(利用者・管理者・設計・デバッグ・ローカル開発)。指定がなければ None
        /// </summary>
        internal static ContextKind StartupKind { get; set; }

        /// <summary>
        /// このPCの名前。オフラインログインの照合に使います。
        /// </summary>
        internal static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// ログイン情報のハッシュに加える値。ログインした情報はこのPCでだけ照合できます。
        /// </summary>
        internal static string LoginSalt
        {
            get { return DeviceName; }
        }

        /// <summary>
        /// エディションの記号(製品情報に表示)
        /// </summary>
        internal static string EditionChar
        {
            get
            {
                switch (GetEffectiveLicense())
                {
                    case LicenseLevel.Runtime:
                        return "R";
                    case LicenseLevel.Standard:
                        return "S";
                    case LicenseLevel.Professional:
                        return "P";
                    case LicenseLevel.Developer:
                        return "D";
                    case LicenseLevel.Modeler:
                        return "M";
                    default:
                        return "-";
                }
            }
        }

        /// <summary>
        /// ログインユーザーに指定の機能がすべて許可されているかどうか
        /// </summary>
        internal static bool IsLicensed(ContextKind kind)
        {
            // None must be rejected explicitly, because (level & None) == None would be true for
            // any level.
            if (kind == ContextKind.None)
                return false;
            // Every bit in kind must be granted. Example: a Runtime user asking for User|Write
            // gets only User back, so the result is false.
            return (LoginUserLevel & kind) == kind;
        }

        #endregion

        #region アドインホスト・ログ

        /// <summary>
        /// ログをステータスバーへ表示します。
        /// </summary>
        public void Add(LogEntry log)
        {
            // Calls after disposal are dropped. Off-thread calls are re-posted asynchronously, so
            // this returns before the text appears.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvokeOnUi(() => Add(log));
                return;
            }
            SetStatusText(log.Message);
            // Error entries are shown in red, and all others in the normal text colour.
            statusMessageLabel.ForeColor = log.Category == LogType.Error ? Color.Red : SystemColors.ControlText;
        }

        /// <summary>
        /// ステータスバーのログ表示を消去します。
        /// </summary>
        public void ClearLogs()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvokeOnUi(ClearLogs);
                return;
            }
            ResetStatusBar();
        }

        /// <summary>
        /// アドインからメインフォームのメソッドを名前で呼び出します。
        /// </summary>
        public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
        {
            // A null argument array is treated as zero arguments.
            object[] args = values ?? new object[0];
            // 名前と引数の数が合う最初のメソッドを呼ぶ
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Methods are matched by name and parameter count only, including non-public ones.
                // Argument types are not compared here, and with overloads the first one
                // GetMethods returns is used.
                if (method.Name == methodName && method.GetParameters().Length == args.Length)
                    return method.Invoke(this, args);
            }
            // Logs CTA-21E and returns null when no method matches.
            loggingService.Fail("CTA-21E", "メソッド" + methodName + "がありません。");
            return null;
        }

        /// <summary>
        /// アドインへメインフォームのプロパティ値を返します。
        /// </summary>
        public object GetProperty(IContexerAddin addin, string name)
        {
            PropertyInfo property = GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Returns null for an unknown property name.
            return property == null ? null : property.GetValue(this, null);
        }

        /// <summary>
        /// アドインからメインフォームのプロパティ値を設定します。
        /// </summary>
        public void SetProperty(IContexerAddin addin, string name, object value)
        {
            PropertyInfo property = GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Unknown or read-only properties are logged as CTA-22E and left unchanged.
            if (property == null || !property.CanWrite)
            {
                loggingService.Fail("CTA-22E", "プロパティ" + name + "は設定できません。");
                return;
            }
            property.SetValue(this, value, null);
        }

        private string GetMessageTitle()
        {
            return BuildTitle();
        }

        #endregion

        #region スレッド

        /// <summary>
        /// UIスレッドで同期的に実行します。
        /// </summary>
        internal void InvokeOnUi(MethodInvoker action)
        {
            if (IsDisposed)
                return;
            // Invoke blocks the calling thread until the action has run on the UI thread.
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        /// <summary>
        /// UIスレッドで非同期に実行します。
        /// </summary>
        internal void BeginInvokeOnUi(MethodInvoker action)
        {
            if (IsDisposed)
                return;
            // Always posts the action, even from the UI thread, so it runs later rather than
            // inline.
            BeginInvoke(action);
        }

        /// <summary>
        /// 処理を待ち行列に入れ、UIスレッドが空いたときに順に実行します。
        /// </summary>
        internal void KnockBeforeMeasureCollect(MethodInvoker action)
        {
            // The queue is locked because callers may be on any thread.
            lock (deferredInvokeQueue)
            {
                deferredInvokeQueue.Enqueue(action);
            }
            // Without a window handle, the action stays queued until a later call posts a drain.
            // Each call posts its own drain, and a drain that finds the queue already emptied
            // simply returns.
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(RunDeferredActions));
        }

        private void RunDeferredActions()
        {
            while (true)
            {
                MethodInvoker action;
                lock (deferredInvokeQueue)
                {
                    if (deferredInvokeQueue.Count == 0)
                        return;
                    action = deferredInvokeQueue.Dequeue();
                }
                // The action runs outside the lock, so it can enqueue more work without
                // deadlocking. Work queued that way is run by this same loop.
                action();
            }
        }

        /// <summary>
        /// 処理をバックグラウンドの待ち行列に入れます。処理中のスレッドがなければ起動します。
        /// </summary>
        internal void RunInBackground(ParameterizedThreadStart action)
        {
            lock (threadQueue)
            {
                // The enqueue time is stored as unsigned ticks.
                threadQueue.Enqueue(new ThreadUnit(action, (uint)Environment.TickCount));
                // Only one background thread is created. While it exists, new units are just
                // queued for it.
                if (backgroundThread != null)
                    return;
                backgroundThread = new Thread(ProcessBackgroundQueue);
                backgroundThread.IsBackground = true;
            }
            // The thread is started after the lock is released.
            backgroundThread.Start();
        }

        #endregion

        #region ステータスバー・プログレス

        /// <summary>処理中かどうか</summary>
        internal bool IsBusy
        {
            get { return isBusy; }
        }

        /// <summary>プログレスの更新間隔(件数)</summary>
        internal int StatusPanel
        {
            // Gives the number of items between progress updates. Example: a Maximum of 250 gives
            // 2, and any Maximum under 200 gives 1, so the value is never 0.
            get { return Math.Max(1, progressBar.Maximum / 100); }
        }

        private System.Windows.Forms.Timer hideMessageTimer;

        /// <summary>
        /// 処理中のメッセージをステータスバーへ表示します。
        /// </summary>
        internal void Progress(object message, IContexerDeclaration place)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvokeOnUi(() => Progress(message, place));
                return;
            }
            // Marks the form busy before showing the message.
            isBusy = true;
            string text = Convert.ToString(message);
            // A "{place}" marker in the message is replaced only when a place is given. A null
            // message becomes an empty string through Convert.ToString.
            if (place != null)
                text = text.Replace("{place}", place.ToString());
            SetStatusText(text);
            statusMessageLabel.ForeColor = SystemColors.ControlText;
            // Refresh repaints immediately, so the text shows even while the UI thread stays busy
            // with the work.
            statusStrip.Refresh();
        }

        /// <summary>
        /// 処理中のメッセージを消去します。
        /// </summary>
        internal void ProgressClear()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvokeOnUi(ProgressClear);
                return;
            }
            ResetStatusBar();
        }

        /// <summary>
        /// ステータスバーのメッセージを一定時間後に消すタイマーを開始します。
        /// </summary>
        private void StartTimerHideCoodination()
        {
            if (hideMessageTimer == null)
            {
                // Created once, on first use, inside the form's components container.
                hideMessageTimer = new System.Windows.Forms.Timer(this.components);
                // Messages are cleared after 10 seconds.
                hideMessageTimer.Interval = 10000;
                hideMessageTimer.Tick += (sender, e) =>
                {
                    // Stopping inside Tick makes each start fire only once.
                    hideMessageTimer.Stop();
                    StopTimerHideMessage(sender, e);
                };
            }
            // Stopping first restarts the countdown when this is called again.
            hideMessageTimer.Stop();
            // 表示中のメッセージがあるときだけ消す予定を立てる
            if (statusMessageLabel.Text.Length > 0)
                hideMessageTimer.Start();
        }

        /// <summary>
        /// ダイアログ表示中はタスクバーの進捗表示を止めます。
        /// </summary>
        internal void SuspendTaskbarProgressState()
        {
            // When no task is pending, the taskbar state is left unchanged.
            if (pendingTaskCount == 0)
                return;
            TaskbarProgress.SetState(this.Handle, TaskbarProgress.TaskbarStates.Paused);
        }

        /// <summary>ログバーの表示</summary>
        private bool sidePanelOpen
        {
            get { return logbarPanel.Visible; }
            set
            {
                // ログバーの切替えは一覧の作り直しと記録の開始・停止を伴う
                if (logbarPanel.Visible != value)
                    logbarPanel.ToggleBarVisibility();
                // The splitter and ribbon toggle are updated on every set, even when the bar is
                // already in the requested state.
                bottomSplitter.Visible = value;
                if (tglLogBar != null)
                    tglLogBar.BooleanValue = value;
            }
        }

        /// <summary>ステータスバーの表示</summary>
        private bool IsStatusBarVisible
        {
            get { return statusStrip.Visible; }
            set
            {
                statusStrip.Visible = value;
                if (tglStatusBar != null)
                    tglStatusBar.BooleanValue = value;
            }
        }

        /// <summary>リボンを展開しているかどうか</summary>
        private bool IsRibbonExpanded
        {
            get { return !ribbon.Minimized; }
            // The ribbon property stores the opposite sense, so the value is inverted both ways.
            set { ribbon.Minimized = !value; }
        }

        /// <summary>
        /// 業務アプリの操作でリボンを自動的に最小化するかどうか
        /// </summary>
        internal bool AutoMinimizeRibbon { get; set; }

        /// <summary>
        /// レイアウト項目のコマンドボタン
        /// </summary>
        internal RibbonButton ItemCommand
        {
            get { return bntDesignEdit; }
        }

        internal bool HasItemCommand
        {
            get { return bntDesignEdit != null; }
        }

        /// <summary>
        /// Double-clicking the status message opens the log bar.
        /// </summary>
        private void StatusMessageLabel_DoubleClick(object sender, EventArgs e)
        {
            // ログバーを開いて詳細を確認できるようにする
            sidePanelOpen = true;
        }

        private void StatusClearLabel_Click(object sender, EventArgs e)
        {
            // Clicking the clear label resets the status bar at once, without waiting for the hide
            // timer.
            ResetStatusBar();
        }

        #endregion
    }
}
