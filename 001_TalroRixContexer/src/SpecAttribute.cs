/*
 * Describes one property of a spec type as an Entity attribute, taking its Id from the property
 * name and its data type from the property's CLR type.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
    public class SpecAttribute : Entity.Attribute
    {
        private PropertyInfo prop;
        public SpecAttribute(Entity entity, PropertyInfo prop) : base(entity)
        {
            this.prop = prop;
            // bool, int, string and DateTime map to Boolean, Integer, String and DateTime. Any
            // other type, such as double, leaves the DataType the base set.
            Type type = prop.PropertyType;
            if (type == typeof(bool)) { base.DataType = DataTypes.Boolean; }
            else if (type == typeof(int)) { base.DataType = DataTypes.Integer; }
            else if (type == typeof(string)) { base.DataType = DataTypes.String; }
            else if (type == typeof(DateTime)) { base.DataType = DataTypes.DateTime; }
        }
        public PropertyInfo Property { get { return prop; } }
        public override string Id
        {
            get { return prop != null ? prop.Name : ""; }
            set
            {
                // When the owning entity has a Spec type, setting Id rebinds to the property of
                // that name. An unknown name leaves prop null, and the getter then returns an
                // empty string.
                Type specType = (EntityClass as SpecEntity).Spec;
                if (specType != null)
                {
                    prop = specType.GetProperty(value);
                }
                else base.Id = value;
            }
        }
        /// <summary>
        /// A property with only a getter, as each one in the element classes above, reports
        /// ReadOnly true.
        /// </summary>
        public override bool ReadOnly { get { return !prop.CanWrite; } }
    }
}
