// Stand-in for the Excel interop's Sheets collection: the worksheets of one stand-in workbook,
// indexed from 1 like Excel's.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Excel
{
	/// <summary>ブックのワークシート一覧。</summary>
	public class Sheets : IEnumerable
	{
		private readonly Workbook book;

		private readonly List<Worksheet> sheets = new List<Worksheet>();

		private int created;

		internal Sheets(Workbook book)
		{
			this.book = book;
		}

		internal Worksheet Active { get; set; }

		public int Count
		{
			get { return this.sheets.Count; }
		}

		/// <summary>1から始まる番号またはシート名でワークシートを返します。</summary>
		public object get_Item(object index)
		{
			string name = index as string;
			if (name != null)
			{
				foreach (Worksheet sheet in this.sheets)
				{
					if (string.Equals(sheet.Name, name, StringComparison.CurrentCultureIgnoreCase))
					{
						return sheet;
					}
				}
				throw new System.Runtime.InteropServices.COMException("シート '" + name + "' がありません。", unchecked((int)0x8002000B));
			}
			int number = Convert.ToInt32(index);
			if (number < 1 || number > this.sheets.Count)
			{
				throw new System.Runtime.InteropServices.COMException("シート番号 " + number + " がありません。", unchecked((int)0x8002000B));
			}
			return this.sheets[number - 1];
		}

		/// <summary>
		/// ワークシートを追加します。before/after のシートの前/後ろ、どちらもなければ作業中のシートの前に入り、
		/// 追加したシートが作業中になります。
		/// </summary>
		public object Add(object before, object after, object count, object type)
		{
			// The type argument is ignored, so only worksheets are added, whereas Excel can add
			// chart sheets by type.
			int position;
			if (before is Worksheet)
			{
				position = this.sheets.IndexOf((Worksheet)before);
			}
			else if (after is Worksheet)
			{
				position = this.sheets.IndexOf((Worksheet)after) + 1;
			}
			else
			{
				position = this.Active == null ? this.sheets.Count : this.sheets.IndexOf(this.Active);
			}
			int number = count is int ? (int)count : 1;
			Worksheet added = null;
			for (int i = 0; i < number; i++)
			{
				added = this.AddSheet(null, position + i);
			}
			return added;
		}

		internal Worksheet AddSheet(string name)
		{
			return this.AddSheet(name, this.sheets.Count);
		}

		private Worksheet AddSheet(string name, int position)
		{
			this.created++;
			Worksheet sheet = new Worksheet(this, name ?? ("Sheet" + this.created));
			this.sheets.Insert(Math.Max(0, Math.Min(position, this.sheets.Count)), sheet);
			this.Active = sheet;
			return sheet;
		}

		public IEnumerator GetEnumerator()
		{
			return this.sheets.ToArray().GetEnumerator();
		}
	}
}
