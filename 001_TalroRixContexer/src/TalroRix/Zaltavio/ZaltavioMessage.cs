using System;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// 受信メッセージ、送信メッセージまたは案件メッセージのクラスの基本クラスです。
    /// </summary>
    public abstract class ZaltavioMessage
    {
        /// <summary>
        /// メッセージを識別する ID を取得または設定します。
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// メッセージのタイトルを取得または設定します。
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// メッセージの内容を取得または設定します。
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 受信日時を取得または設定します。
        /// </summary>
        public DateTime ReceiptTime { get; set; }
        /// <summary>
        /// 開封済みかどうかを示すブール値を取得または設定します。
        /// </summary>
        public bool Opened { get; set; }
        /// <summary>
        /// 添付ファイルありかどうかを示すブール値を取得または設定します。
        /// </summary>
        public bool Attached { get; set; }
        /// <summary>
        /// 添付ファイルの情報を取得または設定します。
        /// </summary>
        public AttachedFile AttachedFile { get; set; }
        /// <summary>
        /// メッセージ送信者の情報を取得または設定します。
        /// </summary>
        public MemberProfile Sender { get; set; }

        /// <summary>
        /// 継承者を初期化します。
        /// </summary>
        protected ZaltavioMessage() { }

        /// <summary>
        /// このインスタンスの完全修飾名を文字列で取得します。
        /// </summary>
        /// <returns>このインスタンスの完全修飾名</returns>
        public override string ToString()
        {
            // Uses the runtime type name, so derived messages show "ReceiveMessage" or
            // "SubjectMessage" rather than the base class.
            return string.Format("{0}:{1} ({2})", Id, this.Title, this.GetType().Name);
        }
    }
}
