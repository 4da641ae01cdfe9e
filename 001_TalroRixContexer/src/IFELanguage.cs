namespace TalroRix.Contexer
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// MS-IME の言語処理サービス (IFELanguage COM インターフェース) です。
    /// vtable の順序に合わせるため、使わない GetJMorphResult と GetConversionModeCaps も宣言します。
    /// </summary>
    ///
    [ComImport]
    [Guid("019F7152-E6DB-11D0-83C3-00C04FDDB82E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFELanguage
    {
        /// <summary>
        /// IME を初期化します。
        /// </summary>
        ///
        void Open();

        /// <summary>
        /// IME を終了します。
        /// </summary>
        ///
        void Close();

        /// <summary>
        /// 形態素解析の結果を取得します。(未使用)
        /// </summary>
        ///
        IntPtr GetJMorphResult(uint request, uint conversionMode, int inputLength, [MarshalAs(UnmanagedType.LPWStr)] string input, IntPtr charInfo);

        /// <summary>
        /// 変換モードの能力を取得します。(未使用)
        /// </summary>
        ///
        uint GetConversionModeCaps();

        /// <summary>
        /// 読み仮名を取得します。start は 1 から数え、length に -1 を指定すると末尾までを対象にします。
        /// </summary>
        ///
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPhonetic([MarshalAs(UnmanagedType.BStr)] string text, int start, int length);
    }
}
