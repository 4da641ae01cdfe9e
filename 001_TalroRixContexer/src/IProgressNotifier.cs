using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 処理の進捗やメッセージを画面とログに知らせるサービスのインターフェースです。
	/// </summary>
	public interface IProgressNotifier : IAddinHost
	{
		/// <summary>通知先の画面が破棄されているかどうか</summary>
		bool IsDisposed { get; }

		/// <summary>ログにメッセージを書きます。</summary>
		void SetLogMessage(string message);

		/// <summary>エラーメッセージを書きます。</summary>
		void SetErrorMessage(string message);

		/// <summary>例外付きのエラーメッセージを書きます。</summary>
		void SetErrorMessage(string message, Exception exception);

		/// <summary>処理中のメッセージを表示します。</summary>
		void SetProgressMessage(string message);

		/// <summary>進捗を１つ進めます。</summary>
		void SetProgressAdd();

		/// <summary>進捗の範囲を終えます。</summary>
		void SetProgressEnd();

		/// <summary>最大値を指定して進捗の範囲を始めます。</summary>
		void SetProgressStart(int maximumValue);

		/// <summary>進捗の値を設定します。</summary>
		void SetProgressValue(int value);

		/// <summary>レコード件数を表示します。</summary>
		void SetRecordCounter(int recordCount);

		/// <summary>待機状態（砂時計）を切り替えます。</summary>
		void SetWating(bool sw);
	}
}
