// Stand-in for the Excel interop's Range: a rectangle of cells on a stand-in worksheet. Value and
// Value2 read the cells as a 1-based object[,] (as Excel returns them) and write a 0- or 1-based
// object[,] (or one value for every cell) into them.
using System;

namespace Excel
{
	/// <summary>セル範囲。</summary>
	public class Range
	{
		private readonly Worksheet sheet;

		private readonly int top;

		private readonly int left;

		private readonly int bottom;

		private readonly int right;

		/// <summary>Rows/Columns として数えるときの単位 (0:セル, 1:行, 2:列)。</summary>
		private readonly int countBy;

		internal Range(Worksheet sheet, int top, int left, int bottom, int right)
			: this(sheet, top, left, bottom, right, 0)
		{
		}

		private Range(Worksheet sheet, int top, int left, int bottom, int right, int countBy)
		{
			this.sheet = sheet;
			this.top = top;
			this.left = left;
			this.bottom = bottom;
			this.right = right;
			this.countBy = countBy;
		}

		/// <summary>範囲の行の集まり。</summary>
		public Range Rows
		{
			get { return new Range(this.sheet, this.top, this.left, this.bottom, this.right, 1); }
		}

		/// <summary>範囲の列の集まり。</summary>
		public Range Columns
		{
			get { return new Range(this.sheet, this.top, this.left, this.bottom, this.right, 2); }
		}

		/// <summary>セル数 (Rows なら行数、Columns なら列数)。</summary>
		public int Count
		{
			get
			{
				int rows = this.bottom - this.top + 1;
				int columns = this.right - this.left + 1;
				switch (this.countBy)
				{
					case 1:
						return rows;
					case 2:
						return columns;
					default:
						return rows * columns;
				}
			}
		}

		public object Value
		{
			get { return this.Read(); }
			set { this.Write(value); }
		}

		public object Value2
		{
			get { return this.Read(); }
			set { this.Write(value); }
		}

		/// <summary>範囲の列に設定した表示形式 (範囲の最初の列のもの)。</summary>
		public string NumberFormatLocal
		{
			get { return this.sheet.GetColumnFormat(this.left) ?? "G/標準"; }
			set
			{
				// Formats whole columns, not only the range's cells as in Excel.
				for (int column = this.left; column <= this.right; column++)
				{
					this.sheet.SetColumnFormat(column, value);
				}
			}
		}

		/// <summary>範囲の値を消します。</summary>
		public void ClearContents()
		{
			for (int row = this.top; row <= this.bottom; row++)
			{
				for (int column = this.left; column <= this.right; column++)
				{
					this.sheet.SetCell(row, column, null);
				}
			}
		}

		/// <summary>
		/// Even one cell comes back as a 1-by-1 array based at 1, unlike Excel, whose Value and
		/// Value2 give that cell's value itself.
		/// </summary>
		private object[,] Read()
		{
			int rows = this.bottom - this.top + 1;
			int columns = this.right - this.left + 1;
			object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { rows, columns }, new int[] { 1, 1 });
			for (int row = 1; row <= rows; row++)
			{
				for (int column = 1; column <= columns; column++)
				{
					values[row, column] = this.sheet.GetCell(this.top + row - 1, this.left + column - 1);
				}
			}
			return values;
		}

		private void Write(object value)
		{
			Array array = value as Array;
			for (int row = this.top; row <= this.bottom; row++)
			{
				for (int column = this.left; column <= this.right; column++)
				{
					object cell;
					if (array == null)
					{
						cell = value;
					}
					else
					{
						int r = array.GetLowerBound(0) + (row - this.top);
						int c = array.GetLowerBound(1) + (column - this.left);
						// Cells past the array's bounds get null, unlike Excel, which fills them
						// with #N/A.
						cell = (r <= array.GetUpperBound(0) && c <= array.GetUpperBound(1)) ? array.GetValue(r, c) : null;
					}
					this.sheet.SetCell(row, column, cell);
				}
			}
		}
	}
}
