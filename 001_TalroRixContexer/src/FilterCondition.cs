/*
 * Models one filter condition on a record property and tests records against it. FilterCondition
 * holds the shared settings (operator, case folding, highlight and edit flags) and turns condition
 * text into either a typed fixed value or a PropertyExpressionSet. Create picks
 * ValueFilterCondition for single comparisons, RangeFilterCondition for a min/max pair and
 * InFilterCondition for value lists. Text is stored through ConstraintString; Matches then calls
 * ResolveConstraints so expressions are re-evaluated for the current record, and compares the
 * record's property value through Model.EvaluateCondition. TargetProperty has to be set before any
 * constraint text is assigned, because parsing yields nothing without it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer
{
	//----------------------------------------------------------------------------
	// FilterCondition
	//----------------------------------------------------------------------------
	/// <summary>
	/// 絞込み条件の基底クラスです。
	/// 条件値の解析・文字列化と複製を受け持ち、照合は派生クラスが実装します。
	/// </summary>
	public abstract class FilterCondition : DataCondition
	{
		//------------------------------------------------------------------------
		// コンストラクタ
		//------------------------------------------------------------------------
		protected FilterCondition(Context context) : base(context) { }
		/// <summary>
		/// Occation is set only by this constructor; the single-argument constructor does not set
		/// it.
		/// </summary>
		protected FilterCondition(Context context, FilterCondition.Occasion occasion) : base(context)
		{
			this.Occation = occasion;
		}

		#region フィールド

		/// <summary>
		/// Defaults to EQ. The subclasses that override Operator still write this field, and
		/// ValueFilterCondition.Matches and IsSameConstraint read the field directly.
		/// </summary>
		protected ConditionOper oper = ConditionOper.EQ;
		protected bool ignoreCase = false;
		private bool highlighting = false;
		private bool isUserEditable = false;
		private string originId = null;

		#endregion

		#region プロパティ

		/// <summary>
		/// 比較演算子のプロパティです。
		/// </summary>
		public virtual ConditionOper Operator
		{
			// RangeFilterCondition and InFilterCondition override this property, so the getter may
			// not return what was assigned; for example an InFilterCondition given NotLike reports
			// NotIN.
			get
			{
				return oper;
			}
			set
			{
				oper = value;
			}
		}

		/// <summary>
		/// 画面に表示する条件値の文字列です。既定では ConstraintString と同じです。
		/// </summary>
		public virtual string ConstraintText
		{
			get
			{
				// Default display text; ValueFilterCondition overrides it to show an expression
				// without its leading "=".
				return ConstraintString;
			}
		}

		/// <summary>
		/// 大文字小文字を区別しないで比較するかどうかのプロパティです。
		/// </summary>
		public bool IgnoreCase
		{
			get
			{
				return ignoreCase;
			}
			set
			{
				ignoreCase = value;
			}
		}

		/// <summary>
		/// 強調表示用の条件かどうかのプロパティです。強調表示の条件は絞込みには使いません。
		/// </summary>
		public bool Highlighting
		{
			get
			{
				return highlighting;
			}
			set
			{
				highlighting = value;
			}
		}

		/// <summary>
		/// 利用者が条件バーで編集できる条件かどうかのプロパティです。
		/// 利用者が条件欄や列の抽出で付けた条件 (ByUser・ByCommand) は編集できます。
		/// </summary>
		public bool IsUserEditable
		{
			get
			{
				// True when the flag was set explicitly or when the condition came from the user
				// or a command, so setting false does not make a ByUser or ByCommand condition
				// read-only.
				return isUserEditable || this.Occation == Occasion.ByUser || this.Occation == Occasion.ByCommand;
			}
			set
			{
				isUserEditable = value;
			}
		}

		/// <summary>
		/// テンプレートとの対応付けに使う元の識別子です。
		/// </summary>
		public string OriginId
		{
			get
			{
				return originId;
			}
			set
			{
				originId = value;
			}
		}

		/// <summary>
		/// 「項目 演算子 条件値」の形式の表示用文字列です。
		/// </summary>
		public string DisplayText
		{
			get
			{
				// With no target property the name part is empty, so the text starts with a space,
				// e.g. " 等しい 5".
				string name = (TargetProperty != null) ? TargetProperty.DisplayName : "";
				string operText = GetConditionOperString(Operator);
				// 未設定・入力済みは条件値を持たない
				if (Operator == ConditionOper.Null || Operator == ConditionOper.NotNull)
				{
					return name + " " + operText;
				}
				// Example: display name "Price", operator GE and constraint text "100" give "Price
				// 以上 100"; with Null the result is just "Price 未設定".
				return name + " " + operText + " " + ConstraintText;
			}
		}

		#endregion

		#region メソッド

		// 複製
		public virtual void Copy(FilterCondition source)
		{
			// 指定環境はコンストラクタで与えられたものを保ち、対象項目は自分のコンテクストの
			// 範囲 (展開元を含む) から同じ ID で引き直す。
			if (source.TargetProperty != null)
			{
				this.TargetProperty = this.Context.FindPropertyInScope(source.TargetProperty.Id);
			}
			// Occation and OriginId are not copied, so the copy keeps the values given by its own
			// constructor and setters.
			this.Operator = source.Operator;
			this.ignoreCase = source.ignoreCase;
			this.highlighting = source.highlighting;
			this.isUserEditable = source.isUserEditable;
			this.Priority = source.Priority;
			this.ErrorMessage = source.ErrorMessage;
			// Assigned last because the ConstraintString setters parse the text against
			// TargetProperty, which must already be the copied one.
			this.ConstraintString = source.ConstraintString;
		}

		// 条件をクリア
		internal virtual void ClearConstraints()
		{
			// Goes through the virtual ConstraintString setter; InFilterCondition does not
			// override this method, so clearing one leaves empty arrays rather than null ones.
			ConstraintString = null;
		}

		// 実値を取得
		internal abstract void ResolveConstraints(ExpressionEvaluator evaluator);

		// レコードが条件にあっているかを確認
		internal abstract bool Matches(ExpressionEvaluator evaluator);

		// 条件式を持っているか確認
		internal abstract bool IsSameConstraint(Context.Property property, object value, ConditionOper oper);

		// 条件値の文字列を取得
		protected string GetConstraintString(PropertyExpressionSet expr, object value)
		{
			// An expression takes precedence over the fixed value; e.g. expression text
			// "[Price]*2" comes back as "=[Price]*2", which ParseConstraint reads as an expression
			// again.
			if (expr != null)
			{
				// 再解析で式と判定されるよう、先頭に "=" を付けて返す
				if (expr.Text.StartsWith("="))
				{
					return expr.Text;
				}
				return "=" + expr.Text;
			}
			return GetValueToString(value);
		}

		// 固定値の文字列を取得
		protected string GetValueToString(object value)
		{
			// Null-like values format as an empty string, which ParseConstraint in turn reads as
			// no constraint.
			if (Model.IsNull(value))
			{
				return "";
			}
			return Model.CastString(value);
		}

		// 条件値の文字列を式か固定値に解析
		protected void ParseConstraint(string text, out PropertyExpressionSet expr, out object value)
		{
			// Examples for a numeric property: "100" casts to a fixed value with no expression;
			// "=[A]+1" becomes expression "[A]+1"; "abc" fails the cast and becomes expression
			// "abc"; a quoted string is taken as an expression even when it would cast.
			expr = null;
			value = null;
			// Empty text, or no target property to cast against, leaves both outputs null, meaning
			// no constraint.
			if (string.IsNullOrEmpty(text) || TargetProperty == null)
			{
				return;
			}
			// "=" で始まるもの、引用符で囲まれた文字列、[項目] を含むものは式として扱う。
			// それ以外は項目の型への変換を試み、変換できなければ式として扱う。
			if (text.StartsWith("=") ||
				ExpressionSet.IsQuotedString(TargetProperty, text) ||
				(text.IndexOf('[') >= 0 && text.IndexOf(']') >= 0) ||
				!Model.TryCastObject(TargetProperty, text, out value))
			{
				// 先頭の "=" は式の目印なので式の文字列には含めない
				SetConstraintExprInternal(text.StartsWith("=") ? text.Substring(1) : text, out expr, out value);
			}
		}

		// 条件式を設定
		protected void SetConstraintExprInternal(string exprString, out PropertyExpressionSet expr, out object value)
		{
			// Resets value even when TryCastObject in ParseConstraint already wrote to it, so an
			// expression condition has no fixed value until ResolveConstraints evaluates it.
			value = null;
			if (string.IsNullOrEmpty(exprString))
			{
				expr = null;
				return;
			}
			// The expression is bound to TargetProperty and Context, so both must be set before
			// this call.
			expr = new PropertyExpressionSet(exprString, TargetProperty, Context);
			// 解析に失敗した式もエラー式として保持し、評価時にエラー値を返す
			expr.Resolve();
		}

		#endregion

		#region 演算子

		/// <summary>
		/// 演算子に合った条件クラスを生成します。
		/// </summary>
		public static FilterCondition Create(Context context, ConditionOper oper, FilterCondition.Occasion occasion)
		{
			// Range and RangeET both give a RangeFilterCondition, whose Operator setter stores
			// Range either way; IN and NotIN give InFilterCondition; every other operator,
			// including Null, NotNull and False, gives ValueFilterCondition.
			FilterCondition condition;
			if (oper == ConditionOper.Range || oper == ConditionOper.RangeET)
			{
				condition = new RangeFilterCondition(context, occasion);
			}
			else if (IsListOperator(oper))
			{
				condition = new InFilterCondition(context, occasion);
			}
			else
			{
				condition = new ValueFilterCondition(context, occasion);
			}
			condition.Operator = oper;
			return condition;
		}

		/// <summary>
		/// 値の一覧と比べる演算子 (InFilterCondition で扱う演算子) かどうかを返します。
		/// </summary>
		public static bool IsListOperator(ConditionOper oper)
		{
			// Create routes on this test; NotLike is not in it even though InFilterCondition's
			// Operator setter maps NotLike to NotIN.
			return oper == ConditionOper.IN || oper == ConditionOper.NotIN;
		}

		/// <summary>
		/// 大文字小文字の区別を指定できる (文字列として比べる) 演算子かどうかを返します。
		/// </summary>
		public static bool SupportsIgnoreCase(ConditionOper oper)
		{
			// Ordering comparisons, Null, NotNull, the range operators and False all return false.
			switch (oper)
			{
				case ConditionOper.EQ:
				case ConditionOper.NE:
				case ConditionOper.Like:
				case ConditionOper.NotLike:
				case ConditionOper.StartWith:
				case ConditionOper.EndWith:
				case ConditionOper.IN:
				case ConditionOper.NotIN:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// 同じ項目の他の条件と併用できない演算子かどうかを返します。
		/// </summary>
		public static bool IsExclusiveOperator(ConditionOper oper)
		{
			// EQ is exclusive while NE is combinable; no operator appears in both this list and
			// IsCombinableOperator, and of the two lists False appears only here.
			switch (oper)
			{
				case ConditionOper.EQ:
				case ConditionOper.Null:
				case ConditionOper.NotNull:
				case ConditionOper.IN:
				case ConditionOper.NotIN:
				case ConditionOper.Range:
				case ConditionOper.RangeET:
				case ConditionOper.False:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// 同じ項目の他の条件と組み合わせられる演算子 (上限・下限や部分一致) かどうかを返します。
		/// </summary>
		public static bool IsCombinableOperator(ConditionOper oper)
		{
			// Disjoint from IsExclusiveOperator; an operator in neither list returns false from
			// both.
			switch (oper)
			{
				case ConditionOper.GT:
				case ConditionOper.GE:
				case ConditionOper.LT:
				case ConditionOper.LE:
				case ConditionOper.NE:
				case ConditionOper.Like:
				case ConditionOper.NotLike:
				case ConditionOper.StartWith:
				case ConditionOper.EndWith:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// 左右を入れ替えたときに同じ意味になる演算子を返します。例えば a &gt;= b は b &lt;= a です。
		/// </summary>
		public static ConditionOper TurnsOperator(ConditionOper oper)
		{
			// Example: 5 < x is the same as x > 5, so LT maps to GT; every operator not listed
			// comes back unchanged.
			switch (oper)
			{
				case ConditionOper.GE:
					return ConditionOper.LE;
				case ConditionOper.GT:
					return ConditionOper.LT;
				case ConditionOper.LE:
					return ConditionOper.GE;
				case ConditionOper.LT:
					return ConditionOper.GT;
				default:
					return oper;
			}
		}

		/// <summary>
		/// 絞込み条件の演算子の表示名の一覧です (GetConditionOperString の文字列)。
		/// 条件欄で選べる演算子をすべて並べます。
		/// </summary>
		public static new string[] ConditionTypeListLong = {
			"より大きい", "以上", "等しい", "等しくない", "以下", "より小さい",
			"含む", "含まない", "で始まる", "で終わる", "未設定", "入力済み",
			"いずれか", "いずれでもない", "= 範囲指定 ="
		};

		/// <summary>
		/// 演算子の表示名を返します。ConditionTypeListLong の項目と同じ文字列です。
		/// </summary>
		public static string GetConditionOperString(ConditionOper oper)
		{
			// Range and RangeET share one display name, so ParseConditionOper on that name gives
			// Range; False has the name "該当なし", which is not in ConditionTypeListLong.
			switch (oper)
			{
				case ConditionOper.GT: return "より大きい";
				case ConditionOper.GE: return "以上";
				case ConditionOper.EQ: return "等しい";
				case ConditionOper.NE: return "等しくない";
				case ConditionOper.LE: return "以下";
				case ConditionOper.LT: return "より小さい";
				case ConditionOper.Like: return "含む";
				case ConditionOper.NotLike: return "含まない";
				case ConditionOper.StartWith: return "で始まる";
				case ConditionOper.EndWith: return "で終わる";
				case ConditionOper.Null: return "未設定";
				case ConditionOper.NotNull: return "入力済み";
				case ConditionOper.IN: return "いずれか";
				case ConditionOper.NotIN: return "いずれでもない";
				case ConditionOper.Range: return "= 範囲指定 =";
				case ConditionOper.RangeET: return "= 範囲指定 =";
				case ConditionOper.False: return "該当なし";
				default: return "";
			}
		}

		/// <summary>
		/// 演算子の保存用の文字列を返します。DataCondition.ConditionTypeStringNormal と同じ綴りを使います。
		/// </summary>
		public static string GetConditionTypeStringNormal(ConditionOper oper)
		{
			// The codes differ for each operator listed, so passing a code to ParseConditionOper
			// gives back the same operator, RangeET included.
			switch (oper)
			{
				case ConditionOper.GT: return "GT";
				case ConditionOper.GE: return "GE";
				case ConditionOper.EQ: return "EQ";
				case ConditionOper.NE: return "NE";
				case ConditionOper.LE: return "LE";
				case ConditionOper.LT: return "LT";
				case ConditionOper.Null: return "NULL";
				case ConditionOper.NotNull: return "DEF";
				case ConditionOper.Like: return "LIKE";
				case ConditionOper.NotLike: return "NLIKE";
				case ConditionOper.StartWith: return "SW";
				case ConditionOper.EndWith: return "EW";
				case ConditionOper.IN: return "IN";
				case ConditionOper.NotIN: return "NI";
				case ConditionOper.Range: return "BT";
				case ConditionOper.RangeET: return "BE";
				case ConditionOper.False: return "FALSE";
				default: return "";
			}
		}

		/// <summary>
		/// 演算子の SQL の文字列を返します。範囲は " BETWEEN " で、値の位置は呼出し側が補います。
		/// </summary>
		public static string GetConditionTypeStringSql(ConditionOper oper)
		{
			// False has no SQL form and falls to the empty default; StartWith and EndWith share "
			// LIKE " with Like, so the difference between them lies in the value the caller
			// supplies.
			switch (oper)
			{
				case ConditionOper.GT: return ">";
				case ConditionOper.GE: return ">=";
				case ConditionOper.EQ: return "=";
				case ConditionOper.NE: return "<>";
				case ConditionOper.LE: return "<=";
				case ConditionOper.LT: return "<";
				case ConditionOper.Null: return " IS NULL";
				case ConditionOper.NotNull: return " IS NOT NULL";
				case ConditionOper.Like: return " LIKE ";
				case ConditionOper.NotLike: return " NOT LIKE ";
				case ConditionOper.StartWith: return " LIKE ";
				case ConditionOper.EndWith: return " LIKE ";
				case ConditionOper.IN: return " IN ";
				case ConditionOper.NotIN: return " NOT IN ";
				case ConditionOper.Range: return " BETWEEN ";
				case ConditionOper.RangeET: return " BETWEEN ";
				default: return "";
			}
		}

		/// <summary>
		/// 保存用の文字列と表示名のどちらからも演算子を読み取ります。
		/// null や不明な文字列は EQ として扱います。
		/// </summary>
		public static ConditionOper ParseConditionOper(string text)
		{
			// Null, an empty string and any unmatched text fall back to EQ; the string switch is
			// exact and case-sensitive, so "gt" also gives EQ.
			if (text == null)
			{
				return ConditionOper.EQ;
			}
			switch (text)
			{
				case "GT": case "より大きい": return ConditionOper.GT;
				case "GE": case "以上": return ConditionOper.GE;
				case "EQ": case "等しい": return ConditionOper.EQ;
				case "NE": case "等しくない": return ConditionOper.NE;
				case "LE": case "以下": return ConditionOper.LE;
				case "LT": case "より小さい": return ConditionOper.LT;
				case "NULL": case "未設定": return ConditionOper.Null;
				case "DEF": case "入力済み": return ConditionOper.NotNull;
				case "LIKE": case "含む": return ConditionOper.Like;
				case "NLIKE": case "含まない": return ConditionOper.NotLike;
				case "SW": case "で始まる": return ConditionOper.StartWith;
				case "EW": case "で終わる": return ConditionOper.EndWith;
				case "IN": case "いずれか": return ConditionOper.IN;
				case "NI": case "いずれでもない": return ConditionOper.NotIN;
				case "BT": case "= 範囲指定 =": return ConditionOper.Range;
				// BE has no display-name alias because its display name is shared with Range.
				case "BE": return ConditionOper.RangeET;
				case "FALSE": case "該当なし": return ConditionOper.False;
				default: return ConditionOper.EQ;
			}
		}

		#endregion
	}

	//----------------------------------------------------------------------------
	// RangeFilterCondition
	//----------------------------------------------------------------------------
	public class RangeFilterCondition : ValueFilterCondition
	{
		//------------------------------------------------------------------------
		// コンストラクタ
		//------------------------------------------------------------------------
		public RangeFilterCondition(Context context) : base(context) { }
		public RangeFilterCondition(Context context, FilterCondition.Occasion occasion) : base(context, occasion) { }

		#region フィールド

		/// <summary>
		/// Operator for the minimum side is fixed to GE, while the maximum side is fixed to LE.
		/// </summary>
		private ConditionOper ope = ConditionOper.GE;
		/// <summary>
		/// ope2 is the maximum-side operator; neither ope nor ope2 is reassigned in this class, so
		/// both ends of the range are inclusive.
		/// </summary>
		private ConditionOper ope2 = ConditionOper.LE;
		/// <summary>
		/// maxValue, maxExpr and maxString hold the upper bound the way constraintValue,
		/// constraintExpr and constraintString hold the lower bound.
		/// </summary>
		private object maxValue = null;
		private PropertyExpressionSet maxExpr = null;
		private string maxString = null;

		#endregion

		#region プロパティ

		/// <summary>
		/// Always reports Range; the setter ignores the assigned value and stores Range in oper, so
		/// a RangeET passed to Create is not kept.
		/// </summary>
		public override ConditionOper Operator
		{
			get
			{
				return ConditionOper.Range;
			}
			set
			{
				oper = this.Operator;
			}
		}

		public object ConstraintMinValue
		{
			get
			{
				return constraintValue;
			}
		}

		public object ConstraintMaxValue
		{
			get
			{
				return maxValue;
			}
		}

		/// <summary>
		/// Prefers the raw text last assigned; only when none was assigned, e.g. after
		/// ConstrainRange, is the text rebuilt from the expression (with "=") or from the value.
		/// </summary>
		public string ConstraintMinString
		{
			get
			{
				if (constraintString != null)
				{
					return constraintString;
				}
				else
				{
					return GetConstraintString(constraintExpr, constraintValue);
				}
			}
			set
			{
				constraintString = value;
				ParseConstraint(value, out constraintExpr, out constraintValue);
			}
		}

		/// <summary>
		/// Unlike ConstraintMinString, an expression is shown here without the leading "=".
		/// </summary>
		public string ConstraintMinText
		{
			get
			{
				if (constraintString != null)
				{
					return constraintString;
				}
				else if (constraintExpr != null)
				{
					// エクスプレッション
					return constraintExpr.Text;
				}
				else
				{
					// 固定値
					return GetValueToString(constraintValue);
				}
			}
		}

		public string ConstraintMaxText
		{
			get
			{
				if (maxString != null)
				{
					return maxString;
				}
				else if (maxExpr != null)
				{
					return maxExpr.Text;
				}
				else
				{
					// 固定値
					return GetValueToString(maxValue);
				}
			}
		}

		public string ConstraintMaxString
		{
			get
			{
				if (maxString != null)
				{
					return maxString;
				}
				else
				{
					return GetConstraintString(maxExpr, maxValue);
				}
			}
			set
			{
				maxString = value;
				ParseConstraint(value, out maxExpr, out maxValue);
			}
		}

		public override string ConstraintString
		{
			get
			{
				// An empty bound appears as an empty line, e.g. "10\n" when there is no maximum.
				return ConstraintMinString + "\n" + ConstraintMaxString;
			}
			set
			{
				// Example: "10\n20" sets min "10" and max "20"; text with one line or with three
				// lines leaves both bounds as they were. Split is called on value, so it must not
				// be null.
				string[] vs = value.Split('\n');
				if (vs.Length == 2)
				{
					ConstraintMinString = vs[0];
					ConstraintMaxString = vs[1];
				}
			}
		}

		#endregion

		#region メソッド

		// 複製
		public override void Copy(FilterCondition source)
		{
			// Goes through ValueFilterCondition.Copy, whose ConstraintString assignment reaches
			// this class's setter and so copies both bounds as one two-line string.
			base.Copy(source);
		}

		// 条件をクリア
		internal override void ClearConstraints()
		{
			// The maximum side is cleared together with the minimum side.
			base.ClearConstraints();
			maxExpr = null;
			maxValue = null;
			maxString = null;
		}

		// 範囲の条件値を変更
		internal void ConstrainRange(object minValue, object maxValue)
		{
			// The minimum goes through ConstrainValue, which returns early without a target
			// property; each bound is cast to the property type on its own and its expression
			// dropped.
			ConstrainValue(minValue);
			ConstrainMaxValue(maxValue);
		}

		// 条件値を変更
		private void ConstrainMaxValue(object maxValue)
		{
			Model.TryCastObject(TargetProperty, maxValue, out this.maxValue);
			this.maxExpr = null;
		}

		// 範囲の条件式を変更
		internal void ConstrainRangeExpr(string minExprString, string maxExprString)
		{
			ConstrainExpr(minExprString);
			ConstrainMaxExpr(maxExprString);
		}

		// 条件式を変更
		private void ConstrainMaxExpr(string exprString)
		{
			// When the text equals the current expression, the expression is not parsed again and
			// the resolved value is kept; otherwise the value is reset to null until the next
			// ResolveConstraints.
			if (this.maxExpr != null && this.maxExpr.Text == exprString)
			{
				return;
			}
			else
			{
				SetConstraintExprInternal(exprString, out maxExpr, out maxValue);
			}
		}

		// 実値を取得
		internal override void ResolveConstraints(ExpressionEvaluator evaluator)
		{
			base.ResolveConstraints(evaluator);

			// A fixed maximum is left as it is; only an expression bound is recomputed for the
			// evaluator's current record.
			if (maxExpr != null)
			{
				CellValue maxCtx = maxExpr.ResolveValue(evaluator);
				maxValue = maxCtx.Value;
			}
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			// Resolves both bounds first so expression bounds follow the current record. Example:
			// bounds 10 and 20 match 10, 15 and 20 but not 21; a record value that cannot be cast
			// to the property's data type never matches.
			ResolveConstraints(evaluator);
			object constrainedValue;
			if (!Model.TryCastObject(TargetProperty.DataType, evaluator.GetPropertyValue(TargetProperty), out constrainedValue))
			{
				return false;
			}
			return (
				Model.EvaluateCondition(constrainedValue, this.constraintValue, this.ope, ignoreCase) &&
				Model.EvaluateCondition(constrainedValue, this.maxValue, this.ope2, ignoreCase)
			);
		}
		#endregion
	}
	
	//--------------------------------------------------------------------------
	// ValueFilterCondition
	//--------------------------------------------------------------------------
	public class ValueFilterCondition : FilterCondition
	{
		//------------------------------------------------------------------------
		// コンストラクタ
		//------------------------------------------------------------------------
		public ValueFilterCondition(Context context) : base(context) { }
		public ValueFilterCondition(Context context, FilterCondition.Occasion occasion) : base(context, occasion) { }

		#region フィールド

		/// <summary>
		/// Value, raw text and parsed expression of the single constraint; when the raw text is set
		/// it takes precedence in the ConstraintString getter.
		/// </summary>
		protected object constraintValue = null;
		protected string constraintString = null;
		protected PropertyExpressionSet constraintExpr = null;

		#endregion

		#region プロパティ

		public override string ConstraintString
		{
			get
			{
				if (constraintString != null)
				{
					return constraintString;
				}
				else
				{
					return GetConstraintString(constraintExpr, constraintValue);
				}
			}
			set
			{
				constraintString = value;
				string svg = value;
				// The stored text loses its surrounding quotes for display, while svg keeps the
				// original, so ParseConstraint still sees the quotes and reads the text as an
				// expression.
				if (ExpressionSet.IsQuotedString(this.TargetProperty, this.constraintString))
				{
					this.constraintString = this.constraintString.Substring(1, this.constraintString.Length - 2);
				}
				ParseConstraint(svg, out constraintExpr, out constraintValue);
			}
		}

		public override string ConstraintText
		{
			get
			{
				// Checks the expression first, whereas ConstraintString prefers the raw text; an
				// expression is shown without the leading "=".
				if (constraintExpr != null)
				{
					// エクスプレッション
					return constraintExpr.Text;
				}
				else if (constraintString != null)
				{
					return constraintString;
				}
				else
				{
					// 固定値
					return GetValueToString(constraintValue);
				}
			}
		}

		public override object ConstraintValue
		{
			get
			{
				return constraintValue;
			}
		}

		internal ExpressionSet ConstraintExpressionSet
		{
			get
			{
				return constraintExpr;
			}
		}

		#endregion

		#region メソッド

		// 複製
		public override void Copy(FilterCondition source)
		{
			// The source must be a ValueFilterCondition or subclass, since valueFilter is used
			// without a null check; base.Copy runs first so TargetProperty is in place before the
			// text is parsed again.
			ValueFilterCondition valueFilter = source as ValueFilterCondition;
			base.Copy(source);
			this.oper = valueFilter.oper;
			this.ConstraintString = valueFilter.ConstraintString;
		}

		// 条件式を変更
		internal void ConstrainExpr(Context.Property property, ConditionOper oper, string exprString)
		{
			// Property and operator are set before the expression so the expression is built
			// against the new property.
			this.TargetProperty = property;
			this.oper = oper;
			ConstrainExpr(exprString);
		}

		// 条件式を変更
		protected void ConstrainExpr(string exprString)
		{
			if (this.constraintExpr != null && this.constraintExpr.Text == exprString)
			{
				return;
			}
			else
			{
				SetConstraintExprInternal(exprString, out constraintExpr, out constraintValue);
			}
		}

		// 条件値を変更
		internal void ConstrainProperty(Context.Property property, ConditionOper oper, object constraintValue)
		{
			// ConstrainValue casts to the target property's type, so the property has to be
			// assigned first.
			this.TargetProperty = property;
			this.oper = oper;
			ConstrainValue(constraintValue);
		}

		// 条件値を変更
		protected void ConstrainValue(object constraintValue)
		{
			if (TargetProperty == null)
			{
				return;
			}
			// The value is cast to the property's type and the expression is dropped, which makes
			// this a fixed-value condition.
			Model.TryCastObject(this.TargetProperty, constraintValue, out this.constraintValue);
			constraintExpr = null;
		}

		// 条件をクリア
		internal override void ClearConstraints()
		{
			constraintExpr = null;
			constraintString = null;
			constraintValue = null;
		}

		// 実値を取得
		internal override void ResolveConstraints(ExpressionEvaluator evaluator)
		{
			// Fixed values need no work; an expression is evaluated against the evaluator's record
			// and replaces constraintValue, so the value reflects the last record evaluated.
			if (constraintExpr == null)
			{
				return;
			}
			CellValue ctx = constraintExpr.ResolveValue(evaluator);
			this.constraintValue = ctx.Value;
		}

		// レコードが条件にあっているかを確認
		public bool Evaluate(ContextData record)
		{
			// Each call builds a fresh evaluator for one record in this condition's Context, then
			// follows the same path as Matches.
			ExpressionEvaluator evaluator = ExpressionEvaluator.Create(Context, record, null);
			return Matches(evaluator);
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			// Example: GT with constraint 100 on a numeric property matches a record value of 150;
			// a record value that fails the cast returns false before any comparison runs.
			ResolveConstraints(evaluator);
			object constrainedValue;
			return Model.TryCastObject(this.TargetProperty.DataType, evaluator.GetPropertyValue(this.TargetProperty), out constrainedValue) &&
				Model.EvaluateCondition(constrainedValue, this.constraintValue, this.oper, ignoreCase);
		}

		// 条件式を持っているか確認
		internal override bool IsSameConstraint(Context.Property property, object value, ConditionOper oper)
		{
			// The property is compared by reference and the value through Model.EqualsValue with
			// the property's data type; the field oper is compared, not the Operator property.
			return (this.TargetProperty == property) &&
				Model.EqualsValue(this.constraintValue, value, this.TargetProperty.DataType) &&
				(this.oper == oper);
		}

		#endregion
	}

	//----------------------------------------------------------------------------
	// InFilterCondition
	//----------------------------------------------------------------------------
	public class InFilterCondition : FilterCondition
	{
		//------------------------------------------------------------------------
		// コンストラクタ
		//------------------------------------------------------------------------
		public InFilterCondition(Context context) : base(context) { }
		public InFilterCondition(Context context, FilterCondition.Occasion occasion) : base(context, occasion) { }

		#region フィールド

		/// <summary>
		/// Parallel arrays with the same index: the i-th raw text, its value and its expression
		/// (null for fixed values).
		/// </summary>
		private string[] constraintStrings = null;
		private object[] constraintValues = null;
		private PropertyExpressionSet[] constraintExprs = null;
		/// <summary>
		/// flgNot carries the negation for NotIN; ope is the comparison applied to each element
		/// when the record value is a list.
		/// </summary>
		private bool flgNot = false;
		private ConditionOper ope = ConditionOper.EQ;

		#endregion

		#region プロパティ

		public override ConditionOper Operator
		{
			get
			{
				if (this.flgNot)
				{
					return ConditionOper.NotIN;
				}
				else
				{
					return ConditionOper.IN;
				}
			}
			set
			{
				// NotIN and NotLike both turn on negation and any other operator means IN, so oper
				// only ever holds IN or NotIN here.
				this.flgNot = (value == ConditionOper.NotIN || value == ConditionOper.NotLike);
				oper = this.Operator;
			}
		}

		public override string ConstraintString
		{
			get
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Raw strings take precedence; otherwise values are formatted, each with its
				// matching expression when that array exists. Items are joined with newlines, e.g.
				// values 1, 2, 3 give "1\n2\n3", and null arrays give an empty string.
				if (constraintStrings != null)
				{
					for (int i = 0; i < constraintStrings.Length; i++)
					{
						if (i > 0)
						{
							sb.Append('\n');
						}
						sb.Append(constraintStrings[i]);
					}
				}
				else if (constraintValues != null)
				{
					for (int i = 0; i < constraintValues.Length; i++)
					{
						if (i > 0)
						{
							sb.Append('\n');
						}
						PropertyExpressionSet pes = (constraintExprs != null) ? constraintExprs[i] : null;
						sb.Append(GetConstraintString(pes, constraintValues[i]));
					}
				}
				return sb.ToString();
			}
			set
			{
				if (value == null)
				{
					constraintStrings = new string[0];
				}
				else
				{
					// Blank lines are dropped, so "a\n\nb" gives two items, and the value and
					// expression arrays are sized to match.
					constraintStrings = value.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				}
				constraintValues = new object[constraintStrings.Length];
				constraintExprs = new PropertyExpressionSet[constraintStrings.Length];
				for (int i = 0; i < constraintStrings.Length; i++)
				{
					ParseConstraint(constraintStrings[i], out constraintExprs[i], out constraintValues[i]);
				}
			}
		}

		#endregion

		#region メソッド

		// 条件値を変更
		internal void ConstrainValues(Context.Property property, ConditionOper oper, ConditionOper ope, object[] constraintValues)
		{
			this.TargetProperty = property;
			// Operator goes through the setter so the negation flag is set, while ope is the
			// per-element comparison. With expressions cleared, ResolveConstraints leaves the
			// given array untouched; the array is kept by reference.
			this.Operator = oper;
			this.ope = ope;
			// Values set this way drop any previous strings and formulas.
			this.constraintStrings = null;
			this.constraintExprs = null;
			this.constraintValues = constraintValues;
		}

		// 条件式を変更
		internal void ConstrainStrings(Context.Property property, ConditionOper ope, string constraintString)
		{
			this.TargetProperty = property;
			this.ope = ope;
			// Operator is left unchanged here; only the comparison and the list text change.
			this.ConstraintString = constraintString;
		}

		// デフォルト値を取得
		public object DefaultValue
		{
			get
			{
				// Null or empty lists give null; with ope EQ or NE the first value is the default,
				// and any other comparison returns the whole array.
				if (constraintValues == null || constraintValues.Length == 0)
				{
					return null;
				}
				else if (this.ope != ConditionOper.EQ && this.ope != ConditionOper.NE)
				{
					return constraintValues;
				}
				else
				{
					return constraintValues[0];
				}
			}
		}

		// 条件値を取得
		public object[] ConstraintValues
		{
			get
			{
				return constraintValues;
			}
		}

		// 実値を取得
		internal override void ResolveConstraints(ExpressionEvaluator evaluator)
		{
			// Only expression items are recomputed, written in place into constraintValues; fixed
			// items keep their values.
			if (constraintExprs == null)
			{
				return;
			}

			for (int i = 0; i < constraintExprs.Length; i++)
			{
				PropertyExpressionSet pes = constraintExprs[i];
				if (pes == null)
				{
					continue;
				}
				CellValue ctx = pes.ResolveValue(evaluator);
				this.constraintValues[i] = ctx.Value;
			}
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			ResolveConstraints(evaluator);
			object constrainedValue;
			if (!Model.TryCastObject(TargetProperty.DataType, evaluator.GetPropertyValue(TargetProperty), out constrainedValue))
			{
				return false;
			}
			// A null list returns false before negation is applied, so NotIN with no values also
			// fails.
			if (constraintValues == null)
			{
				return false;
			}

			bool result = false;
			// List record value: every constraint value must match at least one list item under
			// ope. Example: record [a, b] with constraints [a] and ope EQ gives true, with [a, c]
			// false; an empty constraint list gives true.
			if (Model.IsList(constrainedValue))
			{
				result = true;
				IList constrainedValues = constrainedValue as IList;
				for (int i = 0; i < constraintValues.Length; i++)
				{
					bool found = false;
					for (int j = 0; j < constrainedValues.Count; j++)
					{
						if (Model.EvaluateCondition(constrainedValues[j], this.constraintValues[i], this.ope, ignoreCase))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						result = false;
						break;
					}
				}
			}
			else
			{
				// Scalar record value: true when it equals any constraint value, and ope is not
				// used on this path. Example: record c with constraints [a, b] gives false, which
				// NotIN turns to true.
				result = false;
				for (int i = 0; i < constraintValues.Length; i++)
				{
					if (Model.EvaluateCondition(constrainedValue, this.constraintValues[i], ConditionOper.EQ, ignoreCase))
					{
						result = true;
						break;
					}
				}
			}

			return this.flgNot ? !result : result;
		}

		// 条件式を持っているか確認
		internal override bool IsSameConstraint(Context.Property property, object value, ConditionOper oper)
		{
			// The whole constraint array is compared with the given value through
			// Model.EqualsValue, and the field oper can only be IN or NotIN.
			return (this.TargetProperty == property) && Model.EqualsValue(this.constraintValues, value, this.TargetProperty.DataType) &&
				(this.oper == oper);
		}
		#endregion
	}
}
