using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 他の業務アプリから定義を取り込む画面が実装するインターフェースです。
	/// ImportForm が取り込める定義の一覧を求め、選ばれた定義を取り込ませます。
	/// </summary>
	internal interface IImportEnumerator
	{
		/// <summary>
		/// 取り込み元の業務アプリから取り込める定義の名前を列挙します。
		/// </summary>
		/// <param name="importProject">取り込み元の業務アプリ</param>
		List<string> Enumerate(Project importProject);

		/// <summary>
		/// ダイアログでチェックされた定義を取り込みます。
		/// </summary>
		/// <param name="dialog">取り込みダイアログ</param>
		/// <param name="importProject">取り込み元の業務アプリ</param>
		/// <returns>取り込んだら true</returns>
		bool Import(ImportForm dialog, Project importProject);
	}
}
