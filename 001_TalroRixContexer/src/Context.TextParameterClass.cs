/*
 * Holds a context's text export settings: the record delimiter kind, which defaults to CR LF, and
 * the line-ending string derived from it.
 */
namespace TalroRix.Contexer
{
	public partial class Context
	{
		/// <summary>
		/// テキストファイルの書出し設定
		/// </summary>
		private TextParameterClass textParam = new TextParameterClass();

		/// <summary>
		/// テキストファイルの書出し設定
		/// </summary>
		internal TextParameterClass TextParam
		{
			get { return textParam; }
		}

		/// <summary>
		/// テキストファイルの書出し設定です。
		/// </summary>
		internal class TextParameterClass
		{
			/// <summary>
			/// レコードの区切り文字の種類
			/// </summary>
			internal RecordDelimiterType RDelType { get; set; } = RecordDelimiterType.CrLf;

			/// <summary>
			/// レコードの区切り文字
			/// </summary>
			internal string NewLine
			{
				get
				{
					switch (RDelType)
					{
						case RecordDelimiterType.Lf:
							return "\n";
						case RecordDelimiterType.Cr:
							return "\r";
						// CrLf and any value not listed above both give CR LF.
						default:
							return "\r\n";
					}
				}
			}
		}
	}
}
