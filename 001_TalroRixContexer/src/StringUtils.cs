/*
 * Helpers for Japanese text. StringConvert calls the Windows LCMapStringA function for case, kana
 * and width conversion. Other helpers turn runs of half-width katakana into full-width hiragana,
 * split off a trailing number, and build spreadsheet-style column letters. HalfKanaToWideKana
 * calls StringConvert twice per run, first for width and then for kana.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    /// <summary>
    /// 文字列の変換に使用するヘルパーのクラスです。
    /// </summary>
    ///
    public class StringUtils
    {
        /// <summary>
        /// HiraganaStart を取得します。
        /// </summary>
        ///
        public const char HiraganaStart = 'ぁ';

        /// <summary>
        /// HiraganaEnd を取得します。
        /// </summary>
        ///
        public const char HiraganaEnd = 'ゞ';

        /// <summary>
        /// KatakanaStartWide を取得します。
        /// </summary>
        ///
        public const char KatakanaStartWide = 'ァ';

        /// <summary>
        /// KatakanaEndWide を取得します。
        /// </summary>
        ///
        public const char KatakanaEndWide = 'ヾ';

        /// <summary>
        /// KatakanaStartHalf を取得します。
        /// </summary>
        ///
        public const char KatakanaStartHalf = 'ｦ';

        /// <summary>
        /// KatakanaEndHalf を取得します。
        /// </summary>
        ///
        public const char KatakanaEndHalf = 'ﾟ';

        /// <summary>
        /// LCMapStringA のリソースです。
        /// </summary>
        ///
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int LCMapStringA(int locale, int mapFlags, string source, int sourceLength, StringBuilder destination, int destinationLength);

        /// <summary>
        /// 文字列の変換方法を表します。
        /// </summary>
        ///
        ///
        public enum StrConvType
        {
            /// <summary>
            /// 大文字に変換します。
            /// </summary>
            ///
            ///
            大文字 = 256,

            /// <summary>
            /// 小文字に変換します。
            /// </summary>
            ///
            ///
            小文字 = 512,

            /// <summary>
            /// ひらがなをカタカナに変換します。
            /// </summary>
            ///
            ///
            カタカナ = 2097152,

            /// <summary>
            /// カタカナをひらがなに変換します。
            /// </summary>
            ///
            ///
            ひらがな = 1048576,

            /// <summary>
            /// 全角文字を半角文字に変換します。
            /// </summary>
            ///
            ///
            半角 = 4194304,

            /// <summary>
            /// 半角文字を全角文字に変換します。
            /// </summary>
            ///
            ///
            全角 = 8388608,
        }

        /// <summary>
        /// 文字列を変換させます。
        /// </summary>
        ///
        public static string StringConvert(string value, StrConvType convmode)
        {
            // バッファ確保時の文字長倍率
            int lcid = 1041; // 日本語
            // The buffer is twice the input length plus the terminator, because the conversion can lengthen the text.
            StringBuilder sb = new StringBuilder(new string('\0', value.Length * 2 + 1));

            // A source length of -1 makes the call read the input up to its terminator. Because
            // the function is declared with CharSet.Ansi, the text passes through the system ANSI
            // code page on the way in and on the way back out of the buffer.
            LCMapStringA(lcid, (int)convmode, value, -1, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// 半角カタカナを全角ひらがなに変換する
        /// </summary>
        ///
        public static string HalfKanaToWideKana(string value)
        {
            int len = value.Length; // 文字数
            char[] cs = value.ToCharArray(); // 文字配列
            StringBuilder sb = new StringBuilder(len); // 出力用文字列
            int i = 0;
            while (i < len)
            {
                char c = cs[i];
                // Half-width katakana is recognized by the range from KatakanaStartHalf to
                // KatakanaEndHalf, and any other character is copied unchanged.
                if (KatakanaStartHalf <= c && c <= KatakanaEndHalf)
                {
                    // カタカナ時
                    StringBuilder fragment = new StringBuilder();
                    // The whole run of consecutive half-width katakana is gathered so it can be
                    // converted in one call. The check against len stops the loop at the end of
                    // the string without reading past it.
                    while (KatakanaStartHalf <= c && c <= KatakanaEndHalf)
                    {
                        fragment.Append(c);
                        i++;
                        if (i == len)
                        {
                            break;
                        }

                        c = cs[i];
                    }

                    // Width is converted first and kana second: the run becomes full-width
                    // katakana, which the second call turns into hiragana.
                    string wideKana = StringConvert(fragment.ToString(), StrConvType.全角);
                    sb.Append(StringConvert(wideKana, StrConvType.ひらがな));
                }
                else
                {
                    // そのままコピー
                    sb.Append(c);
                    i++;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 文字列オブジェクトの文字を分析して後置数値と前置文字を分離します。
        /// </summary>
        ///
        internal static string SplitTrailingNumber(string text, out int number)
        {
            text = text.Trim();
            // The scan walks back from the end to the first character that is not a number. For
            // example, "Item12" stops at 'm', parses "12", and returns "Item" with 12.
            for (int length = text.Length; 0 < length; length--)
            {
                if (!Char.IsNumber(text, length - 1))
                {
                    int.TryParse(text.Substring(length), out number);
                    // No trailing digits, a failed parse or a trailing 0 all give 1, so "Item" and
                    // "Item0" both return "Item" with 1.
                    if (number == 0)
                    {
                        number = 1;
                    }

                    return text.Substring(0, length);
                }
            }

            // A string made only of number characters, or an empty one, returns null with 1.
            number = 1;
            return null;
        }

        /// <summary>
        /// Excelの列IDを生成します。
        /// </summary>
        ///
        internal static string ToColumnName(int columnNumber)
        {
            string sID = "";
            // Column numbers work as bijective base 26, so 1 is subtracted before each letter. For
            // example, 28 gives 27 % 26 = 1 for 'B', then 27 / 26 = 1 gives 'A', making "AB". A
            // number of 0 or below gives an empty string.
            for (int Index = columnNumber; 0 < Index; Index = (Index - 1) / 26)
            {
                int Code = (Index - 1) % 26;
                sID = ((char)('A' + Code)).ToString() + sID;
            }

            return sID;
        }
    }
}
