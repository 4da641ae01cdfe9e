/*
 * Describes one relational database column: its name, type, length, nullability and read-only
 * state.
 */
using System;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
    public struct RdbFieldInfo
    {
        public string Name;
        public RdbDataTypes DataType;
        public string DataTypeName;
        public int Length;
        public bool AllowNull;
        public bool ReadOnly;

        /// <summary>
        /// Shows the name and type, followed by the struct's own name.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1} ({2})",
                Name, DataType, GetType().Name);
        }
    }
}
