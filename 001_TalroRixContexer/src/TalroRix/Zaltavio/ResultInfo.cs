namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 処理結果情報を格納するクラスです。
    /// </summary>
    public class ResultInfo
    {
        /// <summary>
        /// 表示件数を取得または設定します。
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// ステータス（0:正常終了、-1:エラー終了）を取得または設定します。
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 現在のページ数を取得または設定します。
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// 検索合致件数を取得または設定します。
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// 戻りメッセージを取得または設定します。
        /// </summary>
        public string Message { get; set; }
    }
}
