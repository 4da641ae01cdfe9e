/*
 * Event arguments for a site-data fetch. The constructor stores the raw response, query and
 * request id in the base fields, and SiteProfiles is assigned internally.
 */
using System.Collections.Generic;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// サイトデータ取得通知イベント引数クラスです。
    /// </summary>
    public class GetSiteEventArgs : ZaltavioEventArgs
    {
        /// <summary>
        /// 取得したサイトデータを格納したオブジェクトのリストを取得または設定します。
        /// </summary>
        public List<SiteProfile> SiteProfiles { get; internal set; }
        internal GetSiteEventArgs(string r, string q, int p)
        {
            responseText = r;
            query = q;
            processId = p;
        }
    }
}
