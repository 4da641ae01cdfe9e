/*
 * Evaluates function calls in formula expressions, and holds the table of built-in functions they
 * can call. The static constructor registers every handler in a case-insensitive name table.
 * Lookups such as GetHandler and GetArity read that table by name. A call node holds its name, its
 * handler and its argument expressions. Evaluate passes the node itself to the handler, and the
 * handler pulls each argument through GetArgument in the data type it needs. So an argument is
 * evaluated only if the handler asks for it, and in the order the handler chooses. Exceptions
 * thrown inside a handler come back from Evaluate as error values, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 関数呼び出しを表す式です。
    /// 関数名と引数の式を保持し、登録された関数の処理で評価します。
    /// </summary>
    internal class FormulaFunction : Expression2 {
        /// <summary>
        /// Every built-in has this signature. The handler gets the call node (to reach its
        /// arguments), the evaluator that supplies the current context, and the data type the
        /// caller wants back; most handlers ignore that type.
        /// </summary>
        internal delegate CellValue FunctionHandler(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType);
        /// <summary>
        /// Null is allowed here. Evaluate then skips the call and returns an empty String value.
        /// </summary>
        private FunctionHandler _funcImpl;
        private string _funcName;
        /// <summary>
        /// Argument expressions in call order. Nothing checks this for null, and ArgumentCount,
        /// CollectProperties and GetArgument all read its Length, so a call with no arguments needs
        /// an empty array.
        /// </summary>
        private Expression2[] _funcs;

        /// <summary>
        /// 関数の名前と処理実体の参照を保持する内部クラスです。
        /// </summary>
        internal class FunctionEntry : FunctionDescriptor {
            /// <summary>
            /// Kept beside the descriptor data so that a name lookup can return the callable
            /// handler directly.
            /// </summary>
            internal FunctionHandler Handler;

            /// <summary>
            /// The base descriptor is built from the handler's method, which carries the Function
            /// attribute. Label, Category, ArgNum and Description are read from that descriptor by
            /// the lookups below.
            /// </summary>
            public FunctionEntry(FunctionHandler impl) : base(impl.Method) {
                Handler = impl;
            }
        }

        /// <summary>
        /// 関数の名前をキーにして関数を調べるためのハッシュテーブルです
        /// </summary>

        private static Dictionary<string, FunctionEntry> _funcMap = new Dictionary<string, FunctionEntry>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Shared by every RAND call. RAND creates it on first use and then reuses it, so
        /// successive calls continue one sequence.
        /// </summary>
        private static Random s_rnd;

        private static void AddFuncInfo(FunctionEntry funcInfo) {
            // Dictionary.Add throws on a duplicate key. The table's comparer ignores case, so two
            // labels differing only in case also collide, and the static constructor would fail.
            _funcMap.Add(funcInfo.Label, funcInfo);
        }

        /// <summary>
        /// 同じカテゴリの関数の名前を入れた文字列配列を返します
        /// </summary>
        internal static string[] GetNamesInCategory(FunctionCategory category) {
            // Scans the whole table, because it is keyed by name, not by category. A category with
            // no functions gives an empty array, not null.
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, FunctionEntry> entry in _funcMap) {
                if (entry.Value.Category == category) {
                    keys.Add(entry.Value.Label);
                }
            }

            // Sorted with the default string comparer, so the order does not depend on
            // registration order in the static constructor.
            keys.Sort();

            return keys.ToArray();
        }

        /// <summary>
        /// 関数名から関数を返します。
        /// </summary>
        internal static FunctionHandler GetHandler(string name) {
            FunctionEntry info;
            // Matching ignores case, so "round" and "ROUND" find the same entry. An unknown name
            // returns null, and a node built with null evaluates to an empty String value.
            if (_funcMap.TryGetValue(name, out info))
            {
                return info.Handler;
            } else {
                return null;
            }
        }

        /// <summary>
        /// 関数名から関数の説明文を取得します
        /// </summary>
        internal static bool TryGetDisplayName(string funcName,
            out string description) {

            FunctionEntry info;
            // Returns the descriptor's Description text under the out parameter. The bool tells
            // apart an unknown name from a known one.
            if (_funcMap.TryGetValue(funcName, out info)) {
                description = info.Description;
                return true;
            }
            description = null;
            return false;
        }

        internal static int GetArity(string name) {
            FunctionEntry info;
            // Returns the descriptor's ArgNum, or -1 for an unknown name. MIN and MAX declare -1
            // in their attributes, so -1 alone does not prove the name is unknown.
            if (_funcMap.TryGetValue(name, out info)) {
                return info.ArgNum;
            } else {
                return -1;
            }
        }

        /// <summary>
        /// 関数名を登録するためのスクリプトを記述する場所
        /// </summary>
        static FormulaFunction() {
            // Each handler is wrapped once, and its label becomes the lookup key. Registration
            // order affects nothing else, because GetNamesInCategory sorts. A handler with no line
            // here cannot be reached by name even if it has a Function attribute.
            AddFuncInfo(new FunctionEntry(FuncDayFromToday));
            AddFuncInfo(new FunctionEntry(FuncWeekFromToday));
            AddFuncInfo(new FunctionEntry(FuncYear));
            AddFuncInfo(new FunctionEntry(FuncMonth));
            AddFuncInfo(new FunctionEntry(FuncEDate));
            AddFuncInfo(new FunctionEntry(FuncDay));
            AddFuncInfo(new FunctionEntry(FuncWeek));
            AddFuncInfo(new FunctionEntry(FuncWeekNum));
            AddFuncInfo(new FunctionEntry(FuncWeekDay));
            AddFuncInfo(new FunctionEntry(FuncHour));
            AddFuncInfo(new FunctionEntry(FuncMinute));
            AddFuncInfo(new FunctionEntry(FuncSecond));
            AddFuncInfo(new FunctionEntry(FuncEOMonth));
            AddFuncInfo(new FunctionEntry(FuncDate));
            AddFuncInfo(new FunctionEntry(FuncTime));
            AddFuncInfo(new FunctionEntry(FuncWorkDay));
            AddFuncInfo(new FunctionEntry(FuncNetWorkDays));
            AddFuncInfo(new FunctionEntry(FuncRound));
            AddFuncInfo(new FunctionEntry(FuncRoundUp));
            AddFuncInfo(new FunctionEntry(FuncRoundDown));
            AddFuncInfo(new FunctionEntry(FuncTrunc));
            AddFuncInfo(new FunctionEntry(FuncCeiling));
            AddFuncInfo(new FunctionEntry(FuncFloor));
            AddFuncInfo(new FunctionEntry(FuncInt));
            AddFuncInfo(new FunctionEntry(FuncMod));
            AddFuncInfo(new FunctionEntry(FuncIf));
            AddFuncInfo(new FunctionEntry(FuncNZ));
            AddFuncInfo(new FunctionEntry(FuncIsNull));
            AddFuncInfo(new FunctionEntry(FuncOr));
            AddFuncInfo(new FunctionEntry(FuncAnd));
            AddFuncInfo(new FunctionEntry(FuncNot));
            AddFuncInfo(new FunctionEntry(FuncLeft));
            AddFuncInfo(new FunctionEntry(FuncRight));
            AddFuncInfo(new FunctionEntry(FuncMid));
            AddFuncInfo(new FunctionEntry(FuncLen));
            AddFuncInfo(new FunctionEntry(FuncFind));
            AddFuncInfo(new FunctionEntry(FuncText));
            AddFuncInfo(new FunctionEntry(FuncUpper));
            AddFuncInfo(new FunctionEntry(FuncLower));
            AddFuncInfo(new FunctionEntry(FuncTrim));
            AddFuncInfo(new FunctionEntry(FuncSubstitute));
            AddFuncInfo(new FunctionEntry(FuncReplace));
            AddFuncInfo(new FunctionEntry(FuncJIS));
            AddFuncInfo(new FunctionEntry(FuncAsc));
            AddFuncInfo(new FunctionEntry(FuncChar));
            AddFuncInfo(new FunctionEntry(FuncUniChar));
            AddFuncInfo(new FunctionEntry(FuncPhonetic));
            AddFuncInfo(new FunctionEntry(FuncEval));
            AddFuncInfo(new FunctionEntry(FuncRows));
            AddFuncInfo(new FunctionEntry(FuncRand));
            AddFuncInfo(new FunctionEntry(FuncTextJoin));
            AddFuncInfo(new FunctionEntry(FuncCount));
            AddFuncInfo(new FunctionEntry(FuncRept));
            AddFuncInfo(new FunctionEntry(FuncHours));
            AddFuncInfo(new FunctionEntry(FuncMinutes));
            AddFuncInfo(new FunctionEntry(FuncSeconds));
            AddFuncInfo(new FunctionEntry(FuncDays));
            AddFuncInfo(new FunctionEntry(FuncSin));
            AddFuncInfo(new FunctionEntry(FuncCos));
            AddFuncInfo(new FunctionEntry(FuncTan));
            AddFuncInfo(new FunctionEntry(FuncAsin));
            AddFuncInfo(new FunctionEntry(FuncAcos));
            AddFuncInfo(new FunctionEntry(FuncAtan));
            AddFuncInfo(new FunctionEntry(FuncPi));
            AddFuncInfo(new FunctionEntry(FuncRadians));
            AddFuncInfo(new FunctionEntry(FuncDegrees));
            AddFuncInfo(new FunctionEntry(FuncSqrt));
            AddFuncInfo(new FunctionEntry(FuncPower));
            AddFuncInfo(new FunctionEntry(FuncMin));
            AddFuncInfo(new FunctionEntry(FuncMax));
        }

        /// <summary>
        /// 関数名、関数の処理、引数の式を指定して生成します。
        /// </summary>
        public FormulaFunction(string funcName, FunctionHandler impl, Expression2[] funcs) {
            // Stores the parts as given, without copying. The caller keeps ownership of the
            // argument array.
            _funcImpl = impl;
            _funcName = funcName;
            _funcs = funcs;
        }

        public CellValue Evaluate(ExpressionEvaluator cont,
            Model.DataTypes dataType) {

            // With no handler the call is not an error: it yields the empty value of the String
            // type, whatever type was requested.
            if (_funcImpl != null) {
                CellValue retIntp;

                try {
                    // The handler gets this node, so its argument expressions are evaluated only
                    // when the handler calls GetArgument. IF, for example, evaluates only the
                    // branch it picks.
                    retIntp = _funcImpl(this, cont, dataType);
                } catch (ExpressionException ex) {
                    // An ExpressionException already carries a result value, which becomes this
                    // call's result. Failures raised by GetArgument<T> through ThrowError
                    // therefore end up as values here, unless they surface as other exceptions.
                    return ex.result;
                } catch (Exception ex) {
                    // Any other exception, such as DateTime out of range, a decimal divide by zero
                    // or a bad Substring index, becomes a "CTV-X" error with the exception
                    // message, so one bad formula cannot stop the evaluator.
                    return CellValue.FromError("CTV-X", ex.Message, this);
                }
                return retIntp;
            }
            return CellValue.FromDataType(Model.DataTypes.String);
        }

        #region ヘルパー関数

        internal CellValue GetArgument(int argIndex, ExpressionEvaluator cont) {
            // Asks for Decimal when the caller names no type. The date and number handlers read a
            // value this way and then branch on the DataType it actually came back with.
            return GetArgument(argIndex, cont, Model.DataTypes.Decimal);
        }

        internal CellValue GetArgument(int argIndex, ExpressionEvaluator cont,
            Model.DataTypes dataType) {

            // An index past the last argument is how optional arguments are read. It yields the
            // empty value of the requested type, not an error. WEEKNUM, for example, tests index 1
            // this way to see whether a start day was given.
            if (_funcs.Length <= argIndex) {    // 可変長引数の存在する場合
                return CellValue.FromDataType(dataType);
            }
            Expression2 child = _funcs[argIndex];
            // A null slot in the argument array is treated like an omitted argument.
            if (child != null) {
                return child.Evaluate(cont, dataType);
            }
            return CellValue.FromDataType(dataType);
        }

        internal T GetArgument<T>(int argIndex, ExpressionEvaluator cont) {
            // An omitted argument becomes default(T): 0 for int, false for bool, null for string
            // or object, and DateTime.MinValue for DateTime. Several handlers test for
            // DateTime.MinValue to spot an empty date, and ROUND reads a missing digit count as 0.
            if (argIndex >= _funcs.Length) {
                return default(T);
            }
            Model.DataTypes dataType;
            // Maps the CLR type onto the model's data type, so that the child evaluates straight
            // into the wanted kind of value.
            Model.TryGetDataTypeOfType(typeof(T), out dataType);
            CellValue result = _funcs[argIndex].Evaluate(cont, dataType);
            if (!result.Succeeded) {
                // A failed argument is turned into an exception here, so the handler stops at the
                // first bad argument. Evaluate turns it back into a result value.
                result.ThrowError();
            }
            // GetValue converts the stored value to T using the current evaluator.
            return result.GetValue<T>(cont);
        }

        #endregion

        #region Expression2 の実装

        public bool CollectProperties(List<Context.Property> result) {
            // With no arguments the loop does not run, and the result is true.
            bool retbool = true;

            for (int i = 0; i < _funcs.Length; i++) {
                List<Context.Property> tmpProps = new List<Context.Property>(result);
                // Each child collects into its own list, started as a copy of result. The loop
                // stops at the first child that returns false and passes that false up.
                retbool = _funcs[i].CollectProperties(tmpProps);
                if (!retbool) {
                    break;
                }
            }
            return retbool;
        }

        public string Name {
            get {
                return _funcName;
            }
        }

        public int ArgumentCount {
            get {
                return _funcs.Length;
            }
        }

        public string ToExpressionText() {
            StringBuilder strb = new StringBuilder();

            // An empty branch, so a call with no arguments prints as the name followed by "()".
            if (_funcs == null || _funcs.Length == 0) {
            } else {
                for (int count = 0; count < _funcs.Length; count++) {
                    if (count > 0) {
                        strb.Append(",");
                    }
                    // Arguments are joined with a bare comma and no space. A node for ROUND with
                    // children "x" and "2" prints as "ROUND(x,2)".
                    strb.Append(_funcs[count].ToExpressionText());
                }
            }

            // The stored name is printed as it was given at construction, so the case the formula
            // used is kept.
            return string.Format("{0}({1})", _funcName, strb.ToString());
        }

        #endregion

        public void Accept(IExpressionVisitor resolver,
            ExpressionSet expressionSet) {
            // Visits only the argument expressions, in order, and not this node. The visitor
            // therefore reaches every argument, including those a handler never evaluates, such as
            // the unused branch of IF.
            for (int i = 0; i < _funcs.Length; i++) {
                resolver.Traverse(_funcs[i], expressionSet);
            }
        }

        public override string ToString() {
            // Shows the formula text plus the node's runtime type name, for example "LEN(x)
            // (FormulaFunction)".
            return string.Format("{0} ({1})", ToExpressionText(), GetType().Name);
        }


        #region 0: 汎用

        /// <summary>
        /// 当日から日付を引いて返す関数
        /// </summary>
        [Function("DAY_FROM_TODAY"
            , FunctionCategory.DateTime
            , 1
            , "■DAY_FROM_TODAY(日付時刻)→整数\r\n" +
                "		指定した日付が今日から何日後かを返します。")]
        private static CellValue FuncDayFromToday(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            // A wrong argument count is returned as an error value before any argument is
            // evaluated. Every fixed-arity handler below begins with this same guard.
            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Subtracts midnight today, not the current time, and TimeSpan.Days truncates toward
            // zero. 10:00 today gives 0 and 15:00 the day after tomorrow gives 2. 10:00 yesterday
            // is minus 14 hours, which also gives 0.
            TimeSpan ts = expr.GetArgument<DateTime>(0, current) - Model.CurrentTime.Date;
            return CellValue.FromValue(ts.Days);
        }

        /// <summary>
        /// 当日から週を引いて返す関数
        /// </summary>
        [Function("WEEK_FROM_TODAY"
            , FunctionCategory.DateTime
            , 1
            , "■WEEK_FROM_TODAY(日付時刻)→整数\r\n" +
                "		指定した日付が今日から何週間後かを返します。(一週間以内は0を返します)")]
        private static CellValue FuncWeekFromToday(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            TimeSpan ts = expr.GetArgument<DateTime>(0, current) - Model.CurrentTime.Date;
            // Integer division truncates toward zero. A difference of 13 days gives 1, minus 6
            // days gives 0, and minus 8 days gives -1. So every date within six days either side
            // of today reads as week 0.
            return CellValue.FromValue(ts.Days / 7);
        }


        #endregion

        #region 1: 日付時刻

        /// <summary>
        /// 年を取得する
        /// </summary>
        [Function("YEAR"
            , FunctionCategory.DateTime
            , 1
            , "■YEAR(日付時刻)→整数\r\n" +
                "		年(西暦)を返します。\r\n" +
                "		■YEAR(整数X)→日付時刻\r\n" +
                "		今年からX年加えた1月1日の日付を返します。")]
        private static CellValue FuncYear(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // The argument's runtime type picks the form. A DateTime gives its year as an int, and
            // any other value is read as a whole-year offset.
            CellValue tmpdv0 = expr.GetArgument(0, current);
            object tmpobj;

            if (tmpdv0.DataType == Model.DataTypes.DateTime) {
                tmpobj = tmpdv0.GetValue<DateTime>(current).Year;
            } else {
                DateTime ndateTime;
                // The offset form starts from 1 January of the current year. If the current year
                // is N, YEAR(2) is 1 January of N+2 and YEAR(-1) is 1 January of N-1.
                DateTime tmpTime = Model.Now;
                ndateTime = new DateTime(tmpTime.Year, 1, 1);
                tmpobj = ndateTime.AddYears(tmpdv0.GetValue<int>(current));
            }

            return CellValue.FromValue(tmpobj);
        }

        /// <summary>
        /// 月を取得する
        /// </summary>
        [Function("MONTH"
            , FunctionCategory.DateTime
            , 1
            , "■MONTH(整数X)→日付時刻\r\n" +
                "		今月からXヶ月加えた1日の日付を返します。\r\n" +
                "		■MONTH(日付時刻)→整数\r\n" +
                "		月(1～12)を返します。")]
        private static CellValue FuncMonth(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Dispatches on the argument's type, the same way YEAR does.
            CellValue tmpdv0 = expr.GetArgument(0, current);
            if (tmpdv0.DataType == Model.DataTypes.DateTime) {
                return CellValue.FromValue(tmpdv0.GetValue<DateTime>(current).Month);
            } else {
                DateTime tmpDateTime = Model.Now;
                // The offset form starts from the first day of the current month. MONTH(0) gives
                // that day, and MONTH(-1) gives the first day of the previous month, going back
                // into the previous year when needed.
                DateTime retDateTime = new DateTime(tmpDateTime.Year, tmpDateTime.Month, 1);
                return CellValue.FromValue(retDateTime.AddMonths(tmpdv0.GetValue<int>(current)));
            }
        }

        /// <summary>
        /// 指定した日時からX月後の日時を返します。
        /// </summary>
        [Function("EDATE"
            , FunctionCategory.DateTime
            , 2
            , "■EDATE(日付時刻, 整数X)→日付時刻\r\n" +
                "		指定した日時からXヶ月加えた日付時刻を返します。"
        )]
        private static CellValue FuncEDate(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            // An omitted or empty date arrives as DateTime.MinValue. That case returns an empty
            // DateTime value instead of shifting the minimum date.
            DateTime tmpDate = expr.GetArgument<DateTime>(0, current);
            if (tmpDate == DateTime.MinValue) {
                return CellValue.FromDataType(Model.DataTypes.DateTime);
            }
            // AddMonths keeps the day when it can and otherwise moves it to the last valid day.
            // The 31st plus one month lands on the last day of a shorter month, such as the 30th
            // or the end of February.
            return CellValue.FromValue(tmpDate.AddMonths(expr.GetArgument<int>(1, current)));
        }

        /// <summary>
        /// 日を取得する
        /// </summary>
        [Function("DAY"
            , FunctionCategory.DateTime
            , 1
            , "■DAY(整数X)→日付時刻\r\n" +
                "		今日からX日加えた日付を返します。\r\n" +
                "		■DAY(日付時刻)→整数\r\n" +
                "		日(1～31)を返します。\r\n" +
                "		■DAY(時間幅)→整数\r\n" +
                "		日(1～31)を返します。")]
        private static CellValue FuncDay(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // The argument's type picks one of three forms: the day of a date, the whole-day part
            // of a time span, or a day offset from today.
            CellValue childData = expr.GetArgument(0, current);
            Model.DataTypes type = childData.DataType;

            object retObj;
            if (type == Model.DataTypes.DateTime) {
                DateTime dt = childData.GetValue<DateTime>(current);
                retObj = dt.Day;
            } else if (type == Model.DataTypes.TimeSpan) {
                TimeSpan ts = childData.GetValue<TimeSpan>(current);
                // TimeSpan.Days is the whole-day part only. A span of 2 days 20 hours gives 2.
                retObj = ts.Days;
            } else {
                // The offset is a double, so a fractional offset adds time of day. DAY(1.5) is
                // tomorrow at 12:00, and DAY(-1) is yesterday at midnight.
                retObj = Model.CurrentTime.Date.AddDays(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }


        /// <summary>
        /// 週を取得する
        /// </summary>
        [Function("WEEK"
            , FunctionCategory.DateTime
            , 1
            , "■WEEK(整数X)→日付時刻\r\n" +
                "		今日にX週間加えた週の月曜日の日付を返します。\r\n" +
                "		■WEEK(日付時刻)→整数\r\n" +
                "		月曜を週の始まりとして、指定した日付がその年の第何週目に当たるかを返します。")]
        private static CellValue FuncWeek(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // A DateTime argument gives its week number with weeks starting on Monday. Any other
            // argument is a week offset, handled by the DateTime overload of FuncWeek below.
            CellValue tmpdv0 = expr.GetArgument(0, current);

            object retObj;
            if (tmpdv0.DataType == Model.DataTypes.DateTime) {
                retObj = AggregateCalculator.GetCalendarWeek(tmpdv0.GetValue<DateTime>(current), DayOfWeek.Monday);
            } else {
                retObj = FuncWeek(expr, current, DayOfWeek.Monday);
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 週（曜日指定）を取得する
        /// </summary>
        [Function("WEEKNUM"
            , FunctionCategory.DateTime
            , 1
            , "■WEEKNUM(日付時刻〈,曜日番号〉)→整数\r\n" +
                "		週の始まりを曜日番号(0～6)の曜日として、指定した日付がその年の第何週目に当たるかを返します。\r\n" +
                "		■WEEKNUM(整数X〈,曜日番号〉)→日付時刻\r\n" +
                "		今日からX週間加えた週の曜日番号(0～6)の曜日の日付を返します。")]
        private static CellValue FuncWeekNum(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }
            DayOfWeek firstDay;
            // An omitted second argument reads as the empty value, whose Value is null. The week
            // then starts on Monday, as in WEEK.
            if (expr.GetArgument(1, current).Value == null) {
                firstDay = DayOfWeek.Monday;
            } else {
                // GetValue converts the given day number to a DayOfWeek.
                firstDay = expr.GetArgument<DayOfWeek>(1, current);
            }

            // The first argument is read after the start day, so an error in the start day is
            // raised first.
            CellValue tmpdv0 = expr.GetArgument(0, current);
            object retObj;
            if (tmpdv0.DataType == Model.DataTypes.DateTime) {
                retObj = AggregateCalculator.GetCalendarWeek(tmpdv0.GetValue<DateTime>(current), firstDay);
            } else {
                retObj = FuncWeek(expr, current, firstDay);
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// Finds the wanted weekday in the current Sunday-to-Saturday week, then adds seven days
        /// for each week of offset. If today is Wednesday (3) and the wanted day is Monday (1), the
        /// shift is -3+1 = -2, the Monday two days ago. An offset of 1 then gives the following
        /// Monday. This reads argument 0 again, as an int.
        /// </summary>
        private static DateTime FuncWeek(FormulaFunction expr, ExpressionEvaluator current, DayOfWeek result) {

            int nowDay = WeekDayTable(Model.CurrentTime.DayOfWeek);
            int resultDay = WeekDayTable(result);
            DateTime ndateTime = Model.CurrentTime.Date.Add(TimeSpan.FromDays(-nowDay + resultDay));
            return ndateTime.AddDays(expr.GetArgument<int>(0, current) * 7);
        }

        private static int WeekDayTable(DayOfWeek dayOfWeek) {
            // Numbers Sunday as 0 through Saturday as 6. The default branch only catches values
            // outside the enum.
            int retval = 0;
            switch (dayOfWeek) {
                case DayOfWeek.Sunday: retval = 0; break;
                case DayOfWeek.Monday: retval = 1; break;
                case DayOfWeek.Tuesday: retval = 2; break;
                case DayOfWeek.Wednesday: retval = 3; break;
                case DayOfWeek.Thursday: retval = 4; break;
                case DayOfWeek.Friday: retval = 5; break;
                case DayOfWeek.Saturday:
                default: retval = 6; break;
            }
            return retval;
        }

        /// <summary>
        /// 曜日を取得する
        /// </summary>
        [Function("WEEKDAY"
            , FunctionCategory.DateTime
            , 1
            , "■WEEKDAY(日付時刻〈,整数T〉)→整数\r\n" +
                "		指定した日付を曜日番号で返します。" +
                "戻り値は整数Tが1の時、" +
                "日曜より1～7。整数Tが2の時、月曜より1～7。" +
                "整数Tが3の時、月曜より0～6で表します。" +
                "整数Tは、省略できます。")]
        private static CellValue FuncWeekDay(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            // The first argument must convert to DateTime. An omitted one becomes
            // DateTime.MinValue.
            DayOfWeek day = expr.GetArgument<DateTime>(0, current).DayOfWeek;
            // When the second argument is omitted the numbering type is 1. Any type other than 2
            // or 3 also falls through to the type-1 table.
            int start = expr.ArgumentCount > 1 ? expr.GetArgument<int>(1, current) : 1;

            int[] appropriatorNum;

            switch (start) {
                case 2:
                    // Each table is indexed by the Sunday-based day number worked out below. With
                    // type 2, Wednesday (index 3) gives 3 and Sunday (index 0) gives 7. With type
                    // 3, Sunday gives 6 and Monday gives 0.
                    appropriatorNum = new int[7] { 7, 1, 2, 3, 4, 5, 6 };
                    break;
                case 3:
                    appropriatorNum = new int[7] { 6, 0, 1, 2, 3, 4, 5 };
                    break;
                default:
                case 1:
                    appropriatorNum = new int[7] { 1, 2, 3, 4, 5, 6, 7 };
                    break;
            }

            int selectNum;
            // Converts DayOfWeek to the 0 to 6 index used by the tables, with Sunday as 0.
            switch (day) {
                case DayOfWeek.Sunday:
                    selectNum = 0;
                    break;
                case DayOfWeek.Monday:
                    selectNum = 1;
                    break;
                case DayOfWeek.Tuesday:
                    selectNum = 2;
                    break;
                case DayOfWeek.Wednesday:
                    selectNum = 3;
                    break;
                case DayOfWeek.Thursday:
                    selectNum = 4;
                    break;
                case DayOfWeek.Friday:
                    selectNum = 5;
                    break;
                default:
                case DayOfWeek.Saturday:
                    selectNum = 6;
                    break;
            }

            return CellValue.FromValue(appropriatorNum[selectNum]);
        }

        /// <summary>
        /// 時を取得する
        /// </summary>
        [Function("HOUR"
            , FunctionCategory.DateTime
            , 1
            , "■HOUR(日付時刻)→整数\r\n" +
                "		時(0～23)を返します。\r\n" +
                "		■HOUR(X:整数)→日付時刻\r\n" +
                "		現在時刻からX時間後の0分を返します。\r\n" +
                "		■HOUR(時間幅)→整数\r\n" +
                "		時間幅の時間のみを返します。")]
        private static CellValue FuncHour(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // A DateTime gives its hour and a time span gives its hour part. Any other value is an
            // hour offset from the start of the current hour.
            CellValue childData = expr.GetArgument(0, current);
            Model.DataTypes type = childData.DataType;

            object retObj;
            if (type == Model.DataTypes.DateTime) {
                DateTime dt = childData.GetValue<DateTime>(current);
                retObj = dt.Hour;
            } else if (type == Model.DataTypes.TimeSpan) {
                TimeSpan ts = childData.GetValue<TimeSpan>(current);
                // TimeSpan.Hours is the 0 to 23 part, not the total. A span of 1 day 3 hours gives
                // 3, while HOURS gives 27.
                retObj = ts.Hours;
            } else {
                DateTime now = Model.Now;
                // Minutes and seconds are dropped before the offset is added. At 14:37, HOUR(2) is
                // 16:00 today and HOUR(2.5) is 16:30.
                retObj = now.Date.AddHours(now.Hour).AddHours(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 分を取得する
        /// </summary>
        [Function("MINUTE"
            , FunctionCategory.DateTime
            , 1
            , "■MINUTE(日付時刻)→整数\r\n" +
                "		分(0～59)を返します。\r\n" +
                "		■MINUTE(時間幅)→整数\r\n" +
                "		分(0～59)を返します。\r\n" +
                "		■MINUTE(分数)→日付時刻\r\n" +
                "		現在時刻からX分後の日時を返します。")]
        private static CellValue FuncMinute(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Dispatches on type the same way HOUR does.
            CellValue childData = expr.GetArgument(0, current);
            Model.DataTypes type = childData.DataType;

            object retObj;
            if (type == Model.DataTypes.DateTime) {
                DateTime dt = childData.GetValue<DateTime>(current);
                retObj = dt.Minute;
            } else if (type == Model.DataTypes.TimeSpan) {
                TimeSpan ts = childData.GetValue<TimeSpan>(current);
                retObj = ts.Minutes;
            } else {
                DateTime now = Model.Now;
                // Rebuilds the current time down to the minute, then adds the offset. At 14:37:20,
                // MINUTE(5) is 14:42:00, and MINUTE(-40) is 13:57:00.
                retObj = now.Date.AddHours(now.Hour).AddMinutes(now.Minute).AddMinutes(
                    childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 秒を取得する
        /// </summary>
        [Function("SECOND"
            , FunctionCategory.DateTime
            , 1
            , "■SECOND(整数)→日付時刻\r\n" +
                "		現在時刻からX秒後の日時を返します。\r\n" +
                "		■SECOND(日付時刻)→整数\r\n" +
                "		秒(0～59)を返します。\r\n" +
                "		■SECOND(時間幅)→整数\r\n" +
                "		秒(0～59)を返します。")]
        private static CellValue FuncSecond(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Dispatches on type the same way HOUR does.
            CellValue childData = expr.GetArgument(0, current);
            Model.DataTypes type = childData.DataType;

            object retObj;
            if (type == Model.DataTypes.DateTime) {
                DateTime dt = childData.GetValue<DateTime>(current);
                retObj = dt.Second;
            } else if (type == Model.DataTypes.TimeSpan) {
                TimeSpan ts = childData.GetValue<TimeSpan>(current);
                retObj = ts.Seconds;
            } else {
                DateTime now = Model.Now;
                // Keeps the current time down to the whole second, dropping milliseconds, then
                // adds the offset in seconds. A fractional offset adds the fraction back.
                retObj = now.Date.AddHours(now.Hour).AddMinutes(now.Minute).AddSeconds(now.Second).AddSeconds(
                    childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 月末を取得する
        /// </summary>
        [Function("EOMONTH"
            , FunctionCategory.DateTime
            , 2
            , "■EOMONTH(日付時刻, 整数X)→日付時刻\r\n" +
                "		指定した日時にXヶ月加えた月の最終日を返します。")]
        private static CellValue FuncEOMonth(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {
            CellValue retVal;
            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            // An omitted date comes in as DateTime.MinValue, which this handler does not treat
            // specially.
            DateTime date = expr.GetArgument<DateTime>(0, current);

            DateTime d = new DateTime(date.Year, date.Month, 1);
            // Goes to the first day of the month after the target month. For any day in January
            // with X = 1, d is 1 January and d2 is 1 March.
            DateTime d2 = d.AddMonths(expr.GetArgument<int>(1, current) + 1);
            DateTime ret;

            if (d2 == DateTime.MinValue) {
                ret = DateTime.MinValue;
            } else {
                // One second before that first day falls on the target month's last day, and .Date
                // drops the 23:59:59. In the example that is the last day of February, 28 or 29
                // depending on the year.
                ret = d2.AddSeconds(-1).Date;
            }
            return CellValue.FromValue(ret);
        }

        /// <summary>
        /// 年月日から日付を作る
        /// </summary>
        [Function("DATE"
            , FunctionCategory.DateTime
            , 3
            , "■DATE(年, 月, 日)→日付時刻\r\n" +
                "		指定した年月日の日付(時刻は0:00:00)を返します。")]
        private static CellValue FuncDate(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 3, out retVal)) {
                return retVal;
            }

            // An omitted argument reads as 0 here, through the generic GetArgument.
            int year = expr.GetArgument<int>(0, current);
            int month = expr.GetArgument<int>(1, current);
            int date = expr.GetArgument<int>(2, current);

            DateTime today = Model.CurrentTime.Date;

            // All three parts at zero is a shortcut for today's date at midnight.
            if (year == 0 && month == 0 && date == 0) {
                return CellValue.FromValue(today);
            }

            // A year below 1 is replaced with the current year. DATE(0,3,5) is 5 March of this
            // year.
            if (year < 1) {
                year = today.Year;
            }

            if (month < 1) {
                // C# division and remainder truncate toward zero, which this relies on. A month of
                // 0 gives yearPlus -1 and month 12, so December of the previous year. A month of
                // -1 gives -13/12 = -1 and -1%12+12 = 11, so November of the previous year. A
                // month of -12 gives December two years back.
                int yearPlus = (month - 12) / 12;
                year += yearPlus;
                month %= 12;
                month += 12;
            } else if (month > 12) {
                // Months above 12 carry into years. 13 gives one year and month 1. 24 gives a
                // remainder of 0, which is set to December with one year less, so December of the
                // next year.
                int yearPlus = month / 12;
                Math.DivRem(month, 12, out month);
                if (month == 0) {
                    month = 12;
                    yearPlus--;
                }
                year += yearPlus;
            }

            // The day is added as an offset from the 1st, so it can leave the month. Day 0 is the
            // last day of the previous month, and day 32 of a 31-day month is the 1st of the next
            // month.
            int days = date - 1;
            // If month handling pushed the year below 1, the DateTime constructor throws, and
            // Evaluate reports that as a CTV-X error.
            return CellValue.FromValue(new DateTime(year, month, 1).AddDays(days));
        }

        /// <summary>
        /// 時分秒から時刻を作る
        /// </summary>
        [Function("TIME"
            , FunctionCategory.DateTime
            , 3
            , "■TIME(〈年, 月, 日,〉時, 分, 秒)→日付時刻\r\n" +
                "		指定した年月日と時分秒の日付時刻を返します。" +
                "年月日を省略すると日付が今日となります。")]
        private static CellValue FuncTime(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            int year, month, date;
            int hour, minute, second;

            // TIME checks its argument count itself, because two counts are allowed. Three
            // arguments are time only, with year, month and day left at 0 so that they fall back
            // to today.
            if (expr.ArgumentCount == 3) {
                year = 0;
                month = 0;
                date = 0;
                hour = expr.GetArgument<int>(0, current);
                minute = expr.GetArgument<int>(1, current);
                second = expr.GetArgument<int>(2, current);
            } else if (expr.ArgumentCount == 6) {
                year = expr.GetArgument<int>(0, current);
                month = expr.GetArgument<int>(1, current);
                date = expr.GetArgument<int>(2, current);
                hour = expr.GetArgument<int>(3, current);
                minute = expr.GetArgument<int>(4, current);
                second = expr.GetArgument<int>(5, current);
            } else {
                return CreateError("CTV-03E", "指定する引数は3つまたは6つです。引数が足りないか多すぎます", expr);
            }

            // One snapshot of the current time fills in every missing part, so the fallbacks agree
            // with each other.
            DateTime today = Model.Now;

            // A date part below 1 takes today's value. Hour, minute and second fall back only when
            // negative, so a 0 there stays 0.
            if (year < 1) {
                year = today.Year;
            }

            if (month < 1) {
                month = today.Month;
            }

            if (date < 1) {
                date = today.Day;
            }

            if (second < 0) {
                second = today.Second;
            }

            if (minute < 0) {
                minute = today.Minute;
            }

            if (hour < 0) {
                hour = today.Hour;
            }

            // Carries run from seconds to minutes to hours to days, so one overflow can cascade.
            // TIME(23,59,60) sets second 0 and minute 60, then minute 0 and hour 24, then hour 0
            // and the next day, which is midnight tomorrow.
            if (second > 59) {
                int minOver = second / 60;
                second %= 60;
                minute += minOver;
            }

            if (minute > 59) {
                int hourOver = minute / 60;
                minute %= 60;
                hour += hourOver;
            }

            if (hour > 23) {
                int dayOver = hour / 24;
                hour %= 24;
                date += dayOver;
            }

            // The month is not normalised, so a month above 12 makes this constructor throw, which
            // ends as a CTV-X error. The day is added as an offset from the 1st, so it can run
            // into later months.
            DateTime retdt = new DateTime(year, month, 1, hour, minute, second);
            retdt = retdt.AddDays(date - 1);
            return CellValue.FromValue(retdt);
        }

        /// <summary>
        /// 日付シリアル値から休日を除いた日付シリアル値を返す関数
        /// </summary>
        [Function("WORKDAY"
            , FunctionCategory.DateTime
            , 2
            , "■WORKDAY(日付時刻, 整数X)→日付時刻\r\n" +
                "		指定した日付から休日を除いてX日加えた日付を返します。\r\n" +
                "		■WORKDAY(日付時刻, 整数X,休日エンティティ名)→日付時刻\r\n" +
                "		時系列エンティティにある日付の休日(holiday属性)を元に、休日を除いたX日加えた日付を返します。\r\n" +
                "		■WORKDAY(日付時刻, 整数X,コンテキスト名,休日項目名)→日付時刻\r\n" +
                "		時系列コンテキストにある休日項目を元に、休日を除いたX日加えた日付を返します。")]
        private static CellValue FuncWorkDay(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, 4, out retVal)) {
                return retVal;
            }

            // An empty start date gives an empty DateTime, not an error.
            DateTime baseDate = expr.GetArgument<DateTime>(0, current);
            if (baseDate == DateTime.MinValue) {
                return CellValue.FromDataType(Model.DataTypes.DateTime);
            }
            int workDays = expr.GetArgument<int>(1, current);
            // A zero offset returns the start unchanged, time of day included. Any other offset
            // returns a date at midnight.
            if (workDays == 0) {
                return CellValue.FromValue(baseDate);
            }
            // The default calendar is replaced only when a third or fourth argument says which
            // holidays to use.
            IHolidayCalendar holidayProvider = DefaultHolidayCalendar.Instance;

            if (expr.ArgumentCount == 3) {
                // With three arguments, argument 2 must be an entity. If it is not, the same
                // argument is read again as text, to name it in the error.
                Entity entity = expr.GetArgument<Entity>(2, current);
                if (entity == null) {
                    string entName = expr.GetArgument<string>(2, current);
                    return CreateError("CTV-19E", "エンティティが見つかりません。" + entName, expr);
                }
                holidayProvider = new EntityHolidayCalendar(entity);

            } else if (expr.ArgumentCount == 4) {
                Context context = expr.GetArgument<Context>(2, current);
                if (context == null) {
                    string contName = expr.GetArgument<string>(2, current);
                    return CreateError("CTV-20E", "コンテキストが見つかりません。" + contName, expr);
                }

                string holidayName = expr.GetArgument<string>(3, current);
                Context.Property holidayItem;
                // An empty property name in the four-argument form picks the context's period
                // holiday property when there is one. Otherwise it picks a property named
                // "holiday".
                if (string.IsNullOrEmpty(holidayName)) {
                    if (context.PeriodInfo != null) {
                        holidayItem = context.PeriodInfo.HolidayProperty;
                    } else {
                        holidayItem = context.GetProperty("holiday");
                    }
                } else { 
                    holidayItem = context.GetProperty(holidayName);
                }

                // If the named property is not found, the default calendar stays in use, with no
                // error.
                if (holidayItem != null) {
                    holidayProvider = new ContextHolidayCalendar(context, holidayItem);
                }
            }

            // Steps one day at a time in the direction of the offset, counting only days the
            // calendar says are not holidays. The result is the day on which the count reaches X.
            // If the two days after the start are holidays and the third is not, WORKDAY(start,1)
            // returns that third day.
            int sign = workDays > 0 ? 1 : -1;
            int work = 0;
            DateTime d = baseDate.Date;
            while (work != workDays) {
                d = d.AddDays(sign);

                if (!(holidayProvider.IsHoliday(d))) {
                    work += sign;
                }
            }

            return CellValue.FromValue(d);
        }

        /// <summary>
        /// 期間内の営業日数を取得する
        /// </summary>
        [Function("NETWORKDAYS"
            , FunctionCategory.DateTime
            , 2
            , "■NETWORKDAYS(開始日, 終了日)→整数\r\n" +
                "		指定した開始日から終了日までの休日を除いた日数を返します。\r\n" +
                "		■NETWORKDAYS(開始日, 終了日,休日エンティティ名)→整数\r\n" +
                "		指定した開始日から終了日までの休日を除いた日数を返します。\r\n" +
                "		■NETWORKDAYS(開始日, 終了日,コンテキスト名,休日項目名)→整数\r\n" +
                "		指定した開始日から終了日までの休日を除いた日数を返します。")]
        private static CellValue FuncNetWorkDays(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, 4, out retVal)) {
                return retVal;
            }

            DateTime startDate = expr.GetArgument<DateTime>(0, current);
            DateTime endDate = expr.GetArgument<DateTime>(1, current);

            // An empty start or end gives 0 rather than an error.
            if (startDate == DateTime.MinValue || endDate == DateTime.MinValue) {
                return CellValue.FromValue(0);
            }
            // The same calendar day counts as 1 before any calendar is consulted, even if that day
            // is a holiday.
            if (startDate.Date == endDate.Date) {
                return CellValue.FromValue(1);
            }

            // The calendar is chosen exactly as in WORKDAY, with the same fallbacks but different
            // error codes.
            IHolidayCalendar holidayProvider = DefaultHolidayCalendar.Instance;

            if (expr.ArgumentCount == 3) {
                Entity entity = expr.GetArgument<Entity>(2, current);
                if (entity == null) {
                    string entName = expr.GetArgument<string>(2, current);
                    return CreateError("CTV-21E", "エンティティが見つかりません。" + entName, expr);
                }
                holidayProvider = new EntityHolidayCalendar(entity);

            } else if (expr.ArgumentCount == 4) {
                Context context = expr.GetArgument<Context>(2, current);
                if (context == null) {
                    string contName = expr.GetArgument<string>(2, current);
                    return CreateError("CTV-22E", "コンテキストが見つかりません。" + contName, expr);
                }

                string holidayName = expr.GetArgument<string>(3, current);
                Context.Property holidayItem;
                if (string.IsNullOrEmpty(holidayName)) {
                    if (context.PeriodInfo != null) {
                        holidayItem = context.PeriodInfo.HolidayProperty;
                    } else {
                        holidayItem = context.GetProperty("holiday");
                    }
                } else {
                    holidayItem = context.GetProperty(holidayName);
                }

                if (holidayItem != null) {
                    holidayProvider = new ContextHolidayCalendar(context, holidayItem);
                }
            }

            // The sign only sets the direction of the walk. The count itself is of calendar dates,
            // since the loop compares only the date parts.
            int sign = startDate < endDate ? 1 : -1;
            // Starts one day before the start date, so the loop counts both ends. From a Monday to
            // the Wednesday with no holidays, it checks Monday, Tuesday and Wednesday and gives 3.
            DateTime calDate = startDate.Date.AddDays(-sign);
            int days = 0;

            while (calDate != endDate.Date) {
                calDate = calDate.AddDays(sign);
                if (!(holidayProvider.IsHoliday(calDate))) {
                    days++;
                }
            }

            // A reversed range walks backward over the same days and is negated. From the
            // Wednesday back to the Monday gives -3.
            return CellValue.FromValue(days * sign);
        }
        #endregion

        #region 2: 計算

        /// <summary>
        /// 数値の四捨五入を行う
        /// </summary>
        [Function("ROUND"
            , FunctionCategory.Calculation
            , 1
            , "■ROUND(数値X〈,整数D〉)→数値\r\n" +
                "		数値XをD桁目で四捨五入します。Dを省略すると整数")]
        private static CellValue FuncRound(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            // Integer and Double inputs are rounded in double. Every other type, including the
            // default Decimal, is rounded in decimal, which avoids binary fractions. An omitted
            // digit count reads as 0.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(RoundDecimal(firstValue.GetValue<double>(current),
                        expr.GetArgument<int>(1, current)));
                default:
                    return CellValue.FromValue(RoundDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<int>(1, current)));
            }
        }

        /// <summary>
        /// 数値の切り上げを行う
        /// </summary>
        [Function("ROUNDUP"
            , FunctionCategory.Calculation
            , 1
            , "■ROUNDUP(数値X〈,整数D〉)→数値\r\n" +
                "		数値XをD桁目で切り上げます。Dを省略すると整数")]
        private static CellValue FuncRoundUp(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            // Same type dispatch and default digit count as ROUND.
            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(RoundUpDecimal(firstValue.GetValue<double>(current), 
                        expr.GetArgument<int>(1, current)));
                default:
                    return CellValue.FromValue(RoundUpDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<int>(1, current)));
            }
        }

        /// <summary>
        /// 数値を切り捨てる
        /// </summary>
        [Function("ROUNDDOWN"
            , FunctionCategory.Calculation
            , 1
            , "■ROUNDDOWN(数値X〈,整数D〉)→数値\r\n" +
                "		数値を指定した桁数で切り捨てます。TRUNCと同じ")]
        private static CellValue FuncRoundDown(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {
            // Shares TRUNC's code. Error messages still say ROUNDDOWN, because CreateError uses
            // the name stored in the node.
            return FuncTrunc(expr, current, dataType);
        }

        /// <summary>
        /// 数値を切り捨てる
        /// </summary>
        [Function("TRUNC"
            , FunctionCategory.Calculation
            , 1
            , "■TRUNC(数値X〈,整数D〉)→数値\r\n" +
                "		数値を指定した桁数で切り捨てます。ROUNDDOWNと同じ")]
        private static CellValue FuncTrunc(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            // Same dispatch as ROUND.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(TruncDecimal(firstValue.GetValue<double>(current),
                        expr.GetArgument<int>(1, current)));
                default:
                    return CellValue.FromValue(TruncDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<int>(1, current)));
            }
        }

        /// <summary>
        /// 値を基準値の倍数に近い値に切り上げます。
        /// </summary>
        [Function("CEILING"
            , FunctionCategory.Calculation
            , 1
            , "■CEILING(数値X〈,基準値〉)→数値\r\n" +
                "		数値Xを基準値の倍数に近い値に切り上げます。")]
        private static CellValue FuncCeiling(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            // An omitted base reads as 0, which CeilingDecimal treats as plain rounding up to an
            // integer.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(CeilingDecimal(firstValue.GetValue<double>(current),
                        expr.GetArgument<double>(1, current)));
                default:
                    return CellValue.FromValue(CeilingDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<decimal>(1, current)));
            }
        }


        /// <summary>
        /// 値を基準値の倍数に近い値に切り下げます。
        /// </summary>
        [Function("FLOOR"
            , FunctionCategory.Calculation
            , 1
            , "■FLOOR(整数〈,基準値〉)→数値\r\n" +
                "		値を基準値の倍数に近い値に切り下げます。")]
        private static CellValue FuncFloor(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, 2, out retVal)) {
                return retVal;
            }

            // An omitted base reads as 0, which FloorDecimal treats as plain rounding down to an
            // integer.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(FloorDecimal(firstValue.GetValue<double>(current),
                        expr.GetArgument<double>(1, current)));
                default:
                    return CellValue.FromValue(FloorDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<decimal>(1, current)));
            }
        }

        /// <summary>
        /// 値を切り捨てて、最も近い小数のない整数にします。
        /// </summary>
        [Function("INT"
            , FunctionCategory.Calculation
            , 1
            , "■INT(数値X)→整数\r\n" +
                "		Xを切り捨てます。")]
        private static CellValue FuncInt(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Rounds toward negative infinity, not toward zero. INT(2.7) is 2, but INT(-2.5) is
            // -3.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(Math.Floor(firstValue.GetValue<double>(current)));
                default:
                    return CellValue.FromValue(Math.Floor(firstValue.GetValue<decimal>(current)));
            }
        }

        /// <summary>
        ///  2 つの数値を除算した余りを返す
        /// </summary>
        [Function("MOD"
            , FunctionCategory.Calculation
            , 2
            , "■MOD(数値X, 除数)→数値\r\n" +
                "		Xを除数で割った時の剰余を求めます。")]
        private static CellValue FuncMod(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            // The range form of CheckArgNum with both limits at 2 requires exactly two arguments.
            // Its error codes differ from the single-count form.
            if (!CheckArgNum(expr, 2, 2, out retVal)) {
                return retVal;
            }

            // Same dispatch as ROUND. A zero divisor gives NaN on the double path, and a
            // DivideByZeroException on the decimal path, which Evaluate turns into an error value.
            CellValue firstValue = expr.GetArgument(0, current);
            Model.DataTypes type = firstValue.DataType;
            switch (type) {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                    return CellValue.FromValue(ModDecimal(firstValue.GetValue<double>(current),
                        expr.GetArgument<double>(1, current)));
                default:
                    return CellValue.FromValue(ModDecimal(firstValue.GetValue<decimal>(current),
                        expr.GetArgument<decimal>(1, current)));
            }
        }
        #endregion

        #region 3: 論理

        /// <summary>
        /// 条件の真偽値に対応して値を選択します。真偽値が真の時は値1を返し、偽の
        /// 時は値2を返します。
        /// </summary>
        [Function("IF"
            , FunctionCategory.Calculation
            , 3
            , "■IF(真偽値, 値1, 値2)→値\r\n" +
                "		条件の真偽値に対応して値を選択します。真偽値が真の時は値1を返し、" +
                "偽の時は値2を返します。")]
        private static CellValue FuncIf(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 3, out retVal)) {
                return retVal;
            }

            CellValue retIntp;
            // The condition is evaluated first, and only the chosen branch is evaluated after it,
            // in the type the caller asked for. An error in the other branch never surfaces.
            if (expr.GetArgument<bool>(0, current)) {
                retIntp = expr.GetArgument(1, current, dataType);
            } else {
                retIntp = expr.GetArgument(2, current, dataType);
            }
            return retIntp;
        }

        /// <summary>
        /// 第 1 引数が未入力でない場合は、第 1 引数の値をそのまま返します。
        /// </summary>
        [Function("NZ"
            , FunctionCategory.Calculation
            , 2
            , "■NZ(値, 代替値)→値\r\n" +
                "		値が未入力でない場合は値をそのまま返し、未入力の場合は代替値を返します。")]
        private static CellValue FuncNZ(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            CellValue retIntp;

            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            // The value is evaluated in the caller's type. When it is neither null nor empty, its
            // whole CellValue is returned, type included.
            CellValue childData = expr.GetArgument(0, current, dataType);
            if (Model.IsNullOrEmpty(childData.Value)) {
                // The replacement is evaluated only when the first value is null or empty.
                retIntp = expr.GetArgument(1, current, dataType);
            } else {
                retIntp = childData;
            }

            return retIntp;
        }

        /// <summary>
        /// 値が未入力かどうかを返す
        /// </summary>
        [Function("ISNULL"
            , FunctionCategory.Calculation
            , 1
            , "■ISNULL(値)→真偽値\r\n" +
                "		値が未入力であれば真を返します。")]
        private static CellValue FuncIsNull(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            CellValue childData = expr.GetArgument(0, current);
            // Uses the same emptiness test as NZ, so ISNULL is true exactly when NZ would use its
            // replacement.
            bool ret = Model.IsNullOrEmpty(childData.Value);
            return CellValue.FromValue(ret);
        }

        /// <summary>
        /// 「いずれかの引数」が「TRUE」であるかどうかを確認します。
        /// "1"以上が引数として使えます。
        /// </summary>
        [Function("OR"
            , FunctionCategory.Calculation
            , 2
            , "■OR(真偽値1, [真偽値2], ...)→真偽値\r\n" +
                "		真偽値1と真偽値2のどちらかが真の時、真を返します。")]
        private static CellValue FuncOr(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            // Requires at least one argument, with no upper limit, since -1 turns off the maximum.
            if (!CheckArgNum(expr, 1, -1, out retVal)) {
                return retVal;
            }

            bool ret = false;
            // Stops at the first true argument, so later arguments are not evaluated and their
            // errors do not appear.
            for (int i = 0; i < expr.ArgumentCount; i++) {
                if (expr.GetArgument<bool>(i, current)) {
                    ret = true;
                    break;
                }
            }
            return CellValue.FromValue(ret);
        }

        /// <summary>
        /// 「すべての引数」が「TRUE」であることを確認します。
        /// </summary>
        [Function("AND"
            , FunctionCategory.Calculation
            , 2
            , "■AND(真偽値1, [真偽値2], ...)→真偽値\r\n" +
                "		真偽値1と真偽値2がどちらも真の時、真を返します。")]
        private static CellValue FuncAnd(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            // Same limits as OR: at least one argument, no maximum.
            if (!CheckArgNum(expr, 1, -1, out retVal)) {
                return retVal;
            }

            bool ret = true;
            // Stops at the first false argument, so later arguments are not evaluated.
            for (int i = 0; i < expr.ArgumentCount; i++) {
                if (!expr.GetArgument<bool>(i, current)) {
                    ret = false;
                    break;
                }
            }
            return CellValue.FromValue(ret);
        }

        /// <summary>
        /// 「引数」が「FALSE」であるかどうかを調べます。
        /// </summary>
        [Function("NOT"
            , FunctionCategory.Calculation
            , 1
            , "■NOT(真偽値1)→真偽値\r\n" +
                "		真偽値1が、真の時は偽を返し、偽の時は真を返します。")]
        private static CellValue FuncNot(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {
            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }
            // The single argument is converted to bool by GetArgument<bool> before it is negated.
            return CellValue.FromValue(!expr.GetArgument<bool>(0, current));
        }
        #endregion

        #region 関数から呼ぶメソッド
        //数字の四捨五入を行う
        private static double RoundDecimal(double value, int digits) {
            // Shifts the value by 10^digits, rounds halves away from zero, and shifts back.
            // ROUND(2.345,2) gives 234.5, then 235, then 2.35. A negative digit count rounds to
            // the left of the point: ROUND(1234,-2) gives 12.34, then 12, then 1200.
            double k = Math.Pow(10, digits);
            return Math.Round(value * k, MidpointRounding.AwayFromZero) / k;
        }

        private static decimal RoundDecimal(decimal value, int digits) {
            // The factor is worked out in double and then cast to decimal, so a negative digit
            // count gives a fractional factor such as 0.01.
            decimal k = (decimal)Math.Pow(10, digits);
            return Math.Round(value * k, MidpointRounding.AwayFromZero) / k;
        }

        private static double RoundUpDecimal(double value, int digits) {
            // Rounds away from zero. Positive values go up and others go down. ROUNDUP(1.21,1) is
            // 1.3, and ROUNDUP(-1.21,1) goes from -12.1 to floor -13, which is -1.3.
            double k = Math.Pow(10, digits);
            return value > 0 ?
                Math.Ceiling(value * k) / k :
                Math.Floor(value * k) / k;
        }

        private static decimal RoundUpDecimal(decimal value, int digits) {
            // Decimal version of the same away-from-zero rule.
            decimal k = (decimal)Math.Pow(10, digits);
            return value > 0 ?
                Math.Ceiling(value * k) / k :
                Math.Floor(value * k) / k;
        }

        //数字の切り捨てを行う
        private static double TruncDecimal(double value, int digits) {
            // Truncates toward zero at the given digit. TRUNC(-1.29,1) goes from -12.9 to -12,
            // which is -1.2.
            double k = Math.Pow(10, digits);
            return Math.Truncate(value * k) / k;
        }

        private static decimal TruncDecimal(decimal value, int digits) {
            // Decimal version of the same truncation.
            decimal k = (decimal)Math.Pow(10, digits);
            return Math.Truncate(value * k) / k;
        }

        private static double CeilingDecimal(double value, double unit) {
            // A zero base would mean dividing by zero, so it means plain Math.Ceiling instead.
            if (unit == 0) {
                return Math.Ceiling(value);
            }
            // Divides, rounds up toward positive infinity, and multiplies back. CEILING(7,3) goes
            // from 2.33 to 3, which is 9. CEILING(-7,3) goes from -2.33 to -2, which is -6.
            return Math.Ceiling(value / unit) * unit;
        }

        private static decimal CeilingDecimal(decimal value, decimal unit) {
            // Decimal version: a zero base means plain Math.Ceiling.
            if (unit == 0) {
                return Math.Ceiling(value);
            }
            return Math.Ceiling(value / unit) * unit;
        }

        private static double FloorDecimal(double value, double unit) {
            // A zero base means plain Math.Floor, for the same reason as in CeilingDecimal.
            if (unit == 0) {
                return Math.Floor(value);
            }
            // FLOOR(7,3) goes from 2.33 to 2, which is 6. FLOOR(-7,3) goes from -2.33 to -3, which
            // is -9.
            return Math.Floor(value / unit) * unit;
        }

        private static decimal FloorDecimal(decimal value, decimal unit) {
            // Decimal version: a zero base means plain Math.Floor.
            if (unit == 0) {
                return Math.Floor(value);
            }
            return Math.Floor(value / unit) * unit;
        }

        private static double ModDecimal(double num, double div) {
            // A floored remainder, so the result has the divisor's sign. MOD(-7,3) is -7 - 3*(-3)
            // = 2, and MOD(7,-3) is 7 - (-3)*(-3) = -2.
            return num - div * Math.Floor(num / div);
        }

        private static decimal ModDecimal(decimal num, decimal div) {
            // Decimal version of the floored remainder. A zero divisor throws here.
            return num - div * Math.Floor(num / div);
        }

        #region 0. チェック用

        private static bool CheckArgNum(FormulaFunction expr, int argNum,
            out CellValue runtimeError) {

            // Too few and too many arguments get different codes, and both messages state the
            // exact count. The success path builds an ordinary value so that callers can test
            // Succeeded either way.
            if (expr.ArgumentCount < argNum) {
                runtimeError = CreateError("CTV-91E", "指定する引数は" + argNum + "つです。引数が足りません", expr);
            } else if (argNum < expr.ArgumentCount) {
                runtimeError = CreateError("CTV-92E", "指定する引数は" + argNum + "つです。引数が多すぎます", expr);
            } else {
                runtimeError = CellValue.FromValue(0);
            }
            return runtimeError.Succeeded;
        }

        private static bool CheckArgNum(FormulaFunction expr, int argNumMin, int argNumMax,
            out CellValue runtimeError) {

            // -1 turns off a limit. CheckArgNum(expr, 1, -1) accepts any count from one upward,
            // and (2, 4) accepts two to four arguments.
            if (expr.ArgumentCount < argNumMin && argNumMin != -1) {
                runtimeError = CreateError("CTV-93E", "指定する引数は" + argNumMin + "つ以上です。引数が足りません", expr);
            } else if (argNumMax < expr.ArgumentCount && argNumMax != -1) {
                runtimeError = CreateError("CTV-94E", "指定する引数は" + argNumMax + "つまでです。引数が多すぎます", expr);
            } else {
                runtimeError = CellValue.FromValue(0);
            }
            return runtimeError.Succeeded;
        }

        private static CellValue CreateError(string errcode, string errmsg, FormulaFunction expr) {
            // Puts the function's stored name and a fixed marker before the message, so every
            // error names the function it came from.
            return CellValue.FromError(errcode, expr.Name + "関数:" + errmsg, expr);
        }

        #endregion
        #endregion

        #region 4: 文字列

        /// <summary>
        /// 文字列の左から指定した文字数の文字を返します。
        /// </summary>
        [Function("LEFT"
            , FunctionCategory.Strings
            , 1
            , "■LEFT(文字列X〈,整数Y〉)→文字列\r\n" +
                "		Xの左からY文字分の文字列を返します。Yを省略した時は1とみなします。")]
        private static CellValue FuncLeft(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            // LEFT checks its count itself, because the second argument is optional. One argument
            // takes 1 character.
            int letNum = 0;
            if (expr.ArgumentCount == 1) {
                letNum = 1;
            } else if (expr.ArgumentCount == 2) {
                letNum = expr.GetArgument<int>(1, current);
                if (letNum < 0) {
                    return CreateError("CTV-04E", "文字数が正しくありません", expr);
                }
            } else {
                CellValue retVal;
                // Only counts of zero or three and more reach this branch, and the range check
                // always flags those counts, so retVal is an error.
                CheckArgNum(expr, 1, 2, out retVal);
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            string retStr;
            if (value != null) {
                // The length is capped at the string's length. LEFT("abc",5) gives "abc", and a
                // count of 0 gives an empty string.
                retStr = value.Substring(0, Math.Min(letNum, value.Length));
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列の右から指定した文字数の文字を返します。
        /// </summary>
        [Function("RIGHT"
            , FunctionCategory.Strings
            , 1
            , "■RIGHT(文字列X〈,整数Y〉)→文字列\r\n" +
                "		Xの右からY文字分の文字列を返します。Yを省略した時は1とみなします。")]
        private static CellValue FuncRight(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            int letNum = 0;
            if (expr.ArgumentCount == 1) {
                letNum = 1;
            } else if (expr.ArgumentCount == 2) {
                letNum = expr.GetArgument<int>(1, current);
                if (letNum < 0) {
                    return CreateError("CTV-05E", "文字数が正しくありません", expr);
                }
            } else {
                CellValue retVal;
                // Reached only for counts outside 1 to 2, which this check always rejects.
                if (!CheckArgNum(expr, 1, 2, out retVal)) {
                    return retVal;
                }
            }

            string value = expr.GetArgument<string>(0, current);
            string retStr;
            if (value != null) {
                // RIGHT("abc",5) is capped to 3 characters. RIGHT("abcdef",2) takes
                // Substring(4,2), which is "ef".
                if (value.Length < letNum) {
                    letNum = value.Length;
                }
                retStr = value.Substring(value.Length - letNum, letNum);
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列の指定した文字位置から指定した文字数の文字を返します。
        /// </summary>
        [Function("MID"
            , FunctionCategory.Strings
            , 3
            , "■MID(文字列X, 整数S, 整数L)→文字列\r\n" +
                "		XをS文字目からL文字分の文字列を返します。")]
        private static CellValue FuncMid(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 3, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            // Positions are 1-based for the user and 0-based below. A start of 0 or less is an
            // error.
            int start = expr.GetArgument<int>(1, current) - 1;
            if (start < 0) {
                return CreateError("CTV-06E", "開始位置が正しくありません", expr);
            }

            int letNum = expr.GetArgument<int>(2, current);
            if (letNum < 0) {
                return CreateError("CTV-07E", "文字数が正しくありません", expr);
            }

            string retStr;
            if (value != null) {
                // MID("abcdef",3,2) is "cd". MID("abc",2,5) runs past the end and returns the
                // rest, "bc". A start past the end, as in MID("abc",5,1), gives an empty string.
                if (start + letNum > value.Length) {
                    if (value.Length - start < 0) {
                        retStr = "";
                    } else {
                        retStr = value.Substring(start, value.Length - start);
                    }
                } else {
                    retStr = value.Substring(start, letNum);
                }
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列の文字数を返します。
        /// </summary>
        [Function("LEN"
            , FunctionCategory.Strings
            , 1
            , "■LEN(文字列X)→整数\r\n" +
                "		Xの文字数を取得します。")]
        private static CellValue FuncLen(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // An omitted or null string has length 0, not an error.
            string value = expr.GetArgument<string>(0, current);

            int retInt;
            if (value != null) {
                retInt = value.Length;
            } else {
                retInt = 0;
            }
            return CellValue.FromValue(retInt);
        }

        /// <summary>
        /// 指定した文字列を、読み取り対象の文字列の指定位置以降から検索し、最初に
        /// 見つかった場所を返す
        /// </summary>
        [Function("FIND"
            , FunctionCategory.Strings
            , 2
            , "■FIND(文字列X, 文字列Y〈, 整数S〉)→整数\r\n" +
                "		YのS文字目を起点にして、Xが最初に見つかった文字位置を返します。見つからないときは-1を返します。\r\n" +
                "		")]
        private static CellValue FuncFind(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, 3, out retVal)) {
                return retVal;
            }

            string value1 = expr.GetArgument<string>(0, current);
            string value2 = expr.GetArgument<string>(1, current);

            // The third argument is optional. An omitted start reads as 0 and is treated as 1.
            int startPos = expr.GetArgument<int>(2, current);
            if (startPos < 0) {
                return CreateError("CTV-08E", "開始位置が正しくありません", expr);
            }
            if (startPos == 0) {
                startPos = 1;
            }

            int retInt;
            // Checks for an empty text to search first: if the text is empty the result is -1,
            // even when the value searched for is also empty.
            if (string.IsNullOrEmpty(value2)) {
                retInt = -1;
            } else if (string.IsNullOrEmpty(value1)) {
                // An empty value searched for matches at the start position itself.
                retInt = startPos;
            } else {
                // String.IndexOf(string,int) compares using the current culture.
                // FIND("b","abcb",3) searches from index 2, finds index 3, and returns 4, since
                // the result is 1-based. A start beyond the end of the text throws, and Evaluate
                // reports that as an error.
                int i = value2.IndexOf(value1, startPos - 1);
                if (i == -1) {
                    retInt = -1;
                } else {
                    retInt = i + 1;
                }
            }
            return CellValue.FromValue(retInt);
        }

        /// <summary>
        /// Textを指定した書式で返す。。
        /// </summary>
        [Function("TEXT"
            , FunctionCategory.Strings
            , 2
            , "■TEXT(数値X, 文字列F)→文字列\r\n" +
                "		XをFの書式に整形して返します。\r\n" +
                "		■TEXT(項目名P)→文字列\r\n" +
                "		Pの値を書式に整形後の文字列を返します。")]
        private static CellValue FuncText(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            object number;
            string format;
            decimal number2;

            if (expr.ArgumentCount == 2) {
                // The value is read untyped so that the format can apply to any kind of value.
                number = expr.GetArgument<object>(0, current);
                format = expr.GetArgument<string>(1, current);

                // Text that parses as a decimal is converted first, so numeric formats apply to
                // numbers stored as strings.
                if (number is string) {
                    if (Model.TryCastDecimal((string)number, out number2)) {
                        number = number2;
                    }
                }

                return CellValue.FromValue(Model.CastString(number, format));
            } else if (expr.ArgumentCount == 1) {//プロパティ参照専用
                 // The one-argument form needs the argument to evaluate to a property. The
                 // property's current value is formatted with the property's own display settings.
                 Context.Property formatProperty = expr.GetArgument<Context.Property>(0,
                    current);
                 if (formatProperty != null) {
                     object val = current.GetPropertyValue(formatProperty);
                     return CellValue.FromValue(Model.CastStringForDisplay(val, formatProperty));
                 } else {
                     return CellValue.FromValue(null);
                 }
            } else {
                CellValue retVal;
                // Reached for zero or three and more arguments. The exact-count check always fails
                // there and supplies the error.
                CheckArgNum(expr, 2, out retVal);
                return retVal;
            }
        }

        /// <summary>
        /// 値をすべて大文字に変換します。
        /// </summary>
        [Function("UPPER"
            , FunctionCategory.Strings
            , 1
            , "値をすべて大文字に変換して返します。\r\n" +
                "		UPPER(文字列)→文字列")]
        private static CellValue FuncUpper(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            string retStr;
            if (value != null) {
                // String.ToUpper uses the current culture. A null input stays null instead of
                // becoming an empty string.
                retStr = value.ToUpper();
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// Upperの逆
        /// </summary>
        [Function("LOWER"
            , FunctionCategory.Strings
            , 1
            , "■LOWER(文字列X)→文字列\r\n" +
                "		Xをすべて小文字に変換して返します。")]
        private static CellValue FuncLower(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            string retStr;
            if (value != null) {
                // String.ToLower uses the current culture. A null input stays null.
                retStr = value.ToLower();
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列の先頭と末尾のスペースを削除します。
        /// </summary>
        [Function("TRIM"
            , FunctionCategory.Strings
            , 1
            , "■TRIM(文字列S)→文字列\r\n" +
                "		Sの先頭と末尾のスペースを削除して返します。")]
        private static CellValue FuncTrim(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            string retStr;
            if (value != null) {
                // String.Trim() removes every leading and trailing white-space character, not only
                // the ASCII space.
                retStr = value.Trim();
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列に含まれる指定した文字を別の指定した文字で置換
        /// </summary>
        [Function("SUBSTITUTE"
            , FunctionCategory.Strings
            , 3
            , "■SUBSTITUTE(文字列S,文字列T,文字列R〈,数C〉)→文字列\r\n" +
                "		SからTを探してRに置き換えます。Cが指定されたときはC個目のTだけを置き換えます")]
        private static CellValue FuncSubstitute(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 3, 4, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            // A null source gives null before the other arguments are evaluated.
            if (value == null) {
                return CellValue.FromValue(null);
            }

            string oldString = expr.GetArgument<string>(1, current);
            string newString = expr.GetArgument<string>(2, current);
            string retString;

            if (expr.ArgumentCount == 3) {
                // With no occurrence number, every match is replaced. An empty string to find
                // makes String.Replace throw, which ends as an error value.
                retString = value.Replace(oldString, newString);
            } else {
                int targetNumber = expr.GetArgument<int>(3, current);
                int serchPosition = 0;
                int counter = 0;
                while (true) {
                    // Finds the C-th occurrence and replaces only that one. Occurrence numbers of
                    // 0 or less, or above the number of matches, leave the text unchanged.
                    serchPosition = value.IndexOf(oldString, serchPosition);
                    if (serchPosition == -1) {
                        break;
                    }

                    counter++;
                    if (counter == targetNumber) {
                        value = value.Substring(0, serchPosition) + newString +
                            value.Substring(serchPosition + oldString.Length);
                        break;
                    }

                    // The search moves on by one character, not by the match length, so
                    // overlapping matches count. SUBSTITUTE("aaa","aa","X",2) finds index 0 and
                    // then index 1, and gives "aX".
                    serchPosition++;
                }
                retString = value;
            }
            return CellValue.FromValue(retString);
        }

        /// <summary>
        /// 文字列の指定した位置から指定した文字数分を、別の文字列に置き換えます。
        /// </summary>
        [Function("REPLACE"
            , FunctionCategory.Strings
            , 4
            , "■REPLACE(文字列T,数値T,数値L, 文字列R)→文字列\r\n" +
                "		TのS文字目からL文字分をRに取り替えます。")]
        private static CellValue FuncReplace(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 4, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            // Same 1-based start rule and error codes as MID.
            int start = expr.GetArgument<int>(1, current) - 1;
            if (start < 0) {
                return CreateError("CTV-06E", "開始位置が正しくありません", expr);
            }

            int letNum = expr.GetArgument<int>(2, current);
            if (letNum < 0) {
                return CreateError("CTV-07E", "文字数が正しくありません", expr);
            }

            // A null replacement joins as an empty string, so the range is simply removed.
            string changeStr = expr.GetArgument<string>(3, current);

            string retStr;
            if (value != null) {
                // REPLACE("abcdef",2,3,"X"): keeps "a", inserts "X", and resumes at index 4, which
                // gives "aXef". Both positions are cut at the end of the string, as in MID:
                // REPLACE("abc",2,5,"X") gives "aX" and REPLACE("abc",5,1,"X") gives "abcX".
                retStr = value.Substring(0, Math.Min(start, value.Length)) + changeStr +
                    value.Substring(Math.Min(start + letNum, value.Length));
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 半角文字を全角文字に変換します。
        /// </summary>
        [Function("JIS"
            , FunctionCategory.Strings
            , 1
            , "■JIS(文字列X)→文字列\r\n" +
                "		Xをすべて全角文字に変換して返します。")]
        private static CellValue FuncJIS(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);
            string retStr;
            if (value != null) {
                // Null stays null. Only a non-null string is converted to full-width form by
                // StringUtils.
                retStr = StringUtils.StringConvert(value, StringUtils.StrConvType.全角);
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 全角文字を半角文字に変換します。
        /// </summary>
        [Function("ASC"
            , FunctionCategory.Strings
            , 1
            , "■ASC(文字列X)→文字列\r\n" +
                "		Xをすべて半角文字に変換して返します。")]
        private static CellValue FuncAsc(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            string retStr;
            if (value != null) {
                // Null stays null. Only a non-null string is converted to half-width form by
                // StringUtils.
                retStr = StringUtils.StringConvert(value, StringUtils.StrConvType.半角);
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// ASCIIコードによる文字番号から代表する文字を返します。
        /// </summary>
        [Function("CHAR"
            , FunctionCategory.Strings
            , 1
            , "■CHAR(整数X)→文字列\r\n" +
                "		Xを文字番号から文字に変換して返します。")]
        private static CellValue FuncChar(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            int charNo = expr.GetArgument<int>(0, current);
            // The int is cut to its low 8 bits, so 321 and 65 give the same character. Bytes above
            // 127 decode as '?' under Encoding.ASCII.
            return CellValue.FromValue(Encoding.ASCII.GetString(new byte[1] { (byte)charNo }));
        }

        /// <summary>
        /// Unicodeによる文字番号から代表する文字を返します。
        /// </summary>
        [Function("UNICHAR"
            , FunctionCategory.Strings
            , 1
            , "■UNICHAR(整数X)→文字列\r\n" +
                "		Xを文字番号からUnicode文字に変換して返します。")]
        private static CellValue FuncUniChar(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // The int becomes four bytes, which are decoded as two UTF-16 code units. For values
            // up to 0xFFFF the second unit is zero and TrimEnd removes it, leaving one character.
            // UNICHAR(0) gives an empty string.
            byte[] char2 = BitConverter.GetBytes(expr.GetArgument<int>(0, current));
            return CellValue.FromValue(Encoding.Unicode.GetString(char2).TrimEnd('\0'));
        }

        /// <summary>
        /// 指定した文字列のよみがなを返します。
        /// </summary>
        [Function("PHONETIC"
            , FunctionCategory.Others
            , 1
            , "■PHONETIC(文字列X)→文字列\r\n" +
                "		Xのよみがなを返します。")]
        private static CellValue FuncPhonetic(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string str = expr.GetArgument<string>(0, current);

            string retStr;
            if (str != null) { 
                // Null stays null. Otherwise the reading is whatever PhoneticConverter returns.
                retStr = PhoneticConverter.GetPhoneticReading(str);
            } else {
                retStr = null;
            }
            return CellValue.FromValue(retStr);
        }

        /// <summary>
        /// 文字列を表す式を評価します。
        /// </summary>
        [Function("EVAL"
            , FunctionCategory.Others
            , 1
            , "■EVAL(文字列X)→値\r\n" +
                "		Xを式として評価してその結果を返します。")]
        private static CellValue FuncEval(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string value = expr.GetArgument<string>(0, current);

            // A null argument gives the empty String value, and no expression is built.
            if (value == null) {
                return CellValue.FromDataType(Model.DataTypes.String);
            }

            // The text is parsed as a new expression and evaluated by the same evaluator, so it
            // sees the same current context as the calling formula.
            ExpressionSet set = new ExpressionSet(value, current, Model.DataTypes.String);
            return current.Evaluate(set);
        }

        /// <summary>
        /// 指定したコンテキストの行数を返します。
        /// </summary>
        [Function("ROWS"
            , FunctionCategory.Others
            , 1
            , "■ROWS(コンテキスト名X)→整数\r\n" +
                "		コンテキストXに表示されている行数を返します。")]
        private static CellValue FuncRows(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            string contName = expr.GetArgument<string>(0, current);
            if (contName != null) {
                Context cont = current.CurrentProject.GetContext(contName);
                if (cont != null) {
                    // The context is refreshed before counting, so the count reflects its current
                    // visible rows rather than a stale list.
                    cont.Refresh();
                    return CellValue.FromValue(cont.ViewRecordList.Count);
                }
            }
            // Reached both for a null name and for an unknown one. With a null name the message
            // starts with no name.
            return CreateError("CTV-09E", contName + "というコンテキストが見つかりません。", expr);
        }
        #endregion

        #region 5: その他

        /// <summary>
        /// 0 から 1.0 の間の乱数を返す関数
        /// </summary>
        [Function("RAND"
            , FunctionCategory.Others
            , 0
            , "■RAND()→数値\r\n" +
                "		0から1.0未満までの乱数を返します。")]
        private static CellValue FuncRand(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {
            // The generator is created lazily on the first RAND call and shared by later ones.
            if (s_rnd == null) {
                s_rnd = new Random();
            }
            return CellValue.FromValue(s_rnd.NextDouble());
        }

        /// <summary>
        /// 文字列を結合します。
        /// </summary>
        [Function("TEXTJOIN"
            , FunctionCategory.Others
            , 2
            , "■TEXTJOIN(文字列,リスト型項目)→文字列\r\n" +
                "		リストの内容を結合します。")]
        private static CellValue FuncTextJoin(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            string link = expr.GetArgument<string>(0, current);
            // The second argument must convert to a list. Anything that converts to null gives an
            // empty string.
            IList ilist = expr.GetArgument<IList>(1, current);

            if (ilist != null) {
                StringBuilder strb = new StringBuilder();
                int num = ilist.Count;
                for (int i = 0; i < num; i++) {
                    // A separator goes in only once the output is non-empty, so leading items that
                    // cast to empty text add no separators. Joining "", "a" and "b" with "," gives
                    // "a,b".
                    if (strb.Length > 0) {
                        strb.Append(link);
                    }
                    strb.Append(Model.CastString(ilist[i]));
                }
                return CellValue.FromValue(strb.ToString());
            }
            return CellValue.FromValue("");
        }

        /// <summary>
        /// リストの要素数を返します。
        /// </summary>
        [Function("COUNT"
            , FunctionCategory.Others
            , 1
            , "■COUNT(リスト型項目)→整数\r\n" +
                "		リストの要素数を返します。")]
        private static CellValue FuncCount(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // A value that does not convert to a list counts as 0 rather than an error.
            IList ilist = expr.GetArgument<IList>(0, current);
            if (ilist != null) {
                return CellValue.FromValue(ilist.Count);
            }
            return CellValue.FromValue(0);
        }

        /// <summary>
        /// 指定した文字を指定の回数だけ繰り返す
        /// </summary>
        [Function("REPT"
            , FunctionCategory.Strings
            , 2
            , "■REPT(文字列C, 数値X)→文字列\r\n" +
                "		Cの文字をX回続けた文字列を返します。")]
        private static CellValue FuncRept(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            string targetValue = expr.GetArgument<string>(0, current);
            int number = expr.GetArgument<int>(1, current);

            // Missing text is an error, unlike the other string functions, which pass null
            // through.
            if (Model.IsNull(targetValue)) {
                return CreateError("CTV-10F", "繰り返す文字を指定して下さい。", expr);
            }

            // The capacity is the final length. A negative count makes the StringBuilder
            // constructor throw, which ends as an error value. A count of 0 gives an empty string.
            StringBuilder strb = new StringBuilder(targetValue.Length * number);
            for (int i = 0; i < number; i++) {
                strb.Append(targetValue);
            }
            return CellValue.FromValue(strb.ToString());
        }

        #region 5.0 時間幅取得

        /// <summary>
        /// 時間の取得
        /// </summary>
        [Function("HOURS"
            , FunctionCategory.DateTime
            , 1
            , "■HOURS(時間幅)→整数\r\n" +
                "		時間幅の総時間数を返します。\r\n" +
                "		■HOURS(整数X)→時間幅\r\n" +
                "		X時間を表す時間幅を返します。")]
        private static CellValue FuncHours(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            CellValue childData = expr.GetArgument(0, current);

            object retObj;
            // This works in both directions. A time span gives total hours as a double, and a
            // number gives a span. HOURS of 1 day 3 hours is 27, where HOUR gives 3, and
            // HOURS(1.5) is a span of 1:30:00.
            if (childData.DataType == Model.DataTypes.TimeSpan) {
                retObj = childData.GetValue<TimeSpan>(current).TotalHours;
            } else {
                retObj = TimeSpan.FromHours(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 分の取得
        /// </summary>
        [Function("MINUTES"
            , FunctionCategory.DateTime
            , 1
            , "■MINUTES(時間幅)→整数\r\n" +
                "		時間幅の総分数を返します。\r\n" +
                "		■MINUTES(整数X)→時間幅\r\n" +
                "		X分間を表す時間幅を返します。")]
        private static CellValue FuncMinutes(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            CellValue childData = expr.GetArgument(0, current);

            object retObj;
            // Same two directions as HOURS, with minutes. MINUTES(90) is a span of 1:30:00.
            if (childData.DataType == Model.DataTypes.TimeSpan) {
                retObj = childData.GetValue<TimeSpan>(current).TotalMinutes;
            } else {
                retObj = TimeSpan.FromMinutes(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 秒の取得
        /// </summary>
        [Function("SECONDS"
            , FunctionCategory.DateTime
            , 1
            , "■SECONDS(時間幅)→整数\r\n" +
                "		時間幅の総秒数を返します。\r\n" +
                "		■SECONDS(整数X)→時間幅\r\n" +
                "		X秒間を表す時間幅を返します。")]
        private static CellValue FuncSeconds(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            CellValue childData = expr.GetArgument(0, current);

            object retObj;
            // Same two directions as HOURS, with seconds. SECONDS of a 2-minute span is 120.
            if (childData.DataType == Model.DataTypes.TimeSpan) {
                retObj = childData.GetValue<TimeSpan>(current).TotalSeconds;
            } else {
                retObj = TimeSpan.FromSeconds(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        /// <summary>
        /// 日を取得する
        /// </summary>
        [Function("DAYS"
            , FunctionCategory.DateTime
            , 1
            , "■DAYS(時間幅)→数値\r\n" +
                "		時間幅を整数部分が日数である数値として返します。\r\n" +
                "		■DAYS(数値)→時間幅\r\n" +
                "		整数部分を日数とした数値の時間幅を返します。")]
        private static CellValue FuncDays(FormulaFunction expr, ExpressionEvaluator current, Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            CellValue childData = expr.GetArgument(0, current);

            object retObj;
            // Same two directions as HOURS, with days. A 36-hour span gives 1.5, and DAYS(0.25) is
            // a span of 6 hours.
            if (childData.DataType == Model.DataTypes.TimeSpan) {
                retObj = childData.GetValue<TimeSpan>(current).TotalDays;
            } else {
                retObj = TimeSpan.FromDays(childData.GetValue<double>(current));
            }
            return CellValue.FromValue(retObj);
        }

        #endregion

        #region 5.1 数学関数

        /// <summary>
        /// サインを取得する
        /// </summary>
        [Function("SIN"
            , FunctionCategory.Calculation
            , 1
            , "■SIN(数値X)→数値\r\n" +
                "		サインを求めます。")]
        private static CellValue FuncSin(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // The angle is taken in radians. Use RADIANS to convert degrees first.
            return CellValue.FromValue(Math.Sin(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// コサインを取得する
        /// </summary>
        [Function("COS"
            , FunctionCategory.Calculation
            , 1
            , "■COS(数値X)→数値\r\n" +
                "		コサインを求めます。")]
        private static CellValue FuncCos(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            return CellValue.FromValue(Math.Cos(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// タンジェントを取得する
        /// </summary>
        [Function("TAN"
            , FunctionCategory.Calculation
            , 1
            , "■TAN(数値X)→数値\r\n" +
                "		タンジェントを求めます。")]
        private static CellValue FuncTan(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            return CellValue.FromValue(Math.Tan(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// アークサインを取得する
        /// </summary>
        [Function("ASIN"
            , FunctionCategory.Calculation
            , 1
            , "■ASIN(数値X)→数値\r\n" +
                "		アークサインを求めます。")]
        private static CellValue FuncAsin(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Math.Asin returns NaN outside -1 to 1, and that NaN becomes the value instead of an
            // error.
            return CellValue.FromValue(Math.Asin(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// アークコサインを取得する
        /// </summary>
        [Function("ACOS"
            , FunctionCategory.Calculation
            , 1
            , "■ACOS(数値X)→数値\r\n" +
                "		アークコサインを求めます。")]
        private static CellValue FuncAcos(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Math.Acos returns NaN outside -1 to 1, as ASIN does.
            return CellValue.FromValue(Math.Acos(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// アークタンジェントを取得する
        /// </summary>
        [Function("ATAN"
            , FunctionCategory.Calculation
            , 1
            , "■ATAN(数値X)→数値\r\n" +
                "		アークタンジェントを求めます。")]
        private static CellValue FuncAtan(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            return CellValue.FromValue(Math.Atan(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// 円周率を取得する
        /// </summary>
        [Function("PI"
            , FunctionCategory.Calculation
            , 0
            , "■PI()→数値\r\n" +
                "		円周率を求めます。")]
        private static CellValue FuncPi(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            // Takes no arguments and does not check the count. Any arguments given are ignored and
            // never evaluated.
            return CellValue.FromValue(Math.PI);
        }

        /// <summary>
        /// 角度→ラジアン
        /// </summary>
        [Function("RADIANS"
            , FunctionCategory.Calculation
            , 1
            , "■RADIANS(数値X)→数値\r\n" +
                "		角度からラジアン値を求めます。")]
        private static CellValue FuncRadians(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // 180 degrees gives π, and 90 gives π/2.
            return CellValue.FromValue(expr.GetArgument(0, current).GetValue<double>(
                current) * Math.PI / 180);
        }

        /// <summary>
        /// ラジアン→角度
        /// </summary>
        [Function("DEGREES"
            , FunctionCategory.Calculation
            , 1
            , "■DEGREES(数値X)→数値\r\n" +
                "		ラジアン値から角度を求めます。")]
        private static CellValue FuncDegrees(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // π gives 180, the inverse of RADIANS.
            return CellValue.FromValue(expr.GetArgument(0, current).GetValue<double>(
                current) * 180 / Math.PI);
        }

        /// <summary>
        /// 平方根
        /// </summary>
        [Function("SQRT"
            , FunctionCategory.Calculation
            , 1
            , "■SQRT(数値X)→数値\r\n" +
                "		平方根を求めます。")]
        private static CellValue FuncSqrt(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 1, out retVal)) {
                return retVal;
            }

            // Math.Sqrt returns NaN for negative input, and that NaN is the value.
            return CellValue.FromValue(Math.Sqrt(
                expr.GetArgument(0, current).GetValue<double>(current)));
        }

        /// <summary>
        /// 累乗
        /// </summary>
        [Function("POWER"
            , FunctionCategory.Calculation
            , 2
            , "■POWER(数値X,数値Y)→数値\r\n" +
                "		累乗を求めます。")]
        private static CellValue FuncPower(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            if (!CheckArgNum(expr, 2, out retVal)) {
                return retVal;
            }

            CellValue value1 = expr.GetArgument(0, current);
            CellValue value2 = expr.GetArgument(1, current);
            // Both operands are converted to double, so POWER(2,0.5) is a square root and a
            // negative base with a fractional exponent gives NaN.
            return CellValue.FromValue(Math.Pow(value1.GetValue<double>(current), value2.GetValue<double>(
                current)));
        }

        /// <summary>
        /// 最小値
        /// </summary>
        [Function("MIN"                                
            , FunctionCategory.Others
            , -1
            , "■MIN(値1, 値2, ...)→値\r\n" +
                "		値のうちで一番小さい値を返します。")]
        private static CellValue FuncMin(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            // At least two values, no upper limit.
            if (!CheckArgNum(expr, 2, -1, out retVal)) {
                return retVal;
            }

            object ret = null;

            int numArgs = expr.ArgumentCount;
            for (int i = 0; i < numArgs; i++) {
                object val = expr.GetArgument<object>(i, current);
                // Until a non-null value is seen, each value is taken as the current minimum, so
                // the first non-null argument starts the search.
                if (ret == null) {
                    ret = val;
                }

                // A value replaces the minimum only when it is not empty and Model.Compare reports
                // it smaller. Empty arguments never win.
                if (Model.IsNullOrEmpty(val) == false && Model.Compare(val, ret) == -1) {
                    ret = val;
                }
            }

            return CellValue.FromValue(ret);
        }

        /// <summary>
        /// 最大値
        /// </summary>
        [Function("MAX"
            , FunctionCategory.Others
            , -1
            , "■MAX(値1, 値2, ...)→値\r\n" +
                "		値のうちで一番大きい値を返します。")]
        private static CellValue FuncMax(FormulaFunction expr, ExpressionEvaluator current,
            Model.DataTypes dataType) {

            CellValue retVal;
            // At least two values, no upper limit.
            if (!CheckArgNum(expr, 2, -1, out retVal)) {
                return retVal;
            }

            object ret = null;
            int numArgs = expr.ArgumentCount;
            for (int i = 0; i < numArgs; i++) {
                object val = expr.GetArgument<object>(i, current);
                // Starts from null and keeps a value only when it is not empty and Model.Compare
                // reports it larger. The first non-empty value is compared against null.
                if (Model.IsNullOrEmpty(val) == false && Model.Compare(val, ret) == 1) {
                    ret = val;
                }
            }

            return CellValue.FromValue(ret);
        }

        #endregion

        #endregion
    }
}
