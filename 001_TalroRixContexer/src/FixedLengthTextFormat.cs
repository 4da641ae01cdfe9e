/*
 * Reads and writes fixed-width text, where each property takes exactly its Length characters, in
 * list order. InitializeReader wraps the given bytes in a reader. Each HasMoreRecords call reads
 * the next line into readLine, and ReadRecordValues then slices that line, so HasMoreRecords must
 * run before every ReadRecordValues. Header properties come from the context rather than from the
 * file. On output every cell is right-padded with spaces or cut to its Length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static TalroRix.Contexer.Context;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 固定長テキスト・フォーマットを提供するクラスです。
	/// </summary>
	internal class FixedLengthTextFormat : ContextFileHandler
	{
		/// <summary>
		/// Holds the line most recently read by HasMoreRecords. It is null before the first read
		/// and after the end of input.
		/// </summary>
		private string readLine = null;
		private StreamReader reader;

		internal FixedLengthTextFormat(DataManager dManager)
			: base(dManager)
        {
        }

		protected override void InitializeReader(byte[] line, Encoding encoding)
        {
			contentStream = new MemoryStream(line);
            reader = new StreamReader(contentStream, encoding);
        }
        protected override bool HasMoreRecords()
        {
			readLine = reader.ReadLine();
			return readLine != null;
		}

        protected override List<Property> ReadHeaderProperties(Context context)
        {
            return context.PropertyList;
        }

		/// <summary>
		/// li is a cursor that advances by each property's Length. Null properties and properties
		/// with no positive Length are skipped and use no characters. For example, lengths 3 and 5
		/// on the line "ab12" give "ab1", then start at 3 and take 1 character, giving "2". A third
		/// property would start at 8, past the line's length of 4, so reading stops.
		/// </summary>
		protected override void ReadRecordValues(Context context, Dictionary<Property, string> context_dictionary, List<Property> names)
        {
            int li = 0;
            foreach (Property property in names)
            {
                if (property == null) continue;

                int length = property.Length;
                if (length > 0)
                {
                    if (li >= readLine.Length) break;   // ファイルの最終行に情報が無い場合

                    int trim = (li + length <= readLine.Length) ? length : readLine.Length - li;
					string value = readLine.Substring(li, trim);
					// 書出しは右に空白を詰めるので、その空白を除いて読む
					context_dictionary[property] = value.TrimEnd(' ');
                    li += length;
                }
            }
        }

		protected override void ReadExtendedData(Context context, ContextData context_dictionary)
		{
		}

		/// <summary>
		/// writeTerm and force_pad are not used. A header cell is fitted to Length exactly as a
		/// data cell is. For example, Length 4 turns "ab" into "ab  " and "abcdef" into "abcd".
		/// </summary>
		protected override void WriteHeaderCell(StreamWriter writer, ref String writeTerm, Property property, string value,
			Boolean force_pad)
        {
            int length = property.Length;
            if(value.Length < length)
            {
                value = value.PadRight(length, ' ');    // 前詰め
            }
            
            if (value.Length > length)
            {
                value = value.Substring(0, length);
            }
            writer.Write(value);
        }

        protected override void WriteDataCell(StreamWriter writer, Property property, ContextData context_dictionary, ref string writeTerm, Boolean force_pad)
        {
            int length = property.Length;

            // The raw value is converted by FormatValue before it is padded or cut.
            string value = FormatValue(property, context_dictionary[property]);

            if(value.Length < length)
            {
                value = value.PadRight(length, ' ');    // 前詰め
            }
            
            if (value.Length > length)
            {
                value = value.Substring(0, length);
            }
            writer.Write(value);
        }

        public override String DisplayName
        {
            get { return "固定長テキスト"; }
        }

        public override string Name
        {
            get { return "TEXT"; }
        }

        public override string Extension
        {
            get { return "txt"; }
        }

		internal override ConnectionClass.InputType InputKind
		{
			get { return ConnectionClass.InputType.TEXT; }
		}
    }
}
