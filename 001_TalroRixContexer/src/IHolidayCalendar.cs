namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 休日を判定するカレンダーを表します。
    /// </summary>
    ///
    internal interface IHolidayCalendar
    {
        /// <summary>
        /// 指定した日が休日かどうかを判断します。
        /// </summary>
        ///
        bool IsHoliday(DateTime dateTime);
    }
}
