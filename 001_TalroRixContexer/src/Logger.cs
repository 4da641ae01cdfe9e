/*
 * Lets code without a service reference write logs. Write and Log build a LogEntry and hand it to
 * Publish. Publish sends the entry to the LoggingService of the first open MainForm that provides
 * one; if there is none, the formatted line is written to Trace.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// サービスを持たない場所からログを書くための窓口です。
	/// 開いているメインフォームの LoggingService に発行します。
	/// </summary>
	internal static class Logger
	{
		/// <summary>
		/// 種類を指定してログを書きます。
		/// </summary>
		internal static void Write(string message, LogType type)
		{
			Publish(new LogEntry(message, type));
		}

		/// <summary>
		/// 例外の内容をログに書きます。
		/// </summary>
		internal static void Log(string message, Exception exception)
		{
			string detail = LoggingService.DescribeException(exception, false);
			// The message comes first and the exception detail follows on the next line. An empty
			// message leaves only the detail.
			string text = string.IsNullOrEmpty(message) ? detail : message + Environment.NewLine + detail;
			Publish(new LogEntry(text, LogType.Fail));
		}

		/// <summary>
		/// Publishing stops at the first MainForm whose service is found. Main forms without a
		/// LoggingService are passed over.
		/// </summary>
		private static void Publish(LogEntry log)
		{
			foreach (Form form in Application.OpenForms)
			{
				MainForm mainForm = form as MainForm;
				if (mainForm != null)
				{
					LoggingService service = mainForm.GetService<LoggingService>();
					if (service != null)
					{
						service.Publish(log);
						return;
					}
				}
			}
			// メインフォームがないときはトレースに書く
			System.Diagnostics.Trace.WriteLine(log.ToLogString());
		}
	}
}
