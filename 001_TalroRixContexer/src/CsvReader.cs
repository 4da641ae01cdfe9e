using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 定義の取り込みに使う CSV ファイルの読み込み
	/// </summary>
	internal static class CsvReader
	{
		/// <summary>
		/// 文字コードを判別して、カンマ区切り・引用符付きの CSV ファイルを読むパーサーを開きます。
		/// 使い終わったら Dispose してください。
		/// </summary>
		internal static TextFieldParser OpenCsvParser(string fileName)
		{
			Encoding encoding = FileUtils.DetectEncoding(File.ReadAllBytes(fileName));
			TextFieldParser parser = new TextFieldParser(fileName, encoding);
			parser.TextFieldType = FieldType.Delimited;
			parser.SetDelimiters(",");
			parser.HasFieldsEnclosedInQuotes = true;
			return parser;
		}
	}
}
