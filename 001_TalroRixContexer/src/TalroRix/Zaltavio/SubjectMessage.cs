namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件メッセージの内容を格納します。
    /// </summary>
    public class SubjectMessage : ZaltavioMessage
    {
        /// <summary>
        /// 案件ＩＤを取得または設定します。
        /// </summary>
        public long SubjectId { get; set; }
        /// <summary>
        /// メッセージ ID を取得または設定します。
        /// </summary>
        public int MessageId { get; set; }
    }
}
