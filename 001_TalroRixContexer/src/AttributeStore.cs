/*
 * Abstract per-entity storage of attribute values. Subclasses supply the lookup, the presence
 * test, the write and the list of filled attributes, and the indexer sends reads to TryGetValue
 * and writes to SetValue. The entity given to the constructor is kept for subclasses, which for
 * example walk its attribute list.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// エンティティのデータの実装を表します。
    /// </summary>
    ///
    internal abstract class AttributeStore
    {
        /// <summary>
        /// エンティティを取得します。
        /// </summary>
        ///
        protected Entity entity;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        protected AttributeStore(Entity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// 属性の値にアクセスします。
        /// </summary>
        ///
        internal object this[Entity.Attribute attribute]
        {
            get
            {
                object result;
                // The success flag is dropped, so reading an unset attribute returns whatever the
                // subclass writes into the out value; AttributeValueStore writes DBNull.Value
                // there, not null.
                TryGetValue(attribute, out result);
                return result;
            }

            set
            {
                SetValue(attribute, value);
            }
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        protected abstract bool TryGetValue(Entity.Attribute attribute, out object value);

        /// <summary>
        /// 値が存在するかどうかを判断します。
        /// </summary>
        ///
        internal abstract bool HasValue(Entity.Attribute attribute);

        /// <summary>
        /// 値を設定します。
        /// </summary>
        ///
        internal abstract void SetValue(Entity.Attribute attribute, object value);

        /// <summary>
        /// 値が入力されている属性を取得します。
        /// </summary>
        ///
        internal abstract Entity.Attribute[] GetAssignedAttributes();
    }
}
