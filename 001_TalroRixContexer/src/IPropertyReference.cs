namespace TalroRix.Contexer
{
    /// <summary>
    /// 項目を参照しているアクションを表します。
    /// </summary>
    ///
    internal interface IPropertyReference
    {
        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        Context.Property ReferencedProperty { get; }
    }
}
