using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 担当者データ取得通知イベント引数クラスです。
    /// </summary>
    public class GetMemberEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 受信した担当者情報の C# ジェネリック リスト<MemberProfile> を取得または設定します。
        /// </summary>
        public List<MemberProfile> MemberProfiles { get; internal set; }

        /// <summary>
        /// Takes the response text, query and request id. MemberProfiles is filled in afterwards.
        /// </summary>
        internal GetMemberEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
