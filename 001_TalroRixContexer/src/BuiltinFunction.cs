/*
 * Keeps a fixed table of argument-less built-in functions: parts of the current date and time,
 * session values, a null value, and the current record's position. The static constructor fills
 * the table once, keyed case-insensitively by each entry's label. Find, TryGetDescription and
 * GetFunctionNames read that table. A BuiltinFunction instance pairs the text it was written as
 * with one found entry, and Evaluate forwards to that entry's delegate. The implementations read
 * shared model or session state, or the evaluator's current record.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer {

	#region CALC

	/// <summary>
	/// 組み込み関数を表すクラス
	/// </summary>
	internal class BuiltinFunction : Expression2 {

		/// <summary>
		/// Keys compare case-insensitively under the current culture, so "year" and "YEAR" find the
		/// same entry. A second entry with an equal label makes Dictionary.Add throw, which would
		/// fail the type initializer.
		/// </summary>
		private static Dictionary<string, BuiltinFunctionEntry> _invokerList = new Dictionary<string, BuiltinFunctionEntry>(StringComparer.CurrentCultureIgnoreCase);

		private string _displayString;

		private BuiltinFunctionEntry _custom;

		/// <summary>
		/// Each implementation receives its own node so error values can point back at the
		/// expression that produced them.
		/// </summary>
		internal delegate CellValue BuiltinImpl(BuiltinFunction expr, ExpressionEvaluator current);

		/// <summary>
		/// Each label comes from the descriptor built from the method passed in, so every qn method
		/// below must be registered here to be findable.
		/// </summary>
		static BuiltinFunction() {
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnYear));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnMonth));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnDay));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnWeekday));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnWeek));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnWeekNum));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnHour));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnMinute));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnSecond));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnUser));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnGroup));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnSiteId));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnToday));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnNow));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnNull));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnLine));
			RegisterCustomCalcExpr(new BuiltinFunctionEntry(qnRow));
		}

		private static void RegisterCustomCalcExpr(BuiltinFunctionEntry cef) {
			_invokerList.Add(cef.Label, cef);
		}

		/// <summary>
		/// Returns null for an unknown name, because TryGetValue leaves the out value at its
		/// default.
		/// </summary>
		internal static BuiltinFunctionEntry Find(string name) {
			BuiltinFunctionEntry result;
			_invokerList.TryGetValue(name, out result);

			return result;
		}

		internal static bool TryGetDescription(string name, out string description) {
			if (_invokerList.TryGetValue(name, out var cef)) {
				description = cef.Description;
				return true;
			}

			description = null;
			return false;
		}

		/// <summary>
		/// Labels are sorted with the default string comparer, so callers get a stable alphabetical
		/// list regardless of dictionary order.
		/// </summary>
		internal static string[] GetFunctionNames() {
			List<string> list = new List<string>(_invokerList.Count);
			foreach (KeyValuePair<string, BuiltinFunctionEntry> pair in _invokerList) {
				list.Add(pair.Value.Label);
			}

			list.Sort();

			return list.ToArray();
		}

		#region パブリックメソッド

		internal BuiltinFunction(string displayString, BuiltinFunctionEntry op) {
			_displayString = displayString;
			_custom = op;
		}

		/// <summary>
		/// 関数を呼び出します。
		/// </summary>
		/// <param name="current"></param>
		/// <param name="outType"></param>
		/// <returns></returns>
		public CellValue Evaluate(ExpressionEvaluator current, Model.DataTypes outType) {
			// The requested output type is not used; the result type is whatever the
			// implementation returns.
			return _custom.implementation(this, current);
		}

		#endregion

		#region 組み込み関数

		[FunctionAttribute("YEAR", FunctionCategory.Date, "今年の年(西暦)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnYear(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.CurrentTime.Year);
		}

		[FunctionAttribute("MONTH", FunctionCategory.Date, "今月の月番号(1～12)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnMonth(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.CurrentTime.Month);
		}

		[FunctionAttribute("DAY", FunctionCategory.Date, "今日の日番号(1～31)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnDay(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.CurrentTime.Day);
		}

		[FunctionAttribute("WEEKDAY", FunctionCategory.Date, "今日の曜日番号(1～7)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnWeekday(BuiltinFunction expr, ExpressionEvaluator current) {
			// DayOfWeek runs from 0 for Sunday to 6 for Saturday, so adding 1 gives 1 to 7.
			return CellValue.FromValue((int)Model.CurrentTime.DayOfWeek + 1);
		}

		[FunctionAttribute("WEEK", FunctionCategory.Date, "今日の年間を通した週番号を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnWeek(BuiltinFunction expr, ExpressionEvaluator current) {
			// Weeks are counted with Monday as the first day; WEEKNUM below differs only by
			// starting weeks on Sunday.
			return CellValue.FromValue(AggregateCalculator.GetCalendarWeek(Model.CurrentTime, DayOfWeek.Monday));
		}

		[FunctionAttribute("WEEKNUM", FunctionCategory.Date, "今日の年間を通した週番号を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnWeekNum(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(AggregateCalculator.GetCalendarWeek(Model.CurrentTime, DayOfWeek.Sunday));
		}

		[FunctionAttribute("HOUR", FunctionCategory.Date, "現在の時の値(0～23)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnHour(BuiltinFunction expr, ExpressionEvaluator current) {
			// HOUR, MINUTE and SECOND read Model.Now, while the date functions above read
			// Model.CurrentTime.
			return CellValue.FromValue(Model.Now.Hour);
		}

		[FunctionAttribute("MINUTE", FunctionCategory.Date, "現在の分の値(0～59)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnMinute(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.Now.Minute);
		}

		[FunctionAttribute("SECOND", FunctionCategory.Date, "現在の秒の値(0～59)を返します。→整数", Model.DataTypes.Integer)]
		private static CellValue qnSecond(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.Now.Second);
		}

		[FunctionAttribute("USER", FunctionCategory.Date, "ログインしているユーザ名を返します。→文字列", Model.DataTypes.String)]
		private static CellValue qnUser(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(SiteContext.session.displayName);
		}

		[FunctionAttribute("GROUP", FunctionCategory.Date, "ログインしているグループ名を返します。→文字列", Model.DataTypes.String)]
		private static CellValue qnGroup(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(SiteContext.session.userName);
		}

		[FunctionAttribute("SITEID", FunctionCategory.Date, "利用しているライセンスのサイトIDを返します。→文字列", Model.DataTypes.String)]
		private static CellValue qnSiteId(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(SiteContext.SiteId);
		}

		[FunctionAttribute("TODAY", FunctionCategory.Date, "■TODAY→日付時刻今日の0時0分の日付時刻を返します。", Model.DataTypes.DateTime)]
		private static CellValue qnToday(BuiltinFunction expr, ExpressionEvaluator current) {
			// Date keeps the day and sets the time to midnight, so a current time of 14:35 yields
			// 00:00 of the same day.
			return CellValue.FromValue(Model.CurrentTime.Date);
		}

		[FunctionAttribute("NOW", FunctionCategory.Date, "■TODAY→日付時刻現在の日付時刻を返します。", Model.DataTypes.DateTime)]
		private static CellValue qnNow(BuiltinFunction expr, ExpressionEvaluator current) {
			return CellValue.FromValue(Model.CurrentTime);
		}

		[FunctionAttribute("NULL", FunctionCategory.Date, "未入力を表す値を返します。→未入力", Model.DataTypes.Integer)]
		private static CellValue qnNull(BuiltinFunction expr, ExpressionEvaluator current) {
			// DBNull.Value is the value that stands for an empty input cell.
			return CellValue.FromValue(DBNull.Value);
		}

		[FunctionAttribute("LINE", FunctionCategory.Date, 0, "■LINE→整数\r\n\t\tコンテキストXに表示されている行番号を返します。この結果は表示条件(限定,フィルタ,並替え)に依存します。")]
		private static CellValue qnLine(BuiltinFunction expr, ExpressionEvaluator current) {
			// Without a selected record an error value is returned instead of throwing, and its
			// message names the current context's Id.
			if (current.CurrentRecord == null) {
				return CellValue.FromError("CTV-12E", current.CurrentContext.Id + "で行が選択されていません。", expr);
			}

			// ViewIndex is offset by one, so the first visible row reports 1; the value follows
			// the current filtering and sorting.
			return CellValue.FromValue(current.CurrentRecord.ViewIndex + 1);
		}

		[FunctionAttribute("ROW", FunctionCategory.Date, 0, "■ROW→整数\r\n\t\tコンテキストXに対応するエンティティの要素番号を返します。この結果は表示条件(限定,フィルタ,並替え)に依存しません。")]
		private static CellValue qnRow(BuiltinFunction expr, ExpressionEvaluator current) {
			if (current.CurrentRecord == null) {
				return CellValue.FromError("CTV-11E", current.CurrentContext.Id + "で行が選択されていません。", expr);
			}

			// Uses the element's ordinal in its entity, plus one, so the result does not change
			// with view filtering or sorting.
			return CellValue.FromValue(current.CurrentRecord.Element.Ordinal + 1);
		}

		#endregion

		#region 式

		/// <summary>
		/// A built-in function references no properties, so there is nothing to collect and the
		/// call always reports success.
		/// </summary>
		public bool CollectProperties(List<Context.Property> argies) {
			return true;
		}

		/// <summary>
		/// The node has no child expressions, so visitors have nothing to descend into.
		/// </summary>
		public void Accept(IExpressionVisitor visitor, ExpressionSet exprSet) {
			// DO NOTHING
		}

		#endregion

		public Model.DataTypes ResultType => _custom.ResultDataType;

		public string ToExpressionText() {
			return ToString();
		}

		public override string ToString() {
			// Formatting with "{0}" returns the display text, and a null display string becomes an
			// empty string.
			return string.Format("{0}", _displayString);
		}

		/// <summary>
		/// Couples an implementation delegate with the descriptor metadata read from that
		/// delegate's method.
		/// </summary>
		internal class BuiltinFunctionEntry : FunctionDescriptor {

			internal BuiltinImpl implementation;

			/// <summary>
			/// proc.Method is the MethodInfo of the static qn method, which carries its
			/// FunctionAttribute.
			/// </summary>
			public BuiltinFunctionEntry(BuiltinImpl proc) : base(proc.Method) {
				implementation = proc;
			}

			public Model.DataTypes ResultDataType {
				get {
					return DataTypeTable.returnType;
				}
			}
		}
	}

	#endregion
}
