/*
 * Keeps an in-memory list of log entries and forwards each new one to the registered sinks. The
 * public methods pick a LogType and pass through the private Publish. That overload replaces
 * "{place}", may show a dialog for Fail and Alert, appends the detail, and then calls the LogEntry
 * overload that stores and fans out. Codes for which ShowDialog returned false are remembered and
 * not shown again until Reset.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;


namespace TalroRix.Contexer
{
	public class LoggingService : EmptyService
	{
		readonly IServiceHost services;

		private List<LogEntry> logs = new List<LogEntry>();
		private List<ILogSink> stores = new List<ILogSink>();
		/// <summary>
		/// Only the keys are read; a code is added once its dialog returns false.
		/// </summary>
		private Dictionary<string, bool> reportedSet = new Dictionary<string, bool>();

		internal LoggingService(IServiceHost services) {
			this.services = services;
		}

		internal List<LogEntry> Logs {
			get { return logs; }
		}

		// 初期化用
		internal void AddLog(LogEntry log) {
			// This bypasses the lock, the trimming and the sinks, so the entry reaches only the
			// in-memory list.
			logs.Add(log);
		}

		internal void Publish(LogEntry log) {
			lock (logs) {
				logs.Add(log);

				// Past 11000 entries the oldest 10000 are dropped, which leaves 1001.
				if (logs.Count > 11000) {
					logs.RemoveRange(0, 10000);
				}
			}

			// Sinks are called after the lock is released, in the order they were added.
			foreach (ILogSink store in stores) {
				store.Add(log);
			}
		}

		// 表示させる
		private void Publish(string code, string message, string detail, IContexerDeclaration place, LogType type) {
			// 発生場所 Idが記入されていたら置換する
			if (place != null) {
				message = message.Replace("{place}", place.Id);
			}

			// エラーコード付きの重要メッセージ
			if (type == LogType.Fail || type == LogType.Alert) {
				// 小窓用に報告する
				if (!string.IsNullOrEmpty(code) && !reportedSet.ContainsKey(code) &&
					!services.GetService<DialogService>().ShowDialog(code, message, detail, (type == LogType.Fail), null)) {
					reportedSet[code] = true;
				}
			}

			// The detail goes to the dialog separately and is joined to the message only for the
			// stored entry.
			if (!string.IsNullOrEmpty(detail)) message = message + Environment.NewLine + detail;
			LogEntry info = new LogEntry(message, type);
			if (!string.IsNullOrEmpty(code)) info.Code = code;
			if (place != null) info.Place = place;

			Publish(info);
		}

		// ログを貯める場所を追加する
		internal void AddSink(ILogSink store) {
			stores.Add(store);
		}

		internal void RemoveSink(ILogSink store) {
			stores.Remove(store);
		}

		internal void RemoveSinks<T>() {
			// Iterating a copy lets Remove change the list without breaking the loop.
			var array = stores.ToArray();
			foreach (var store in array) {
				if (store is T) stores.Remove(store);
			}
		}

		internal void Reset() {
			logs.Clear();
			foreach (ILogSink store in stores) {
				store.ClearLogs();
			}
			// Clearing the set lets dialogs for earlier codes appear again.
			reportedSet.Clear();
		}

		public void Write(string message) {
			// This builds the entry directly, so there is no placeholder replacement, code or
			// place.
			LogEntry info = new LogEntry(message, LogType.Log);
			Publish(info);
		}

		public void Write(string message, IContexerDeclaration place) {
			Publish(null, message, null, place, LogType.Log);
		}

		public void Warn(LocalizedMessage message, IContexerDeclaration place) {
			Publish(message.Code, message.Render(), null, place, LogType.Warning);
		}

		public void Warn(string code, string message) {
			Publish(code, message, null, null, LogType.Warning);
		}

		public void Warn(string code, string message, IContexerDeclaration place) {
			Publish(code, message, null, place, LogType.Warning);
		}

		public void Error(string code, string message, IContexerDeclaration place) {
			Publish(code, message, null, place, LogType.Error);
		}

		public void Error(string code, string message, string detail, IContexerDeclaration place) {
			Publish(code, message, detail, place, LogType.Error);
		}

		public void Fail(string code, string message) {
			Fail(code, message, null, null);
		}

		public void Fail(LocalizedMessage message, IContexerDeclaration place) {
			Fail(message.Code, message.Render(), place);
		}

		public void Fail(string code, string message, IContexerDeclaration place) {
			// The message is split at the first LF. For "abc\r\ndef", lf is 4, the message becomes
			// "abc" and the detail "def". An LF at index 0, or no LF, keeps the whole message with
			// no detail.
			int lf = message.IndexOf('\n');
			string detail;
			if (lf > 0) {
				detail = message.Substring(lf + 1);
				message = message.Substring(0, lf - 1);
			} else {
				detail = null;
			}

			Publish(code, message, detail, place, LogType.Fail);
		}

		public void Fail(string code, string message, IContexerDeclaration place, Exception ex) {
			if (ex == null) {
				Publish(code, message, null, place, LogType.Fail);
			} else {
				// Thread-abort exceptions are dropped without logging.
				if (ex is System.Threading.ThreadAbortException) return;
				string detail = DescribeException(ex, true);
				Publish(code, message, detail, place, LogType.Fail);
			}
		}

		internal static string DescribeException(Exception ex, bool toStackTrace) {
			string detail;
			// TargetInvocationException や Contexer例外は再発検知用としては特別扱い
			// それ以外で一般的な情報を付加
			if (ex is TargetInvocationException && ex.InnerException != null) {
				detail = "(" + ex.InnerException.GetType().Name + ")" + ex.InnerException.Message;
			} else if (ex is WebRequestException) {
				detail = ex.Message;
			} else {
				// The type name is added as a prefix only for subclasses; a plain Exception shows
				// just its message.
				if (ex.GetType() != typeof(Exception))
					detail = "(" + ex.GetType().Name + ")";
				else
					detail = "";

				detail += ex.Message;

				if (ex.InnerException != null) {
					detail += "\n内部詳細:(" + ex.InnerException.GetType().Name + ")" + ex.InnerException.Message;
				}
			}

			// 一般例外で発生箇所付きのものを後ろにさらに付加
			if (ex is SystemException) {
				if (toStackTrace) {
					string stack = ex.StackTrace;
					int lineBreak = stack.IndexOf('\r');
					if (lineBreak != -1) stack = stack.Substring(0, lineBreak);
					detail += stack;
				}

				if (ex is MissingMemberException) {
					detail = "アドインが" + Startup.ProductCaption + "に対応していない可能性があります。" + Environment.NewLine + detail;
				} else if (ex is NullReferenceException) {
					detail = "特定状況下で発生するバグの可能性があります。" + Environment.NewLine + detail;
				}
			}
			return detail;
		}

		public void Alart(string code, string message, string region, IContexerDeclaration place, Exception ex) {
			if (ex != null) {
				string causeMessage;
				if (ex is System.Threading.ThreadAbortException) return;
				if (ex is TargetInvocationException && ex.InnerException != null) {
					causeMessage = ex.InnerException.Message;
				} else {
					causeMessage = ex.Message;
					if (ex.InnerException != null) {
						causeMessage += "\n内部原因:" + ex.InnerException.Message;
					}
				}
				// The region name prefixes both the message and the cause detail, and the entry is
				// logged as Alert.
				Publish(code, region + "側で" + message, region + "側のエラー:" + causeMessage, place, LogType.Alert);
			} else {
				Publish(code, region + "側で" + message, null, place, LogType.Alert);
			}
		}

		public void Success(string message, IContexerDeclaration place) {
			Publish(null, message, null, place, LogType.Success);
		}

		public void Success(string message) {
			Publish(null, message, null, null, LogType.Success);
		}
	}
}
