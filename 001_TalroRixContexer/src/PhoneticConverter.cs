/*
 * Gets the reading of a Japanese text through a COM language object created from its ProgID. It
 * returns the reading with half-width katakana turned into full-width hiragana by StringUtils.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 読み仮名を取得するヘルパーのクラスです。
    /// </summary>
    ///
    internal class PhoneticConverter
    {
        /// <summary>
        /// 読み仮名を取得します。
        /// </summary>
        ///
        internal static string GetPhoneticReading(string text)
        {
            Type languageType = Type.GetTypeFromProgID("MSIME.Japan");
            // null is returned when the COM class is not registered, or when the created object
            // does not implement IFELanguage.
            if (languageType == null)
            {
                return null;
            }

            IFELanguage language = Activator.CreateInstance(languageType) as IFELanguage;
            if (language == null)
            {
                return null;
            }

            // Open and Close bracket the single GetPhonetic call.
            language.Open();
            string phonetic = language.GetPhonetic(text, 1, -1);
            language.Close();
            return StringUtils.HalfKanaToWideKana(phonetic);
        }
    }
}
