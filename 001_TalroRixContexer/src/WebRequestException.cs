/*
 * Wraps web access failures in an exception whose message is built by DescribeError, which turns a
 * WebException into user-facing text. The constructors differ only in whether a leading message is
 * placed before the cause.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// Webアクセスエラー
    /// </summary>
    internal class WebRequestException : System.Exception
    {
        internal WebRequestException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Gives the caller's message, a blank line, then the cause text built from the web error
        /// and URI.
        /// </summary>
        internal WebRequestException(string message, System.Net.WebException exception, string uri)
            : base(message + "\n\n原因:" + DescribeError(exception, uri))
        {
        }

        internal WebRequestException(System.Net.WebException exception, string uri)
            : base(DescribeError(exception, uri))
        {
        }

        /// <summary>
        /// Webアクセスエラーのメッセージを作成して返します。
        /// </summary>
        /// <param name="e">作成元の例外</param>
        /// <param name="uri">アクセス先</param>
        internal static string DescribeError(System.Net.WebException e, string uri)
        {
            // Has three branches. With an HTTP response, it uses the status text or else the
            // exception message, followed by the status code name, for example "... (NotFound)". A
            // connect or name-resolution failure gives a not-connected notice plus the messages.
            // Any other error gives the message and status name plus any inner message. A
            // non-empty URI is appended on its own line.
            string s;
            System.Net.HttpWebResponse response = e.Response as System.Net.HttpWebResponse;
            if (response != null)
            {
                s = GetStatusMessage(e);
                if (s == null)
                {
                    s = e.Message;
                }
                s += " (" + response.StatusCode.ToString() + ")";
            }
            else if (e.Status == System.Net.WebExceptionStatus.ConnectFailure ||
                e.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
            {
                s = "インターネットに接続されていません。\n" + e.Message;
                if (e.InnerException != null)
                {
                    s += "\n" + e.InnerException.Message;
                }
            }
            else
            {
                s = e.Message + " (" + e.Status.ToString() + ")";
                if (e.InnerException != null)
                {
                    s += "\n" + e.InnerException.Message;
                }
            }
            if (!string.IsNullOrEmpty(uri))
            {
                s += "\n" + uri;
            }

            return s;
        }

        internal static string GetStatusMessage(System.Net.WebException e)
        {
            // The response is cast without a null check; DescribeError calls this only after it
            // has confirmed an HTTP response.
            System.Net.HttpStatusCode status = (e.Response as System.Net.HttpWebResponse).StatusCode;
            string s;

            if (status == System.Net.HttpStatusCode.Forbidden)
            {
                s = "サーバのエンドポイントへアクセスできません。一時的な問題が発生している可能性があり、30～60分ほどお待ちの上、再度操作してください。";
            }
            else if (status == System.Net.HttpStatusCode.NotFound)
            {
                s = "サーバのエンドポイントへアクセスできません。一時的な問題が発生している可能性があり、30～60分ほどお待ちの上、再度操作してください。";
            }
            else if (status == System.Net.HttpStatusCode.ServiceUnavailable)
            {
                s = "サーバへアクセスできません。一時的な問題が発生しているため、しばらくお待ちください。";
            }
            else if (status == System.Net.HttpStatusCode.InternalServerError)
            {
                s = "サーバのエンドポイントに一時的な問題が発生しています。30～60分ほどお待ちの上、再度操作してください。";
            }
            else if (status == System.Net.HttpStatusCode.NotModified)
            {
                // NotModified and every status not listed return null, so DescribeError falls back
                // to the exception's own message.
                s = null;
            }
            else
            {
                s = null;
            }

            return s;
        }
    }
}
