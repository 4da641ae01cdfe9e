namespace TalroRix.Contexer
{
	/// <summary>
	/// LoggingService が発行するログを受け取る先のインターフェースです。
	/// </summary>
	public interface ILogSink
	{
		/// <summary>
		/// ログを１件追加します。
		/// </summary>
		void Add(LogEntry log);

		/// <summary>
		/// 受け取ったログを消去します。
		/// </summary>
		void ClearLogs();
	}
}
