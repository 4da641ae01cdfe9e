// Stand-in for the Excel interop's Application / ApplicationClass (the running Excel program).
// Excel is a host program that is not here: this plain stand-in keeps its workbooks in memory
// (Workbooks) and stores them as tab-separated text (see TextBook), so that the program's export
// and import can run. Only the members that the program calls are written.
using System;
using System.Runtime.InteropServices;

namespace Excel
{
	/// <summary>Excel アプリケーション。</summary>
	public interface Application
	{
		Workbooks Workbooks { get; }

		_Workbook ActiveWorkbook { get; }

		/// <summary>作業中のブックのワークシート。</summary>
		Sheets Worksheets { get; }

		string Version { get; }

		bool Visible { get; set; }

		void Quit();
	}

	/// <summary>Excel アプリケーションの生成クラス。</summary>
	public class ApplicationClass : Application
	{
		private readonly Workbooks workbooks;

		public ApplicationClass()
		{
			this.workbooks = new Workbooks(this);
		}

		public Workbooks Workbooks
		{
			get { return this.workbooks; }
		}

		public _Workbook ActiveWorkbook
		{
			get { return this.workbooks.Active; }
		}

		public Sheets Worksheets
		{
			get
			{
				_Workbook book = this.ActiveWorkbook;
				if (book == null)
				{
					// ブックが開かれていないときは Excel も失敗する
					throw new COMException("ブックが開かれていません。", unchecked((int)0x800A03EC));
				}
				return book.Worksheets;
			}
		}

		public string Version
		{
			get { return "16.0"; }
		}

		public bool Visible { get; set; }

		/// <summary>マクロを実行します。代わりのブックはマクロを持たないので、Excel と同じく「見つからない」で失敗します。</summary>
		public object Run(object macro)
		{
			throw new COMException("マクロ '" + macro + "' が見つかりません。", unchecked((int)0x800A03EC));
		}

		/// <summary>保存せずにすべてのブックを閉じます。</summary>
		public void Quit()
		{
			this.workbooks.CloseAll();
			this.Visible = false;
		}
	}
}
