/*
 * Keeps an expression's text together with its compiled form, its data type and the execution
 * scope it runs in. Resolve parses the text through ExpressionParser and turns a parse that fails
 * the circular-reference check into an ErrorExpression. The compiled form stays null until Resolve
 * runs, and SetText drops it again. CheckDependencies resolves on demand, while Accept does
 * nothing until something has resolved the expression.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	//--------------------------------------------------------------------------
	// ExpressionSet
	//--------------------------------------------------------------------------
	public class ExpressionSet
	{
		#region フィールド

		private string exprString;
		private Expression2 exprCode;
		private readonly Model.DataTypes dataType;
		private readonly IExecutionScope context;

		#endregion

		#region コンストラクタ

		// 外部インターフェース
        internal ExpressionSet(string exprString, Project project, Context context,
			Model.DataTypes type)
		{
			// Both constructors trim the text, but SetText stores its argument as given.
			this.exprString = exprString.Trim();
			this.context = new ExecutionScope(project, context);
			this.dataType = type;
		}

		// 内部インターフェース
		internal ExpressionSet(string exprString,
			IExecutionScope context, Model.DataTypes type)
		{
			this.exprString = exprString.Trim();
			this.context = context;
			this.dataType = type;
		}

		#endregion

		#region メソッド

		// 分析
		internal bool Resolve()
		{
			exprCode = ExpressionParser.Default.Parse(this);
            if (!AggregateCalculator.CheckAgainstEmptyProperties(exprCode))
            {
                string message = "計算式に循環参照している項目があります。";
                // A circular reference becomes an ErrorExpression at position 0, so callers read
                // every failure the same way through ErrorMessage.
                exprCode = new ErrorExpression(message, 0);
            }
			if (exprCode is ErrorExpression)
			{
				return false;
			}
			else
			{
				return (exprCode != null);
			}
		}

		// 文字列を設定
		internal void SetText(string exprString)
		{
			this.exprString = exprString;
			// Clearing the compiled form makes the next CheckDependencies parse the new text, and
			// Accept skips this expression until then.
			exprCode = null;
		}

		// 置換
        internal void ReplaceText(TextSpan element, int offset, string newExprString)
		{
			// offset moves the span when earlier edits changed the text's length: with "[a]+[b]",
			// Start 4, Length 3, offset 0 and "[c]", the result is "[a]+[c]". The compiled form is
			// not cleared here.
			this.exprString =
				this.exprString.Substring(0, element.Start + offset)
				+ newExprString
				+ this.exprString.Substring(element.Start + element.Length + offset);
		}

		// 指定したプロパティを参照しているか
		internal bool CheckDependencies(List<Context.Property> properties)
		{
			if (this.exprCode == null)
			{
				Resolve();
				if (this.exprCode == null)
				{
					// If the expression still can't be compiled, it is reported as referencing the
					// properties.
					return true;
				}
			}
			return this.exprCode.CollectProperties(properties);
		}

		// ビジターを受け入れる
		internal void Accept(IExpressionVisitor visitor)
		{
			if (this.exprCode == null)
			{
				return;
			}
			this.exprCode.Accept(visitor, this);
		}

		// 引用符で囲まれた文字列か
		internal static bool IsQuotedString(Context.Property property, string exprString)
		{
			// A lone double quote passes the test, because it both starts and ends with one.
			return property != null &&
				property.DataType == Model.DataTypes.String &&
				exprString != null &&
				exprString.StartsWith("\"") &&
				exprString.EndsWith("\"");
		}

		// 式の文字列
		public string Text
		{
			get
			{
				return exprString;
			}
		}

		// 式の内容
		internal Expression2 Compiled
		{
			get
			{
				return exprCode;
			}
		}

		// 式の内容(エラーメッセージ)
		internal string ErrorMessage
		{
			get
			{
				if (this.exprCode is ErrorExpression)
				{
					return (this.exprCode as ErrorExpression).message;
				}
				else
				{
					return null;
				}
			}
		}

		// データ型
		internal virtual Model.DataTypes DataType
		{
			get
			{
				return dataType;
			}
		}

		// 実行スコープ
		internal IExecutionScope Host
		{
			get
			{
				return context;
			}
		}
		#endregion
	}

}
