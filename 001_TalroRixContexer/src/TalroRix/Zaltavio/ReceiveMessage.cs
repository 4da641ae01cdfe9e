namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 受信メッセージ内容を格納します。
    /// </summary>
    public class ReceiveMessage : ZaltavioMessage
    {
        /// <summary>
        /// 返事済みかどうかを示すブール値を取得または設定します。
        /// </summary>
        public bool Replied { get; set; }
    }
}
