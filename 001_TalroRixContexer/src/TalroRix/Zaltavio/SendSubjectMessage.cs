namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件へのファイル送信処理結果情報を格納するクラスです。
    /// </summary>
    public class SendSubjectMessage
    {
        /// <summary>
        /// 送信結果情報を取得または設定します。
        /// </summary>
        public SendResult SendResult { get; set; }
    }
}
