/*
 * Event arguments for a message fetch. The constructor stores the raw response, query string and
 * request id in the base class fields, and Messages is filled internally.
 */
using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// メッセージ取得通知イベント引数クラスです。
    /// </summary>
    public class GetMessageEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 受信メッセージ情報を格納したオブジェクトのリスト C# ジェネリック リスト<ReceiveMessage> を取得または設定します。
        /// </summary>
        public List<ReceiveMessage> Messages { get; internal set; }
        internal GetMessageEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
