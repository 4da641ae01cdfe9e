/*
 * Decides holidays from a calendar context. The date is looked up through the context's key
 * property, and the holiday property of the found record decides. Without a holiday property it
 * defers to Model.IsHoliday.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// コンテクストのデータで休日を判定します。
    /// </summary>
    ///
    internal class ContextHolidayCalendar : IHolidayCalendar
    {
        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        private readonly Context calendarContext;

        /// <summary>
        /// 休日項目を取得します。
        /// </summary>
        ///
        private Context.Property holidayProperty;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal ContextHolidayCalendar(Context calendarContext, Context.Property holidayProperty)
        {
            this.calendarContext = calendarContext;
            this.holidayProperty = holidayProperty;
        }

        /// <summary>
        /// IsHoliday を判断します。
        /// </summary>
        ///
        public bool IsHoliday(DateTime dateTime)
        {
            if (holidayProperty == null)
            {
                return Model.IsHoliday(dateTime, true);
            }

            // The date is searched against the key property. A date with no record counts as a
            // working day, whereas EntityHolidayCalendar falls back to Model.IsHoliday in that
            // case.
            ContextData record = calendarContext.Search(calendarContext.GetKeyProperty(), dateTime, false);
            if (record == null)
            {
                return false;
            }

            object value = record[holidayProperty];
            // Only a stored bool value of true counts; null, DBNull or any value that is not a
            // bool means not a holiday.
            return value is bool && (bool)value;
        }
    }
}
