/*
 * Holds shared values for the Contexer project: fixed length limits, static settings that start
 * with default values and can be changed at run time, Japanese button and group labels, and string
 * keys for path settings. The class is static and has no logic. Each field is therefore one value
 * for the whole process, read and written directly by other code.
 */
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// プロジェクト設定を管理する Common クラスです。
    /// </summary>
    static class AppConstants
    {
        #region 環境設定の保存変数

        /// <summary>
        /// Length limits whose names give their values. The A/B pairs (16, 24, 36) are equal but
        /// separate constants, so changing one does not change its twin.
        /// </summary>
        internal const int MaxLength8 = 8;
        internal const int MaxLength11 = 11;
        internal const int MaxLength16A = 16;
        internal const int MaxLength24A = 24;
        internal const int MaxLength12 = 12;
        internal const int MaxLength16B = 16;
        internal const int MaxLength24B = 24;
        internal const int MaxLength36A = 36;
        internal const int MaxLength22A = 22;
        internal const int MaxLength26 = 26;
        internal const int MaxLength36B = 36;
        internal const int MaxLength44 = 44;
        internal const int MaxLength50 = 50;
        internal const int MaxLength80 = 80;
        internal const int MaxLength100 = 100;
        internal const int MaxLength120 = 120;
        /// <summary>
        /// Minimum lengths, kept apart from the maximums above. Their names give their values in
        /// the same way.
        /// </summary>
        internal const int MinLength18 = 18;
        internal const int MinLength22 = 22;
        internal const int MinLength30 = 30;
        internal const int MinLength40 = 40;

        /// <summary>
        /// These are static fields, not consts, so the values here are only start values. Any code
        /// in the assembly can overwrite them, and the change is seen everywhere in the process.
        /// </summary>
        internal static int MaxRetries = 5;
        internal static bool UseCache = false;
        internal static bool EnableLogging = true;
        internal static bool SkipValidation = false;
        internal static bool AllowRetry = true;
        internal static bool ShowMessages = true;
        internal static bool IsOffline = false;
        internal static string DefaultTitle = null;
        internal static string DefaultFolder = null;
        internal static string DefaultName = null;
        /// <summary>
        /// These fields have no initializer, so the strings start as null and RetryCount starts as
        /// 0.
        /// </summary>
        internal static string ExtraText;
        internal static int RetryCount;
        internal static string ExtraTextB;
        internal static string ExtraTextC;
        internal static string ExtraTextD;
        internal static string ExtraTextE;

        #endregion

        #region 環境追加情報

        /// <summary>
        /// Unlike the settings above, these labels and role names are compile-time constants and
        /// cannot change at run time.
        /// </summary>
        internal const string RegisterLabel = "登録";//登録ボタンの文字列
        internal const string ConfirmLabel = "確定";//確定ボタンの文字列
        internal const string SelectLabel = "選択";//選択ボタンの文字列
        internal const string NewLabel = "新規";//新規ボタンの文字列
        internal const string CancelLabel = "取消";//取消ボタンの文字列
        internal const string DeleteLabel = "削除";//削除ボタンの文字列
        internal const string ReleaseLabel = "解除";//解除ボタンの文字列
        internal const string AdministratorRole = "管理者";//所属グループ名
        internal const string GuestRole = "ゲスト";//所属グループ名
        internal const string BusinessRole = "業務";//所属グループ名
        internal const string KeyManagementLabel = "キー管理";//キー管理ボタンの文字列


        //定数
        internal const string TextPathKey = "TEXTPATH";          //テキストパス
        /// <summary>
        /// These keys are plain upper-case strings. Any lookup that uses them must match this exact
        /// spelling and case.
        /// </summary>
        internal const string DataPathKey = "DATAPATH";          //データパス
        internal const string PictPathKey = "PICTPATH";          //ピクチャーパス
        internal const string ExcelPathKey = "EXCELPATH";         //エクセルテンプレートパス

        #endregion
    }
}
