using System;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるAPI処理用例外クラスです。
    /// </summary>
    public class ZaltavioException : Exception
    {
        /// <summary>
        /// 新しい ZaltavioException クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="message">データベース上のエラーメッセージを格納した文字列。</param>
        public ZaltavioException(string message) : base(message) { }
    }
}
