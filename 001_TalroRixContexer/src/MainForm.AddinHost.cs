/*
 * Partial MainForm members that add-ins call. They expose the project, show status and box
 * messages, drive the progress bar, and set the cursor and title. They also read and write CSV
 * files through dataManager and rebuild a frame's sheets. Calls that touch the form's text,
 * cursor, status bar, message box or view go through InvokeOnUi. The three progress calls and the
 * two text-file calls are not wrapped here.
 */
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region アドインから名前で呼ばれるメソッド

        /// <summary>
        /// アドインが扱う業務アプリ(プロジェクト)を取得します。
        /// </summary>
        internal Project Database
        {
            // Returns the form's own project field, not a copy.
            get { return project; }
        }

        /// <summary>
        /// アドインからの処理中のお知らせをステータスバーへ表示します。
        /// </summary>
        internal void InformMessage(string message)
        {
            InvokeOnUi(() => SetStatusText(message));
        }

        /// <summary>
        /// アドインからのメッセージをメッセージボックスで表示します。
        /// </summary>
        internal void ShowMessage(string message)
        {
            InvokeOnUi(() => Startup.ShowInformation((LocalizedMessage)message, Text));
        }

        /// <summary>
        /// 件数を指定してプログレスバーを開始します。
        /// </summary>
        internal void ProgressStart(int count)
        {
            // The progress methods call PushProgressRange, IncrementProgress and PopProgressRange
            // directly, without InvokeOnUi.
            PushProgressRange(count);
        }

        /// <summary>
        /// プログレスバーを１つ進めます。
        /// </summary>
        internal void ProgressAdd()
        {
            IncrementProgress();
        }

        /// <summary>
        /// プログレスバーを閉じます。
        /// </summary>
        internal void ProgressEnd()
        {
            PopProgressRange();
        }

        /// <summary>
        /// アドインが変えたデータを再表示します。
        /// </summary>
        internal void RedrawData()
        {
            InvokeOnUi(RefreshView);
        }

        /// <summary>
        /// Cursors の名前(WaitCursor、Default など)で指定したカーソルにします。
        /// </summary>
        internal void SetCursor(string name)
        {
            InvokeOnUi(() =>
            {
                // Looks up a static property of Cursors by reflection, so name must match a
                // property name exactly, including case. An unknown name makes GetProperty return
                // null and this line throws a NullReferenceException.
                Cursor cursor = (Cursor)typeof(Cursors).GetProperty(name).GetValue(null, null);
                // Sets both the form's Cursor and Cursor.Current. The first stays in effect over
                // the form, and the second applies the cursor at once.
                Cursor = cursor;
                Cursor.Current = cursor;
            });
        }

        /// <summary>
        /// 画面のタイトルを設定します。
        /// </summary>
        internal void SetTitle(string title)
        {
            InvokeOnUi(() => Text = title);
        }

        /// <summary>
        /// 接続のファイル(FullPath)へコンテキストのレコードをテキストで書き出します。
        /// </summary>
        internal bool WriteText(Context.ConnectionClass connection)
        {
            // Returns the result of dataManager.WriteCsv unchanged. ReadText does the same with
            // ReadCsv.
            return dataManager.WriteCsv(connection.Context, connection.FullPath);
        }

        /// <summary>
        /// 接続のファイル(FullPath)からコンテキストへレコードをテキストで読み込みます。
        /// </summary>
        internal bool ReadText(Context.ConnectionClass connection)
        {
            return dataManager.ReadCsv(connection.Context, connection.FullPath);
        }

        /// <summary>
        /// アドインがパネルやボタンを加えたシートの画面を作り直して表示します。
        /// </summary>
        internal void CreateSheets(string frameId)
        {
            Frame frame = project.GetFrame(frameId);
            // An unknown frameId returns before any UI work is queued.
            if (frame == null)
            {
                return;
            }
            InvokeOnUi(() =>
            {
                // The frame editor is closed and the sheets are reset before ShowWindow builds the
                // window for the frame again.
                CloseFrameEditor(frame);
                ResetSheets();
                ShowWindow(frame, true);
            });
        }

        #endregion
    }
}
