/*
 * Builds the keys used to index and look up entities by attribute values, and compares them with
 * each other. AttributeKey2 (one attribute) and AttributeArrayKey (several attributes) report
 * which attributes they cover. They also compute a hash bucket from an EntityData through
 * IndexKeyRegistry and create SingleValueKey or CompositeValueKey entries that copy the values out
 * of that entity. The two entry kinds can be compared with each other: a composite key compares
 * only its first value against a single key, and the single key returns the opposite sign.
 * BoundSingleKey and BoundCompositeKey pair an entry with its key definition, FixedValueFilter
 * exposes one attribute holding a fixed value, and TextParameter wraps a string.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 値が等しいインスタンスの抽出に用いる抽出クラスです。
    /// </summary>
    class AttributeKey2 : AttributeKey
    {
        /// <summary>
        /// The one attribute this key covers; ComputeHash allows it to be null and then hashes the
        /// value 0.
        /// </summary>
        internal readonly Entity.Attribute attribute;
        internal AttributeKey2(Entity.Attribute atr)
        {
            this.attribute = atr;
        }
        /// <summary>
        /// 属性数を返します。
        /// </summary>
        internal override int KeyCount { get { return 1; } }

        /// <summary>
        /// 条件は１つなので、属性が一致するかだけを調べます。
        /// </summary>
        /// <param name="atr"></param>
        /// <returns></returns>
        internal override bool Matches(Entity.Attribute atr)
        {
            return this.attribute == atr;
        }

        /// <summary>
        /// Collection レベルでの検査
        /// </summary>
        /// <param name="atrs"></param>
        /// <returns></returns>
        internal override bool MatchesAny(ICollection<Entity.Attribute> atrs)
        {
            // Returns true as soon as the key attribute is found in the collection; an empty
            // collection gives false.
            bool found = false;
            foreach (var atr in atrs)
            {
                if (this.attribute == atr)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        protected override ComparableEntityBase CreateEntry(EntityData entityData)
        {
            return new SingleValueKey(attribute, entityData);
        }

        internal override bool ContainsAttribute(Entity.Attribute atr)
        {
            return this.attribute == atr;
        }

        protected override int ComputeHash(EntityData entityData)
        {
            object v;
            if (attribute == null || Model.IsNull(entityData[attribute]))
            {
                v = 0;
            }
            else
            {
                v = entityData[attribute];
            }
            return IndexKeyRegistry.HashBucket(v);
        }
    }
    
    class AttributeArrayKey : AttributeKey
    {
        internal readonly Entity.Attribute[] attributes;

        internal AttributeArrayKey(Entity.Attribute[] atrs)
        {
            this.attributes = atrs;
        }

        internal override int KeyCount
        {
            get { return attributes.Length; }
        }
        /// <summary>
        /// A multi-attribute key is never matched by a single attribute, so this always returns
        /// false.
        /// </summary>
        internal override bool Matches(Entity.Attribute atr)
        {
            return false;
        }

        /// <summary>
        /// True only when every key attribute appears in atrs; the outer loop stops at the first
        /// missing one. Example: key {A,B} against {A,C} finds A (found = 1), misses B and breaks,
        /// and 1 != 2 gives false. An empty attribute array gives 0 == 0, so true.
        /// </summary>
        internal override bool MatchesAny(ICollection<Entity.Attribute> atrs)
        {
            int found = 0;
            foreach (var catr in this.attributes)
            {
                bool found2 = false;
                foreach (var atr in atrs)
                {
                    if (catr == atr)
                    {
                        found2 = true;
                        break;
                    }
                }
                if (!found2)
                {
                    break;
                }
                else
                {
                    ++found;
                }
            }
            return found == this.attributes.Length;
        }

        protected override ComparableEntityBase CreateEntry(EntityData entityData)
        {
            return new CompositeValueKey(attributes, entityData);
        }

        internal override bool ContainsAttribute(Entity.Attribute atr)
        {
            foreach (var at in this.attributes)
            {
                if (at == atr)
                {
                    return true;
                }
            }
            return false;
        }



        protected override int ComputeHash(EntityData entityData)
        {
            // The array is sized to the key's attributes so FillValues can write one value per
            // attribute in the same order.
            object[] arr = new object[this.attributes.Length];
            IndexKeyRegistry.FillValues(ref arr, this.attributes, entityData);
            return IndexKeyRegistry.CombinedHashBucket(arr);
        }
    }

    class SingleValueKey : ComparableEntityBase
    {
        internal object key;
        // Key は Null 不可の単項目キー
        private readonly Entity.Attribute keyAttribute;
        internal SingleValueKey(Entity.Attribute atr, EntityData entityData)
        {
            this.keyAttribute = atr;
            CopyFrom(entityData);
        }
        /// <summary>
        /// Builds a key from a raw value rather than from an entity; a null value becomes 0,
        /// otherwise the value is cast to the attribute's data type.
        /// </summary>
        internal SingleValueKey(Entity.Attribute atr, object value)
        {
            if (Model.IsNull(value))
            {
                this.key = 0;
            }
            else
            {
                Model.TryCastObject(atr.DataType, value, out this.key);
            }
            this.keyAttribute = atr;
        }
        public override int GetHashCode()
        {
            return IndexKeyRegistry.HashBucket(this.key);
        }

        #region 実装
        //sub(CopyFrom)
        public override void CopyFrom(EntityData entityData)
        {
            // A null attribute value is stored as 0, so a null and a real 0 get the same hash
            // bucket.
            object value = entityData[keyAttribute];
            if (Model.IsNull(value))
            {
                this.key = 0;
                return;
            }
            else
            {
                this.key = Model.CastObject(this.keyAttribute, value);
            }
        }


        //Function(CompareTo)
        public override int CompareTo(object obj)
        {
            // Against a composite key the order is the reverse of the composite key's own comparison.
            if (obj is CompositeValueKey)
            {
                // Delegates to the composite key's comparison and negates it, so both directions
                // give opposite results; Math.Sign limits the result to -1, 0 or 1.
                return -Math.Sign((obj as CompositeValueKey).CompareTo(this));
            }
            else if (obj is SingleValueKey)
            {
                // The comparison uses this key's attribute type for both values.
                return Model.Compare(this.key, (obj as SingleValueKey).key, this.keyAttribute.DataType);
            }
            else
            {
                throw new ArgumentException();
            }
        }

        #endregion
        /// <summary>
        /// キーに対応する属性を返します。内部使用専用のため、アプリケーションから用いるのは禁止。
        /// </summary>
        public Entity.Attribute KeyAttribute
        {
            get { return this.keyAttribute; }
        }
    }

    /// <summary>
    /// 抽出条件で用いるキークラスです。
    /// </summary>
    class CompositeValueKey : ComparableEntityBase
    {
        internal CompositeValueKey(IList<Entity.Attribute> keyAttributes, EntityData entityData)
        {
            this.keyAttributes = keyAttributes;
            // The array must exist with one slot per attribute before CopyFrom, because FillValues
            // writes into it by reference.
            this.key = new object[keyAttributes.Count];
            CopyFrom(entityData);
        }

        /// <summary>
        /// Takes the values array as given and computes the hash once here, since no CopyFrom
        /// follows.
        /// </summary>
        protected CompositeValueKey(IList<Entity.Attribute> keyAttributes, object[] key)
        {
            this.keyAttributes = keyAttributes;
            this.key = key;
            this.hashCode = IndexKeyRegistry.CombinedHashBucket(key);
        }

        private object[] key;
        /// <summary>
        /// Cached hash of key; CopyFrom recomputes it after refilling the values, so the two stay
        /// in step.
        /// </summary>
        private int hashCode;
        // Key は Null 不可の項目キー
        private readonly IList<Entity.Attribute> keyAttributes;

        public override int GetHashCode()
        {
            return this.hashCode;
        }

        #region 実装
        //sub(CopyFrom)
        public override void CopyFrom(EntityData entityData)
        {
            IndexKeyRegistry.FillValues(ref this.key, this.keyAttributes, entityData);
            this.hashCode = IndexKeyRegistry.CombinedHashBucket(this.key);
        }

        //Function(CompareTo)
        public override int CompareTo(object obj)
        {
            if (obj is CompositeValueKey)
            {
                CompositeValueKey ek = obj as CompositeValueKey;
                object[] k = ek.key;
                IList<Entity.Attribute> keyAtrs = ek.keyAttributes;
                // Compares element by element up to the shorter length, using the other key's
                // attribute types; equal prefixes count as equal. Example: (1,2) against (1,2,3)
                // returns 0.
                for (int i = 0; (i < this.key.Length) && (i < k.Length); i++)
                {
                    int c = Model.Compare(this.key[i], k[i], keyAtrs[i].DataType);
                    if (c != 0)
                    {
                        return c;
                    }
                }
                return 0;
            }
            else if (obj is SingleValueKey)
            {
                // An empty composite key sorts before every single key.
                if (this.key.Length == 0)
                {
                    return -1;
                }
                else
                {
                    SingleValueKey ak = obj as SingleValueKey;
                    // Only the first value is compared, so (5, x) compares equal to a single key 5
                    // whatever x is.
                    return Model.Compare(this.key[0], ak.key, ak.KeyAttribute.DataType);
                }
            }
            else
            {
                throw new ArgumentException();
            }
        }

        #endregion
    }

    /// <summary>
    /// 単項目キーとその定義を組にしたクラスです。
    /// </summary>
    class BoundSingleKey : SingleValueKey, IKeyedEntry
    {
        private AttributeKey2 keyDefinition;

        /// <summary>
        /// The base constructor receives the definition's attribute and the raw value, so the value
        /// is cast to that attribute's type.
        /// </summary>
        internal BoundSingleKey(AttributeKey2 keyDefinition, object value) : base(keyDefinition.attribute, value)
        {
            this.keyDefinition = keyDefinition;
        }

        public AttributeKey Key
        {
            get { return this.keyDefinition; }
        }

        public ComparableEntityBase Entry
        {
            // The entry is this object itself; the key definition and the value travel together.
            get { return this; }
        }
    }


    /// <summary>
    /// 複数項目キーとその定義を組にしたクラスです。
    /// </summary>
    class BoundCompositeKey : CompositeValueKey, IKeyedEntry
    {
        private AttributeArrayKey keyDefinition;

        internal BoundCompositeKey(AttributeArrayKey keyDefinition, EntityData entityData) : base(keyDefinition.attributes, entityData)
        {
            this.keyDefinition = keyDefinition;
        }

        /// <summary>
        /// Uses the protected base constructor, so values is kept as the key array and hashed
        /// immediately.
        /// </summary>
        internal BoundCompositeKey(AttributeArrayKey keyDefinition, object[] values) : base(keyDefinition.attributes, values)
        {
            this.keyDefinition = keyDefinition;
        }

        public AttributeKey Key
        {
            get { return this.keyDefinition; }
        }

        public ComparableEntityBase Entry
        {
            get { return this; }
        }
    }

    /// <summary>
    /// １つの属性に固定値を持たせる抽出クラスです。
    /// </summary>
    class FixedValueFilter : AttributeStore
    {
        private Entity.Attribute attribute;
        private object value;

        internal FixedValueFilter(Entity.Attribute atr, object value) : base(atr.EntityClass)
        {
            this.attribute = atr;
            // Values already of the attribute's type are kept; anything else is replaced by the
            // result of TryCastObject.
            if (!Model.IsValueOfType(value, this.attribute.DataType))
            {
                object converted;
                Model.TryCastObject(this.attribute.DataType, value, out converted);
                value = converted;
            }
            this.value = value;
        }

        protected override bool TryGetValue(Entity.Attribute atr, out object value)
        {
            if (atr == this.attribute)
            {
                value = this.value;
                return true;
            }
            // Any other attribute reports DBNull.Value and false.
            value = DBNull.Value;
            return false;
        }

        internal override bool HasValue(Entity.Attribute atr)
        {
            // A null attribute is never treated as having a value.
            if (atr == null)
            {
                return false;
            }
            return this.attribute == atr;
        }

        internal override void SetValue(Entity.Attribute atr, object value)
        {
            // 値は固定のため設定しません。
        }

        internal override Entity.Attribute[] GetAssignedAttributes()
        {
            // A new single-element array is returned on each call.
            return new Entity.Attribute[] { this.attribute };
        }
    }

    /// <summary>
    /// Carries a text string as a user action parameter; a default-constructed instance has a null
    /// Text.
    /// </summary>
    struct TextParameter : IUserActionParameter
    {
        private string _text;

        public TextParameter(string text)
        {
            _text = text;
        }

        public string Text { get { return _text; } }
    }
}
