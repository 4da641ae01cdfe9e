using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer
{
	//----------------------------------------------------------------------------
	// RangeFilterCondition
	//----------------------------------------------------------------------------
	public class RangeFilterCondition : ValueFilterCondition
	{
		//------------------------------------------------------------------------
		// コンストラクタ
		//------------------------------------------------------------------------
		public RangeFilterCondition(Context context) : base(context) { }
		/// <summary>
		/// Each constructor only forwards to the base; range conditions add only the maximum side,
		/// the minimum lives in the inherited constraintValue fields.
		/// </summary>
		public RangeFilterCondition(Context context, FilterCondition.Occasion occasion) : base(context, occasion) { }

		#region フィールド

		/// <summary>
		/// Operator for the minimum side; it is never assigned here, so it keeps the enum's default
		/// member, while the maximum side is fixed to LE.
		/// </summary>
		private ConditionOper ope;
		private ConditionOper ope2 = ConditionOper.LE;
		private object maxValue = null;
		private PropertyExpressionSet maxExpr = null;
		private string maxString = null;

		#endregion

		#region プロパティ

		/// <summary>
		/// A range condition always reports Range; the setter ignores the incoming value and only
		/// copies Range into the base oper field.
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
		/// The raw text wins over the parsed pair, so the string typed by the user comes back
		/// unchanged when one was set.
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
				// Setting the text reparses it into either an expression or a fixed value,
				// replacing both out fields.
				ParseConstraint(value, out constraintExpr, out constraintValue);
			}
		}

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

		/// <summary>
		/// Serialized form is "min\nmax"; for example min "10" and max "20" give "10\n20".
		/// </summary>
		public override string ConstraintString
		{
			get
			{
				return ConstraintMinString + "\n" + ConstraintMaxString;
			}
			set
			{
				string[] vs = value.Split('\n');
				// Input without exactly one newline is ignored and the previous limits stay in
				// place.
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
			// The base copy goes through ConstraintString, which for a range source yields
			// "min\nmax" and is split back into both limits by the override above.
			base.Copy(source);
		}

		// 条件をクリア
		internal override void ClearConstraints()
		{
			// maxString is not cleared here, so ConstraintMaxString and ConstraintMaxText still
			// return the old text after a clear.
			base.ClearConstraints();
			maxExpr = null;
			maxValue = null;
		}

		// 範囲の条件値を変更
		internal void ConstrainRange(object minValue, object maxValue)
		{
			ConstrainValue(minValue);
			ConstrainMaxValue(maxValue);
		}

		// 条件値を変更
		private void ConstrainMaxValue(object maxValue)
		{
			// A fixed maximum replaces any maximum formula; the cast result is stored even when
			// the cast fails.
			Model.TryCastObject(targetProperty, maxValue, out this.maxValue);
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
			// Same text as the current formula is a no-op, keeping the already parsed expression.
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
			// The minimum is resolved first through the base, then the maximum formula against the
			// same evaluator.
			base.ResolveConstraints(evaluator);

			if (maxExpr != null)
			{
				CellValue maxCtx = maxExpr.ResolveValue(evaluator);
				maxValue = maxCtx.Value;
			}
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			// Formulas are re-evaluated for every record, so limits that depend on the record
			// change per match.
			ResolveConstraints(evaluator);
			object constrainedValue;
			// A record value that cannot be cast to the property's type never matches.
			if (!Model.TryCastObject(targetProperty.DataType, evaluator.GetPropertyValue(targetProperty), out constrainedValue))
			{
				return false;
			}
			// Both limits must hold; with ope2 as LE the maximum is inclusive.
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
			// The stored text has surrounding quotes removed for string properties, but parsing
			// uses the original quoted text in svg.
			set
			{
				constraintString = value;
				string svg = value;
				if (ExpressionSet.IsQuotedString(this.targetProperty, this.constraintString))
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
				// Unlike ConstraintString, formula text takes priority over the stored raw string
				// here.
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
			// The source must be a ValueFilterCondition; any other type makes valueFilter null and
			// the next access throws.
			ValueFilterCondition valueFilter = source as ValueFilterCondition;
			base.Copy(source);
			this.oper = valueFilter.oper;
			this.ConstraintString = valueFilter.ConstraintString;
		}

		// 条件式を変更
		internal void ConstrainExpr(Context.Property property, ConditionOper oper, string exprString)
		{
			this.targetProperty = property;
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
			this.targetProperty = property;
			this.oper = oper;
			ConstrainValue(constraintValue);
		}

		// 条件値を変更
		protected void ConstrainValue(object constraintValue)
		{
			// Without a target property there is no type to cast to, so the value is left
			// unchanged.
			if (targetProperty == null)
			{
				return;
			}
			Model.TryCastObject(this.targetProperty, constraintValue, out this.constraintValue);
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
			ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, record, null);
			return Matches(evaluator);
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			ResolveConstraints(evaluator);
			object constrainedValue;
			// The cast is tried first; if it fails the comparison is skipped and the record does
			// not match.
			return Model.TryCastObject(this.targetProperty.DataType, evaluator.GetPropertyValue(this.targetProperty), out constrainedValue) &&
				Model.EvaluateCondition(constrainedValue, this.constraintValue, this.oper, ignoreCase);
		}

		// 条件式を持っているか確認
		internal override bool IsSameConstraint(Context.Property property, object value, ConditionOper oper)
		{
			// Matches only when property, value under the property's type equality and operator
			// all agree.
			return (this.targetProperty == property) &&
				Model.EqualsValue(this.constraintValue, value, this.targetProperty.DataType) &&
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

		private string[] constraintStrings = null;
		private object[] constraintValues = null;
		private PropertyExpressionSet[] constraintExprs = null;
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
				// NotLike also sets negation, so both negative operators collapse into NotIN.
				this.flgNot = (value == ConditionOper.NotIN || value == ConditionOper.NotLike);
				oper = this.Operator;
			}
		}

		/// <summary>
		/// Raw strings are preferred; otherwise each value or its formula is rendered, joined by
		/// newlines.
		/// </summary>
		public override string ConstraintString
		{
			get
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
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
					// Empty lines are dropped, so "a\n\nb" yields two entries, and null gives an
					// empty list that matches nothing in the scalar case.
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
			this.targetProperty = property;
			this.Operator = oper;
			this.ope = ope;
			// Values set this way leave constraintStrings and constraintExprs as they were, so old
			// formulas can still overwrite these values during resolution.
			this.constraintValues = constraintValues;
		}

		// 条件式を変更
		internal void ConstrainStrings(Context.Property property, ConditionOper ope, string constraintString)
		{
			this.targetProperty = property;
			this.ope = ope;
			this.ConstraintString = constraintString;
		}

		// デフォルト値を取得
		public object DefaultValue
		{
			get
			{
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
				// Resolved formula results overwrite the parsed slots in place, one slot per
				// formula.
				this.constraintValues[i] = ctx.Value;
			}
		}

		// レコードが条件にあっているかを確認
		internal override bool Matches(ExpressionEvaluator evaluator)
		{
			ResolveConstraints(evaluator);
			object constrainedValue;
			if (!Model.TryCastObject(targetProperty.DataType, evaluator.GetPropertyValue(targetProperty), out constrainedValue))
			{
				return false;
			}
			if (constraintValues == null)
			{
				return false;
			}

			bool result = false;
			// A list value matches only if every constraint value is satisfied by at least one
			// element under ope.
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
				// A single value matches if it equals any constraint value; ope is not used on
				// this path.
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

			// Negation is applied last, so NotIN inverts both the list and single-value results.
			return this.flgNot ? !result : result;
		}

		// 条件式を持っているか確認
		internal override bool IsSameConstraint(Context.Property property, object value, ConditionOper oper)
		{
			return (this.targetProperty == property) && Model.EqualsValue(this.constraintValues, value, this.targetProperty.DataType) &&
				(this.oper == oper);
		}
		#endregion
	}
}
