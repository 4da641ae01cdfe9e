/*
 * Event arguments for a file send to a subject. The constructor stores the response text, query
 * and process id, and SendSubjectMessage is set internally.
 */
namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件へのファイル送信通知イベント引数クラスです。
    /// </summary>
    public class SendSubjectMessageEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 送信した案件へのファイルを格納したオブジェクトを取得または設定します。
        /// </summary>
        public SendSubjectMessage SendSubjectMessage { get; internal set; }
        internal SendSubjectMessageEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
