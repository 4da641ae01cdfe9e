namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるイベント引数の抽象基本クラスです。
    /// </summary>
    public abstract class ZaltavioEventArgs
    {
        /// <summary>
        /// Created with the instance, so ResultInfo is never null even before a response is parsed.
        /// </summary>
        ResultInfo resultInfo = new ResultInfo();
        /// <summary>
        /// 処理結果情報を取得します。
        /// </summary>
        public ResultInfo ResultInfo
        {
            get { return resultInfo; }
        }
        /// <summary>
        /// サーバーからの応答情報を取得します。
        /// 通常は、XML 形式の処理結果情報が格納されています。
        /// </summary>
        public string ResponseText
        {
            // Set only by derived constructors. For attached-file downloads it stays null, because
            // the body is kept as bytes.
            get { return responseText; }
        }
        /// <summary>
        /// クエリ文字列を取得します。
        /// </summary>
        public string Query
        {
            get { return query; }
        }
        /// <summary>
        /// 非同期 HTTP 要求を識別する値を取得します。
        /// </summary>
        public int ProcessId
        {
            // Lets a handler match a callback to the asynchronous request that caused it.
            get { return processId; }
        }

        /// <summary>
        /// サーバー応答情報を格納します。
        /// </summary>
        protected string responseText;
        /// <summary>
        /// クエリ文字列を格納します。
        /// </summary>
        protected string query;
        /// <summary>
        /// 非同期 HTTP 要求を識別する値を格納します。
        /// </summary>
        protected int processId;
    }
}
