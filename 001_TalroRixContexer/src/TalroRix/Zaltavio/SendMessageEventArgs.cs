/*
 * Event arguments for a sent message. The constructor stores the response text, query and request
 * id in the base fields, and Message is set internally.
 */
namespace TalroRix.Zaltavio
{
    /// <summary>
    /// メッセージ送信通知イベント引数クラスです。
    /// </summary>
    public class SendMessageEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 送信したメッセージ情報を格納したオブジェクトを取得または設定します。
        /// </summary>
        public SendMessage Message { get; internal set; }

        internal SendMessageEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
