namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 案件へのファイル送信結果情報を格納するクラスです。
    /// </summary>
    public class SendResult
    {
        /// <summary>
        /// 送信した案件ＩＤを取得または設定します。
        /// </summary>
        public long SubjectId { get; set; }
        /// <summary>
        /// 送信したメッセージのタイトルを取得または設定します。
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 送信したメッセージの内容を取得または設定します。
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// アクセスコードを取得または設定します。
        /// </summary>
        public string AccessCode { get; set; }
        /// <summary>
        /// 送信した添付ファイルの数を取得または設定します。
        /// </summary>
        public int FileCount { get; set; }
        /// <summary>
        /// 送信したファイルのパスの C# ジェネリック リスト<string> を取得または設定します。
        /// </summary>
        public FileList Files { get; set; }
        /// <summary>
        /// エラーにより送信失敗したファイルのパスの C# ジェネリック リスト<string> を取得または設定します。
        /// </summary>
        public FileList Failed { get; set; }
    }
}
