namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるセッションイベント引数クラスです。
    /// </summary>
    public class SessionEventArgs
    {
        /// <summary>
        /// SIまるにログインしているかどうかのブール値を取得または設定します。
        /// </summary>
        public bool LoggedIn { get; set; }
        /// <summary>
        /// SIまるのセッションチャレンジを取得します。
        /// </summary>
        public string Challenge { get; internal set; }
        /// <summary>
        /// SIまるのユーザーIDを取得または設定します。
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Internal constructor, so only this assembly creates session notifications.
        /// </summary>
        internal SessionEventArgs() { }
    }
}
