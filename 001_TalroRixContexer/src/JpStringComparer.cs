/*
 * Compares strings while treating full-width and half-width forms, and letter case, as equal.
 * ToNarrowUpper reads one logical character at a pointer, folds it to a narrow uppercase code and
 * advances the pointer, taking a following half-width voiced mark together with its kana.
 * CompCommon walks two strings in step, comparing raw characters first and folding only when they
 * differ. Equals, StartsWith and EndsWith wrap CompCommon, and IndexOfNormalized searches with the
 * same folding.
 */
using System;

namespace TalroRix.Contexer
{
    public class JpStringComparer
    {
        /// <summary>
        /// Parallel tables: index i of this string maps to index i of hankakuKigouStr, and
        /// hankakuKanaStr maps to fullKanaStr the same way, so each pair must keep equal length and
        /// order.
        /// </summary>
        private const string fullHankakuKigouStr = "＋＊／％＾￥＄＝：！～＃＆＠．，＜＞（）「」［］｛｝“”｜";
        private const string hankakuKigouStr = "+*/%^\\$=:!~#&@.,<>()｢｣[]{}\"\"|";
        private const string hankakuKanaStr = "ｦｧｨｩｪｫｬｭｮｯｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ";
        private const string fullKanaStr = "ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜";
        private const char startHankakuKanaWo = 'ｦ';
        private const char startHankakuKanaKana = 'ﾟ';
        private const char fullUpperCharA = 'A';
        private const char fullLowerCharA = 'a';
        private const char fullLowerCharZ = 'z';
        private const char halfUpperCharA = 'Ａ';
        private const char halfUpperCharZ = 'Ｚ';
        private const char halfLowerCharA = 'ａ';
        private const char halfLowerCharZ = 'ｚ';
        private const char fullNumber0 = '０';
        private const char fullNumber9 = '９';
        private const char charNumber0 = '0';
        private const string da = "ｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾊﾋﾌﾍﾎ";
        private const string hankakuDaCandidateStr = "ﾊﾋﾌﾍﾎ";

        /// <summary>
        /// Returns an int so that a voiced kana can be formed by adding to the base kana's code.
        /// Full-width letters and ASCII lowercase become ASCII uppercase, full-width digits become
        /// ASCII digits, and listed full-width symbols become ASCII. Anything else is returned
        /// unchanged.
        /// </summary>
        public static int ToNarrowUpper(string text, ref int pointer)
        {
            int myChar = text[pointer];

            if (halfUpperCharA <= myChar 
                && myChar <= halfUpperCharZ)
            {
                myChar += fullUpperCharA - halfUpperCharA;
            }
            else if (halfLowerCharA <= myChar 
                && myChar <= halfLowerCharZ)
            {
                myChar += fullUpperCharA - halfLowerCharA;
            }
            else if ('a' <= myChar 
                && myChar <= 'z')
            {
                myChar -= ('a' - 'A');
            }
            else if (fullNumber0 <= myChar 
                && myChar <= fullNumber9)
            {
                myChar += (charNumber0 - fullNumber0);
            }
            else if (startHankakuKanaWo <= myChar 
                && myChar <= startHankakuKanaKana)
            {
                int index = hankakuKanaStr.IndexOf((char)myChar);
                myChar = fullKanaStr[index];

                // Example: for "ｶﾞ" at pointer 0 the base maps to カ and the mark adds 1, giving ガ.
                // The pointer ends at 2, so the pair equals the single full-width character.
                if(pointer + 1 < text.Length)
                {
                    if (text[pointer+1] == 'ﾞ') 
                    {
                        myChar = fullKanaStr[index] + 1;
                        pointer = pointer + 1;
                    }
                    else 
                    {
                        if (text[pointer + 1] == 'ﾟ')
                        {
                            myChar = fullKanaStr[index] + 2;
                            pointer = pointer + 1;
                        }
                    }
                }
            }
            else if(myChar > 127)
            {
                int index = fullHankakuKigouStr.IndexOf((char)myChar);
                if(index != -1)
                {
                    myChar = hankakuKigouStr[index];
                }
            }

            pointer = pointer + 1;
            return myChar;
        }

        public static bool Equals(string target, string text)
        {
            // Checked as mutual prefixes: text must match from the start of target, and target
            // must match from the start of text.
            return CompCommon(target, text, 0, text.Length) && CompCommon(text, target, 0, target.Length);
        }

        public static bool StartsWith(string target, string text)
        {
            return CompCommon(target, text, 0, text.Length);
        }

        public static bool EndsWith(string target, string text)
        {
            return CompCommon(target, text, target.Length - text.Length, text.Length);
        }

        private static bool CompCommon(string target, string text, int start, int matchLen)
        {
            int targetLen = target.Length;
            int textLen = text.Length;
            // A half-width kana with its voiced mark is two characters of text against one of target.
            if ((targetLen - start) < (textLen + 1) / 2 || start < 0) return false;

            int p = start;
            int q = 0;
            // matched counts the text characters consumed by successful comparisons. After a
            // folded match it is set to q, because q may have moved by two. A mismatch leaves it
            // short, so the result is true only when matchLen characters of text were consumed.
            int matched = 0;
            while (p < targetLen && q < textLen)
            {
                if (target[p] == text[q])
                {
                    p++; q++; matched++;
                    continue;
                }

                int myChar1, myChar2;
                myChar1 = ToNarrowUpper(target, ref p);
                myChar2 = ToNarrowUpper(text, ref q);
                if (myChar1 != myChar2) break;
                matched = q;
            }

            return (matched == matchLen);
        }

        /// <summary>
        /// Returns the index in target just after the match, not its start, or -1. Example: with
        /// target "ABC", text "ｂ" and start 0, the comparison fails at 0, folds both sides to B at
        /// 1 and returns 2.
        /// </summary>
        internal static int IndexOfNormalized(string target, string text, int start)
        {
            int targetLen = target.Length;
            int textLen = text.Length;
            if((targetLen - start) >= (textLen + 1) / 2)
            {
                for(int pt = start; pt < targetLen; pt++)
                {
                    int myChar1, myChar2;

                    int p = pt;
                    myChar1 = ToNarrowUpper(target, ref p);
                    int q = 0;
                    myChar2 = ToNarrowUpper(text, ref q);

                    if (myChar1 == myChar2)
                    {
                        while (p < targetLen && q < textLen)
                        {
                            if(target[p] == text[q])
                            {
                                p++; q++;
                                continue;
                            }

                            myChar1 = ToNarrowUpper(target, ref p);
                            myChar2 = ToNarrowUpper(text, ref q);
                            if (myChar1 != myChar2) break;
                        }

                        if (myChar1 == myChar2 && q == text.Length) return p;
                    }
                }
            }
            return -1;
        }
    }
}
