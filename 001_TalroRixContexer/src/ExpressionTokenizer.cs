/*
 * Splits formula text into tokens on demand for ExpressionParser, keeping one current token with
 * its start position and guessed data type. Advance is the general step: it skips whitespace,
 * returns each reserved symbol as a one-character token, and reads numbers and names as runs.
 * ScanBracketedToken and ScanQuotedToken read raw text up to a closing bracket or quote, so the
 * parser calls them after seeing '[' or '"'. All three share the scan position, and once a scan
 * reaches the end, HasToken turns false and stays false.
 */
using System;

namespace TalroRix.Contexer {
    /// <summary>計算式切り出し</summary>
    internal class ExpressionTokenizer {
        // 予約済み記号
        //  数式　　　＋－／＊＜＞＝＾＆
        //  括弧 　　（……）　に制限する。
        //  項目名　［……］に制限
        //  関数と区切り記号　，に制限
        internal const string OperatorChars = "+-/*<>=^&";
        /// <summary>
        /// Tokens that end an operand without being operators: closing brackets and commas.
        /// </summary>
        internal const string ClosingChars = ")）]］，,";
        internal const string ClosingBrackets = "]］";
        internal const string QuoteChar = @"""";
        internal const string ContextMarkers = @"@＠";
        /// <summary>
        /// Every character here becomes a token of its own in Advance and ends a name run; in
        /// TimeMode, number runs still let '/' and ':' through.
        /// </summary>
        private const string tokenChars = OperatorChars + "()（）[]［］:：,，\"@＠";

        private string exp;
        private string token; // ステート保持用
        private Model.DataTypes dataType;
        /// <summary>
        /// The scan position, i.e. the index of the next character to read.
        /// </summary>
        private int startTokenIndex;
        /// <summary>
        /// Start index of the current token, exposed as TokenStart.
        /// </summary>
        private int tokenStartIndex;
        /// <summary>
        /// Cleared when a scan finds the end of the text; nothing in this class sets it back to
        /// true after that.
        /// </summary>
        private bool isExpDate = true;
        internal bool TimeMode;
        internal ExpressionTokenizer(string exps) {
            exp = exps;
        }

        /// <summary>
        /// 1項目計算式から次の計算式を切り出す
        /// </summary>
        /// <returns>次の計算式があるか</returns>
        internal bool Advance() {
            // Returns false for null text or after the end has been reached.
            if (!isExpDate || exp == null)
                return false;
       
            while(startTokenIndex < exp.Length && (char.IsWhiteSpace(exp[startTokenIndex]) || exp[startTokenIndex] == '\n'))
                startTokenIndex++;

            int endTokenIndex = startTokenIndex;
            tokenStartIndex = endTokenIndex;

            if (startTokenIndex == exp.Length) {
                isExpDate = false;
                return false;
            }

            // A reserved symbol is always a one-character token and leaves TokenType as it was.
            if (IsOperator(endTokenIndex))
                endTokenIndex++;

            else if (char.IsDigit(exp[endTokenIndex]))
                DetermineIsNumber(ref endTokenIndex);

            else {
                // A name runs until a reserved symbol or whitespace, so "a b" gives two tokens.
                while (endTokenIndex < exp.Length) {
                    if (IsOperator(endTokenIndex) || char.IsWhiteSpace(exp[endTokenIndex]))
                        break;
                    endTokenIndex++;
                }
                dataType = Model.DataTypes.String;
            }

            // The last token keeps HasToken until the parser has looked at it; the next call finds
            // the end and clears it, so a trailing operator such as "1+" is still seen.
            if (endTokenIndex == exp.Length) {
                token = exp.Substring(startTokenIndex);
                startTokenIndex = endTokenIndex;
            } else {
                token = exp.Substring(startTokenIndex, endTokenIndex - startTokenIndex);
                startTokenIndex = endTokenIndex;
                isExpDate = true;
            }
            return true;
        }

        /// <summary>角括弧の中の項目名一単語を切り出します</summary>
        internal bool ScanBracketedToken() {
            //項目名[値1+値2]
            if (!isExpDate) return false;
            // No whitespace is skipped here, so spaces inside the brackets stay part of the token.
            int endTokenIndex = startTokenIndex;
            tokenStartIndex = endTokenIndex;
            if (startTokenIndex == exp.Length) { isExpDate = false; return false; }

            // A run starting with a digit is first typed by DetermineIsNumber, which runs in
            // TimeMode here because GenerateBracketNode sets it.
            if (char.IsDigit(exp[endTokenIndex]))
                DetermineIsNumber(ref endTokenIndex);
            // A run that does not reach the bracket as a pure value is taken whole as String text:
            // "[a+b]" gives "a+b".
            if (endTokenIndex < exp.Length && ClosingBrackets.IndexOf(exp[endTokenIndex]) == -1) { 
                while (endTokenIndex < exp.Length) {
                    if (ClosingBrackets.IndexOf(exp[endTokenIndex]) != -1)
                        break;
                    endTokenIndex++;
                }
                dataType = Model.DataTypes.String;
            }

            if (endTokenIndex == exp.Length) {
                token = exp.Substring(startTokenIndex);
                startTokenIndex = endTokenIndex;
            } else {
                token = exp.Substring(startTokenIndex, endTokenIndex - startTokenIndex);
                startTokenIndex = endTokenIndex;
                isExpDate = true;
            }
            return true;
        }
        /// <summary>Doublequoteの中の一単語を切り出します</summary>
        internal bool ScanQuotedToken() {
            // Unlike the other scans, this leaves TokenStart unchanged.
            if (!isExpDate) return false;
            int endTokenIndex = startTokenIndex;
            if (startTokenIndex == exp.Length) { isExpDate = false; return false; }

            // Reads up to the next quote, or returns the quote itself as a one-character token
            // when it comes first.
            if (QuoteChar.IndexOf(exp[endTokenIndex]) == -1) {
                while (endTokenIndex < exp.Length) {
                    if (QuoteChar.IndexOf(exp[endTokenIndex]) != -1)
                        break;
                    endTokenIndex++;
                }
                dataType = Model.DataTypes.String;
            }else 
                endTokenIndex++;

            if (endTokenIndex == exp.Length) {
                token = exp.Substring(startTokenIndex);
                startTokenIndex = endTokenIndex;
            } else {
                token = exp.Substring(startTokenIndex, endTokenIndex - startTokenIndex);
                startTokenIndex = endTokenIndex;
                isExpDate = true;
            }
            return true;
        }
        private bool IsOperator(int index) {
            return tokenChars.IndexOf(exp[index]) != -1;
        }
        /// <summary>
        /// The token is searched for as a substring of chars, so "=" matches "=＝".
        /// </summary>
        internal bool IsTokenIn(string chars) {
            return chars.IndexOf(token) != -1;
        }
        // DateTime, TimeSpan型の時のみ型判定を先に行うように試みる
        private void DetermineIsNumber(ref int endTokenIndex) {
            // In TimeMode a number run also takes in '/', ':' and spaces, so "10:30+1" yields
            // "10:30" as one token.
            if (TimeMode) {
                while (endTokenIndex < exp.Length) {
                    char c = exp[endTokenIndex];
                    if (c != '/' && c != ':' && c != ' ' && IsOperator(endTokenIndex))
                        break;
                    endTokenIndex++;
                }
                string str = exp.Substring(startTokenIndex, endTokenIndex - startTokenIndex);
                double dvar;
                // Numbers are tried first, then dates, then time spans; text matching none still
                // counts as Decimal. A time span such as "10:30" is not taken as a time of today.
                if (double.TryParse(str, out dvar)) {
                    dataType = Model.DataTypes.Decimal;
                    return;
                }
                DateTime datevar;
                if (!TimeSpan.TryParse(str, out _) && DateTime.TryParse(str, out datevar)) {
                    dataType = Model.DataTypes.DateTime;
                    return;
                }
                TimeSpan timevar;
                if (TimeSpan.TryParse(str, out timevar)) {
                    dataType = Model.DataTypes.TimeSpan;
                    return;
                }
                dataType = Model.DataTypes.Decimal;
            } else {
                // Otherwise, digits as judged by char.IsNumber and dots are read: "12.5" is
                // Decimal, "1.2.3" has two dots and becomes String, and "12abc" stops before the
                // 'a'.
                int dotCount = 0;
                while (endTokenIndex < exp.Length) {
                    if (!char.IsNumber(exp[endTokenIndex])) {
                        if (exp[endTokenIndex] == '.')
                            dotCount++;
                        else
                            break;
                    }
                    endTokenIndex++;
                }
                if (dotCount > 1)
                    dataType = Model.DataTypes.String;
                else
                    dataType = Model.DataTypes.Decimal;
            }
        }
        
        /// <summary>
        /// Stays true while the current token is valid, including the last one.
        /// </summary>
        public bool HasToken { get { return isExpDate; } }
        public string TokenText { get { return token; } }
        public int TokenStart { get { return tokenStartIndex; } }
        public Model.DataTypes TokenType { get { return dataType; } }
    }
}
