// Stand-in for the Excel interop's _Workbook / Workbook and XlSaveAsAccessMode: a workbook held in
// memory whose Save/SaveAs write its sheets as tab-separated text (see TextBook).
using System;

namespace Excel
{
	/// <summary>SaveAs のアクセスモード。</summary>
	public enum XlSaveAsAccessMode
	{
		xlNoChange = 1,
		xlShared = 2,
		xlExclusive = 3,
	}

	/// <summary>ブック。</summary>
	public interface _Workbook
	{
		string Name { get; }

		string FullName { get; }

		Sheets Worksheets { get; }

		object ActiveSheet { get; }

		void Activate();

		void Save();

		void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout);

		void Close(object saveChanges, object filename, object routeWorkbook);
	}

	/// <summary>メモリ上に保持するブック。</summary>
	public class Workbook : _Workbook
	{
		private readonly Workbooks owner;

		private readonly Sheets sheets;

		private string path;

		internal Workbook(Workbooks owner, string name, string path)
		{
			this.owner = owner;
			this.Name = name;
			this.path = path;
			this.sheets = new Sheets(this);
		}

		public string Name { get; private set; }

		/// <summary>保存先の完全パス。まだ保存していなければブック名。</summary>
		public string FullName
		{
			get { return this.path ?? this.Name; }
		}

		public Sheets Worksheets
		{
			get { return this.sheets; }
		}

		public object ActiveSheet
		{
			get { return this.sheets.Active; }
		}

		public void Activate()
		{
			this.owner.Active = this;
		}

		public void Save()
		{
			if (this.path == null)
			{
				// 未保存のブックは Excel と同じく既定のフォルダへブック名で保存する
				this.path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), this.Name + ".xlsx");
			}
			TextBook.Write(this, this.path);
		}

		public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout)
		{
			// The format, password and access arguments are ignored: the book is written as
			// tab-separated text whatever the name, unlike Excel's SaveAs.
			string target = System.IO.Path.GetFullPath((string)filename);
			TextBook.Write(this, target);
			this.path = target;
			this.Name = System.IO.Path.GetFileName(target);
		}

		public void Close(object saveChanges, object filename, object routeWorkbook)
		{
			// A saveChanges other than true closes without saving; Excel asks the user when it is
			// omitted.
			if (saveChanges is bool && (bool)saveChanges)
			{
				if (filename is string && filename != null)
				{
					this.path = System.IO.Path.GetFullPath((string)filename);
				}
				this.Save();
			}
			this.owner.Remove(this);
		}
	}
}
