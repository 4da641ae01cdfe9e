// Part of the Excel stand-in (no counterpart in the interop): stores a stand-in workbook as plain
// tab-separated text. Each sheet starts with a line "\f<sheet name>"; its rows follow, one line per
// row, the cells separated by tabs (tab, line breaks and backslash escaped as \t, \n, \r, \\).
// A file without sheet lines (a plain TSV) is read as one sheet named after the file; a real Excel
// file (zip or OLE compound document) cannot be read and fails as Excel does on an unreadable file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Excel
{
	internal static class TextBook
	{
		internal static void Write(Workbook book, string path)
		{
			using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(true)))
			{
				foreach (Worksheet sheet in book.Worksheets)
				{
					writer.WriteLine("\f" + sheet.Name);
					object[,] values = (object[,])sheet.UsedRange.Value;
					for (int row = 1; row <= values.GetLength(0); row++)
					{
						StringBuilder line = new StringBuilder();
						for (int column = 1; column <= values.GetLength(1); column++)
						{
							if (column > 1)
							{
								line.Append('\t');
							}
							line.Append(Escape(Convert.ToString(values[row, column])));
						}
						writer.WriteLine(line.ToString());
					}
				}
			}
		}

		internal static void Read(Workbook book, string path)
		{
			// 本物の Excel ブック (xlsx/xlsm の zip、xls の OLE 複合文書) はこの代わりでは読めない
			byte[] head = new byte[4];
			using (FileStream stream = File.OpenRead(path))
			{
				stream.Read(head, 0, head.Length);
			}
			if ((head[0] == 0x50 && head[1] == 0x4B && head[2] == 0x03 && head[3] == 0x04) || (head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0))
			{
				throw new System.Runtime.InteropServices.COMException("'" + path + "' は Excel 形式のブックなので開けません (タブ区切りテキストのみ)。", unchecked((int)0x800A03EC));
			}
			Worksheet sheet = null;
			int row = 0;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.StartsWith("\f"))
				{
					sheet = book.Worksheets.AddSheet(line.Substring(1));
					row = 0;
					continue;
				}
				if (sheet == null)
				{
					sheet = book.Worksheets.AddSheet(Path.GetFileNameWithoutExtension(path));
				}
				row++;
				string[] cells = line.Split('\t');
				for (int column = 0; column < cells.Length; column++)
				{
					sheet.SetCell(row, column + 1, Unescape(cells[column]));
				}
			}
			if (sheet == null)
			{
				book.Worksheets.AddSheet(Path.GetFileNameWithoutExtension(path));
			}
			((Worksheet)book.Worksheets.get_Item(1)).Activate();
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0)
			{
				return text;
			}
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					i++;
					switch (text[i])
					{
						case 't':
							c = '\t';
							break;
						case 'r':
							c = '\r';
							break;
						case 'n':
							c = '\n';
							break;
						default:
							c = text[i];
							break;
					}
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
