/*
 * Builds an expression tree from formula text by recursive descent over an ExpressionTokenizer.
 * Precedence runs from comparisons, the loosest, through '&' concatenation, '+'/'-', '*'/'/' and
 * '^', then function calls and '@' references, and down to primary operands. Each level calls the
 * next tighter level for its operands and loops while one of its own operators follows, so every
 * binary chain is built left to right. All methods share the one tokenizer, whose current token is
 * always the next unconsumed input. Parse errors come back as ErrorExpression nodes, and names are
 * resolved against the scope's current context, its extended owner and the project.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer {
    /// <summary>計算式解析木生成</summary>
    internal class ExpressionParser {
        protected ExpressionParser() { }
        internal Expression2 Parse(ExpressionSet setting) {
            return Parse(setting.Text, setting.DataType, setting.Host);
        }
        /// <summary>
        /// The declared type only switches the tokenizer into TimeMode, so a digit run such as
        /// "10:30" stays one token. Text that is empty or all whitespace yields an empty
        /// TypedLiteral of that type.
        /// </summary>
        private Expression2 Parse(string exp, Model.DataTypes type, IExecutionScope rootForm) {
            ExpressionTokenizer tokenizer = new ExpressionTokenizer(exp);
            if (type == Model.DataTypes.DateTime || type == Model.DataTypes.TimeSpan) {
                tokenizer.TimeMode = true;
            }
            // Advance loads the first token; every Generate method expects the tokenizer to
            // already sit on the token it should read.
            if (tokenizer.Advance()) {
                return Parse(tokenizer, rootForm);
            }
            return new TypedLiteral("", type);
        }
        /// <summary>比較ノードを生成</summary>
        internal Expression2 Parse(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // '='の次から読み始めるため
            if (tokenizer.IsTokenIn("=＝"))
                tokenizer.Advance();
            // Parsing starts at the loosest level; parenthesised groups and function arguments
            // re-enter at this same level.
            return GenerateBitwiseOrNode(tokenizer, rootForm);
        }
        /// <summary>比較演算を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GenerateBitwiseOrNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // The variable named right holds the tree built so far and becomes the left operand of
            // each new comparison, so "a<b=c" gives ((a<b)=c).
            Expression2 right = GenerateBitwiseXorNode(tokenizer, rootForm);
            Expression2 left;
            if (right is ErrorExpression)
                return right;

            while (tokenizer.HasToken) {
                OperatorKind op;
                switch (tokenizer.TokenText) {
                    case ">":
                        op = OperatorKind.GT; break;
                    case "<":
                        op = OperatorKind.LT; break;
                    case "=":
                        op = OperatorKind.EQ; break;
                    default:
                        // An operator not handled at this level, a closing bracket or a comma ends
                        // the chain and hands control back to the caller. Any other token directly
                        // after an operand is an error, e.g. "1 2".
                        if (IsOperator(tokenizer.TokenText) || IsNestEnd(tokenizer.TokenText) || !tokenizer.HasToken)
                            return right;
                        return new ErrorExpression("演算子を指定してください。" + tokenizer.TokenText, tokenizer);
                }
                //演算子尻尾有無
                if (!tokenizer.Advance())
                    return new ErrorExpression("計算式が途中です。", tokenizer);
                // 複文字判定
                if (tokenizer.TokenText == "=") {
                    // Two-character operators arrive as two single-character tokens: ">" then "="
                    // makes GE, "<" then "=" makes LE, and "==" stays EQ with the second "="
                    // skipped.
                    if (op == OperatorKind.GT)
                        op = OperatorKind.GE;
                    else if (op == OperatorKind.LT)
                        op = OperatorKind.LE;
                    tokenizer.Advance();
                } else if (op == OperatorKind.LT && tokenizer.TokenText == ">") {
                    // "<" followed by ">" is the not-equal operator.
                    op = OperatorKind.NE;
                    tokenizer.Advance();
                }
                // The right operand is parsed at the concatenation level, so "a&b=c" compares the
                // joined text with c.
                left = GenerateBitwiseXorNode(tokenizer, rootForm);
                right = new BinaryExpression(right, left, op);
                // HasToken goes false once Advance runs past the end, while TokenText still holds
                // the last token; stopping here keeps that stale token from being read again.
                if (!tokenizer.HasToken) break;
            }
            return right;
        }
        /// <summary>文字結合演算を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GenerateBitwiseXorNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            Expression2 left = GenerateTermNode(tokenizer, rootForm);
            Expression2 right;
            if (left is ErrorExpression)
                return left;

            while (tokenizer.HasToken) {
                OperatorKind op;
                switch (tokenizer.TokenText) {
                    case "&":
                        // '&' joins its operands as text; it binds tighter than comparisons but
                        // looser than '+' and '-'.
                        op = OperatorKind.CON; break;
                    default:
                        if (IsOperator(tokenizer.TokenText) || IsNestEnd(tokenizer.TokenText) || !tokenizer.HasToken)
                            return left;
                        return new ErrorExpression("演算子を指定してください。" + tokenizer.TokenText, tokenizer);
                }
                //演算子尻尾有無
                if (!tokenizer.Advance())
                    return new ErrorExpression("計算式が途中です。", tokenizer);
                // An error in the right operand is returned as the result in place of the partial
                // chain.
                right = GenerateTermNode(tokenizer, rootForm);
                if (right is ErrorExpression)
                    return right;
                left = new BinaryExpression(left, right, op);

                if (!tokenizer.HasToken) break;
            }
            return left;
        }
        /// <summary>加減算を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GenerateTermNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // The sign token is kept so that a folded literal carries the exact sign character,
            // whether half-width or full-width.
            string beforeToken = tokenizer.TokenText;
            // A leading minus is only looked for at the start of a term: at the start of the
            // expression, after '&' or a comparison, after '@', or inside brackets and argument
            // lists.
            bool hasMinus = tokenizer.IsTokenIn("-－");
            // スキップして記号前置確認
            if (hasMinus)
                tokenizer.Advance();

            Expression2 left = GenerateStepNode(tokenizer, rootForm);
            if (left is ErrorExpression)
                return left;
            if (hasMinus) {
                Expression2 operand = left;
                // A negated numeric, date or time-span constant is folded into one literal, e.g.
                // "-5" gives TypedLiteral("-5", Decimal). Any other operand becomes the product -1
                // * operand.
                if (operand is ConstantExpression) {
                    var node = operand as ConstantExpression;
                    Model.DataTypes type = node.ValueType;
                    if (type == Model.DataTypes.Decimal || 
                        type == Model.DataTypes.DateTime || type == Model.DataTypes.TimeSpan) {
                        left = new TypedLiteral(beforeToken + node.Text, node.ValueType);
                    } else
                        left = null;
                } else
                    left = null;

                if (left == null)
                    left = new BinaryExpression(GenerateNodeNumberText("-1", Model.DataTypes.Decimal, tokenizer.TokenStart, rootForm), operand, OperatorKind.MUL);
            }

            Expression2 right;
            while (tokenizer.HasToken) {
                OperatorKind op;
                switch (tokenizer.TokenText) {
                    case "+":
                        op = OperatorKind.ADD; break;
                    case "-":
                        op = OperatorKind.SUB; break;
                    default:
                        if (IsOperator(tokenizer.TokenText) || IsNestEnd(tokenizer.TokenText) || !tokenizer.HasToken)
                            return left;
                        return new ErrorExpression("演算子を指定してください。" + tokenizer.TokenText, tokenizer);
                }
                //演算子尻尾有無
                if (!tokenizer.Advance())
                    return new ErrorExpression("計算式が途中です。", tokenizer);
                // After '+' or '-' the operand comes from the multiplicative level, so "1-2*3"
                // builds 1-(2*3) and "1-2-3" builds (1-2)-3.
                right = GenerateStepNode(tokenizer, rootForm);
                left = new BinaryExpression(left, right, op);
            }
            return left;
        }
        /// <summary>乗余算を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GenerateStepNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // Operands come from the power level, so "2*3^2" is 2*(3^2).
            Expression2 left = GeneratePowerNode(tokenizer, rootForm);
            if (left is ErrorExpression)
                return left;

            Expression2 right;
            while (tokenizer.HasToken) {
                OperatorKind op;
                switch (tokenizer.TokenText) {
                    case "*":
                        op = OperatorKind.MUL; break;
                    case "/":
                        op = OperatorKind.DIV; break;
                    default:
                        if (IsOperator(tokenizer.TokenText) || IsNestEnd(tokenizer.TokenText) || !tokenizer.HasToken)
                            return left;
                        return new ErrorExpression("演算子を指定してください。" + tokenizer.TokenText, tokenizer);
                }
                //演算子尻尾有無
                if (!tokenizer.Advance())
                    return new ErrorExpression("計算式が途中です。", tokenizer);
                right = GeneratePowerNode(tokenizer, rootForm);
                left = new BinaryExpression(left, right, op);
            }
            return left;
        }
        /// <summary>指数演算を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GeneratePowerNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            Expression2 left = GenerateFunctionNode(tokenizer, rootForm);
            if (left is ErrorExpression)
                return left;

            Expression2 right;
            // '^' chains left to right like the other levels: "2^3^2" builds (2^3)^2.
            while (tokenizer.HasToken) {
                OperatorKind op;
                switch (tokenizer.TokenText) {
                    case "^":
                        op = OperatorKind.POW; break;
                    default:
                        if (IsOperator(tokenizer.TokenText) || IsNestEnd(tokenizer.TokenText) || !tokenizer.HasToken)
                            return left;
                        return new ErrorExpression("演算子を指定してください。" + tokenizer.TokenText, tokenizer);
                }
                //演算子尻尾有無
                if (!tokenizer.Advance())
                    return new ErrorExpression("計算式が途中です。", tokenizer);
                right = GenerateFunctionNode(tokenizer,rootForm);
                left = new BinaryExpression(left, right, op);
            }
            return left;
        }
        /// <summary>関数呼出を見つけていればそれを、なければ再帰で指定したビット演算ノードを生成</summary>
        private Expression2 GenerateFunctionNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // The first token is remembered before any parsing, both as a possible function name
            // and for the one-letter shorthands below.
            string token = tokenizer.TokenText;
            string funcName;
            // A name that FormulaFunction knows starts a call. Otherwise the token is parsed as an
            // ordinary operand, and the token after it decides whether it was a shorthand call or
            // an '@' reference.
            FormulaFunction.FunctionHandler handler = FormulaFunction.GetHandler(tokenizer.TokenText);
            if (handler != null)
                funcName = token;
            else
                funcName = null;

            if (funcName == null) {
                Expression2 node = GeneratePrimaryNode(tokenizer, rootForm);
                // An operand followed by "(" is only accepted for the one-letter names D, H and M
                // in either case, which map to DAY, HOUR and MINUTE; e.g. "h(x)" becomes HOUR(x).
                if (tokenizer.IsTokenIn("(（")) {
                    switch (token.ToUpper()) {
                        case "D":
                            funcName = "DAY"; break;
                        case "H":
                            funcName = "HOUR"; break;
                        case "M":
                            funcName = "MINUTE"; break;
                        default:
                            return new ErrorExpression(node.ToExpressionText() + "という関数は定義されていません。", tokenizer);
                    }
                    handler = FormulaFunction.GetHandler(funcName);
                } else {
                    // In name@context or name@offset, the part after '@' decides between a
                    // property of another context and a row relative to the current one.
                    if (tokenizer.TokenText == "@") {
                        if (!tokenizer.Advance())
                            return new ErrorExpression("@に続けてコンテキスト名または相対行数を指定してください。", tokenizer);
                        Expression2 found;
                        // name@* resolves the name only as a built-in function or a project
                        // parameter.
                        if (tokenizer.TokenText == "*") {
                            tokenizer.Advance();
                            string name = GetReferenceName(node);
                            if (TryGenerateExpressionNode(name, rootForm, out found))
                                return found;
                            return new ErrorExpression(name + "がありません", tokenizer);
                        }
                        // The part after '@' is read as a whole term, so a signed offset such as
                        // "-1" can be read. Its expression text is then tried as a context name.
                        Expression2 target = GenerateTermNode(tokenizer, rootForm);
                        string ctxname = target.ToExpressionText();
                        Context contex = rootForm.CurrentProject.GetContext(ctxname);
                        if (contex != null) {
                            string attrname = GetReferenceName(node);
                            Context.Property attr = contex.GetProperty(attrname);
                            if (attr != null)
                                return new PropertyReference(attr, 0, ctxname.Length + 1 + attrname.Length);
                            return new ErrorExpression("@に続けてコンテキスト名または相対行数を指定してください。", tokenizer);
                        }
                        // When no context has that name, a property operand with a constant after
                        // '@' becomes a relative-row reference.
                        if (node is IPropertyNode && target is ConstantExpression)
                            return new RelativeRecordExpression(node as IPropertyNode, target as ConstantExpression);
                        return new ErrorExpression("項目名を指定してください。", tokenizer);
                    }
                    return node;
                }
            }

            // From here funcName is set. A function name that is the last token is not a call:
            // Advance fails and the name is resolved as an ordinary operand.
            if (!tokenizer.IsTokenIn("(（") && !tokenizer.Advance())
                return GenerateNodeNumberText(token, tokenizer.TokenType, tokenizer.TokenStart, rootForm);
            // The shorthand path arrives already on "("; the FormulaFunction path has just
            // advanced past the name.
            if (tokenizer.IsTokenIn("(（")) {
                if (!tokenizer.Advance())
                    return new ErrorExpression("(がありません", tokenizer);
            } else {
                // A name followed by something other than "(" is still accepted when
                // BuiltinFunction knows it, and is then resolved as an operand. The token after it
                // is left for the caller.
                if (BuiltinFunction.Find(funcName) == null)
                    return new ErrorExpression("(がありません", tokenizer);
                return GenerateNodeNumberText(token, tokenizer.TokenType, tokenizer.TokenStart, rootForm);
            }
            List<Expression2> args = new List<Expression2>();
            // Each argument is a full expression parsed from the loosest level; "F()" yields no
            // arguments.
            if (!tokenizer.IsTokenIn(")）")) {
                Expression2 left = GenerateBitwiseOrNode(tokenizer, rootForm);
                args.Add(left);
                // Commas may be half-width or full-width. A comma at the end of the text ends the
                // list, and the ')' check below then fails.
                while (tokenizer.HasToken && tokenizer.IsTokenIn(",，")) {
                    if (!tokenizer.Advance())
                        break;
                    left = GenerateBitwiseOrNode(tokenizer, rootForm);
                    args.Add(left);
                }
            }
            if (tokenizer.IsTokenIn(")）")) {
                tokenizer.Advance();
            } else {
                return new ErrorExpression(")がありません", tokenizer);
            }
            // The handler found for the name, or for DAY, HOUR or MINUTE, is stored together with
            // the arguments.
            return new FormulaFunction(funcName, handler, args.ToArray());
        }
        /// <summary>参照先の項目名を取得</summary>
        private string GetReferenceName(Expression2 node) {
            // A constant yields its own text, a property node yields its target's Id, and anything
            // else yields its expression text.
            if (node is ConstantExpression)
                return (node as ConstantExpression).Text;
            if (node is IPropertyNode)
                return (node as IPropertyNode).PropertyTarget.Id;
            return node.ToExpressionText();
        }
        /// <summary>括弧・項目名・文字列・値のノードを生成</summary>
        private Expression2 GeneratePrimaryNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            Expression2 node;
            // A parenthesised group restarts at the comparison level and must end with a
            // half-width or full-width ')'.
            if (tokenizer.IsTokenIn("(（")) {
                if (!tokenizer.Advance())
                    return new ErrorExpression(")がありません", tokenizer);
                node = GenerateBitwiseOrNode(tokenizer, rootForm);
                if (node is ErrorExpression)
                    return node;
                if (tokenizer.IsTokenIn(")）")) {
                    tokenizer.Advance();
                } else {
                    return new ErrorExpression(")がありません", tokenizer);
                }
            } else if (tokenizer.IsTokenIn("[［")) {
                node = GenerateBracketNode(tokenizer, rootForm);
            } else if (tokenizer.TokenText == ExpressionTokenizer.QuoteChar) {
                node = GenerateStringNode(tokenizer);
            } else {
                // Any other token is a name or a literal. Tokens joined by ':' are glued back into
                // one text, since ':' is a token of its own: "10:30" reads as "10", ":", "30" and
                // becomes "10:30", keeping the first piece's type.
                string text = tokenizer.TokenText;
                int tokenIndex = tokenizer.TokenStart;
                Model.DataTypes dataType = tokenizer.TokenType;
                tokenizer.Advance();
                while (tokenizer.IsTokenIn(":：")) {
                    text += tokenizer.TokenText;
                    // A ':' at the very end of the text stops the join, with the ':' already
                    // appended.
                    if (!tokenizer.Advance())
                        break;
                    text += tokenizer.TokenText;
                    if (!tokenizer.Advance())
                        break;
                }
                node = GenerateNodeNumberText(text, dataType, tokenIndex, rootForm);
            }
            return node;
        }
        /// <summary>Doublequoteで囲まれた文字列のノードを生成</summary>
        private Expression2 GenerateStringNode(ExpressionTokenizer tokenizer) {
            // Entered with the opening quote as the current token. ScanQuotedToken reads raw
            // characters, so spaces and operator symbols inside the string are kept, and an empty
            // "" yields an empty string.
            StringBuilder text = new StringBuilder();
            // A quote that is the last character of the text gives an error.
            if (!tokenizer.ScanQuotedToken())
                return new ErrorExpression(ExpressionTokenizer.QuoteChar + "がありません", tokenizer);
            while (tokenizer.HasToken) {
                // A quote ends the string unless the next token is another quote, which is taken
                // as an escaped quote: "a""b" yields a"b.
                if (tokenizer.TokenText == ExpressionTokenizer.QuoteChar) {
                    bool escaped = false;
                    if (tokenizer.Advance() && tokenizer.TokenText == ExpressionTokenizer.QuoteChar)
                        escaped = true;
                    // On a plain closing quote, the Advance above has already moved to the token
                    // after the string, so the caller needs no further Advance.
                    if (!escaped)
                        break;
                }
                text.Append(tokenizer.TokenText);
                tokenizer.ScanQuotedToken();
            }
            return new StringConstant(text.ToString());
        }
        /// <summary>角括弧で囲まれた項目名のノードを生成</summary>
        private Expression2 GenerateBracketNode(ExpressionTokenizer tokenizer, IExecutionScope rootForm) {
            // TimeMode is forced on so that a bracketed value starting with a digit is typed as a
            // number, date or time span, and is then switched off again.
            tokenizer.TimeMode = true;
            tokenizer.ScanBracketedToken();
            tokenizer.TimeMode = false;
            // The raw text between the brackets, e.g. "[qty@Order]" gives "qty@Order".
            string token = tokenizer.TokenText;
            int tokenIndex = tokenizer.TokenStart;
            Model.DataTypes dataType = tokenizer.TokenType;
            Expression2 node = null;
            Project project = rootForm.CurrentProject;
            // Either '@' or '＠' splits the text at its first occurrence into property name and
            // context name; the half-width marker is tried first.
            for (int i = 0; i < ExpressionTokenizer.ContextMarkers.Length; i++) {
                int len = token.IndexOf(ExpressionTokenizer.ContextMarkers[i]);
                if (len != -1) {
                    string ctxname = token.Substring(len + 1);
                    Context contex = project.GetContext(ctxname);
                    if (contex == null) {
                        // Names are tried as written and then trimmed, because the bracket scan
                        // keeps spaces, as in "[qty @ Order]".
                        contex = project.GetContext(ctxname.Trim());
                    }
                    Context.Property attr;
                    string attrname = token.Substring(0, len);
                    if (contex != null) {
                        attr = contex.GetProperty(attrname);
                        if (attr == null) {
                            attr = contex.GetProperty(attrname.Trim());
                        }
                        if (attr == null) {
                            // A context that exists but lacks the property is an error. An unknown
                            // context lets the whole text fall through to ordinary name
                            // resolution.
                            return new ErrorExpression("「" + contex.Id + "」に「" + attrname + "」が定義されていません。", tokenizer);
                        }
                    } else
                        attr = null;
                    if (attr != null) {
                        node = new PropertyReference(attr, tokenIndex, token.Length);
                    } else {
                        node = GenerateNodeNumberText(token, dataType, len, rootForm);
                    }
                    // Moves onto the closing bracket, which is checked below.
                    tokenizer.Advance();
                    break;
                }
            }
            // Text without a context marker is resolved like a plain operand.
            if (node == null) {
                node = GenerateNodeNumberText(token, dataType, tokenizer.TokenStart, rootForm);
                tokenizer.Advance();
            }
            // Both branches above have advanced once, so the current token must be ']' or '］'.
            if (ExpressionTokenizer.ClosingBrackets.IndexOf(tokenizer.TokenText) == -1)
                return new ErrorExpression("]がありません", tokenizer);
            tokenizer.Advance();
            var ncon = node as TypedLiteral;
            // Bracketed text that resolves to nothing and is typed String becomes a NamedConstant
            // instead of a plain literal.
            if (ncon != null && ncon.ValueType == Model.DataTypes.String) {
                return new NamedConstant(ncon.Text, ncon.ValueType);
            }
            return node;
        }
        /// <summary>末端(リテラル・コンテキスト接続点参照括弧展開を含む)値への接点を生成</summary>
        private Expression2 GenerateNodeNumberText(string token, Model.DataTypes dataType, int tokenIndex, IExecutionScope rootForm) {
            // Resolution order is: a property of the current context, then of its extended owner,
            // then of that owner's axis context, then a built-in function or parameter, then a
            // project context, then an entity. The first match wins, and anything left becomes a
            // literal of the scanned type.
            Context connector = rootForm.CurrentContext;
            Context.Property column;
            if (connector != null) {
                column = connector.GetProperty(token);
                if (column != null)
                    return new BracketedPropertyReference(column, tokenIndex);
                Context master = connector.OwnerContext;
                if (master != null && master.IsExtended) {
                    column = master.GetProperty(token);
                    if (column != null)
                        return new SourcePropertyReference(column, tokenIndex);
                    
                    column = master.ExtendInfo.AxisContext.GetProperty(token);
                    if(column != null)
                        return new AxisPropertyReference(column, tokenIndex);
                }
            }
            Expression2 expr;
            if (TryGenerateExpressionNode(token, rootForm, out expr)) return expr;
            // A lone punctuation character that reaches this point is rejected and reported at
            // tokenIndex.
            if (token.Length == 1 && char.IsPunctuation(token[0]))
                return new ErrorExpression("「" + token + "」という記号は計算式で使用できません。", tokenIndex);

            Context ctx = rootForm.CurrentProject.GetContext(token);
            if (ctx != null) {
                return new NodeContext(ctx);
            }

            Entity entity = rootForm.CurrentProject.GetEntity(token);
            if (entity != null) {
                return new NodeContext(entity);
            }
            return new TypedLiteral(token, dataType);
        }
        /// <summary>計算式内に展開できそうな部品があるならそのノードを生成</summary>
        private bool TryGenerateExpressionNode(string token, IExecutionScope rootForm, out Expression2 node) {
            // Built-in functions take precedence over project parameters of the same name.
            BuiltinFunction.BuiltinFunctionEntry func = BuiltinFunction.Find(token);
            if (func != null) {
                node = new BuiltinFunction(token, func);
                return true;
            }
            if (rootForm.CurrentProject.ContainsParameter(token)) {
                node = new ParameterReference(token);
                return true;
            }
            node = null;
            return false;
        }
        private bool IsOperator(string txt) {
            return ExpressionTokenizer.OperatorChars.IndexOf(txt) != -1; 
        }
        /// <summary>
        /// Closing brackets and commas end an operand chain without being consumed.
        /// </summary>
        private bool IsNestEnd(string txt) {
            return ExpressionTokenizer.ClosingChars.IndexOf(txt)!=-1;
        }

        /// <summary>
        /// This is a shared instance; the parser keeps no fields of its own, and all parse state
        /// lives in the tokenizer that is passed along.
        /// </summary>
        internal static ExpressionParser Default = new ExpressionParser();
    }
}
