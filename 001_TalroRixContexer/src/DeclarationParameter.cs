/*
 * Action parameter that wraps a declaration directly; its Text is the declaration's Id.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// コマンド実行の引数に定数または変数名を直接指定するための構造体です。
    /// </summary>
    struct DeclarationParameter : IUserActionParameter
    {
        internal IContexerDeclaration Declaration;

        public DeclarationParameter(IContexerDeclaration entry)
        {
            Declaration = entry;
        }

        /// <summary>
        /// 定数なら定数値を、変数名なら変数名、式名なら式の文字列表現を取得します。
        /// </summary>
        public string Text
        { get { return Declaration.Id; } }
    }
}
