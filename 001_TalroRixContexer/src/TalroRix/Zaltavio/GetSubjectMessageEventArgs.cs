/*
 * Event arguments for fetching subject messages. The constructor copies the raw response, query
 * and request id into the base fields, and SubjectMessages is set internally.
 */
using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件メッセージデータ取得通知イベント引数クラスです。
    /// </summary>
    public class GetSubjectMessageEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 受信した案件メッセージ情報の C# ジェネリック リスト<SubjectMessage> を取得または設定します。
        /// </summary>
        public List<SubjectMessage> SubjectMessages { get; internal set; }
        internal GetSubjectMessageEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
