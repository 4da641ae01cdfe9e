/*
 * Converts loosely typed values between the application's logical data types, database column
 * types and .NET primitives, and compares and matches them. Each TryCast method walks a chain of
 * runtime type checks and string parsers. Its throwing Cast twin turns a false result into an
 * exception whose text comes from DescribeValue. TryCastObject dispatches on a DataTypes member to
 * those casts, and Compare, CompareLists and EvaluateCondition convert one operand through it
 * before comparing. Relative date text such as today, now and day(n) reads the clock through
 * CurrentTime, which a caller may pin. Name tables map type names in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// RDBクラスにおけるデータ型情報を格納します。
	/// </summary>
	public static class Model
	{
		#region 環境設定
		/// <summary>
		/// Pinned clock value; the getter reads it only while isTimeOverridden is true and
		/// otherwise ignores it.
		/// </summary>
		private static DateTime _currentTime = DateTime.MinValue;
		/// <summary>
		/// Set and cleared by the CurrentTime setter; internal, so code elsewhere in the assembly
		/// can read whether the clock is pinned.
		/// </summary>
		internal static bool isTimeOverridden = false;
		/// <summary>
		/// 評価で使用する現在時刻を設定します。
		/// </summary>
		public static DateTime CurrentTime
		{
			set
			{
				// DateTime.MinValue is the reset signal: assigning it unpins the clock, so the
				// clock cannot be pinned to MinValue itself.
				if (value == DateTime.MinValue)
				{
					isTimeOverridden = false;
					_currentTime = DateTime.MinValue;
				}
				else
				{
					isTimeOverridden = true;
					_currentTime = value;
				}
			}
			get
			{
				// When unpinned, each read takes a fresh Now, so two reads during one evaluation
				// can land in different seconds.
				if (isTimeOverridden)
					return _currentTime;
				else
					return Now;
			}
		}
		/// <summary>
		/// 現在の時刻を代理します。
		/// </summary>
		public static DateTime Now
		{
			get
			{
				// Local wall-clock time, not UTC.
				DateTime now = DateTime.Now;
				// ミリ秒以下を切り落とす
				long margin;
                // Only the remainder is used: margin is the number of ticks past the last whole
                // second. For example, 12:00:05.750 leaves 7,500,000 ticks, and subtracting them
                // gives 12:00:05.000.
                Math.DivRem(now.Ticks, TimeSpan.TicksPerSecond, out margin);

                now = now.AddTicks(-margin);
				return now;
			}
		}
		/// <summary>
		/// 今日の日付をDateTime型で取得します。
		/// </summary>
		public static DateTime Today
		{
			get
			{
				// Derived from Now, not CurrentTime, so pinning the clock does not change Today.
				// week(n), month(n) and the time-of-day parsing in both TimeSpan casts depend on
				// this value.
				return Now.Date;
			}
		}

		/// <summary>
		/// 祝日かどうかを計算します。
		/// </summary>
		public static bool IsHoliday(DateTime dateTime, bool workday)
		{
			// && binds tighter than ||, so this reads as Sunday, or Saturday when workday is true,
			// or January 1. A Saturday therefore counts as a holiday with workday true and does
			// not count with workday false.
			return (dateTime.DayOfWeek == DayOfWeek.Sunday
				|| workday && dateTime.DayOfWeek == DayOfWeek.Saturday
				|| dateTime.Month == 1 && dateTime.Day == 1);
		}
        #endregion

        #region データ型の操作
        // 計算や比較の結果として現れる型ではない Binary は除外しています
        internal static DataTypes GetDataTypeByName(string name)
		{
			// Built on the first call and reused afterwards. The dictionary uses the default
			// case-sensitive ordinal comparer, so "int" gives Integer while "Int" misses and falls
			// back to String.
			if (dataTypesByName == null)
			{
				dataTypesByName = new Dictionary<string, DataTypes>();
				dataTypesByName["string"] = DataTypes.String;
				dataTypesByName["int"] = DataTypes.Integer;
				dataTypesByName["integer"] = DataTypes.Integer;
				// Several spellings collapse into one type: long maps to Integer, and float,
				// double and decimal all map to Decimal. This lookup therefore never yields
				// Double, Literal or Binary.
				dataTypesByName["long"] = DataTypes.Integer;
				dataTypesByName["float"] = DataTypes.Decimal;
				dataTypesByName["double"] = DataTypes.Decimal;
				dataTypesByName["decimal"] = DataTypes.Decimal;
				dataTypesByName["datetime"] = DataTypes.DateTime;
				dataTypesByName["timespan"] = DataTypes.TimeSpan;
				dataTypesByName["bool"] = DataTypes.Boolean;
				dataTypesByName["boolean"] = DataTypes.Boolean;
				dataTypesByName["filelink"] = DataTypes.FileLink;
				dataTypesByName["list"] = DataTypes.List;
				// These Japanese names are the same strings GetDataTypeDisplayName returns, so
				// reading a display name back here gives its original type.
				dataTypesByName["文字列"] = DataTypes.String;
				dataTypesByName["番号"] = DataTypes.Integer;
				dataTypesByName["整数"] = DataTypes.Integer;
				dataTypesByName["数値"] = DataTypes.Decimal;
				dataTypesByName["十進数"] = DataTypes.Decimal;
				dataTypesByName["日付時刻"] = DataTypes.DateTime;
				dataTypesByName["時間幅"] = DataTypes.TimeSpan;
				dataTypesByName["真偽値"] = DataTypes.Boolean;
				dataTypesByName["ファイル参照"] = DataTypes.FileLink;
				dataTypesByName["リスト"] = DataTypes.List;
			}
			DataTypes type;
			// A null or unregistered name is not an error; it falls through to String.
			if (name != null && dataTypesByName.TryGetValue(name, out type))
				return type;

            return DataTypes.String;
        }

	    /// <summary>
	    /// Lazily filled cache for GetDataTypeByName; it stays null until the first lookup.
	    /// </summary>
	    private static Dictionary<string, DataTypes> dataTypesByName = null;

		/// <summary>
		/// リテラルを取得する
		/// </summary>
		internal static string GetDataTypeKeyword(DataTypes dataType)
		{
			// Returns the English keyword for each type. Double gives "double", which
			// GetDataTypeByName reads back as Decimal. Literal, Binary or any undeclared value
			// give an empty string.
			switch (dataType)
			{
				case DataTypes.String:
					return "string";
				case DataTypes.Integer:
					return "int";
				case DataTypes.Double:
					return "double";
				case DataTypes.Decimal:
					return "decimal";
				case DataTypes.DateTime:
					return "datetime";
				case DataTypes.TimeSpan:
					return "timespan";
				case DataTypes.Boolean:
					return "bool";
				case DataTypes.FileLink:
					return "filelink";
				case DataTypes.List:
					return "list";
				default:
					return "";
			}
		}

        /// <summary>
		/// 日本語表記を取得する
		/// </summary>
		internal static string GetDataTypeDisplayName(DataTypes dataType)
        {
            // Double, Literal and Binary have no display name and give an empty string, so
            // conversion messages for those types carry no type word.
            switch (dataType)
            {
                case DataTypes.String:
                    return "文字列";
                case DataTypes.Integer:
                    return "番号";
                case DataTypes.Decimal:
                    return "数値";
                case DataTypes.DateTime:
                    return "日付時刻";
                case DataTypes.TimeSpan:
                    return "時間幅";
                case DataTypes.Boolean:
                    return "真偽値";
                case DataTypes.FileLink:
                    return "ファイル参照";
                case DataTypes.List:
                    return "リスト";
                default:
                    return "";
            }
        }
        internal static string SizeToString(Size evaluated)
        {
            // Writes "width,height" with no spaces, e.g. a 640 by 480 size becomes "640,480", the
            // shape ParseSize reads.
            return evaluated.Width + "," + evaluated.Height;
        }
        internal static Size ParseSize(string name)
        {
            // Fewer than two comma-separated parts gives Size.Empty. Parts after the second are
            // ignored, so "3,4,5" gives 3 by 4.
            string[] values = name.Split(new char[] { ',' });
            if (1 < values.Length)
            {
                int width;
                // The TryParse results are not checked, so a part that fails to parse leaves 0:
                // "abc,5" gives a size of 0 by 5.
                int.TryParse(values[0], out width);
                int height;
                int.TryParse(values[1], out height);
                return new Size(width, height);
            }
            return Size.Empty;
        }

        /// <summary>
        /// Logical value types shared by the cast, compare and name-table methods.
        /// TryGetDataTypeOfType produces Literal for the Context, Context.Property and Entity
        /// types, and TryCastObject handles Binary through TryCastBinary.
        /// </summary>
        public enum DataTypes
        {
			/// <summary>
			/// 文字列
			/// </summary>
			String,
			/// <summary>
			/// 整数
			/// </summary>
			Integer,
			/// <summary>
			/// 浮動小数点数
			/// </summary>
			Double,
			/// <summary>
			/// 十進数
			/// </summary>
			Decimal,
			/// <summary>
			/// 日付時刻
			/// </summary>
			DateTime,
			/// <summary>
			/// 経過時間間隔
			/// </summary>
			TimeSpan,
			/// <summary>
			/// 真偽値
			/// </summary>
			Boolean,
			/// <summary>
			/// FileLink
			/// </summary>
			FileLink,
			/// <summary>
			/// 値リスト
			/// </summary>
			List,
            /// <summary>
            /// 参照
            /// </summary>
            Literal,
			/// <summary>
			/// バイナリ
			/// </summary>
			Binary,
        }
		/// <summary>
		/// データベース上の型
		/// </summary>
		public enum RdbDataTypes
		{
			/// <summary>
			/// 該当無し
			/// </summary>
			None,
			/// <summary>
			/// 未設定（None と同じ値。既定値として遅延解析の判定に使います）
			/// </summary>
			__UNDEFIND__ = None,
			/// <summary>
			/// 不明
			/// </summary>
			Unknown,
			/// <summary>
			/// 識別子
			/// </summary>
			Identifier,
			/// <summary>
			/// BigInt
			/// </summary>
			BigInt,
			/// <summary>
			/// Int
			/// </summary>
			Int,
			/// <summary>
			/// SmallInt
			/// </summary>
			SmallInt,
			/// <summary>
			/// TinyInt
			/// </summary>
			TinyInt,
			/// <summary>
			/// Bit
			/// </summary>
			Bit,
			/// <summary>
			/// Decimal
			/// </summary>
			Decimal,
			/// <summary>
			/// Numeric
			/// </summary>
			Numeric,
			/// <summary>
			/// Money
			/// </summary>
			Money,
			/// <summary>
			/// SmallMoney
			/// </summary>
			SmallMoney,
			/// <summary>
			/// Float
			/// </summary>
			Float,
			/// <summary>
			/// Real
			/// </summary>
			Real,
			/// <summary>
			/// DateTime
			/// </summary>
			DateTime,
			/// <summary>
			/// SmallDateTime
			/// </summary>
			SmallDateTime,
			/// <summary>
			/// Char
			/// </summary>
			Char,
			/// <summary>
			/// VarChar
			/// </summary>
			VarChar,
			/// <summary>
			/// Time
			/// </summary>
			Time,
			/// <summary>
			/// Text
			/// </summary>
			Text,
			/// <summary>
			/// NChar
			/// </summary>
			NChar,
			/// <summary>
			/// NVarChar
			/// </summary>
			NVarChar,
			/// <summary>
			/// NText
			/// </summary>
			NText,
			/// <summary>
			/// Date
			/// </summary>
			Date,
			/// <summary>
			/// システム項目（データソースが管理し、書き出さない列）
			/// </summary>
			System,
        }
        /// <summary>
        /// Display names in the same order as the DataTypes members that have one, which is
        /// DataTypes order with Double, Literal and Binary left out.
        /// </summary>
        internal static readonly string[] japaneseTypeNames = new string[]
            {
                "文字列",
                "番号",
                "数値",
                "日付時刻",
                "時間幅",
                "真偽値",
				"ファイル参照",
                "リスト",
            };
		/// <summary>
		/// Holds spellings that GetRdbDataTypeName never returns and ParseRdbDataType does not
		/// know, such as "number", which parses as Text. Its order also differs from RdbDataTypes
		/// ("date" sits next to "datetime"), so an enum value cannot index it.
		/// </summary>
		internal static readonly string[] sqlTypeNames = new string[]
		    {
				"unknown", 
				"identity", 
				"bigint", 
				"int", 
				"inteter", 
				"smallint", 
				"tinyint", 
				"bit", 
				"decimal", 
				"number", 
				"numeric", 
				"money", 
				"smallmoney", 
				"float", 
				"real", 
				"double", 
				"datetime", 
				"date", 
				"smalldatetime", 
				"char", 
				"varchar", 
				"time", 
				"text", 
				"nchar", 
				"nvarchar", 
				"ntext", 
			};
		/// <summary>
		/// Case-insensitive table from name to column type. The static constructor fills it once,
		/// before any member of Model runs.
		/// </summary>
		private static Dictionary<string, RdbDataTypes> _dataTypes = null;

		internal static RdbDataTypes ParseRdbDataType(string typename)
		{
			// A null or empty name defaults to Text, the same result as an unknown name.
			if (string.IsNullOrEmpty(typename))
				return RdbDataTypes.Text;

			RdbDataTypes type;
			// Lookup ignores case under the current culture, so "NVARCHAR" gives NVarChar. A
			// length suffix is not stripped, so "varchar(50)" is not a key and falls back to Text.
			// Aliases fold together, e.g. "integer" becomes Int and "double" becomes Real.
			if (_dataTypes.TryGetValue(typename, out type))
				return type;
			else
				return RdbDataTypes.Text;
		}
		internal static string GetRdbDataTypeName(RdbDataTypes type)
		{
			// Every name returned here is a key of _dataTypes that maps back to the same member,
			// so name and enum round-trip. None, System and undeclared values give an empty
			// string.
			switch (type)
			{
				case RdbDataTypes.Unknown:
					return "unknown";
				case RdbDataTypes.Identifier:
					return "identity";
				case RdbDataTypes.BigInt:
					return "bigint";
				case RdbDataTypes.Int:
					return "int";
				case RdbDataTypes.SmallInt:
					return "smallint";
				case RdbDataTypes.TinyInt:
					return "tinyint";
				case RdbDataTypes.Bit:
					return "bit";
				case RdbDataTypes.Decimal:
					return "decimal";
				case RdbDataTypes.Numeric:
					return "numeric";
				case RdbDataTypes.Money:
					return "money";
				case RdbDataTypes.SmallMoney:
					return "smallmoney";
				case RdbDataTypes.Float:
					return "float";
				case RdbDataTypes.Real:
					return "real";
				case RdbDataTypes.DateTime:
					return "datetime";
				case RdbDataTypes.SmallDateTime:
					return "smalldatetime";
				case RdbDataTypes.Char:
					return "char";
				case RdbDataTypes.VarChar:
					return "varchar";
				case RdbDataTypes.Time:
					return "time";
				case RdbDataTypes.Text:
					return "text";
				case RdbDataTypes.NChar:
					return "nchar";
				case RdbDataTypes.NVarChar:
					return "nvarchar";
				case RdbDataTypes.NText:
					return "ntext";
				case RdbDataTypes.Date:
					return "date";
				default:
					return "";
			}
		}
		/// <summary>
		/// Runs before the first use of any static member, so _dataTypes is filled before
		/// ParseRdbDataType can read it. The field initializer's null assignment runs first and is
		/// then replaced here.
		/// </summary>
		static Model()
		{
			// CurrentCultureIgnoreCase makes lookups case-insensitive, so the keys registered
			// below only need lower case.
			_dataTypes = new Dictionary<string, RdbDataTypes>(StringComparer.CurrentCultureIgnoreCase);
			_dataTypes["unknown"] = RdbDataTypes.Unknown;
			_dataTypes["identity"] = RdbDataTypes.Identifier;
			_dataTypes["bigint"] = RdbDataTypes.BigInt;
			_dataTypes["integer"] = RdbDataTypes.Int;
			_dataTypes["int"] = RdbDataTypes.Int;
			// The two-word form is registered whole, so a column declared as "int identity" is
			// read as Identifier rather than Int.
			_dataTypes["int identity"] = RdbDataTypes.Identifier;
			_dataTypes["smallint"] = RdbDataTypes.SmallInt;
			_dataTypes["tinyint"] = RdbDataTypes.TinyInt;
			_dataTypes["bit"] = RdbDataTypes.Bit;
			_dataTypes["decimal"] = RdbDataTypes.Decimal;
			_dataTypes["numeric"] = RdbDataTypes.Numeric;
			_dataTypes["money"] = RdbDataTypes.Money;
			_dataTypes["smallmoney"] = RdbDataTypes.SmallMoney;
			_dataTypes["float"] = RdbDataTypes.Float;
			// double is an alias for Real, matching ToRdbDataType(Type), which also turns a CLR
			// double into Real.
			_dataTypes["double"] = RdbDataTypes.Real;
			_dataTypes["real"] = RdbDataTypes.Real;
			_dataTypes["datetime"] = RdbDataTypes.DateTime;
			_dataTypes["smalldatetime"] = RdbDataTypes.SmallDateTime;
			_dataTypes["char"] = RdbDataTypes.Char;
			_dataTypes["varchar"] = RdbDataTypes.VarChar;
			_dataTypes["time"] = RdbDataTypes.Time;
			_dataTypes["text"] = RdbDataTypes.Text;
			_dataTypes["nchar"] = RdbDataTypes.NChar;
			_dataTypes["nvarchar"] = RdbDataTypes.NVarChar;
			_dataTypes["ntext"] = RdbDataTypes.NText;
			_dataTypes["date"] = RdbDataTypes.Date;
		}

		/// <summary>
		/// Win32 string mapping imported from kernel32, so ConvertStringCase works only on Windows.
		/// The call returns the number of characters written, or 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int LCMapString(
			int Locale,
			[MarshalAs(UnmanagedType.U4)] uint dwMapFlags,
			string lpSrcStr,
			int cchSrc,
			[MarshalAs(UnmanagedType.LPArray), Out()] char[] lpDestStr,
			int cchDest);

		/// <summary>
		/// Each member is an LCMapString flag bit passed unchanged as dwMapFlags. Bits can be
		/// combined with |, e.g. 全角 | カタカナ gives 0x00A00000.
		/// </summary>
		internal enum StrConvType : int
		{
			/// <summary>
			/// Converts characters to its uppercase equivalent.
			/// </summary>
			大文字 = 0x0100,

			/// <summary>
			/// Converts characters to its lowercase equivalent.
			/// </summary>
			小文字 = 0x0200,

			/// <summary>
			/// Converts characters to its narrow width equivalent. When this value is used, it cannot be combined with NORM_FULLWIDTH. This value applies only to the locales for Japanese, Chinese, and Korean.
			/// </summary>
			半角 = 0x00400000,

			/// <summary>
			/// Converts characters to its wide width equivalent. When this value is used, it cannot be combined with NORM_HALFWIDTH. This value applies only to the locales for Japanese, Chinese, and Korean.
			/// </summary>
			全角 = 0x00800000,

			/// <summary>
			/// Convert hiragana characters to katakana characters. When this value is used, it cannot be combined with NORM_KATAKANA_TO_HIRAGANA. This value applies only to the Japanese locale.
			/// </summary>
			カタカナ = 0x00200000,

			/// <summary>
			/// Convert katakana characters to hiragana characters. When this value is used, it cannot be combined with NORM_HIRAGANA_TO_KATAKANA. This value applies only to the Japanese locale.
			/// </summary>
			ひらがな = 0x00100000,
		}
		/// <summary>
		/// The output buffer is twice the input length so that a conversion splitting one character
		/// into two still fits, as in full-width to half-width kana with a voiced mark. If the API
		/// fails it returns 0 and the result is an empty string.
		/// </summary>
		internal static string ConvertStringCase(string s, StrConvType type)
		{
			// Japanese locale.
			const int LocaleID = 1041;

			// Allocate a buffer.
			char[] Buffer = new char[s.Length * 2];
			// Call the API converting routine.
			int resLen = LCMapString(LocaleID, (uint)type, s, s.Length, Buffer, Buffer.Length);
			// Convert back to a string.
			return new string(Buffer, 0, resLen);
		}
		#endregion

		#region CastString
		// value を文字列型として解釈します。
		public static string CastString(object value)
		{
			string result;
			// Null and DBNull both become an empty string, so callers cannot tell them apart from
			// "" afterwards.
			if (value == null || value is DBNull)
				result = "";
			else if (value is string)
				result = (string)value;
			else if (value is TimeSpan)
			{
				TimeSpan ts = (TimeSpan)value;
				// Custom TimeSpan formats print magnitudes without a sign, so the minus is
				// prepended by hand.
				result = ts.Ticks < 0 ? "-" : "";
				// The day part appears only when the day count is above zero, and the fraction
				// only when the milliseconds are nonzero. For example, 1 day 2 h 3 min 4.5 s gives
				// "1.02:03:04.5" and 90 seconds gives "00:01:30". FFFFFFF drops trailing zeros of
				// the fraction.
				if (ts.Days > 0)
				{
					result += ts.ToString(@"d\.");
				}
				result += ts.ToString(@"hh\:mm\:ss");
				if (ts.Milliseconds > 0)
				{
					result += ts.ToString(@"\.FFFFFFF");
				}
			}
			else if (value is DateTime)
			{
				// Uses a fixed year-first pattern; the / in a custom DateTime format stands for
				// the current culture's date separator.
				TryCastString(value, "yyyy/MM/dd HH:mm:ss", out result);
			}
			else if (value is IList)
			{
				// Items are converted one by one with no format and joined by a bare comma, e.g.
				// {1, null, 2} gives "1,,2". A nested list inside is flattened the same way.
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				IList list = (IList)value;
				for (int i = 0, imax = list.Count; i < imax; i++)
				{
					string item;
					TryCastString(list[i], null, out item);
					if (builder.Length > 0)
						builder.Append(",");
					builder.Append(item);
				}
				result = builder.ToString();
			}
			else if (value is CloudDbConnector.FileReference)
			{
				// A file reference is shown by its local path.
				result = ((CloudDbConnector.FileReference)value).LocalPath;
			}
			else
			{
				// Everything else, numbers included, goes through ToString(), which formats with
				// the current culture.
				result = value.ToString();
			}
			return result;
		}

		// value を文字列型として解釈しますが、基本のリプレジェンを格式設定に基づいて調整します。
		public static string CastString(object value, string format)
		{
			// Without a format this is plain CastString. With one, a FormatException inside
			// TryCastString becomes an exception naming the value.
			if (string.IsNullOrEmpty(format))
				return CastString(value);

			string result;
			if (!TryCastString(value, format, out result))
				throw new Exception(DescribeValue(value) + "を指定された書式に変換できません。");
			return result;
		}
		// value を文字列型として解釈しますが、基本のリプレジェンを格式設定に基づいて調整します。
		public static bool TryCastString(object value, string format, out string result)
		{
			// A call without a format defers to CastString, so that path always reports success.
			if (string.IsNullOrEmpty(format))
			{
				result = CastString(value);
				return true;
			}
			// Only FormatException is caught, e.g. the numeric format "X" applied to a double. Any
			// other exception reaches the caller.
			try
			{
				if (value == null || value is DBNull)
					result = "";
				else if (value is string)
					result = (string)value;
				else if (value is short)
				{
					// Each integral and floating type is unboxed to its exact type first, because
					// ToString(format) is defined per type, not on object. byte and sbyte are not
					// listed, so they end in the final branch, where the format is ignored.
					short v = (short)value;
					result = v.ToString(format);
				}
				else if (value is int)
				{
					int v = (int)value;
					result = v.ToString(format);
				}
				else if (value is long)
				{
					long v = (long)value;
					result = v.ToString(format);
				}
				else if (value is ushort)
				{
					ushort v = (ushort)value;
					result = v.ToString(format);
				}
				else if (value is uint)
				{
					uint v = (uint)value;
					result = v.ToString(format);
				}
				else if (value is ulong)
				{
					ulong v = (ulong)value;
					result = v.ToString(format);
				}
				else if (value is float)
				{
					float v = (float)value;
					result = v.ToString(format);
				}
				else if (value is double)
				{
					double v = (double)value;
					result = v.ToString(format);
				}
				else if (value is decimal)
				{
					decimal v = (decimal)value;
					result = v.ToString(format);
				}
				else if (value is bool)
				{
					// bool has no format overload, so the format is ignored and the text is True
					// or False.
					bool v = (bool)value;
					result = v.ToString();
				}
				else if (value is DateTime)
				{
					result = ((DateTime)value).ToString(format);
				}
				else if (value is TimeSpan)
				{
					TimeSpan v = (TimeSpan)value;
					// Custom TimeSpan formats need literal . and : escaped, so "hh:mm:ss" is
					// rewritten to "hh\:mm\:ss" before formatting.
					format = format.Replace(".", "\\.");
					format = format.Replace(":", "\\:");
					result = v.ToString(format);
				}
				else
				{
					// Lists, file references and other types ignore the format and report success.
					result = CastString(value);
					return true;
				}
			}
			catch (FormatException)
			{
				// Returning a null result with false is what makes CastString(value, format)
				// throw.
				result = null;
				return false;
			}
			return true;
		}
		// value を文字列型として解釈しますが、基本のリプレジェンを格式設定に基づいて調整します。
		public static string CastStringForInput(object value, Context.Property property)
		{
			// Builds text for an input field that must parse back into a value. The format is used
			// only when its output passes a reparse check; otherwise the unformatted CastString is
			// the fallback.
			string format = property == null ? null : property.Format;

			// DateTime型の入力フォーマット指定がある場合は尊重するようにします
			if (!string.IsNullOrEmpty(format))
			{
				DataTypes t = property.DataType;

                // Date and time-span properties are formatted with the property format and checked
                // by reparsing the text as a DateTime with that format.
                if (t == DataTypes.DateTime
                    || t == DataTypes.TimeSpan)
                {
                    // 表示書式で表示したデータを正確に reparse できる設定にしてください
                    string text = CastString(value, format);
                    // CastString(value, format) throws when formatting fails, so a format unusable
                    // for this value raises an exception rather than falling back. Text equal to
                    // the format string itself is replaced by the unformatted form.
                    if (text == format)
                        // 表示書式を描き替えてる場合は変換できない
                        text = CastString(value);
                    // Any DateTime the text reparses to counts; the result is not compared with
                    // the original value.
                    if (TryCastDateTime(text, format, out _))
                        return text;
                }
                else if (IsSimpleType(t)
                    && TryCastObject(t, value, out object raw))
                {
                    // raw holds the value already converted to the property type, so the format
                    // applies to a number or bool rather than to text. For example, "1234.5" on a
                    // Decimal property with "#,0.00" becomes 1234.5m, then "1,234.50", which
                    // reparses under a comma-grouping culture and is returned.
                    string text = CastString(raw, format);
                    // The formatted text must convert back to the property type, or the
                    // unformatted form is used instead. For a Boolean, TryCastString ignores the
                    // format and the text is True or False.
                    if (TryCastObject(t, text, out _))
                        return text;
                }
            }
            else if (value is byte[])
            {
                // Raw bytes with no format get a base64: prefix on their Base64 text. When a
                // format is set, this branch is skipped and the value goes to CastString.
                return "base64:" + Convert.ToBase64String((byte[])value);
            }
            // Reached after a failed reparse, for a type with no formatted path, or when there is
            // no format.
            return CastString(value);
		}
		// value を文字列型として解釈しますが、基本のリプレジェンを格式設定に基づいて調整します。
		public static string CastStringForDisplay(object value, Context.Property property)
		{
			string text;
			// property must be non-null. A format takes precedence over an enumeration, and when
			// TryCastString fails, text stays null and null is returned.
			if (!string.IsNullOrEmpty(property.Format))
				TryCastString(value, property.Format, out text);
			else if (property.Enumeration != null)
				text = property.Enumeration.GetDisplayText(value);
			else
				text = CastString(value);
			return text;
		}
		public static T CastEnum<T>(object value)
		{
			// Goes through CastString, so null, DBNull and "" all give default(T).
			string text = CastString(value);
			if (IsNullOrEmpty(text))
                return default(T);

			// Enum.Parse is case-sensitive here and also accepts numeric text, e.g. "2" gives the
			// member whose value is 2. An unknown name throws.
			return (T)Enum.Parse(typeof(T), text);
        }
        #endregion

        #region CastBool
        /// <summary>
        /// value を真偽値型として解釈します。
        /// </summary>
        public static bool CastBoolean(object value)
        {
            bool result;
            // Throws a plain Exception whose message names the value's own type and its text.
            if (!TryCastBoolean(value, out result))
                throw new Exception(DescribeValue(value) + "を真偽値型に変換できません。");
            return result;
        }
        /// <summary>
        /// value を真偽値型として解釈します。
        /// </summary>
        public static bool TryCastBoolean(object value, out bool result)
        {
            // Null and DBNull convert successfully to false. Numbers are true when nonzero, so 0.5
            // is true, and a TimeSpan is true when it is not zero.
            if (value == null || value is DBNull)
                result = false;
            else if (value is bool)
                result = (bool)value;
            else if (value is short)
                result = (short)value != 0;
            else if (value is int)
                result = (int)value != 0;
            else if (value is long)
                result = (long)value != 0;
            else if (value is ushort)
                result = (ushort)value != 0;
            else if (value is uint)
                result = (uint)value != 0;
            else if (value is ulong)
                result = (ulong)value != 0L;
            else if (value is float)
                result = (float)value != 0;
            else if (value is double)
                result = (double)value != 0;
            else if (value is decimal)
                result = (decimal)value != 0;
            else if (value is TimeSpan)
                result = (TimeSpan)value != TimeSpan.Zero;
            else if (value is string)
            {
                // Text is trimmed, then matched against TRUE, FALSE, YES and NO ignoring case, the
                // numeric forms 1, -1 and 0, and the marks ○ and ×. So "yes" is true and "-1" is
                // true, while "2" reaches bool.TryParse and fails.
                string trimed = ((string)value).Trim();
                if (trimed.Length == 0)
                    result = false;
                else if (trimed.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                    result = true;
                else if (trimed.Equals("FALSE", StringComparison.CurrentCultureIgnoreCase))
                    result = false;
                else if (trimed.Equals("YES", StringComparison.CurrentCultureIgnoreCase))
                    result = true;
                else if (trimed.Equals("NO", StringComparison.CurrentCultureIgnoreCase))
                    result = false;
                else if (trimed == "1")
                    result = true;
                else if (trimed == "-1")
                    result = true;
                else if (trimed == "0")
                    result = false;
                else if (trimed == "○")
                    result = true;
                else if (trimed == "×")
                    result = false;
                else
                    return bool.TryParse(trimed, out result);
            }
            else
            {
                // DateTime values, lists and any other type are reported as not convertible.
                result = false;
                return false;
            }
            return true;
        }
        #endregion

        #region CastTimeSpan
        public static TimeSpan CastTimeSpan(object value)
        {
            TimeSpan result;
            // Wraps TryCastTimeSpan and throws with the value described when it fails.
            if (!TryCastTimeSpan(value, out result))
                throw new Exception(DescribeValue(value) + "を時間幅型に変換できません。");
            return result;
        }
        public static bool TryCastTimeSpan(object value, out TimeSpan result)
        {
            // Null and DBNull succeed as TimeSpan.Zero. Every numeric type is read as seconds
            // through CastDouble, so 90 gives 00:01:30 and 1.5 gives one and a half seconds.
            if (value == null || value is DBNull)
                result = TimeSpan.Zero;
            else if (value is TimeSpan) 
                result = (TimeSpan)value;
            else if (value is short)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is int)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is long)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is ushort)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is uint)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is ulong)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is float)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is double)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is decimal)
                result = TimeSpan.FromSeconds(CastDouble(value));
            else if (value is string)
            {
                // Strings are trimmed first, and an empty one succeeds as zero.
                string text = ((string)value).Trim();
                if (text.Length == 0)
                    result = TimeSpan.Zero;
                else if (text.EndsWith("d", StringComparison.CurrentCultureIgnoreCase)
                    || text.EndsWith("日"))
                {
                    double t;
                    double.TryParse(text.Substring(0, text.Length - 1), out t);
                    result = TimeSpan.FromDays(t);
                }
                else if (text.EndsWith("h", StringComparison.CurrentCultureIgnoreCase))
                {
                    double t;
                    double.TryParse(text.Substring(0, text.Length - 1), out t);
                    result = TimeSpan.FromHours(t);
                }
                else if (text.EndsWith("時間"))
                {
                    double t;
                    // Two characters are cut here because 時間 is two characters long, so "2時間"
                    // leaves "2".
                    double.TryParse(text.Substring(0, text.Length - 2), out t);
                    result = TimeSpan.FromHours(t);
                }
                else if (text.EndsWith("m", StringComparison.CurrentCultureIgnoreCase)
                    || text.EndsWith("分"))
                {
                    double t;
                    double.TryParse(text.Substring(0, text.Length - 1), out t);
                    result = TimeSpan.FromMinutes(t);
                }
                else if (text.EndsWith("s", StringComparison.CurrentCultureIgnoreCase)
                    || text.EndsWith("秒"))
                {
                    double t;
                    double.TryParse(text.Substring(0, text.Length - 1), out t);
                    result = TimeSpan.FromSeconds(t);
                }
                else
                {
                    // Without a unit, a plain number is read as seconds ("90" gives 00:01:30)
                    // before TimeSpan.TryParse gets a turn. Text such as "1:30" therefore reaches
                    // TimeSpan.TryParse and gives 01:30:00.
                    double t;
                    if (double.TryParse(text, out t))
                        result = TimeSpan.FromSeconds(t);
                    else if (TimeSpan.TryParse(text, out result))
                    {
                    }
                    else if (TryParseTimeSpanExactDateTime(text, out var parsedByDateTime))
                    {
                        result = parsedByDateTime - Today;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                result = TimeSpan.Zero;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepts minutes:seconds.tenths or hours:minutes:seconds.tenths in the current culture,
        /// with exactly one fraction digit. For example, "05:30.2" gives 5 minutes 30.2 seconds
        /// past midnight of the current date.
        /// </summary>
        static bool TryParseTimeSpanExactDateTime(string value, out DateTime parsed)
        {
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			if (DateTime.TryParseExact(value, "mm:ss.f", culture, System.Globalization.DateTimeStyles.None, out parsed))
                return true;
            else if (DateTime.TryParseExact(value, "HH:mm:ss.f", culture, System.Globalization.DateTimeStyles.None, out parsed))
                return true;
            return false;
        }

        /// <summary>
        /// Same conversions as TryCastTimeSpan, except that bare numbers mean days and no unit
        /// suffix is read. For example, 1.5 or "1.5" gives 1.12:00:00.
        /// </summary>
        public static bool TryCastTimeSpanDays(object value, out TimeSpan result)
        {
            if (value == null || value is DBNull)
                result = TimeSpan.Zero;
            else if (value is TimeSpan)
                result = (TimeSpan)value;
            else if (value is short)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is int)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is long)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is ushort)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is uint)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is ulong)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is float)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is double)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is decimal)
                result = TimeSpan.FromDays(CastDouble(value));
            else if (value is string)
            {
                string text = ((string)value).Trim();
                if (text.Length == 0)
                    result = TimeSpan.Zero;
                else
                {
                    double t;
                    // A numeric string is tried before TimeSpan.TryParse, so "2" means two days,
                    // while "1:30" means 1 hour 30 minutes.
                    if (double.TryParse(text, out t))
                        result = TimeSpan.FromDays(t);
                    else if (TimeSpan.TryParse(text, out result))
                    {
                    }
                    else if (TryParseTimeSpanExactDateTime(text, out var parsedByDateTime))
                    {
                        result = parsedByDateTime - Today;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                result = TimeSpan.Zero;
                return false;
            }
            return true;
        }
        #endregion

        #region CastDateTime
        public static DateTime CastDateTime(object value)
        {
            DateTime result;
            // Wraps TryCastDateTime and throws with the value described when it fails.
            if (!TryCastDateTime(value, out result))
                throw new Exception(DescribeValue(value) + "を日付時刻型に変換できません。");
            return result;
        }
        /// <summary>
        /// Numbers become dates through TryCastNumberToDateTime. float and double round to the
        /// nearest integer through Convert.ToInt64, while decimal truncates, so 2.5 gives 2, 3.5
        /// gives 4 and 2.9m gives 2.
        /// </summary>
        public static bool TryCastDateTime(object value, out DateTime result)
        {
            // Unlike the other casts, null and DBNull fail here, leaving MinValue.
            if (IsNull(value))
            {
                result = DateTime.MinValue;
                return false;
            }
            else if (value is DateTime)
            {
                result = (DateTime)value;
                return true;
            }
            else if (value is short)
                return TryCastNumberToDateTime((short)value, out result);
            else if (value is int)
                return TryCastNumberToDateTime((int)value, out result);
            else if (value is long)
                return TryCastNumberToDateTime((long)value, out result);
            else if (value is ushort)
                return TryCastNumberToDateTime(Convert.ToInt64((ushort)value), out result);
            else if (value is uint)
                return TryCastNumberToDateTime(Convert.ToInt64((uint)value), out result);
            else if (value is ulong)
                return TryCastNumberToDateTime(Convert.ToInt64((ulong)value), out result);
            else if (value is float)
                return TryCastNumberToDateTime(Convert.ToInt64((float)value), out result);
            else if (value is double)
                return TryCastNumberToDateTime(Convert.ToInt64((double)value), out result);
            else if (value is decimal)
                return TryCastNumberToDateTime(decimal.ToInt64((decimal)value), out result);
            else if (value is string)
            {
                string text = ((string)value).Trim();
                // Empty text succeeds as MinValue, whereas null fails above.
                if (text.Length == 0)
                {
                    result = DateTime.MinValue;
                    return true;
                }
                // 特別な日付表記
                if (string.Compare(text, "today", true) == 0)
                {
                    // today and now, in any case, read CurrentTime and so follow a pinned clock.
                    result = CurrentTime.Date;
                    return true;
                }
                else if (string.Compare(text, "now", true) == 0)
                {
                    result = CurrentTime;
                    return true;
                }
                // 通常の変換
                if (DateTime.TryParse(text, out result))
                    return true;
                else if (int.TryParse(text, out int intValue))
                {
                    // An integer string that DateTime.TryParse rejects is treated as a number
                    // date. If "7" is rejected, it gives the date seven days after
                    // CurrentTime.Date.
                    return TryCastNumberToDateTime(intValue, out result);
                }
                // This all-zero timestamp text maps to MinValue instead of failing.
                if (text == "0000-00-00 00:00:00")
                {
                    result = DateTime.MinValue;
                    return true;
                }
                // 特別な日付表記
                int opening = text.IndexOf("(");
                int closing = text.LastIndexOf(")");
                // A kind(n) form needs a non-empty prefix before the parenthesis and an integer
                // inside, with kind being day, week or month in any case. Anything else falls
                // through to failure.
                if (0 < opening && opening < closing)
                {
                    string qtype = text.Substring(0, opening).Trim();
                    int qdays;
                    if (int.TryParse(text.Substring(opening + 1, closing - opening - 1), out qdays))
                    {
                        if (string.Compare(qtype, "day", true) == 0)
                        {
                            // day(n) counts from CurrentTime.Date, so day(-1) is the day before.
                            result = CurrentTime.Date.AddDays(qdays);
                            return true;
                        }
                        else if (string.Compare(qtype, "week", true) == 0)
                        {
                            int qdayofweek;
                            // Counts days since Monday, with Sunday as 6. On a Wednesday this
                            // gives 2, so the week starts two days back, and week(1) is the
                            // following Monday. Unlike day(n), this uses Today and ignores a
                            // pinned clock.
                            switch (Today.DayOfWeek)
                            {
                                case DayOfWeek.Monday: qdayofweek = 0; break;
                                case DayOfWeek.Tuesday: qdayofweek = 1; break;
                                case DayOfWeek.Wednesday: qdayofweek = 2; break;
                                case DayOfWeek.Thursday: qdayofweek = 3; break;
                                case DayOfWeek.Friday: qdayofweek = 4; break;
                                case DayOfWeek.Saturday: qdayofweek = 5; break;
                                default: qdayofweek = 6; break;
                            }
                            DateTime qlastmonday = Today.Add(TimeSpan.FromDays(qdayofweek * -1));
                            result = qlastmonday.AddDays(qdays * 7);
                            return true;
                        }
                        else if (string.Compare(qtype, "month", true) == 0)
                        {
                            // Takes the first day of the current month from Today, then moves by n
                            // months, so month(-1) is the first day of the previous month.
                            var b = new DateTime(Today.Year, Today.Month, 1);

							result = b.AddMonths(qdays);
                            return true;
                        }
                    }
                }
            }
            else
            {
                result = DateTime.MinValue;
			}
            // String paths that match nothing end here with result still MinValue, left by the
            // failed DateTime.TryParse.
            return false;
        }
		internal static bool TryCastNumberToDateTime(long value, out DateTime result)
		{
			// Values at or above this threshold are read as Windows file times: 100-nanosecond
			// ticks since 1601 UTC, which FromFileTime turns into local time. Smaller values are
			// narrowed to int for the other overload.
			if (30001231L <= value)
			{
				result = DateTime.FromFileTime(value);
				return true;
			}
			return TryCastNumberToDateTime((int)value, out result);
		}
		internal static bool TryCastNumberToDateTime(int value, out DateTime result)
		{
			// At or above 10101, the number packs year, month and day as value/10000,
			// (value/100)%100 and value%100. Below it, including zero and negatives, it is a day
			// offset from CurrentTime.Date, so 0 is today and -1 is yesterday.
			if (10101 <= value)
			{
				int year = value / 10000;
				// Two-digit years are widened: years below 70 gain 2000, years 70 to 99 gain 1900,
				// and larger years stay as written.
				if (year < 70)
					year += 2000;
				else if (year < 100)
					year += 1900;
				int month = (value / 100) % 100;
				int day = value % 100;
                // Building text and parsing it with the current culture makes an impossible month
                // or day, such as month 13, fail instead of throwing.
                return DateTime.TryParse(year + "/" + month + "/" + day, out result);
			}
			else
			{
				result = CurrentTime.Date.AddDays(value);
				return true;
			}
		}

		/// <summary>
		/// Non-string values, null included, go to the general overload. Strings first try the
		/// exact format under the invariant culture, then the general rules, so today, day(n) and
		/// similar forms still work when a format is set.
		/// </summary>
		public static bool TryCastDateTime(object value, string format, out DateTime result)
        {
            if (value == null || !(value is string))
                return TryCastDateTime(value, out result);

            string text = ((string)value).Trim();
            if (string.IsNullOrEmpty(format))
            {
                // Without a format, the text gets a culture-aware parse; if that fails, the
                // general overload adds the special forms.
                if (DateTime.TryParse(text, out result))
                    return true;
            }
            else
            {
				if (DateTime.TryParseExact(text, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out result))
					return true;
			}
            return TryCastDateTime(value, out result);
        }
        #endregion

        #region CastList
        /// <summary>
        /// Always reports success. Null and DBNull give a null list, an existing IList is returned
        /// as is, and any other scalar becomes a one-item array of its text.
        /// </summary>
        public static bool TryCastList(object value, out IList result)
        {
            if (value == null || value is DBNull)
                result = null;
            else if (value is IList)
                result = (IList)value;
            else if (value is string)
            {
                string text = (string)value;
                // Splitting drops empty entries but does not trim, so "a,,b" gives {"a","b"} and
                // "a, b" gives {"a"," b"}.
                result = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
                result = new object[] { CastString(value) };
            return true;
        }

        /// <summary>
        /// Same rules as the IList overload, except that every item of a list is turned into its
        /// text with CastString.
        /// </summary>
        public static bool TryCastList(object value, out string[] result)
        {
            if (value == null || value is DBNull)
                result = null;
            else if (value is IList)
            {
                IList list = value as IList;
                result = new string[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    result[i] = CastString(list[i]);
                }
            }
            else if (value is string)
            {
                string text = (string)value;
                result = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
                result = new string[] { CastString(value) };
            return true;
        }
        #endregion

        #region CastNumber
        public static int CastInt(object value)
        {
            int result;
            // Wraps TryCastInt and throws with the value described when it fails.
            if (!TryCastInt(value, out result))
                throw new Exception(DescribeValue(value) + "をint型に変換できません。");
            return result;
        }
        /// <summary>
        /// Fractional values truncate toward zero, so 2.9 and -2.9 give 2 and -2. A TimeSpan gives
        /// its whole seconds (90.9 seconds gives 90), and bool maps to 1 or 0. decimal.ToInt32
        /// throws OverflowException outside the int range.
        /// </summary>
        public static bool TryCastInt(object value, out int result)
        {
            if (value == null || value is DBNull)
                result = 0;
            else if (value is int)
                result = (int)value;
            else if (value is short)
                result = (short)value;
            else if (value is long)
                result = (int)(long)value;
            else if (value is ushort)
                result = (ushort)value;
            else if (value is uint)
                result = (int)(uint)value;
            else if (value is ulong)
                result = (int)(ulong)value;
            else if (value is float)
                result = (int)(float)value;
            else if (value is double)
                result = (int)(double)value;
            else if (value is decimal)
                result = decimal.ToInt32((decimal)value);
            else if (value is bool)
                result = (bool)value ? 1 : 0;
            else if (value is DateTime)
                result = (int)((DateTime)value).ToFileTime();
            else if (value is TimeSpan)
                result = (int)((TimeSpan)value).TotalSeconds;
            else if (value is string)
            {
                // Trimmed text that int.TryParse rejects gets a second try through the
                // full-width-aware parser. For example, "１２３" gives 123, "1,234" gives 1234 and
                // "12.7" gives 12. Only an overflow at that step is caught and reported as
                // failure.
                string text = ((string)value).Trim();
                if (text.Length == 0)
                    result = 0;
                else if (!int.TryParse(text, out result))
                {
                    decimal dec;
                    if (TryCastDecimalFromTextWithWidthNotation(text, out dec))
                    {
                        try { result = decimal.ToInt32(dec); }
                        catch (OverflowException) { return false; }
                    }
                    else
                        return false;
                }
            }
            else
            {
                result = 0;
                return false;
            }
            return true;
        }

        public static long CastLong(object value)
        {
            long result;
            if (!TryCastLong(value, out result))
                throw new Exception(DescribeValue(value) + "をlong型に変換できません。");
            return result;
        }
        /// <summary>
        /// Same shape as TryCastInt but without the narrowing: a DateTime keeps its full file time.
        /// A ulong above long.MaxValue wraps through the unchecked cast, so ulong.MaxValue gives
        /// -1.
        /// </summary>
        public static bool TryCastLong(object value, out long result)
        {
            if (value == null || value is DBNull)
                result = 0L;
            else if (value is long)
                result = (long)value;
            else if (value is short)
                result = (short)value;
            else if (value is int)
                result = (int)value;
            else if (value is ushort)
                result = (ushort)value;
            else if (value is uint)
                result = (uint)value;
            else if (value is ulong)
                result = unchecked((long)(ulong)value);
            else if (value is float)
                result = (long)(float)value;
            else if (value is double)
                result = (long)(double)value;
            else if (value is decimal)
                result = decimal.ToInt64((decimal)value);
            else if (value is bool)
                result = (bool)value ? 1 : 0;
            else if (value is DateTime)
                result = ((DateTime)value).ToFileTime();
            else if (value is TimeSpan)
                result = (long)((TimeSpan)value).TotalSeconds;
            else if (value is string)
            {
                // Strings use long.TryParse alone, so full-width digits and thousands separators
                // that TryCastInt accepts fail here.
                string text = ((string)value).Trim();
                if (text.Length == 0)
                    result = 0L;
                else if (!long.TryParse(text, out result))
                    return false;
            }
            else
            {
                result = 0L;
                return false;
            }
            return true;
        }

        public static float CastFloat(object value)
        {
            float result;
            if (!TryCastFloat(value, out result))
                throw new Exception(DescribeValue(value) + "をfloat型に変換できません。");
            return result;
        }
        /// <summary>
        /// Uses widening numeric casts, the file time for a DateTime and total seconds for a
        /// TimeSpan. Large integers lose precision when stored in a float.
        /// </summary>
        public static bool TryCastFloat(object value, out float result)
        {
            if (value == null || value is DBNull)
                result = 0f;
            else if (value is float)
                result = (float)value;
            else if (value is short)
                result = (short)value;
            else if (value is int)
                result = (int)value;
            else if (value is long)
                result = (long)value;
            else if (value is ushort)
                result = (ushort)value;
            else if (value is uint)
                result = (uint)value;
            else if (value is ulong)
                result = (ulong)value;
            else if (value is double)
                result = (float)(double)value;
            else if (value is decimal)
                result = decimal.ToSingle((decimal)value);
            else if (value is bool)
                result = (bool)value ? 1 : 0;
            else if (value is DateTime)
                result = ((DateTime)value).ToFileTime();
            else if (value is TimeSpan)
                result = (float)((TimeSpan)value).TotalSeconds;
            else if (value is string)
            {
                // float.TryParse uses its default styles under the current culture, followed by
                // the full-width fallback.
                string text = ((string)value).Trim();
                if (text.Length == 0)
                    result = 0f;
                else if (!float.TryParse(text, out result))
                {
                    decimal dec;
                    if (TryCastDecimalFromTextWithWidthNotation(text, out dec))
                    {
                        try { result = decimal.ToSingle(dec); }
                        catch (OverflowException) { return false; }
                    }
                    else
                        return false;
                }
            }
            else
            {
                result = 0;
                return false;
            }
            return true;
        }

        public static double CastDouble(object value)
        {
            double result;
            if (!TryCastDouble(value, out result))
                throw new Exception(DescribeValue(value) + "をdouble型に変換できません。");
            return result;
        }
        /// <summary>
        /// Mirrors TryCastFloat at double precision. A TimeSpan keeps its fractional seconds, so
        /// one and a half seconds gives 1.5.
        /// </summary>
        public static bool TryCastDouble(object value, out double result)
        {
            if (value == null || value is DBNull)
                result = 0d;
            else if (value is double)
                result = (double)value;
            else if (value is short)
                result = (short)value;
            else if (value is int)
                result = (int)value;
            else if (value is long)
                result = (long)value;
            else if (value is ushort)
                result = (ushort)value;
            else if (value is uint)
                result = (uint)value;
            else if (value is ulong)
                result = (ulong)value;
            else if (value is float)
                result = (float)value;
            else if (value is decimal)
                result = decimal.ToDouble((decimal)value);
            else if (value is bool)
                result = (bool)value ? 1 : 0;
            else if (value is DateTime)
                result = ((DateTime)value).ToFileTime();
            else if (value is TimeSpan)
                result = ((TimeSpan)value).TotalSeconds;
            else if (value is string)
            {
                string text = ((string)value).Trim();
                // The explicit styles accept exponents, thousands separators and a trailing sign,
                // all under the current culture. For example, "1,234.5" gives 1234.5 and "5-"
                // gives -5.
                if (text.Length == 0)
                    result = 0d;
                else if (!double.TryParse(text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowThousands, System.Globalization.NumberFormatInfo.CurrentInfo, out result))
                {
                    // Text the culture parser rejects, such as full-width digits, goes to
                    // TryCastDecimalFromTextWithWidthNotation.
                    decimal dec;
                    if (TryCastDecimalFromTextWithWidthNotation(text, out dec))
                    {
                        try { result = decimal.ToDouble(dec); }
                        catch (OverflowException) { return false; }
                    }
                    else
                        return false;
                }
            }
            else
            {
                result = 0d;
                return false;
            }
            return true;
        }

        public static decimal CastDecimal(object value)
        {
            decimal result;
            if (!TryCastDecimal(value, out result))
                throw new Exception(DescribeValue(value) + "をdecimal型に変換できません。");
            return result;
        }
        /// <summary>
        /// Integral values convert exactly, float and double go through an explicit decimal cast, a
        /// DateTime becomes its file time and a TimeSpan its total seconds.
        /// </summary>
        public static bool TryCastDecimal(object value, out decimal result)
        {
            if (value == null || value is DBNull)
                result = 0m;
            else if (value is decimal)
                result = (decimal)value;
            else if (value is short)
                result = (short)value;
            else if (value is int)
                result = (int)value;
            else if (value is long)
                result = (long)value;
            else if (value is ushort)
                result = (ushort)value;
            else if (value is uint)
                result = (uint)value;
            else if (value is ulong)
                result = (ulong)value;
            else if (value is float)
                result = (decimal)(float)value;
            else if (value is double)
                result = (decimal)(double)value;
            else if (value is bool)
                result = (bool)value ? 1 : 0;
            else if (value is DateTime)
                result = ((DateTime)value).ToFileTime();
            else if (value is TimeSpan)
                result = (decimal)((TimeSpan)value).TotalSeconds;
            else if (value is string)
            {
                string text = ((string)value).Trim();
                // Tries the culture parser, then the full-width parser, then a trailing percent
                // sign divided by 100, so "50%" gives 0.5. The percent step parses with the
                // default decimal styles.
                if (text.Length == 0)
                    result = 0m;
                else if (!decimal.TryParse(text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowTrailingSign | System.Globalization.NumberStyles.AllowThousands, System.Globalization.NumberFormatInfo.CurrentInfo, out result)
                    && !TryCastDecimalFromTextWithWidthNotation(text, out result))
                {
                    if (text.EndsWith("%")
                        && decimal.TryParse(text.Substring(0, text.Length - 1), out result))
                    {
                        // * 100% を 1 に置き換える変換
                        result = result / 100;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (value is IList)
            {
                // Listは CastString を介して変換を試行します
                return TryCastDecimal(CastString(value), out result);
            }
            else
            {
                // Other types fail with zero.
                result = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses ASCII or full-width digits, an optional leading sign in either width, a point .
        /// or ．, and commas , or ，, which are skipped anywhere after the first character. text must
        /// be non-empty because text[0] is read before any length check; each caller in this class
        /// trims the text and tests it for emptiness first.
        /// </summary>
        static bool TryCastDecimalFromTextWithWidthNotation(string text, out decimal dec)
        {
            int i = 0;
            bool dotted = false;
            // a is the weight of the next fractional digit: it starts at 1 and is multiplied by
            // 0.1 for each digit after the point.
            decimal a = 1;
            // dot counts the characters read before the point; it is reset to 0 at the point and
            // decremented after it.
            int dot = 0;

            dec = 0;
            bool minus = false;

            if ("+＋-－".IndexOf(text[i]) != -1)
            {
                minus = "-－".IndexOf(text[i]) != -1;
                i++;
            }

            for (; i < text.Length; i++, dot += dotted ? -1 : 1)
            {
                char c = text[i];
                // Once 28 characters precede the point, the rest of the integer part is skipped,
                // which keeps dec*10 inside decimal's range of about 7.9e28.
                if (dot >= 28)
                    continue;
                // Full-width digits U+FF10 to U+FF19 are handled like ASCII. Before the point, dec
                // shifts left one place; after it, the digit is added at weight a. For example,
                // "－１，２３４．５" builds 1, 12, 123, 1234, then adds 5 × 0.1 and is negated to -1234.5.
                if ('\uFF10' <= c && c <= '\uFF19')
                {
                    if (dotted)
                        a *= 0.1m;
                    else
                        dec *= 10.0m;
                    dec += (c - '\uFF10') * a;
                    continue;
                }

                if ('0' <= c && c <= '9')
                {
                    if (dotted)
                        a *= 0.1m;
                    else
                        dec *= 10.0m;
                    dec += (c - '0') * a;
                    continue;
                }
                else if (0 < i && ".．".IndexOf(c) > -1)
                {
                    // A point or comma is accepted only after the first character, so ".5" fails
                    // while "-.5" gives -0.5, because the sign already moved i past 0.
                    dotted = true;
                    dot = 0;
                    continue;
                }
                else if (0 < i && ",，".IndexOf(c) > -1)
                    continue;

                // Any other character, such as a letter, a space or a percent sign, rejects the
                // whole text with zero.
                dec = 0;
                return false;
            }
            // The sign is applied last, so the digits accumulate as a positive magnitude.
            if (minus) { dec = decimal.Negate(dec); }
            return true;
        }
        #endregion

        #region CastObject
        public static object CastObject(DataTypes type, object value)
		{
			object result;
            // Uses the private TryCastObject with no format, so neither a property format nor
            // file-reference handling applies.
            if (!TryCastObject(type, null, value, out result))
                throw new Exception(DescribeConversionError(value, type));
			return result;
		}
		public static object CastObject(Entity.Attribute attribute, object value)
		{
			object result;
            // Converts by the attribute's data type only, without a format, and prefixes the error
            // with the entity class id and the attribute id.
            if (!TryCastObject(attribute.DataType, value, out result))
                throw new Exception("エンティティ(" + attribute.EntityClass.Id + ")の" + attribute.Id + "で" + DescribeConversionError(value, attribute.DataType));
			return result;
		}

        public static object CastObject(Context.Property property, object value)
        {
            object result;
            // Goes through the property overload, so List and FileLink properties get their
            // special handling and the property format is used.
            if (!TryCastObject(property, value, out result))
                throw new Exception(DescribeConversionError(value, property));
            return result;
        }

        internal static string DescribeConversionError(object value, Context.Property property)
        {
            // The message names the context id and the property id before the value and the target
            // type.
            return "コンテキスト(" + property.Context.Id + ")の" + property.Id + "で" + DescribeConversionError(value, property.DataType);
        }

        internal static string DescribeConversionError(object value, DataTypes type)
        {
            // The first type word describes the value's own runtime type, through DescribeValue;
            // the second names the requested type.
            return DescribeValue(value) + "を" + GetDataTypeDisplayName(type) + "型に変換できません。値が正しくないか、データ型が適切ではありません。";
        }

        static object ToFileReferenceValue(Context.Property property, object value)
        {
            // Null, DBNull and "" give null, so an empty file link is stored as null rather than
            // DBNull.
            if (IsNullOrEmpty(value))
                return null;

            object result;
            if (value is CloudDbConnector.FileReference)
                result = value;
            else if (value is byte[])
                result = value;
            else
            {
                string text = CastString(value);
                // Other values are read as text and passed to CloudDbConnector.ParseFileReference
                // with the property's context. A remote reference is kept as an object; otherwise
                // the plain text is returned.
                CloudDbConnector.FileReference reference = CloudDbConnector.ParseFileReference(text, property.Context);
                if (reference.IsRemote)
                    result = reference;
                else
                    result = text;
            }
            return result;
        }

        /// <summary>
        /// Always reports success. Lists and comma-separated text become one byte per item through
        /// TryCastInt and a byte cast, leaving 0 where an item fails, so "1,x,3" gives {1,0,3}.
        /// </summary>
        public static bool TryCastBinary(object value, out byte[] result)
        {
            if (value == null || value is DBNull)
            {
                result = null;
            }
            else if (value is IList)
            {
                IList list = value as IList;
                int length = list.Count;
                result = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    int number;
                    if (TryCastInt(list[i], out number))
                        result[i] = (byte)number;
                }
            }
            else if (value is string)
            {
                string[] array = ((string)value).Split(new char[] { ',' });
                result = new byte[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    int number;
                    if (TryCastInt(array[i], out number))
                        result[i] = (byte)number;
                }
            }
            else if (value is byte[])
            {
                result = (byte[])value;
            }
            else
            {
                // Any other value becomes the UTF-8 bytes of its CastString text, so 12 gives the
                // two bytes of "12".
                result = new System.Text.UTF8Encoding(false).GetBytes(CastString(value));
            }
            return true;
        }

        internal static string DescribeValue(object value)
        {
            // The type word comes from the value itself, not from a target type. For example, 5
            // gives 番号"5" and null gives 文字列"(未入力)".
            string expectedTypeName = GetDataTypeDisplayName(GetDataTypeOfValue(value));

            string valueText = IsNull(value) ? "(未入力)" : CastString(value);
            return expectedTypeName + "\"" + valueText + "\"";
        }

        /// <summary>
        /// value を指定した型に変換します。
        /// </summary>
        public static bool TryCastObject(Model.DataTypes type, object value, out object result)
        {
            // Public entry point without a format. Unlike the property overload, List values are
            // split by TryCastList and FileLink values come back unchanged.
            return TryCastObject(type, null, value, out result);
        }
        
        internal static bool IsStringClean(string value, bool whitespace)
        {
            // A string is clean when ReplaceInvalidChars with a null substitute removed nothing,
            // so the lengths match.
            return ReplaceInvalidChars(value, whitespace, null).Length == value.Length;
        }
        /// <summary>
        /// Removes, or replaces with substitute, ASCII and full-width angle brackets, square
        /// brackets, CR, LF, backslash and the double quote, plus any whitespace when whitespace is
        /// true. For example, "a&lt;b" gives "a_b" with "_" as the substitute and "ab" with null.
        /// </summary>
        internal static string ReplaceInvalidChars(string value, bool whitespace, string substitute)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if ((whitespace && Char.IsWhiteSpace(c)) || ("＜＞<>[]\r\n\\\"".IndexOf(c) != -1))
                {
                    if (substitute != null)
                        result.Append(substitute);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
        
        /// <summary>
        /// value を指定した型に変換します。
        /// </summary>
		public static bool TryCastObject(Context.Property property, object value, out object result)
		{
			// property must be non-null. Its DataType picks the path and its Format is passed to
			// the general converter.
			DataTypes datatype = property.DataType;
			if (datatype == DataTypes.List)
            {
                List<object> values;
                // A List property maps each item through the property's enumeration, and an empty
                // string gives an empty list, not DBNull.
                bool succeeded = TryCastEnumeratedList(property, value, out values);
                result = values;
                return succeeded;
			}
			else
			{
				bool succeeded = TryCastObject(datatype, property.Format, value, out result);
				if (datatype == DataTypes.FileLink)
				{
                    // A FileLink value is turned into a file reference or plain text afterwards,
                    // while the success flag from the general converter is returned unchanged.
                    result = ToFileReferenceValue(property, result);
                }
				return succeeded;
			}
		}

		private static bool TryCastObject(DataTypes type, string format, object value, out object result)
		{
			// Null stays null and DBNull stays DBNull; both count as success for every type.
			if (value == null || value is DBNull)
			{
				result = value;
				return true;
			}

			if (value is string)
			{
				string text = (string)value;
				// Empty text becomes DBNull for every type, String included.
				if (text.Length == 0)
				{
					result = DBNull.Value;
					return true;
				}
				// The word null in any case means DBNull for non-string types, while a String
				// target keeps it as text.
				if (type != DataTypes.String && string.Compare(text, "null", true) == 0)
				{
					result = DBNull.Value;
					return true;
				}
			}

            switch (type)
            {
                case DataTypes.Integer:
                    {
                        // Each typed case returns a value that already has the target CLR type
                        // unchanged; otherwise it boxes the converted value.
                        if (value is int)
                        {
                            result = value;
                            return true;
                        }
                        int resultValue;
                        if (TryCastInt(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.Double:
                    {
                        if (value is double)
                        {
                            result = value;
                            return true;
                        }
                        double resultValue;
                        if (TryCastDouble(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.Decimal:
                    {
                        if (value is decimal)
                        {
                            result = value;
                            return true;
                        }
                        decimal resultValue;
                        if (TryCastDecimal(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.String:
                case DataTypes.Literal:
                    {
                        // String and Literal always succeed. With a format, CastString(value,
                        // format) throws on a FormatException instead of returning false.
                        if (string.IsNullOrEmpty(format))
                        {
                            if (value is string)
                                result = value;
                            else
                                result = CastString(value);
                        }
                        else
                        {
                            result = CastString(value, format);
                        }
                        return true;
                    }
                case DataTypes.DateTime:
                    {
                        if (value is DateTime)
                        {
                            result = value;
                            return true;
                        }
                        DateTime resultValue;
                        // With a format, strings try an exact invariant-culture parse before the
                        // general rules.
                        if (string.IsNullOrEmpty(format))
                        {
                            if (TryCastDateTime(value, out resultValue))
                            {
                                result = resultValue;
                                return true;
                            }
                        }
                        else
                        {
                            if (TryCastDateTime(value, format, out resultValue))
                            {
                                result = resultValue;
                                return true;
                            }
                        }
                        break;
                    }
                case DataTypes.TimeSpan:
                    {
                        if (value is TimeSpan)
                        {
                            result = value;
                            return true;
                        }
                        TimeSpan resultValue;
                        if (TryCastTimeSpan(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.Boolean:
                    {
                        if (value is bool)
                        {
                            result = value;
                            return true;
                        }
                        bool resultValue;
                        if (TryCastBoolean(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.FileLink:
                    {
                        // FileLink passes through untouched here; the property overload converts
                        // it afterwards with ToFileReferenceValue.
                        result = value;
                        return true;
                    }
                case DataTypes.List:
                    {
                        IList resultValue;
                        // TryCastList and TryCastBinary always succeed, so List and Binary never
                        // reach the failure below.
                        if (TryCastList(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
                case DataTypes.Binary:
                    {
                        byte[] resultValue;
                        if (TryCastBinary(value, out resultValue))
                        {
                            result = resultValue;
                            return true;
                        }
                        break;
                    }
			}
			// Reached when an Integer, Double, Decimal, DateTime, TimeSpan or Boolean conversion
			// fails, or for a type value outside the declared members.
			result = null;
			return false;
		}
		#endregion

		#region 特異値の扱い
		/// <summary>
		/// 入力値が未描定かどうかを判定します。
		/// </summary>
		public static bool IsNull(object value)
		{
			// Only null and DBNull count; an empty string is a value here.
			if (value == null)
				return true;
			if (value is DBNull)
				return true;
			return false;
		}
		/// <summary>
		/// 入力値が未描定または空文字かどうかを判定します。
		/// </summary>
		public static bool IsNullOrEmpty(object value)
		{
			if (value == null)
				return true;
			if (value is DBNull)
				return true;
			// Whitespace-only text is not empty here; IsNullOrEmptyOrSpace covers that case.
			if (value is string && ((string)value).Length == 0)
				return true;
			return false;
		}
		/// <summary>
		/// 入力値が未描定・空文字・空白のみの何れかの値かどうかを判定します。
		/// </summary>
		public static bool IsNullOrEmptyOrSpace(object value)
		{
			if (value == null)
				return true;
			if (value is DBNull)
				return true;
			if (value is string)
			{
				// Whitespace-only text such as "  " counts as empty.
				if (((string)value).Length == 0 || ((string)value).Trim().Length == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// 順序列挙のリストの規定値を作成します
		/// </summary>
		internal static object GetDefaultValue(DataTypes type)
		{
			// Integer, Double and Decimal all return a boxed int 0, since the literal 0 is an int.
			// DateTime returns the live Now and ignores a pinned clock. FileLink, List, Literal
			// and Binary return null.
			switch (type)
			{
				case DataTypes.Integer:
					return 0;
				case DataTypes.Double:
					return 0;
				case DataTypes.Decimal:
					return 0;
				case DataTypes.String:
					return "";
				case DataTypes.DateTime:
					return Now;
				case DataTypes.TimeSpan:
					return TimeSpan.Zero;
				case DataTypes.Boolean:
					return false;
			}
			return null;
		}
		/// <summary>
		/// 順序列挙のリストに次に表示される規定値を作成します
		/// </summary>
		internal static object IncrementValue(DataTypes type, object value)
		{
			// A null value yields the type's default rather than a step from it.
			if (value == null)
				return GetDefaultValue(type);

			switch (type)
			{
				// The step is one unit for Integer and Decimal, one day for DateTime and one
				// minute for TimeSpan, and the Cast calls throw when the value does not convert.
				// Double has no step and, like String and Boolean, gives null.
				case DataTypes.Integer:
					return CastInt(value) + 1;
				case DataTypes.Decimal:
					return CastDecimal(value) + 1m;
				case DataTypes.DateTime:
					return CastDateTime(value) + TimeSpan.FromDays(1.0);
				case DataTypes.TimeSpan:
					return CastTimeSpan(value) + TimeSpan.FromMinutes(1.0);
				case DataTypes.String:
					return null;
				case DataTypes.Boolean:
					return null;
				default:
					return null;
			}
		}
		/// <summary>
		/// 順序列挙のリストに対して、前に表示される操作の入出力を作成します
		/// </summary>
		internal static object DecrementValue(DataTypes type, object value)
		{
			// Mirror of IncrementValue, subtracting the same steps.
			if (value == null)
				return GetDefaultValue(type);
			
			switch (type)
			{
				case DataTypes.Integer:
					return CastInt(value) - 1;
				case DataTypes.Decimal:
					return CastDecimal(value) - 1m;
				case DataTypes.DateTime:
					return CastDateTime(value) - TimeSpan.FromDays(1.0);
				case DataTypes.TimeSpan:
					return CastTimeSpan(value) - TimeSpan.FromMinutes(1.0);
				case DataTypes.String:
					return null;
				case DataTypes.Boolean:
					return null;
				default:
					return null;
			}
		}
		/// <summary>
		/// 順序列挙のリストに対して、STEP値を作成します
		/// </summary>
		internal static object GetIncrementedValueIfInRange(DataTypes type, object tail1, object tail2)
		{
			// String and Boolean have no steps, so they never produce a value in between.
			if (type == DataTypes.String || type == DataTypes.Boolean)
				return null;
			object hyphothesis1 = IncrementValue(type, tail1);
			object hyphothesis2 = DecrementValue(type, tail2);
			// Returns tail1 stepped up only when it is still greater than tail2 stepped down. For
			// Integer, 5 and 3 give 6 against 2 and return 6, while 1 and 3 give 2 against 2 and
			// return null.
			if (EvaluateCondition(hyphothesis1, hyphothesis2, ConditionOper.GT, false))
				return hyphothesis1;
			return null;
		}
		/// <summary>
		/// データベース上の型に対応するデータ型を取得します。
		/// </summary>
		internal static DataTypes GetDataTypeFromRdb(RdbDataTypes type)
		{
			// BigInt, Float and Real map to Decimal, and no column maps to Double. None, Unknown,
			// System and undeclared values fall back to String.
			switch (type)
			{
				case RdbDataTypes.Identifier: return DataTypes.Integer;
				case RdbDataTypes.Bit: return DataTypes.Boolean;
				case RdbDataTypes.Char: return DataTypes.String;
				case RdbDataTypes.Decimal: return DataTypes.Decimal;
				case RdbDataTypes.Float: return DataTypes.Decimal;
				case RdbDataTypes.SmallInt: return DataTypes.Integer;
				case RdbDataTypes.TinyInt: return DataTypes.Integer;
				case RdbDataTypes.Int: return DataTypes.Integer;
				case RdbDataTypes.BigInt: return DataTypes.Decimal;
				case RdbDataTypes.Money: return DataTypes.Decimal;
				case RdbDataTypes.NChar: return DataTypes.String;
				case RdbDataTypes.NText: return DataTypes.String;
				case RdbDataTypes.Numeric: return DataTypes.Decimal;
				case RdbDataTypes.NVarChar: return DataTypes.String;
				case RdbDataTypes.Real: return DataTypes.Decimal;
				case RdbDataTypes.Date: return DataTypes.DateTime;
				case RdbDataTypes.DateTime: return DataTypes.DateTime;
				case RdbDataTypes.SmallDateTime: return DataTypes.DateTime;
				case RdbDataTypes.SmallMoney: return DataTypes.Decimal;
				case RdbDataTypes.Time: return DataTypes.TimeSpan;
				case RdbDataTypes.Text: return DataTypes.String;
				case RdbDataTypes.VarChar: return DataTypes.String;
				default: return DataTypes.String;
			}
		}
		/// <summary>
		/// 事実上のデータ型を物語るオブジェクトから type param に変換します。
		/// </summary>
		internal static DataTypes GetDataTypeOfValue(object value)
		{
			// Reports the logical type of a runtime value. Every integer width is Integer, float
			// and double are Decimal, null and DBNull are String, and a byte[] is List because
			// arrays implement IList.
			if (value is string)
				return DataTypes.String;
			if (value is int)
				return DataTypes.Integer;
			if (value is long)
				return DataTypes.Integer;
			if (value is short)
				return DataTypes.Integer;
			if (value is ushort)
				return DataTypes.Integer;
			if (value is uint)
				return DataTypes.Integer;
			if (value is ulong)
				return DataTypes.Integer;
			if (value is float)
				return DataTypes.Decimal;
			if (value is double)
				return DataTypes.Decimal;
			if (value is decimal)
				return DataTypes.Decimal;
			if (value is bool)
				return DataTypes.Boolean;
			if (value is DateTime)
				return DataTypes.DateTime;
			if (value is TimeSpan)
				return DataTypes.TimeSpan;
			if (value is CloudDbConnector.FileReference)
				return DataTypes.FileLink;
			if (IsList(value))
				return DataTypes.List;
			return DataTypes.String;
		}


        internal static bool IsValueOfType(object value, DataTypes expected)
        {
            // Null and DBNull match every expected type.
            if (IsNull(value))
            {
                return true;
            }
            // Compares the logical type of the runtime value, so a double checked against Double
            // gives false, because a double reports Decimal.
            return GetDataTypeOfValue(value) == expected;
        }
        #endregion

        #region データ型に寄付いた Rdb Class の BindValue
        internal static bool IsSimpleType(DataTypes type)
        {
            // Boolean counts as simple alongside the numeric types; TimeSpan and DateTime do not.
            if (type == DataTypes.Integer
                || type == DataTypes.Double
                || type == DataTypes.Decimal
                || type == DataTypes.Boolean)
            {
                return true;
            }
            return false;
        }

        internal static bool IsNumericType(DataTypes type)
        {
            // Same set as IsSimpleType, without Boolean.
            if (type == DataTypes.Integer
                || type == DataTypes.Double
                || type == DataTypes.Decimal)
            {
                return true;
            }
            return false;
        }

        internal static RdbDataTypes ToRdbDataType(Type type)
        {
            // Unsigned types map to the signed column of the same width, float to Float, double to
            // Real and TimeSpan to Decimal. Any other type, byte included, gives Unknown.
            if (type == typeof(int))
                return RdbDataTypes.Int;
            if (type == typeof(long))
                return RdbDataTypes.BigInt;
            if (type == typeof(short))
                return RdbDataTypes.SmallInt;
            if (type == typeof(uint))
                return RdbDataTypes.Int;
            if (type == typeof(ulong))
                return RdbDataTypes.BigInt;
            if (type == typeof(ushort))
                return RdbDataTypes.SmallInt;
            if (type == typeof(float))
                return RdbDataTypes.Float;
            if (type == typeof(double))
                return RdbDataTypes.Real;
            if (type == typeof(decimal))
                return RdbDataTypes.Decimal;
            if (type == typeof(bool))
                return RdbDataTypes.Bit;
            if (type == typeof(DateTime))
                return RdbDataTypes.DateTime;
            if (type == typeof(TimeSpan))
                return RdbDataTypes.Decimal;
            if (type == typeof(string))
                return RdbDataTypes.VarChar;
            return RdbDataTypes.Unknown;
        }

        internal static RdbDataTypes ToRdbDataType(DataTypes type)
        {
            // Not the inverse of GetDataTypeFromRdb. Double goes to Float, which reads back as
            // Decimal; Boolean goes to SmallInt, which reads back as Integer; and FileLink, List,
            // Literal and Binary become Text.
            switch (type)
            {
                case DataTypes.Integer:
                    return RdbDataTypes.Int;
                case DataTypes.Double:
                    return RdbDataTypes.Float;
                case DataTypes.Decimal:
                    return RdbDataTypes.Decimal;
                case DataTypes.String:
                    return RdbDataTypes.Text;
                case DataTypes.DateTime:
                    return RdbDataTypes.DateTime;
                case DataTypes.TimeSpan:
                    return RdbDataTypes.Decimal;
                case DataTypes.Boolean:
                    return RdbDataTypes.SmallInt;
                default:
                    return RdbDataTypes.Text;
            }
        }

        internal static bool IsStringType(RdbDataTypes type)
        {
            // Fixed- and variable-length text columns, in single- and wide-character form, all
            // count; Unknown and System do not.
            if (type == RdbDataTypes.Char
                || type == RdbDataTypes.VarChar
                || type == RdbDataTypes.Text
                || type == RdbDataTypes.NChar
                || type == RdbDataTypes.NVarChar
                || type == RdbDataTypes.NText)
            {
                return true;
            }
            return false;
        }

        internal static bool IsSimpleType(RdbDataTypes type)
        {
            // Decided through the logical type, so Bit, the integer columns and every column that
            // maps to Decimal, BigInt and Money included, count as simple.
            return IsSimpleType(GetDataTypeFromRdb(type));
        }

        /// <summary>
        /// データ型の情報から DBMS の列に挿入可能な初期値を求めます。
        /// </summary>
        internal static object GetRdbDefaultValue(RdbDataTypes type)
        {
            // The boxed CLR type varies by column. Decimal, Numeric and SmallMoney give int 0 but
            // Money gives 0m, TinyInt and Bit give false, Float gives a double and Real a float.
            // Unknown gives DBNull, and text, None and System columns give an empty string.
            switch (type)
            {
                case RdbDataTypes.Unknown:
                    return DBNull.Value;
                case RdbDataTypes.Identifier:
                    return 0;
                case RdbDataTypes.BigInt:
                    return 0L;
                case RdbDataTypes.Int:
                    return 0;
                case RdbDataTypes.SmallInt:
                    return 0;
                case RdbDataTypes.TinyInt:
                    return false;
                case RdbDataTypes.Bit:
                    return false;
                case RdbDataTypes.Decimal:
                    return 0;
                case RdbDataTypes.Numeric:
                    return 0;
                case RdbDataTypes.Money:
                    return 0m;
                case RdbDataTypes.SmallMoney:
                    return 0;
                case RdbDataTypes.Float:
                    return 0.0;
                case RdbDataTypes.Real:
                    return 0.0f;
                case RdbDataTypes.Date:
                    return DateTime.MinValue;
                case RdbDataTypes.DateTime:
                    return DateTime.MinValue;
                case RdbDataTypes.SmallDateTime:
                    return DateTime.MinValue;
                case RdbDataTypes.Time:
                    return TimeSpan.Zero;
                default:
                    return "";
            }
        }
        #endregion


        #region 行の比較
        /// <summary>
        /// Tests constant against basis using oper. Null and NotNull look at constant alone and
        /// ignore basis.
        /// </summary>
        internal static bool EvaluateCondition(object constant, object basis, ConditionOper oper, bool ignoreCase)
        {
            switch (oper)
            {
                case ConditionOper.Null:
                    return IsNullOrEmpty(constant);
                case ConditionOper.NotNull:
                    return !IsNullOrEmpty(constant);
                case ConditionOper.Like:
                case ConditionOper.NotLike:
                    {
                        bool contained;
                        // When either side is null or DBNull, Like and NotLike both return false.
                        if (!Model.IsNull(constant) && !Model.IsNull(basis))
                        {
                            // A list constant requires every word of basis to equal a different
                            // item of constant; basis is split by TryCastList when it is text, and
                            // extra items in constant are allowed.
                            if (constant is IList)
                            {
                                IList words;
                                IList patterns = constant as IList;
                                if (TryCastList(basis, out words))
                                    contained = ContainsMultipleWords(patterns, words, ignoreCase);
                                else
                                    contained = false;
                            }
                            else if (ignoreCase)
                                contained = JpStringComparer.IndexOfNormalized(CastString(constant), CastString(basis), 0) != -1;
                            else
                                contained = CastString(constant).IndexOf(CastString(basis)) != -1;
                            // Otherwise Like tests whether basis's text occurs inside constant's
                            // text. It uses JpStringComparer.IndexOfNormalized when ignoreCase is
                            // set and the culture-sensitive string.IndexOf otherwise.
                            if (oper == ConditionOper.Like)
                                return contained;
                            else
                                return !contained;
                        }
                        else
                            return false;
                    }
                case ConditionOper.StartWith:
                    {
                        if (!Model.IsNull(constant) && !Model.IsNull(basis))
                        {
                            string setpoint = CastString(constant);
                            string pattern = CastString(basis);
                            // Without ignoreCase, string.StartsWith uses the current culture's
                            // comparison. A null or DBNull on either side gives false.
                            if (ignoreCase)
                                return JpStringComparer.StartsWith(setpoint, pattern);
                            else
                                return setpoint.StartsWith(pattern);
                        }
                        else
                            return false;
                    }
                case ConditionOper.EndWith:
                    {
                        if (!Model.IsNull(constant) && !Model.IsNull(basis))
                        {
                            string setpoint = CastString(constant);
                            string pattern = CastString(basis);
                            // Same rules as StartWith, testing the end of constant's text.
                            if (ignoreCase)
                                return JpStringComparer.EndsWith(setpoint, pattern);
                            else
                                return setpoint.EndsWith(pattern);
                        }
                        else
                            return false;
                    }
                default:
                    {
                        // Empty means null, DBNull or "". An empty constant gives true for an
                        // empty basis under every operator except NE, which inverts the result. A
                        // non-empty constant against an empty basis satisfies only NE.
                        bool basisIsEmptyValue = IsNullOrEmpty(basis);
                        if (IsNullOrEmpty(constant))
                        {
                            if (oper == ConditionOper.NE)
                                return !basisIsEmptyValue;
                            else
                                return basisIsEmptyValue;
                        }
                        else if (basisIsEmptyValue)
                        {
                            return oper == ConditionOper.NE;
                        }

                        // With ignoreCase, only equality is computed, through
                        // JpStringComparer.Equals on the text of both sides. NE negates the
                        // result, and every other operator returns it unchanged.
                        if (ignoreCase)
                        {
                            string baseString = CastString(constant);
                            string basisString = CastString(basis);
                            bool result = JpStringComparer.Equals(baseString, basisString);
                            if (oper == ConditionOper.NE)
                                return !result;
                            else
                                return result;
                        }
                        else
                        {
                            // Otherwise the two-argument Compare decides. For example, constant 5
                            // and basis "7" compare as integers and give a negative result, so LT
                            // and LE are true.
                            int cval = Compare(constant, basis);
                            switch (oper)
                            {
                                case ConditionOper.LT:
                                    return cval < 0;
                                case ConditionOper.LE:
                                    return cval <= 0;
                                case ConditionOper.EQ:
                                    return cval == 0;
                                case ConditionOper.GT:
                                    return cval > 0;
                                case ConditionOper.GE:
                                    return cval >= 0;
                                case ConditionOper.NE:
                                    return cval != 0;
                            }
                            // Any other operator value gives false.
                            return false;
                        }
                    }
            }
        }
        #endregion

        #region リストの比較
        static bool ContainsMultipleWords(IList items, IList words, bool ignoreCase)
        {
            // Each word claims the first unclaimed item it equals, and the result is true only
            // when every word claimed one. Items {a,b,c} with words {c,a} give true, but words
            // {a,a} give false, because the second a finds no free item.
            int result = 0;
            bool[] matches = new bool[items.Count];
            for (int i = 0; i < words.Count; i++)
            {
                object word = words[i];
                for (int j = 0; j < items.Count; j++)
                {
                    if (!matches[j] && EvaluateCondition(items[j], word, ConditionOper.EQ, ignoreCase))
                    {
                        matches[j] = true;
                        result++;
                        break;
                    }
                }
            }
            return result == words.Count;
        }
        internal static bool IsList(object value)
        {
            // Arrays, byte[] included, and List<T> count as lists; a string does not.
            return value is IList;
        }
        #endregion

        #region 比較
		/// <summary>
		/// 比較を行います
		/// </summary>
		public static int Compare(object reference, object target)
		{
			// Empty values sort before anything else: empty against non-empty gives -1, and two
			// empties give 0.
			bool targetIsEmptyValue = IsNullOrEmpty(target);
			if (IsNullOrEmpty(reference))
			{
				if (targetIsEmptyValue)
					return 0;
				else
					return -1;
			}
			else if (targetIsEmptyValue)
			{
				return 1;
			}
			// Values of the same runtime type that implement IComparable compare directly.
			// Otherwise the target is converted to the reference's logical type, so 5 against "7"
			// converts "7" to 7 and gives a negative value.
			if (reference.GetType() == target.GetType() && reference is IComparable)
			{
				return (reference as IComparable).CompareTo(target);
			}

			DataTypes t = GetDataTypeOfValue(reference);
			return Compare(reference, target, t);
		}

        /// <summary>
        /// 指定したデータ型として値が等しいかどうかを判定します
        /// </summary>
        public static bool EqualsValue(object reference, object target, DataTypes datatype)
        {
            // String equality compares the CastString text ordinally with ==, so null, DBNull and
            // "" are all equal. Other types use Compare with the given type.
            if (datatype == DataTypes.String)
            {
                return CastString(reference) == CastString(target);
            }
            return Compare(reference, target, datatype) == 0;
        }

        /// <summary>
        /// 比較を行います
        /// </summary>
        public static int Compare(object reference, object target, DataTypes datatype)
		{
			// Empties sort last in this overload: empty against non-empty gives 1 and non-empty
			// against empty gives -1, the opposite of the two-argument Compare.
			bool targetIsEmptyValue = IsNullOrEmpty(target);
			if (IsNullOrEmpty(reference))
			{
				if (!targetIsEmptyValue)
					return 1;
				return 0;
			}
			else if (targetIsEmptyValue)
			{
				return -1;
			}
			if (reference.GetType() == target.GetType() && reference is IComparable)
			{
				return (reference as IComparable).CompareTo(target);
			}

			// target is converted to datatype, and a failed conversion gives -1. So does the text
			// null, which the conversion turns into DBNull, e.g. "NULL" for Integer.
			if (!TryCastObject(datatype, target, out target))
				// target の Value を part の型にできない場合
				return -1;
			if (target is DBNull)
				return -1;

			switch (datatype)
			{
				case DataTypes.Integer:
					{
						// reference is converted to the same type and compared with the boxed
						// target through CompareTo(object). A reference that does not convert
						// falls through to -1 below.
						int part;
                        if (TryCastInt(reference, out part))
                            return part.CompareTo(target);
                        break;
                    }
				case DataTypes.Double:
					{
						double part;
						if (TryCastDouble(reference, out part))
							return part.CompareTo(target);
                        break;
                    }
				case DataTypes.Decimal:
					{
						decimal part;
						if (TryCastDecimal(reference, out part))
							return part.CompareTo(target);
                        break;
                    }
				case DataTypes.DateTime:
					{
						DateTime part;
						if (TryCastDateTime(reference, out part))
							return part.CompareTo(target);
                        break;
                    }
				case DataTypes.TimeSpan:
					{
						TimeSpan part;
						if (TryCastTimeSpan(reference, out part))
							return part.CompareTo(target);
                        break;
                    }
				case DataTypes.Boolean:
					{
						bool part;
						if (TryCastBoolean(reference, out part))
							return part.CompareTo(target);
                        break;
                    }
				// Text comparison goes through string.CompareTo, which uses the current culture.
				case DataTypes.String:
					{
                        string referenceText = CastString(reference);
                        string targetText = CastString(target);
                        return referenceText.CompareTo(targetText);
                    }
				// Lists compare by count and by matched items, through CompareLists.
				case DataTypes.List:
					return CompareLists(reference, target, ConditionOper.EQ);
                case DataTypes.FileLink:
					{
						string part = CastString(reference);
						string parentparent = CastString(target);
						return part.CompareTo(parentparent);
					}
			}
			// Reached when reference fails its conversion, or for Literal, Binary and undeclared
			// types.
			return -1;
		}
		/// <summary>
		/// No conversion happens across types: int 1 and long 1 are not equal. Only two lists get
		/// the order-free item match through CompareLists.
		/// </summary>
		public static bool IsEqual(object reference, object target)
		{
			// NULL 同士の場合は等しいものとします
			if (reference == null || reference is DBNull)
				return target == null || target is DBNull;
			else if (target == null || target is DBNull)
				return false;

			// 同じ型で IComparable を実装している場合は直接比較します
			if (reference.GetType() == target.GetType() && reference is IComparable)
				return (reference as IComparable).CompareTo(target) == 0;

			// 主に ListValue 同士の比較
			if (IsList(reference) && IsList(target))
			{
				IList part = reference as IList;
				IList parentparent = target as IList;
				return CompareLists(part, parentparent, ConditionOper.EQ) == 0;
			}
			return false;
		}
		private static int CompareLists(object constant, object basis, ConditionOper oper)
		{
			// A null or DBNull on either side counts as equal.
			if (IsNull(constant) || IsNull(basis))
				return 0;
			if (IsList(constant))
			{
				IList acquired = constant as IList;
				IList other;
				// basis need not be a list, because text is split on commas. {1,2} against "2,1"
				// gives 0, since each string item compares as an integer against the list items.
				TryCastList(basis, out other);
				// A larger basis gives -1 and a smaller one gives 1, before any item is looked at.
				if (other.Count > acquired.Count)
					return -1;
				else if (other.Count < acquired.Count)
					return 1;
				bool[] judgements = new bool[acquired.Count];
				int exact = 0;
				// With equal counts, each basis item claims the first unclaimed equal item of
				// constant. If all are claimed the result is 0, otherwise 1, so {1,1} against
				// {1,2} gives 1.
				for (int i = 0; i < other.Count; i++)
				{
					object word = other[i];
					for (int j = 0; j < acquired.Count; j++)
					{
						if (!judgements[j] && EvaluateCondition(acquired[j], word, ConditionOper.EQ, false))
						{
							judgements[j] = true;
							exact++;
							break;
						}
					}
				}
				// 含まれている場合
				if (exact == acquired.Count)
					return 0;
				// 含まれない場合
				if (other.Count > acquired.Count)
					return -1;
				return 1;
			}
			// A non-list constant falls back to the two-argument Compare.
			return Compare(constant, basis);
		}

		internal static bool TryGetDataTypeOfType(System.Type type, out DataTypes result)
		{
			// Matches exact types only: typeof(IList) itself gives List, but List<T> or an array
			// does not. Types such as long or float return false with String.
			if (type == typeof(int))
			{
				result = DataTypes.Integer;
			}
			else if (type == typeof(double))
			{
				result = DataTypes.Double;
			}
			else if (type == typeof(decimal))
			{
				result = DataTypes.Decimal;
			}
			else if (type == typeof(string))
			{
				result = DataTypes.String;
			}
			else if (type == typeof(DateTime))
			{
				result = DataTypes.DateTime;
			}
			else if (type == typeof(TimeSpan))
			{
				result = DataTypes.TimeSpan;
			}
			else if (type == typeof(bool))
			{
				result = DataTypes.Boolean;
			}
			else if (type == typeof(IList))
			{
				result = DataTypes.List;
			}
			else if (type == typeof(Context) || type == typeof(Context.Property) || type == typeof(Entity))
			{
                // The context, property and entity model types themselves map to Literal.
                result = DataTypes.Literal;
            }
			else
			{
				result = DataTypes.String;
				return false;
			}
			return true;
		}
		#endregion

		internal static bool TryCastEnumeratedList(Context.Property property, object value, out List<object> result)
        {
            // Null and DBNull succeed with a null list.
            if (IsNull(value))
            {
                result = null;
                return true;
            }
            string[] tails;
            // Text is split on commas with empty entries dropped, so "" gives an empty list. List
            // items become their CastString text.
            if (TryCastList(value, out tails))
            {
                List<object> list = new List<object>();
                var enumeration = property.Enumeration;
                for (int i = 0, imax = tails.Length; i < imax; i++)
                {
                    if (enumeration != null)
                    {
                        // With an enumeration, each item is looked up through FindValue, and an
                        // item for which it returns null is kept as its text.
                        object item = enumeration.FindValue(tails[i]);
                        if (item == null)
                            list.Add(tails[i]);
                        else
                            list.Add(item);
                    }
                    else
                        list.Add(tails[i]);
                }
                result = list;
                return true;
            }
            result = null;
            return false;
		}
	}
}
