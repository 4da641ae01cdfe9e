/*
 * Describes one filter condition on a context property and tests records against it. A condition
 * holds a target property, a comparison flag, the raw condition string, and either a constant cast
 * from that string or a parsed expression. SetConstraint, SetConditionString or SetCalclation fill
 * these from text, and Compare then reads a record's value for the property, re-resolves the
 * expression against that record when one is set, and applies the flag. Static helpers translate
 * flags to and from Japanese labels, short codes and SQL operators, and mirror a flag for swapped
 * operands. The context given to the constructor is what Copy and expression evaluation look
 * properties and values up in.
 */
using System;

using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 条件アーティファクトのクラスです。
    /// </summary>
    public class DataCondition
    {
        /// <summary>
        /// 条件アーティファクトの評価区分を表すプロパティ設定を持つ列挙型 です。
        /// </summary>
        public enum ConditionType { GE = 0, GT = 1, LE = 2, LT = 3, EQ = 4, NE = 5, TRUE = 6, FALSE = 7, NULL = 8, DEF = 9, LIKE = 10 }

        /// <summary>
        /// Returns the Japanese label also used in ConditionTypeList; TRUE and FALSE have no label
        /// and give an empty string, which ParseConditionType would read back as EQ.
        /// </summary>
        public static string ConditionTypeString( DataCondition.ConditionType cType){
            switch (cType) {
            case DataCondition.ConditionType.GT: return "より大きい";
            case DataCondition.ConditionType.GE: return "以上";
            case DataCondition.ConditionType.EQ: return "等しい";
            case DataCondition.ConditionType.NE: return "等しくない";
            case DataCondition.ConditionType.LE: return "以下";
            case DataCondition.ConditionType.LT: return "より小さい";
            case DataCondition.ConditionType.NULL: return "未設定";
            case DataCondition.ConditionType.DEF: return "入力済み";
            case DataCondition.ConditionType.LIKE: return "含む";
            default: return "";
            }
        }
        /// <summary>
        /// Gives the enum member's name as a code for every member except TRUE and FALSE, which
        /// give an empty string; ParseConditionType accepts these codes back.
        /// </summary>
        public static string ConditionTypeStringNormal( DataCondition.ConditionType cType){
            switch (cType) {
            case DataCondition.ConditionType.GT: return "GT";
            case DataCondition.ConditionType.GE: return "GE";
            case DataCondition.ConditionType.EQ: return "EQ";
            case DataCondition.ConditionType.NE: return "NE";
            case DataCondition.ConditionType.LE: return "LE";
            case DataCondition.ConditionType.LT: return "LT";
            case DataCondition.ConditionType.NULL: return "NULL";
            case DataCondition.ConditionType.DEF: return "DEF";
            case DataCondition.ConditionType.LIKE: return "LIKE";
            default: return "";
            }
        }
        /// <summary>
        /// Only the six ordering and equality flags have an SQL operator here; NULL, DEF, LIKE,
        /// TRUE and FALSE give an empty string, so an empty result marks a flag with no single
        /// operator.
        /// </summary>
        public static string ConditionTypeStringDB( DataCondition.ConditionType cType){
            switch (cType) {
            case DataCondition.ConditionType.GT: return ">";
            case DataCondition.ConditionType.GE: return ">=";
            case DataCondition.ConditionType.EQ: return "=";
            case DataCondition.ConditionType.NE: return "<>";
            case DataCondition.ConditionType.LE: return "<=";
            case DataCondition.ConditionType.LT: return "<";
            default: return "";
            }

        }
        /// <summary>
        /// Accepts either the short code or the Japanese label by exact, case-sensitive match; null
        /// and any unrecognized text, such as the extra "= 範囲指定 =" entry of ConditionTypeListLong
        /// or an empty string, fall back to EQ.
        /// </summary>
        public static DataCondition.ConditionType ParseConditionType( string condition){

            DataCondition.ConditionType cType = DataCondition.ConditionType.EQ;            

            if (condition == null) {
                return cType;
            }

            if (condition.Equals("GT")) {
                cType = DataCondition.ConditionType.GT;
            } else if (condition.Equals("GE")) {
                cType = DataCondition.ConditionType.GE;
            } else if (condition.Equals("EQ")) {
                cType = DataCondition.ConditionType.EQ;
            } else if (condition.Equals("NE")) {
                cType = DataCondition.ConditionType.NE;
            } else if (condition.Equals("LE")) {
                cType = DataCondition.ConditionType.LE;
            } else if (condition.Equals("LT")) {
                cType = DataCondition.ConditionType.LT;
            } else if (condition.Equals("NULL")) {
                cType = DataCondition.ConditionType.NULL;
            } else if (condition.Equals("DEF")) {
                cType = DataCondition.ConditionType.DEF;
            } else if (condition.Equals("LIKE")) {
                cType = DataCondition.ConditionType.LIKE;
            } else if (condition.Equals("より大きい")) {
                cType = DataCondition.ConditionType.GT;
            } else if (condition.Equals("以上")) {
                cType = DataCondition.ConditionType.GE;
            } else if (condition.Equals("等しい")) {
                cType = DataCondition.ConditionType.EQ;
            } else if (condition.Equals("等しくない")) {
                cType = DataCondition.ConditionType.NE;
            } else if (condition.Equals("以下")) {
                cType = DataCondition.ConditionType.LE;
            } else if (condition.Equals("より小さい")) {
                cType = DataCondition.ConditionType.LT;
            } else if (condition.Equals("未設定")) {
                cType = DataCondition.ConditionType.NULL;
            } else if (condition.Equals("入力済み")) {
                cType = DataCondition.ConditionType.DEF;
            } else if (condition.Equals("含む")) {
                cType = DataCondition.ConditionType.LIKE;
            } 
            return cType;
        }

        /// <summary>
        /// Mirrors an ordering flag for swapped operands: x &gt;= 5 holds exactly when 5 &lt;= x,
        /// so GE becomes LE, GT becomes LT and back; EQ and NE are symmetric and the non-ordering
        /// flags come back unchanged.
        /// </summary>
        public static DataCondition.ConditionType TurnsFlag(DataCondition.ConditionType value) {
            if(value == ConditionType.GE){    
                return DataCondition.ConditionType.LE;
            }else if (value == ConditionType.GT) {
                return DataCondition.ConditionType.LT;
            } else if (value == ConditionType.LE) {
                return DataCondition.ConditionType.GE;
            } else if (value == ConditionType.LT) {
                return DataCondition.ConditionType.GT;
            } else if (value == ConditionType.NE) {
                return DataCondition.ConditionType.NE;
            }
            return value;
        }

        /// <summary>
        /// Maps four occasions to stored key strings and back; any other occasion reads as an empty
        /// string, and the setter ignores any string outside the four, leaving occasion as it was.
        /// </summary>
        public String OccasionString{
            get {
                switch (this.occasion) {
                    case DataCondition.Occasion.Fixed: return "Defined";
                    case DataCondition.Occasion.ByCommand: return "Imediate";
                    case DataCondition.Occasion.ByRelation: return "Linked";
                    case DataCondition.Occasion.ByUser: return "Temporally";
                    default: return "";
                }
            }
            set {
                if (value == "Defined") {
                    this.occasion = DataCondition.Occasion.Fixed;
                }
                if (value == "Imediate") {
                    this.occasion = DataCondition.Occasion.ByCommand;
                }
                if (value == "Linked") {
                    this.occasion = DataCondition.Occasion.ByRelation;
                }
                if (value == "Temporally") {
                    this.occasion = DataCondition.Occasion.ByUser;
                }
            }
        }
        /// <summary>
        /// コピーメソッドです。
        /// </summary>
        /// <param name="source">コピー元</param>
        public virtual void Copy(DataCondition source) {
            // The source's property object is not shared: the same Id is looked up in this
            // condition's own context, so a condition copied across contexts points at the local
            // property; when the source has no property, this.property keeps its current value.
            this.occasion = source.occasion;
            if (source.property != null) {
                this.property = this.context.GetProperty(source.property.Id);
            }
            this.flag = source.flag;
            // Must follow the property assignment because it is passed this.property; it rebuilds
            // constraintValue or execExpression from the string rather than taking the source's
            // parsed state.
            this.SetConditionString(this.property, source.conditionString);
            this.priority = source.priority;
        }
        /// <summary>
        /// 所属フォーム定義のプロパティです。
        /// </summary>
        public AppTemplate Template{
            get {
                return this.form;
            }
            set {
                this.form = value;
            }
        }

        /// <summary>
        /// 指定環境のプロパティです。
        /// </summary>
        public DataCondition.Occasion Occation{
            get {
                return this.occasion;
            }
            set {
                this.occasion = value;
            }
        }
        /// <summary>
        /// 所属コンテクストのプロパティです。
        /// </summary>
        public Context Context{
            get {
                return this.context;
            }
        }
        /// <summary>
        /// 対象コンテクストのプロパティです。
        /// </summary>
        public Context.Property TargetProperty{
            get {
                return this.property;
            }
            set {
                this.property = value;
            }
        }

        /// <summary>
        /// 条件識別のプロパティです。
        /// </summary>
        public DataCondition.ConditionType Flag{
            get {
                return this.flag;
            }
            set {
                this.flag = value;
            }
        }
        /// <summary>
        /// 評価値（文字列）のプロパティです。
        /// </summary>
        public virtual string ConstraintString{
            get {
                return this.conditionString;
            }
            set {
                this.conditionString = value;
            }
        }

        /// <summary>
        /// 評価値（object型）のプロパティです。
        /// </summary>
        public virtual object ConstraintValue{
            get {
                return this.constraintValue;
            }
            // A value set here is overwritten by the next Compare whenever execExpression is set,
            // because Compare resolves the expression into this field first.
            set {
                this.constraintValue = value;
            }
        }

        /// <summary>
        /// 優先順位のプロパティです。
        /// </summary>
        public int Priority{
            get {
                return this.priority;
            }
            set {
                this.priority = value;
            }
        }

        internal PropertyExpressionSet ExecExpression{
            get {
                return this.execExpression;
            }
            set {
                this.execExpression = value;
            }
        }

        public string ErrorMessage{
            get {
                return this.errorMessage;
            }
            set {
                this.errorMessage = value;
            }
        }

        /// <summary>
        /// Index0 through Index11 each hold the number in their name.
        /// </summary>
        internal static int Index0 = 0;

        // 参照情報 //
        private Context context;    // コンテクストオブジェクト
        private AppTemplate form;      // フォームオブジェクト
        private DataCondition.Occasion occasion;    // 条件発生のタイミング
        private Context.Property property;  // 対象コンテクスト
        private DataCondition.ConditionType flag = ConditionType.EQ; // 条件
        private String conditionString;  // 検索文字列
        private object constraintValue ;//文字列が数式でない場合条件値をここに保持
        private PropertyExpressionSet execExpression;//文字列が数式である場合言語
        private string errorMessage ; //検索文字列が不正だった場合のエラーメッセージ
        /// <summary>
        /// Starts at -1 until Priority or Copy assigns a value.
        /// </summary>
        private Int32 priority = -1;

        /// <summary>
        /// 指定環境ごとのキーストリングです。
        /// </summary>
        public enum Occasion { Fixed = 0, ByRelation = 1, ByUser = 2, ByCommand = 3, None = 4, Project = 5, FilterByModify = 6, Filter = 7 }

        internal static int Index1 = 1;
        internal static int Index2 = 2;
        internal static int Index3 = 3;
        internal static int Index4 = 4;
        internal static int Index5 = 5;
        internal static int Index6 = 6;
        internal static int Index7 = 7;
        internal static int Index8 = 8;
        internal static int Index9 = 9;
        internal static int Index10 = 10;
        internal static int Index11 = 11;

        /// <summary>
        /// 条件アーティファクトの評価区分を表すリスト長文 です。
        /// </summary>
        public static string[] ConditionTypeListLong = { 
                                                    "より大きい",//0
                                                    "以上",//1
                                                    "等しい",//2
                                                    "等しくない",//3
                                                   "以下",//4
                                                    "より小さい",//5
                                                    "含む",//6
                                                    "未設定",//7
                                                    "入力済み",//8
                                                    "= 範囲指定 ="
                                                   };
        /// <summary>
        /// 条件アーティファクトの評価区分を表すリスト短文 です。
        /// </summary>
        public static string[] ConditionTypeList = { 
                                                    "より大きい",//0
                                                    "以上",//1
                                                    "等しい",//2
                                                    "等しくない",//3
                                                    "以下",//4
                                                    "より小さい",//5
                                                    "含む",//6
                                                    "未設定",//7
                                                    "入力済み"
                                                   };


        /// <summary>
        /// The context is kept for Copy, which resolves properties by Id in it, and for Evaluate,
        /// which builds its evaluator from it.
        /// </summary>
        public DataCondition(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Decides between expression and constant from the text alone; unlike SetConditionString,
        /// square brackets also mark an expression here.
        /// </summary>
        public void SetCalclation(string exprString) {
            // Null or empty text returns at once and leaves both constraintValue and
            // execExpression as they were.
            if (string.IsNullOrEmpty(exprString)) {
                return;
            }
            // Both brackets must appear, so "a[1" alone is not taken as an expression; && binds
            // tighter than ||, so a leading '=' is enough on its own, as in "=[Price]*2".
            if (exprString.IndexOf('[') >= 0 && exprString.IndexOf(']') >= 0 || exprString.StartsWith("=")) {
                constraintValue = null;
                // The constant is cleared before parsing; if Parse throws, the exception is
                // swallowed and execExpression is not reassigned by this call.
                try {
                    execExpression = PropertyExpressionSet.Parse(property, exprString);
                } catch {
                }
            } else {
                execExpression = null;
                // Plain text is tried as a constant first; only when the cast fails is it parsed
                // as an expression.
                if (!Model.TryCastObject(property, exprString, out this.constraintValue)) {
                    try {
                        execExpression = PropertyExpressionSet.Parse(property, exprString);
                    } catch {
                    }
                    // Clears whatever the failed cast wrote; if the parse also threw, both fields
                    // end up null and the condition has no right-hand value.
                    this.constraintValue = null;
                }
            }
        }
        /// <summary>
        /// A null property returns with nothing changed. Otherwise the string, property and flag
        /// are stored, the string is cast as a constant, and non-empty text is also parsed as an
        /// expression, so both fields can end up set.
        /// </summary>
        public void SetConstraint(Context.Property property, string queryValue, DataCondition.ConditionType flag) {
            if (property == null) {
                return;
            }
            this.conditionString = queryValue;
            this.property = property;
            this.flag = flag;

            Model.TryCastObject(property, queryValue, out this.constraintValue); //定数値として想定


            // Null or empty text skips parsing, so execExpression keeps whatever it held before.
            if (!string.IsNullOrEmpty(queryValue)) {
                // For a ByRelation condition, text not starting with '=' is wrapped as a quoted
                // literal with inner quotes doubled, e.g. ab"c becomes "ab""c", so it parses as
                // plain text rather than as an expression.
                if (this.occasion == Occasion.ByRelation && !queryValue.StartsWith("=")) {
                    this.execExpression = PropertyExpressionSet.Parse(property, "\"" + queryValue.Replace("\"", "\"\"") + "\"");
                } else {
                    try {
                        execExpression = PropertyExpressionSet.Parse(property, queryValue); //数式で表現されているか走査 異常値からの復帰を試みる
                    } catch {
                    }
                }
            }

        }

        /// <summary>
        /// Here only a leading '=' marks an expression, and the constant is cast using
        /// property.DataType.
        /// </summary>
        internal void SetConditionString(Context.Property property, string conditionString) {
            this.conditionString = conditionString;
            this.property = property;
            // Empty text or a missing property clears only the constant; execExpression is left
            // untouched.
            if (string.IsNullOrEmpty(conditionString) || property == null) {
                this.constraintValue = null;
                return;
            }
            if (conditionString.StartsWith("=")) {
                // Parse is not wrapped in try, so any exception from it reaches the caller with
                // conditionString and property already assigned.
                this.execExpression = PropertyExpressionSet.Parse(property, conditionString);
                this.constraintValue = null;
                return;
            }
            this.execExpression = null;
            Model.TryCastObject(property.DataType, conditionString, out this.constraintValue);
        }
        /// <summary>
        /// When an expression is set it is resolved against this record first and overwrites
        /// constraintValue, so the right-hand value can differ per record; the record's value is
        /// then cast to the property's data type and compared. A target property is required.
        /// </summary>
        public bool Compare(ContextData record) {
            if (this.execExpression != null) {
                Evaluate(record);
            }
            object right;
            Model.TryCastObject(this.property.DataType, record[this.property], out right);
            return Compare(right);
        }
        /// <summary>
        /// Resolves the expression with an evaluator built from this condition's context and the
        /// record; the result replaces constraintValue, which the following comparison reads.
        /// </summary>
        internal void Evaluate(ContextData record) {
            this.constraintValue = execExpression.ResolveValue(ExpressionEvaluator.Create(this.context, record, null)).Value;
        }
        /// <summary>
        /// Same as Compare(record), but the record value and the expression are both taken at row
        /// extendRowNo, the expression through a row-aware evaluator.
        /// </summary>
        public bool Compare(ContextData record, int extendRowNo) {
            if (this.execExpression != null) {
                this.constraintValue = execExpression.ResolveValue(new RecordIndexEvaluator(this.context, record, extendRowNo, null)).Value;
            }
            object right;
            Model.TryCastObject(this.property.DataType, record[this.property, extendRowNo], out right);
            return Compare(right);
        }
        /// <summary>
        /// data is passed first to Model.Compare, so the sign Evaluate checks is that of the record
        /// value against the constraint.
        /// </summary>
        private bool Compare(object data) {
            switch (this.flag) {
                // NULL and DEF test only the record value and ignore the constraint entirely.
                case ConditionType.NULL: return Model.IsNullOrEmpty(data);
                case ConditionType.DEF: return !Model.IsNullOrEmpty(data);
                // LIKE is a substring test on the ToString forms and is false when either side is
                // null; string.IndexOf(string) compares culture-sensitively. Example: data "東京都"
                // and constraint "京" give index 1, so true.
                case ConditionType.LIKE: return data == null || constraintValue == null ? false : data.ToString().IndexOf(this.constraintValue.ToString()) != -1;
                // TRUE and FALSE also land here, and Evaluate returns false for them.
                default:
                    int ans = Model.Compare(data, this.constraintValue);
                    return Evaluate(ans, this.flag);
            }
        }

        /// <summary>
        /// 評価します
        /// </summary>
        /// <param name="ans">Keyと検索文字列を評価した結果</param>
        /// <param name="type">ConditionType</param>
        /// <returns></returns>
        public static bool Evaluate(int ans, DataCondition.ConditionType type) {
            // Only the sign of ans matters: ans = -3 passes LT, LE and NE and fails EQ, GT and GE;
            // any other type gives false.
            switch (type) {
                case ConditionType.LT: return ans < 0;
                case ConditionType.LE: return ans <= 0;
                case ConditionType.EQ: return ans == 0;
                case ConditionType.GT: return ans > 0;
                case ConditionType.GE: return ans >= 0;
                case ConditionType.NE: return ans != 0;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Produces text like "Age 以上 20(DataCondition)"; GetType gives the runtime type, so a
        /// subclass shows its own name, and TRUE or FALSE leave an empty label between the spaces.
        /// </summary>
        public override string ToString() {
            string l = ConditionTypeString(this.flag);
            return string.Format("{0} {1} {2}({3})", this.property.Id, l, this.conditionString, GetType().Name);
        }
    }
}
