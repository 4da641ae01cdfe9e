// Stand-in for the Excel interop's _Worksheet / Worksheet: a worksheet whose cells are kept in memory
// (row and column from 1, as in Excel). Formulas are not evaluated: a cell holds the value written to it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;

namespace Excel
{
	/// <summary>ワークシート。</summary>
	public interface _Worksheet
	{
		string Name { get; set; }

		Range UsedRange { get; }

		Range get_Range(object cell1, object cell2);

		void Activate();

		void Calculate();

		void PrintOut(object from, object to, object copies, object preview, object activePrinter, object printToFile, object collate, object prToFileName);

		void PrintPreview(object enableChanges);
	}

	/// <summary>メモリ上に保持するワークシート。</summary>
	public class Worksheet : _Worksheet
	{
		private readonly Sheets owner;

		private readonly Dictionary<long, object> cells = new Dictionary<long, object>();

		private readonly Dictionary<int, string> columnFormats = new Dictionary<int, string>();

		internal Worksheet(Sheets owner, string name)
		{
			this.owner = owner;
			this.Name = name;
		}

		/// <summary>
		/// Any name is accepted here; Excel rejects duplicate names, names over 31 characters and
		/// characters such as / or *.
		/// </summary>
		public string Name { get; set; }

		/// <summary>A1 から値のある最後の行・列までの範囲。</summary>
		public Range UsedRange
		{
			get
			{
				// Excel's UsedRange starts at the first used cell, while this one always starts at
				// A1.
				int lastRow = 1;
				int lastColumn = 1;
				foreach (long key in this.cells.Keys)
				{
					lastRow = Math.Max(lastRow, (int)(key >> 16));
					lastColumn = Math.Max(lastColumn, (int)(key & 0xFFFF));
				}
				return new Range(this, 1, 1, lastRow, lastColumn);
			}
		}

		/// <summary>"A1" 形式の2つのセル番地で囲まれる範囲。</summary>
		public Range get_Range(object cell1, object cell2)
		{
			int row1, column1, row2, column2;
			// Only a single address such as "B12" works as cell1; "A1:B2", a defined name or a
			// Range object, all accepted by Excel, throw here.
			ParseAddress((string)cell1, out row1, out column1);
			if (cell2 is string)
			{
				ParseAddress((string)cell2, out row2, out column2);
			}
			else
			{
				row2 = row1;
				column2 = column1;
			}
			return new Range(this, Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
		}

		public void Activate()
		{
			this.owner.Active = this;
		}

		/// <summary>再計算します。代わりのシートは数式を持たないので、値はそのままです。</summary>
		public void Calculate()
		{
		}

		/// <summary>使用範囲の値をタブ区切りの行として既定のプリンタへ印刷します。</summary>
		public void PrintOut(object from, object to, object copies, object preview, object activePrinter, object printToFile, object collate, object prToFileName)
		{
			using (PrintDocument document = this.CreatePrintDocument())
			{
				// Only copies is used, and only when it is an int; Excel also honours from, to,
				// activePrinter, collate and printToFile.
				if (copies is int)
				{
					document.PrinterSettings.Copies = (short)(int)copies;
				}
				document.Print();
			}
		}

		/// <summary>使用範囲の値の印刷プレビューを表示します。</summary>
		public void PrintPreview(object enableChanges)
		{
			using (PrintDocument document = this.CreatePrintDocument())
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				dialog.Document = document;
				dialog.Text = this.Name;
				dialog.ShowDialog();
			}
		}

		private PrintDocument CreatePrintDocument()
		{
			PrintDocument document = new PrintDocument();
			document.DocumentName = this.Name;
			string[] lines = this.ToLines();
			int next = 0;
			document.BeginPrint += (sender, e) => next = 0;
			document.PrintPage += (sender, e) =>
			{
				using (Font font = new Font(FontFamily.GenericMonospace, 9f))
				{
					float y = e.MarginBounds.Top;
					float height = font.GetHeight(e.Graphics);
					while (next < lines.Length && y + height <= e.MarginBounds.Bottom)
					{
						e.Graphics.DrawString(lines[next], font, Brushes.Black, e.MarginBounds.Left, y);
						y += height;
						next++;
					}
				}
				e.HasMorePages = next < lines.Length;
			};
			return document;
		}

		private string[] ToLines()
		{
			object[,] values = (object[,])this.UsedRange.Value;
			string[] lines = new string[values.GetLength(0)];
			for (int row = 1; row <= values.GetLength(0); row++)
			{
				StringBuilder line = new StringBuilder();
				for (int column = 1; column <= values.GetLength(1); column++)
				{
					if (column > 1)
					{
						line.Append('\t');
					}
					line.Append(Convert.ToString(values[row, column]));
				}
				lines[row - 1] = line.ToString();
			}
			return lines;
		}

		internal object GetCell(int row, int column)
		{
			object value;
			this.cells.TryGetValue(Key(row, column), out value);
			return value;
		}

		internal void SetCell(int row, int column, object value)
		{
			if (value == null || (value is string && ((string)value).Length == 0))
			{
				this.cells.Remove(Key(row, column));
			}
			else
			{
				this.cells[Key(row, column)] = value;
			}
		}

		internal string GetColumnFormat(int column)
		{
			string format;
			this.columnFormats.TryGetValue(column, out format);
			return format;
		}

		internal void SetColumnFormat(int column, string format)
		{
			this.columnFormats[column] = format;
		}

		private static long Key(int row, int column)
		{
			return ((long)row << 16) | (uint)column;
		}

		/// <summary>"B12" のような番地を行と列 (1から) に分けます。</summary>
		internal static void ParseAddress(string address, out int row, out int column)
		{
			column = 0;
			int i = 0;
			string text = address.Replace("$", "").ToUpperInvariant();
			while (i < text.Length && text[i] >= 'A' && text[i] <= 'Z')
			{
				column = column * 26 + (text[i] - 'A' + 1);
				i++;
			}
			if (column == 0 || i == text.Length || !int.TryParse(text.Substring(i), out row) || row < 1)
			{
				throw new System.Runtime.InteropServices.COMException("セル番地 '" + address + "' が正しくありません。", unchecked((int)0x800A03EC));
			}
		}
	}
}
