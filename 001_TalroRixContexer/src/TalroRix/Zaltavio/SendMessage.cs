namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 送信メッセージ内容を格納するクラスです。
    /// </summary>
    public class SendMessage
    {
        /// <summary>
        /// 送信したメッセージ内容を取得または設定します。
        /// </summary>
        public ReceiveMessage Message { get; set; }
        /// <summary>
        /// 返信指定したメッセージの情報を取得または設定します。
        /// </summary>
        public ReceiveMessage ReplyTo { get; set; }
    }
}
