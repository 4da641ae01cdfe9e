namespace TalroRix.Zaltavio
{
    /// <summary>
    /// ファイル添付状態で取得・送信したファイルの情報を格納するクラスです。
    /// </summary>
    public class AttachedFile
    {
        /// <summary>
        /// アクセスコードを取得または設定します。
        /// </summary>
        public string AccessCode { get; set; }
        /// <summary>
        /// ファイル名を取得または設定します。
        /// </summary>
        public string FileName { get; set; }
    }
}
