namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまる担当者データを格納するクラスです。
    /// </summary>
    public class MemberProfile
    {
        /// <summary>
        /// 担当者IDを取得または設定します。
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 名前を取得または設定します。
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 所属を取得または設定します。
        /// </summary>
        public string Belonging { get; set; }
        /// <summary>
        /// 所属サイトを取得または設定します。
        /// </summary>
        public SiteProfile Site { get; set; }

        /// <summary>
        /// このインスタンスの完全修飾名を文字列で取得します。
        /// </summary>
        /// <returns>このインスタンスの完全修飾名</returns>
        public override string ToString()
        {
            // Name and Belonging are joined with one space before formatting, for example "5:Taro
            // Sales (MemberProfile)". Both null gives just the space.
            return string.Format("{0}:{1} ({2})", Id, this.Name + " " + Belonging, this.GetType().Name);
        }
    }
}
