// Stand-in for the Excel interop's Workbooks collection: the workbooks open in the stand-in
// application, held in memory. Open reads a workbook saved as tab-separated text (see TextBook).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Excel
{
	/// <summary>開いているブックの一覧。</summary>
	public class Workbooks : IEnumerable
	{
		private readonly ApplicationClass application;

		private readonly List<Workbook> books = new List<Workbook>();

		private int created;

		internal Workbooks(ApplicationClass application)
		{
			this.application = application;
		}

		internal Workbook Active { get; set; }

		public int Count
		{
			get { return this.books.Count; }
		}

		/// <summary>新しいブック (ワークシート1枚) を追加します。</summary>
		public Workbook Add(object template)
		{
			this.created++;
			// The template argument is ignored here; Excel would base the new book on it.
			Workbook book = new Workbook(this, "Book" + this.created, null);
			book.Worksheets.AddSheet(null);
			this.books.Add(book);
			this.Active = book;
			return book;
		}

		/// <summary>保存してあるブックを開きます。</summary>
		public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password, object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify, object converter, object addToMru)
		{
			string path = System.IO.Path.GetFullPath(filename);
			Workbook book = new Workbook(this, System.IO.Path.GetFileName(path), path);
			// Arguments after filename, such as readOnly and password, are ignored here, unlike
			// Excel.
			TextBook.Read(book, path);
			this.books.Add(book);
			this.Active = book;
			return book;
		}

		internal void Remove(Workbook book)
		{
			this.books.Remove(book);
			if (this.Active == book)
			{
				this.Active = this.books.Count == 0 ? null : this.books[this.books.Count - 1];
			}
		}

		internal void CloseAll()
		{
			foreach (Workbook book in this.books.ToArray())
			{
				book.Close(false, Type.Missing, Type.Missing);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.books.ToArray().GetEnumerator();
		}
	}
}
