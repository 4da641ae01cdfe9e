/*
 * Keeps an entity's attribute values in two parallel arrays, one for values and one for set flags,
 * both indexed by each attribute's StoragePosition. SetValue converts a value to the attribute's
 * data type when needed and grows both arrays together, so a read can check the value array's
 * length and then trust the flag at that index. Reads report unset slots as missing.
 * GetAssignedAttributes rebuilds the list of set attributes by walking the entity's attribute list
 * in that list's own order.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 属性の値を配列に保持するクラスです。
    /// </summary>
    ///
    internal class AttributeValueStore : AttributeStore
    {
        /// <summary>
        /// 値の配列を取得します。
        /// </summary>
        ///
        private object[] values = null;

        /// <summary>
        /// 各データの保持状態を取得します。
        /// </summary>
        ///
        private bool[] assigned = null;

        /// <summary>
        /// 値を保持する数を取得します。
        /// </summary>
        ///
        private int assignedCount = 0;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal AttributeValueStore(Entity entity)
            : base(entity)
        {
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        protected override bool TryGetValue(Entity.Attribute attribute, out object value)
        {
            int index = attribute.StoragePosition;
            // A slot counts as set only when the arrays reach its position and its flag is true.
            // Both arrays are resized together in SetValue, so checking the value array's length
            // also covers the flag array.
            if (values != null && index < values.Length && assigned[index])
            {
                value = values[index];
                return true;
            }

            // An unset slot gives DBNull.Value with false, so a caller can tell a missing slot
            // from a slot that holds a stored null, which returns true.
            value = DBNull.Value;
            return false;
        }

        /// <summary>
        /// 値が存在するかどうかを判断します。
        /// </summary>
        ///
        internal override bool HasValue(Entity.Attribute attribute)
        {
            if (attribute == null)
            {
                return false;
            }

            int index = attribute.StoragePosition;
            return values != null && index < values.Length && assigned[index];
        }

        /// <summary>
        /// 値を設定します。
        /// </summary>
        ///
        internal override void SetValue(Entity.Attribute attribute, object value)
        {
            int index;
            // A value that is not already of the attribute's data type is replaced by the result
            // of Model.TryCastObject before it is stored.
            if (!Model.IsValueOfType(value, attribute.DataType))
            {
                object result;
                Model.TryCastObject(attribute.DataType, value, out result);
                value = result;
            }

            index = attribute.StoragePosition;
            // Both arrays grow to just past the position. For example, the first value at
            // StoragePosition 3 creates arrays of length 4, and slots 0 to 2 stay unset.
            if (values == null || values.Length <= index)
            {
                Array.Resize(ref values, index + 1);
                Array.Resize(ref assigned, index + 1);
            }

            values[index] = value;
            assigned[index] = true;
            if (assigned[index])
            {
                assignedCount++;
            }
        }

        /// <summary>
        /// 値が入力されている属性を取得します。
        /// </summary>
        ///
        internal override Entity.Attribute[] GetAssignedAttributes()
        {
            List<Entity.Attribute> attributes = entity.AttributeList;
            // The result starts with room for assignedCount entries and is trimmed to the number
            // actually found. When nothing was ever set, assigned is still null and the array is
            // returned at its starting size.
            Entity.Attribute[] result = new Entity.Attribute[assignedCount];
            if (assigned != null)
            {
                int count = 0;
                for (int i = 0; i < attributes.Count; i++)
                {
                    int index = attributes[i].StoragePosition;
                    if (index < assigned.Length && assigned[index])
                    {
                        result[count++] = attributes[i];
                    }
                }

                Array.Resize(ref result, count);
            }

            return result;
        }
    }
}
