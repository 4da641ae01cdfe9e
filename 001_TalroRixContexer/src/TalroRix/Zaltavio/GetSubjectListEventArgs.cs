using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件データ取得通知イベント引数クラスです。
    /// </summary>
    public class GetSubjectListEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 受信した案件情報の C# ジェネリック リスト<SubjectInfo> を取得または設定します。
        /// </summary>
        public List<SubjectInfo> SubjectList { get; internal set; }
        /// <summary>
        /// Takes the response text, query and request id. SubjectList is filled in afterwards.
        /// </summary>
        internal GetSubjectListEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
