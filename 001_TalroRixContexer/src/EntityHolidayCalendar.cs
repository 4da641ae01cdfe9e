/*
 * Decides holidays from an entity's data. The constructor looks up the attributes named holiday
 * and 日付. IsHoliday then finds the data row for the date and reads its holiday attribute. When
 * either attribute is missing, or no row matches the date, it falls back to Model.IsHoliday.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// エンティティのデータで休日を判定します。
    /// </summary>
    ///
    internal class EntityHolidayCalendar : IHolidayCalendar
    {
        /// <summary>
        /// Entity を取得します。
        /// </summary>
        ///
        private Entity entity;

        /// <summary>
        /// 休日属性を取得します。
        /// </summary>
        ///
        private Entity.Attribute holidayAttribute;

        /// <summary>
        /// 日付属性を取得します。
        /// </summary>
        ///
        private Entity.Attribute dateAttribute;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal EntityHolidayCalendar(Entity entity)
        {
            this.entity = entity;
            // The attributes are resolved once here, so attributes added to the entity later are
            // not seen.
            holidayAttribute = entity.GetAttribute("holiday");
            dateAttribute = entity.GetAttribute("日付");
        }

        /// <summary>
        /// IsHoliday を判断します。
        /// </summary>
        ///
        public bool IsHoliday(DateTime dateTime)
        {
            if (holidayAttribute == null || dateAttribute == null)
            {
                return Model.IsHoliday(dateTime, true);
            }

            EntityData data = entity.GetData(dateAttribute, dateTime);
            if (data == null)
            {
                return Model.IsHoliday(dateTime, true);
            }

            object value = data[holidayAttribute];
            // A row that exists but holds no value, or a value that is not a bool, counts as a
            // working day, without the fallback.
            return value is bool && (bool)value;
        }
    }
}
