namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 内部カレンダーで休日を判定します。
    /// </summary>
    ///
    internal class DefaultHolidayCalendar : IHolidayCalendar
    {
        /// <summary>
        /// 共有インスタンスを取得します。
        /// </summary>
        ///
        internal static DefaultHolidayCalendar Instance = new DefaultHolidayCalendar();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        protected DefaultHolidayCalendar()
        {
        }

        /// <summary>
        /// IsHoliday を判断します。
        /// </summary>
        ///
        public bool IsHoliday(DateTime value)
        {
            return Model.IsHoliday(value, true);
        }
    }
}
