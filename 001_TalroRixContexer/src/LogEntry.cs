/*
 * Holds one log record. Message and category are fixed when the entry is created, together with
 * the creation time, while the error code and place can be set afterwards. CanBeShow picks the
 * categories that stay visible when only errors are shown. ToLogString turns the entry into one
 * text line.
 */
using System;
using System.Text;

namespace TalroRix.Contexer
{
	/// <summary>
	/// ログの１件です。LoggingService から各 ILogSink に渡されます。
	/// </summary>
	public class LogEntry
	{
		/// <summary>
		/// 内容と種類を指定してログを作ります。時刻は作成した時点です。
		/// </summary>
		/// <param name="message">内容</param>
		/// <param name="category">種類</param>
		public LogEntry(string message, LogType category)
		{
			this.Message = message;
			this.Category = category;
			this.TimeStamp = DateTime.Now;
		}

		/// <summary>内容</summary>
		public string Message { get; private set; }

		/// <summary>種類</summary>
		public LogType Category { get; private set; }

		/// <summary>発生時刻</summary>
		public DateTime TimeStamp { get; private set; }

		/// <summary>エラーコード（なければ null）</summary>
		public string Code { get; set; }

		/// <summary>発生場所の定義（なければ null）</summary>
		internal IContexerDeclaration Place { get; set; }

		/// <summary>
		/// エラーのみ表示するときにも表示されるログかどうか
		/// </summary>
		public bool CanBeShow
		{
			get
			{
				// Only Alert, Error and Fail qualify; Log, Success and Warning are hidden in the
				// error-only view.
				return this.Category == LogType.Error || this.Category == LogType.Fail || this.Category == LogType.Alert;
			}
		}

		/// <summary>
		/// ログファイルやクリップボード向けの１行の文字列にします。
		/// </summary>
		public string ToLogString()
		{
			StringBuilder sb = new StringBuilder();
			// The result looks like "yyyy/MM/dd HH:mm:ss [Error] CODE message (id)". The code and
			// the place id are left out when absent.
			sb.Append(this.TimeStamp.ToString("yyyy/MM/dd HH:mm:ss"));
			sb.Append(" [").Append(this.Category).Append("]");
			if (!string.IsNullOrEmpty(this.Code))
			{
				sb.Append(" ").Append(this.Code);
			}
			sb.Append(" ").Append(this.Message);
			if (this.Place != null)
			{
				sb.Append(" (").Append(this.Place.Id).Append(")");
			}
			return sb.ToString();
		}
	}
}
