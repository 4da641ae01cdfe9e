/*
 * Describes a time period attached to a context and evaluates records against it. The
 * configuration fields are periodUnit, amount, originType, baseTime, offset and termUnit, plus
 * optional time and holiday properties. Recalculate turns the configuration and Model.CurrentTime
 * into baseTime, then aligns it to periodUnit to set periodStart. AddPeriods steps from
 * periodStart. For each record, GetStartTime reads its time and NextPeriod adds one unit, giving a
 * half-open range that IsInPeriod, MatchesDate and MatchesCondition test. The static Parse, Format
 * and label helpers convert units and origin types to and from strings. IsHoliday implements
 * IHolidayCalendar by reading a boolean property on the record found for the truncated time.
 */
using System;

namespace TalroRix.Contexer
{
    public partial class Context
    {
        /// <summary>
        /// 年月日とかの期間情報
        /// </summary>
        internal class PeriodClass : IHolidayCalendar
        {
            internal const int CodeEleven = 11;
            internal const int CodeOne = 1;
            internal const int CodeTwo = 2;
            internal const int CodeThree = 3;
            internal const int CodeFour = 4;
            internal const int CodeFive = 5;
            internal const int CodeSix = 6;
            internal const int CodeSeven = 7;
            internal const int CodeEight = 8;
            internal const int CodeNine = 9;
            internal const int CodeTen = 10;
            /// <summary>
            /// Each entry is a ParsePeriodUnit case, giving Hour, Day, Month and Year. These are
            /// the termUnit values that the relative branch of Recalculate handles.
            /// </summary>
            internal static readonly string[] UnitLabelsShort = new string[] { "時間", "日", "月", "年" };
            /// <summary>
            /// All 13 entries are ParsePeriodUnit cases. Their order differs from the PeriodUnits
            /// declaration order.
            /// </summary>
            internal static readonly string[] UnitLabels = new string[] { "日", "時間", "分", "10分", "30分", "午前午後", "週", "2週間", "10日単位", "月", "年", "四半期", "半年" };
            /// <summary>
            /// Each entry parses to Hour24, Day, WeekDay or Month. These are exactly the termUnit
            /// values that the FixedTerm branch of Recalculate handles.
            /// </summary>
            internal static readonly string[] UnitLabelsAlt = new string[] { "時", "日", "曜日", "月" };
            /// <summary>
            /// These are the same strings ParseOriginType accepts, listed in OriginTypes order:
            /// Relative, Absolute, FixedTerm.
            /// </summary>
            internal static readonly string[] OriginNames = new string[] { "relative", "absolute", "term" };
            /// <summary>
            /// This field is assigned only by Recalculate. Until Recalculate runs it holds
            /// default(DateTime), and AddPeriods steps from that value.
            /// </summary>
            private System.DateTime periodStart;
            private PeriodClass.OriginTypes originType;
            private PeriodUnits periodUnit = PeriodUnits.Day;
            private int amount = 30;
            /// <summary>
            /// Initialised from Model.Now when the instance is constructed. Recalculate overwrites
            /// it for relative and fixed-term origins.
            /// </summary>
            private System.DateTime baseTime = Model.Now;
            /// <summary>
            /// How Recalculate reads offset depends on termUnit. For a fixed term it is an hour of
            /// day, day of month, day-of-week number or month number. For a relative origin it is a
            /// count of hours, days, months or years.
            /// </summary>
            private int offset;
            private PeriodClass.PeriodUnits termUnit = PeriodUnits.Month;
            private readonly Context context;
            /// <summary>
            /// This stays null until it is set, or until GetStartTime or IsHoliday defaults it to
            /// the context's key property.
            /// </summary>
            private Property? timeProperty2;
            /// <summary>
            /// While this is null, IsHoliday ignores the records and asks Model.IsHoliday instead.
            /// </summary>
            private Property? holidayProperty;

            /// <summary>
            /// 期間が相対指定の時の時間単位
            /// </summary>
            public PeriodClass.PeriodUnits PeriodUnit
                { get { return periodUnit; } set { periodUnit = value; } }

            /// <summary>
            /// 期間の長さ
            /// </summary>
            internal int Amount
                { get { return amount; } set { amount = value; } }

            /// <summary>
            /// 絶対指定の時の日付（開始日）
            /// </summary>
            internal System.DateTime BaseTime
                { get { return baseTime; } set { baseTime = value; } }

            /// <summary>
            /// 絶対指定の時の日付（文字列版）
            /// </summary>
            internal string BaseTimeText
                { get { return Model.CastString(baseTime); } }

            /// <summary>
            /// 指定方法のタイプ
            /// </summary>
            internal PeriodClass.OriginTypes Origin
                { get { return originType; } set { originType = value; } }

            /// <summary>
            /// 相対指定か
            /// </summary>
            internal bool IsRelative
                { get { return originType == OriginTypes.Relative; } }

            /// <summary>
            /// 固定開始時間
            /// </summary>
            internal int Offset2
                { get { return offset; } set { offset = value; } }

            /// <summary>
            /// 固定開始時間の時間単位
            /// </summary>
            internal PeriodUnits TermUnit
                { get { return termUnit; } set { termUnit = value; } }

            /// <summary>
            /// 時刻の参照先プロパティ
            /// </summary>
            public Property? TimeProperty
                { get { return timeProperty2; } set { timeProperty2 = value; } }

            /// <summary>
            /// 休日の指定先のブール型プロパティ
            /// </summary>
            public Property? HolidayProperty
                { get { return holidayProperty; } set { holidayProperty = value; } }

            /// <summary>
            /// コンテクスト
            /// </summary>
            public Context Context
                { get { return context; } }

            /// <summary>
            /// 期間の時間単位の定義
            /// </summary>
            public enum PeriodUnits
            {
                /// <summary>時間</summary>
                Hour,
                /// <summary>24時間固定</summary>
                Hour24,
                /// <summary>8時間単位</summary>
                Day3,
                /// <summary>午前午後（12時間単位）</summary>
                Day2,
                /// <summary>日</summary>
                Day,
                /// <summary>週</summary>
                Week,
                /// <summary>曜日</summary>
                WeekDay,
                /// <summary>10日</summary>
                Month3,
                /// <summary>2週間</summary>
                Month2,
                /// <summary>月</summary>
                Month,
                /// <summary>四半期</summary>
                Year4,
                /// <summary>半年</summary>
                Year2,
                /// <summary>年</summary>
                Year,
                /// <summary>1分</summary>
                Minutes1,
                /// <summary>10分</summary>
                Minutes10,
                /// <summary>30分</summary>
                Minutes30,
            }

            /// <summary>
            /// 対処の取得方法
            /// </summary>
            public enum OriginTypes
            {
                /// <summary>開始日時を起点に継続的に期間が指定された時間単位で追加される</summary>
                Relative,
                /// <summary>固定された開始日時から終了日時までの一つの期間</summary>
                Absolute,
                /// <summary>固定された期間</summary>
                FixedTerm
            }

            /// <summary>
            /// 期間の単位
            /// </summary>
            /// <param name="value">名前</param>
            /// <returns>単位</returns>
            internal static PeriodUnits ParsePeriodUnit(string value)
            {
                // Each unit is accepted under its Japanese label or its serialised name. Unknown
                // strings and null reach the default and give Day. Day3 is accepted only as
                // "day-3".
                switch (value)
                {
                    case "day-3": return PeriodUnits.Day3;
                    case "時間":
                    case "hour": return PeriodUnits.Hour;
                    case "時":
                    case "hour24": return PeriodUnits.Hour24;
                    case "午前午後":
                    case "day-2": return PeriodUnits.Day2;
                    case "日":
                    case "day": return PeriodUnits.Day;
                    case "週":
                    case "week": return PeriodUnits.Week;
                    case "曜日":
                    case "weekday": return PeriodUnits.WeekDay;
                    case "2週間":
                    case "month-2": return PeriodUnits.Month2;
                    case "10日単位":
                    case "month-3": return PeriodUnits.Month3;
                    case "月":
                    case "month": return PeriodUnits.Month;
                    case "分":
                    case "minutes-1": return PeriodUnits.Minutes1;
                    case "10分":
                    case "minutes-10": return PeriodUnits.Minutes10;
                    case "30分":
                    case "minutes-30": return PeriodUnits.Minutes30;
                    case "四半期":
                    case "year-4": return PeriodUnits.Year4;
                    case "半年":
                    case "year-2": return PeriodUnits.Year2;
                    case "年":
                    case "year": return PeriodUnits.Year;
                    default: return PeriodUnits.Day;
                }
            }

            /// <summary>
            /// 期間の単位
            /// </summary>
            /// <param name="value">単位</param>
            /// <returns>名前</returns>
            internal static string FormatPeriodUnit(PeriodUnits value)
            {
                // Each name returned here is a ParsePeriodUnit case that maps back to the same
                // unit.
                switch (value)
                {
                    case PeriodUnits.Hour: return "hour";
                    case PeriodUnits.Hour24: return "hour24";
                    case PeriodUnits.Day3: return "day-3";
                    case PeriodUnits.Day2: return "day-2";
                    case PeriodUnits.Day: return "day";
                    case PeriodUnits.Week: return "week";
                    case PeriodUnits.WeekDay: return "weekday";
                    case PeriodUnits.Month3: return "month-3";
                    case PeriodUnits.Month2: return "month-2";
                    case PeriodUnits.Month: return "month";
                    case PeriodUnits.Year4: return "year-4";
                    case PeriodUnits.Year2: return "year-2";
                    case PeriodUnits.Year: return "year";
                    case PeriodUnits.Minutes1: return "minutes-1";
                    case PeriodUnits.Minutes10: return "minutes-10";
                    case PeriodUnits.Minutes30: return "minutes-30";
                    default: return "day";
                }
            }

            /// <summary>
            /// 期間の単位
            /// </summary>
            /// <param name="value">単位</param>
            /// <returns>名前</returns>
            internal static string PeriodUnitLabel(PeriodUnits value)
            {
                // These are the Japanese display labels. Day3 is shown as "8時間", matching its
                // eight-hour step in AddPeriods and NextPeriod.
                switch (value)
                {
                    case PeriodUnits.Hour: return "時間";
                    case PeriodUnits.Hour24: return "時";
                    case PeriodUnits.Day3: return "8時間";
                    case PeriodUnits.Day2: return "午前午後";
                    case PeriodUnits.Day: return "日";
                    case PeriodUnits.Week: return "週";
                    case PeriodUnits.WeekDay: return "曜日";
                    case PeriodUnits.Month3: return "10日単位";
                    case PeriodUnits.Month2: return "2週間";
                    case PeriodUnits.Month: return "月";
                    case PeriodUnits.Year4: return "四半期";
                    case PeriodUnits.Year2: return "半年";
                    case PeriodUnits.Year: return "年";
                    case PeriodUnits.Minutes1: return "分";
                    case PeriodUnits.Minutes10: return "10分";
                    case PeriodUnits.Minutes30: return "30分";
                    default: return "日";
                }
            }

            /// <summary>
            /// 期間の種類
            /// </summary>
            /// <param name="value">名前</param>
            /// <returns>種類</returns>
            internal static OriginTypes ParseOriginType(string value)
            {
                // Unrecognised or null strings fall back to Relative.
                switch (value)
                {
                    case "absolute": return OriginTypes.Absolute;
                    case "relative": return OriginTypes.Relative;
                    case "term": return OriginTypes.FixedTerm;
                    default: return OriginTypes.Relative;
                }
            }

            /// <summary>
            /// 期間の種類
            /// </summary>
            /// <param name="value">種類</param>
            /// <returns>名前</returns>
            internal static string FormatOriginType(OriginTypes value)
            {
                // The empty string is returned only for values outside the three declared members,
                // for example a cast integer.
                switch (value)
                {
                    case OriginTypes.Absolute: return "absolute";
                    case OriginTypes.Relative: return "relative";
                    case OriginTypes.FixedTerm: return "term";
                    default: return "";
                }
            }

            /// <summary>
            /// 書式設定のコンストラクタ
            /// </summary>
            internal PeriodClass(Context context)
            {
                // Only the context is set here; all other fields keep their initialiser defaults.
                // Recalculate must run before AddPeriods gives meaningful results.
                this.context = context;
            }

            /// <summary>
            /// 複製
            /// </summary>
            /// <param name="period">複製元</param>
            internal void CopyFrom(PeriodClass period)
            {
                // The settings are copied, but periodStart is not, so the copy needs Recalculate
                // before it is used to step periods.
                periodUnit = period.periodUnit;
                amount = period.amount;
                baseTime = period.baseTime;
                originType = period.originType;
                offset = period.offset;
                termUnit = period.termUnit;
                // The time property's contents are copied into this instance's existing Property
                // object instead of sharing the source's reference.
                timeProperty2.CopyFrom(period.timeProperty2, null);
            }

            /// <summary>
            /// エンティティから開始日時を取得する。
            /// </summary>
            /// <param name="entityData">参照するエンティティ</param>
            /// <returns>開始日時</returns>
            internal System.DateTime GetStartTime(EntityData entityData)
            {
                // The default is stored in the field, so later calls and IsHoliday reuse the key
                // property without looking it up again.
                timeProperty2 ??= context.GetKeyProperty();

                object? rv;
                // A key property is read through the entity's key value. Any other property is
                // read from its attribute on the entity.
                if (timeProperty2.IsKey)
                {
                    rv = entityData.GetKeyValue();
                }
                else
                {
                    rv = entityData[timeProperty2.Attribute];
                }
                return Model.CastDateTime(rv);
            }
            /// <summary>
            /// エンティティから終了日時を取得する。
            /// </summary>
            /// <param name="entityData">参照するエンティティ</param>
            /// <returns>終了日時</returns>
            internal System.DateTime GetEndTime(EntityData entityData)
            {
                // The end is one periodUnit after the start. For example, Day3 with a start of
                // 08:00 ends at 16:00.
                return NextPeriod(GetStartTime(entityData));
            }

            /// <summary>
            /// 指定したエンティティの期間に現在期間が含まれているか
            /// </summary>
            /// <param name="entityData">エンティティ</param>
            /// <param name="dataValue">時刻</param>
            /// <returns>期間が含まれているか</returns>
            internal bool IsInPeriod(EntityData entityData, System.DateTime dataValue)
            {
                System.DateTime st = GetStartTime(entityData);
                System.DateTime ed = GetEndTime(entityData);

                // The range is half-open. For a Day unit starting at 00:00, the value 00:00 on the
                // following day is outside it.
                return st <= dataValue && dataValue < ed;
            }

            /// <summary>
            /// 指定したエンティティの期間と比較して条件に一致するか
            /// </summary>
            /// <param name="entityData">比較対象のエンティティ</param>
            /// <param name="dataValue">比較数</param>
            /// <param name="oper">比較方式</param>
            /// <returns>条件に対する結果</returns>
            internal bool MatchesDate(EntityData entityData, object dataValue, ConditionOper oper)
            {
                // A null or empty comparison value fails every operator, and the record's times
                // are not read.
                if (Model.IsNullOrEmpty(dataValue))
                {
                    return false;
                }
                System.DateTime time = Model.CastDateTime(dataValue);
                // Here the record's period is the subject. LE means it starts at or before the
                // time, LT means it has ended by the time, GE means it ends after the time, and GT
                // means it starts after the time. Unknown operators give false.
                switch (oper)
                {
                    case ConditionOper.EQ: return IsInPeriod(entityData, time);
                    case ConditionOper.LE: return GetStartTime(entityData) <= time;
                    case ConditionOper.LT: return GetEndTime(entityData) <= time;
                    case ConditionOper.GE: return GetEndTime(entityData) > time;
                    case ConditionOper.GT: return GetStartTime(entityData) > time;
                }
                return false;
            }

            /// <summary>
            /// 指定したエンティティの期間と比較して条件に一致するか
            /// </summary>
            /// <param name="entityData">比較対象のエンティティ</param>
            /// <param name="dataValue">比較数</param>
            /// <param name="oper">比較方式</param>
            /// <returns>条件に対する結果</returns>
            internal bool MatchesCondition(EntityData entityData, object? dataValue, ConditionOper oper)
            {
                // Null and NotNull test only the given value and are decided before the emptiness
                // check below.
                switch (oper)
                {
                    case ConditionOper.Null: return Model.IsNullOrEmpty(dataValue);
                    case ConditionOper.NotNull: return !Model.IsNullOrEmpty(dataValue);
                }
                if (Model.IsNullOrEmpty(dataValue))
                {
                    return false;
                }
                System.DateTime time = Model.CastDateTime(dataValue);
                // Here the given time is the subject, measured against the record's range. With a
                // range of 08:00 to 16:00 and a time of 10:00, EQ, LE and GE are true, while LT
                // and GT are false.
                switch (oper)
                {
                    case ConditionOper.EQ: return IsInPeriod(entityData, time);
                    case ConditionOper.LE: return time < GetEndTime(entityData);
                    case ConditionOper.LT: return time < GetStartTime(entityData);
                    case ConditionOper.GE: return time >= GetStartTime(entityData);
                    case ConditionOper.GT: return time >= GetEndTime(entityData);
                }
                return false;
            }

            /// <summary>
            /// 現在時刻に間接で指定した数値で定義された単位を加えた時刻を取得する。
            /// </summary>
            /// <param name="value">参照位置</param>
            /// <returns>現在時刻に間接指定した数値を加えた時刻</returns>
            internal System.DateTime AddPeriods(int value)
            {
                // The step starts from periodStart, not from the current time. For example, Day3
                // with value 2 adds 16 hours, and Month with value -1 steps back one calendar
                // month.
                System.DateTime date = periodStart;
                switch (periodUnit)
                {
                    case PeriodUnits.Hour:
                        return date.AddHours(value);
                    case PeriodUnits.Day3:
                        int val = value * 8;
                        return date.AddHours(val);
                    case PeriodUnits.Day2:
                        return date.AddHours(value * 12);
                    case PeriodUnits.Day:
                        return date.AddDays(value);
                    case PeriodUnits.Minutes1:
                        return date.AddMinutes(value);
                    case PeriodUnits.Minutes10:
                        return date.AddMinutes(value * 10);
                    case PeriodUnits.Minutes30:
                        return date.AddMinutes(value * 30);
                    case PeriodUnits.Week:
                        return date.AddDays(value * 7);
                    case PeriodUnits.Month3:
                        return date.AddDays(value * 10);
                    case PeriodUnits.Month2:
                        return date.AddDays(value * 14);
                    case PeriodUnits.Month:
                        return date.AddMonths(value);
                    case PeriodUnits.Year4:
                        return date.AddMonths(value * 3);
                    case PeriodUnits.Year2:
                        return date.AddMonths(value * 6);
                    case PeriodUnits.Year:
                        return date.AddYears(value);
                }
                // Hour24 and WeekDay have no case here, so any value returns periodStart
                // unchanged.
                return date;
            }

            /// <summary>
            /// 現在時刻に間接指定した時刻を加えた時刻の表記を区分単位に合わせて丸める
            /// </summary>
            /// <param name="value">参照位置</param>
            /// <returns>用意された時刻を参照し現在時刻に間接指定した数値を加えた時刻</returns>
            internal System.DateTime TruncateToUnit(System.DateTime value)
            {
                // Only Hour, Day, Week, Month and Year truncate, and each drops minutes and
                // seconds.
                int year = value.Year;
                int month = value.Month;
                int day = value.Day;
                int hour = value.Hour;
                switch (periodUnit)
                {
                    case PeriodUnits.Hour:
                        return new System.DateTime(year, month, day, hour, 0, 0);
                    case PeriodUnits.Day:
                        return new System.DateTime(year, month, day, 0, 0, 0);
                    case PeriodUnits.Week:
                        System.DateTime date = new(year, month, day, 0, 0, 0);
                        // DayOfWeek counts Sunday as 0, so this rolls back to Sunday. A Wednesday
                        // (3) moves back three days.
                        return date.AddDays(0 - (int)date.DayOfWeek);
                    case PeriodUnits.Month:
                        return new System.DateTime(year, month, 1, 0, 0, 0);
                    case PeriodUnits.Year:
                        return new System.DateTime(year, 1, 1, 0, 0, 0);
                }
                // Every other unit, including the minute units, returns the input unchanged,
                // seconds included.
                return value;
            }

            /// <summary>
            /// 現在の時刻に一致する表記を区分単位に合わせて時刻を丸める
            /// </summary>
            /// <returns>区分単位で時刻を丸める</returns>
            private System.DateTime ComputePeriodStart()
            {
                // The start is derived from baseTime. basetime holds the same day at midnight, and
                // each case aligns it down to the start of the unit containing baseTime.
                System.DateTime basetime = baseTime.Date;
                switch (periodUnit)
                {
                    case PeriodUnits.Hour:
                        return basetime.AddHours(baseTime.Hour);
                    case PeriodUnits.Day3:
                        // Integer division picks the eight-hour band. At 13:45, 13 / 8 is 1, so
                        // the start is 08:00.
                        int k8 = baseTime.Hour / 8;
                        return basetime.AddHours(k8 * 8);
                    case PeriodUnits.Day2:
                        int k12 = baseTime.Hour / 12;
                        return basetime.AddHours(k12 * 12);
                    case PeriodUnits.Day:
                        return basetime;
                    case PeriodUnits.Week:
                        // Weeks here start on Monday. A Sunday maps to 6 and rolls back six days
                        // to the preceding Monday.
                        DayOfWeek w = baseTime.DayOfWeek;
                        int d = 0;
                        switch (w)
                        {
                            case System.DayOfWeek.Monday: d = 0; break;
                            case System.DayOfWeek.Tuesday: d = 1; break;
                            case System.DayOfWeek.Wednesday: d = 2; break;
                            case System.DayOfWeek.Thursday: d = 3; break;
                            case System.DayOfWeek.Friday: d = 4; break;
                            case System.DayOfWeek.Saturday: d = 5; break;
                            case System.DayOfWeek.Sunday: d = 6; break;
                        }
                        return basetime.Add(System.TimeSpan.FromDays(0 - d));
                    case PeriodUnits.Month3:
                        int y = baseTime.Year;
                        int m = baseTime.Month;
                        int s = baseTime.Day;
                        // Days 1 to 10 map to the 1st, days 11 to 20 to the 11th, and day 21
                        // onward to the 21st.
                        if (s < 11)
                        {
                            return new System.DateTime(y, m, 1);
                        }
                        if (s < 21)
                        {
                            return new System.DateTime(y, m, 11);
                        }
                        return new System.DateTime(y, m, 21);
                    case PeriodUnits.Month2:
                        y = baseTime.Year;
                        m = baseTime.Month;
                        s = baseTime.Day;
                        // Days 1 to 14 map to the 1st, and day 15 onward to the 15th.
                        if (s < 15)
                        {
                            return new System.DateTime(y, m, 1);
                        }
                        return new System.DateTime(y, m, 15);
                    case PeriodUnits.Month:
                        y = baseTime.Year;
                        m = baseTime.Month;
                        return new System.DateTime(y, m, 1);
                    case PeriodUnits.Year4:
                        y = baseTime.Year;
                        m = baseTime.Month;
                        // Months are grouped into quarters starting in months 1, 4, 7 and 10.
                        // Month 5 maps to the 1st of month 4.
                        if (m < 4)
                        {
                            return new System.DateTime(y, 1, 1);
                        }
                        if (m < 7)
                        {
                            return new System.DateTime(y, 4, 1);
                        }
                        if (m < 10)
                        {
                            return new System.DateTime(y, 7, 1);
                        }
                        return new System.DateTime(y, 10, 1);
                    case PeriodUnits.Year2:
                        y = baseTime.Year;
                        m = baseTime.Month;
                        if (m < 7)
                        {
                            return new System.DateTime(y, 1, 1);
                        }
                        return new System.DateTime(y, 7, 1);
                    case PeriodUnits.Year:
                        y = baseTime.Year;
                        return new System.DateTime(y, 1, 1);
                    // Hour24, WeekDay and the minute units keep baseTime exactly, time of day
                    // included.
                    default:
                        return baseTime;
                }
            }

            /// <summary>
            /// 再計算した時刻に区分単位を加えて終了時刻を求める
            /// </summary>
            /// <param name="value">開始時間</param>
            /// <returns>区分単位が変われば翌日の0時が終了時刻</returns>
            internal System.DateTime NextPeriod(System.DateTime value)
            {
                // Each unit advances by one step. Hour24 and WeekDay fall to the default and
                // return the value unchanged.
                switch (periodUnit)
                {
                    case PeriodUnits.Hour:
                        return value.AddHours(1);
                    case PeriodUnits.Day3:
                        return value.AddHours(8);
                    case PeriodUnits.Day2:
                        return value.AddHours(12);
                    case PeriodUnits.Day:
                        return value.AddDays(1);
                    case PeriodUnits.Minutes1:
                        return value.AddMinutes(1);
                    case PeriodUnits.Minutes10:
                        return value.AddMinutes(10);
                    case PeriodUnits.Minutes30:
                        return value.AddMinutes(30);
                    case PeriodUnits.Week:
                        return value.AddDays(7);
                    case PeriodUnits.Month3:
                        // Ten days are added whichever band the start is in, so a start on the
                        // 21st ends on the 31st or in the next month.
                        return value.AddDays(10);
                    case PeriodUnits.Month2:
                        return value.AddDays(14);
                    case PeriodUnits.Month:
                        return value.AddMonths(1);
                    case PeriodUnits.Year4:
                        return value.AddMonths(3);
                    case PeriodUnits.Year2:
                        return value.AddMonths(6);
                    case PeriodUnits.Year:
                        return value.AddYears(1);
                    default: return value;
                }
            }

            /// <summary>
            /// 現在時刻と書式設定から次の時刻を求める。
            /// </summary>
            internal void Recalculate()
            {
                System.DateTime now = Model.CurrentTime;
                System.DateTime today = now.Date;
                // An absolute origin keeps the configured baseTime. Only an unset MinValue is
                // replaced with today at midnight.
                if (originType == OriginTypes.Absolute)
                {
                    if (baseTime == System.DateTime.MinValue)
                    {
                        baseTime = today;
                    }
                }
                else if (originType == OriginTypes.FixedTerm)
                {
                    // baseTime becomes the most recent start of the fixed cycle at or before now.
                    // offset selects the point within the cycle.
                    PeriodUnits u = termUnit;
                    switch (u)
                    {
                        case PeriodUnits.Hour24:
                            baseTime = today.AddHours(offset);
                            // With offset 9 at 07:30, today 09:00 is still ahead, so the start
                            // moves back to 09:00 the previous day.
                            if (now.Hour < offset)
                            {
                                baseTime = baseTime.AddDays(-1);
                            }
                            break;
                        case PeriodUnits.Day:
                            int y = today.Year;
                            int m = today.Month;
                            baseTime = new System.DateTime(y, m, 1);
                            if (today.Day < offset)
                            {
                                baseTime = baseTime.AddMonths(-1);
                            }
                            // The day is clamped to the month's length. With offset 31 on day 5 of
                            // the month after a 28-day month, the start goes back a month and
                            // lands on day 28, because Min(31, 28) - 1 adds 27 days.
                            baseTime = baseTime.AddDays(Math.Min(offset, System.DateTime.DaysInMonth(baseTime.Year, baseTime.Month)) - 1);
                            break;
                        case PeriodUnits.WeekDay:
                            int w = (int)today.DayOfWeek;
                            // With offset 1 (Monday) on a Wednesday (3), the start is two days
                            // back. On a Sunday (0), +1 lands on the coming Monday, and since 0 <
                            // 1 it moves back seven days.
                            baseTime = today.AddDays(offset - w);
                            if (w < offset)
                            {
                                baseTime = baseTime.AddDays(-7);
                            }
                            break;
                        case PeriodUnits.Month:
                            y = today.Year;
                            // With offset 4 during month 2, the first of month 4 is still ahead,
                            // so the start falls in the previous year.
                            baseTime = new System.DateTime(y, 1, 1).AddMonths(offset - 1);
                            if (today.Month < offset)
                            {
                                baseTime = baseTime.AddYears(-1);
                            }
                            break;
                        default:
                            baseTime = today;
                            break;
                    }
                }
                else
                {
                    // The relative branch shifts today by offset units of termUnit; any unit other
                    // than Hour, Day, Month or Year leaves baseTime at today. For example, Month
                    // with offset -1 gives the first of the previous month.
                    PeriodUnits u = termUnit;
                    switch (u)
                    {
                        case PeriodUnits.Hour:
                            // The current hour is kept and offset hours are added. At 14:20 with
                            // offset 2 this gives 16:00 today.
                            baseTime = today.AddHours(now.Hour + offset);
                            break;
                        case PeriodUnits.Day:
                            baseTime = today.AddDays(offset);
                            break;
                        case PeriodUnits.Month:
                            int y = today.Year;
                            int m = today.Month;
                            baseTime = new System.DateTime(y, m, 1).AddMonths(offset);
                            break;
                        case PeriodUnits.Year:
                            y = today.Year;
                            baseTime = new System.DateTime(y, 1, 1).AddYears(offset);
                            break;
                        default:
                            baseTime = today;
                            break;
                    }
                }
                // baseTime is shifted by termUnit above and then aligned by periodUnit here. For
                // example, Day shifted with offset -1 and aligned by Week gives the Monday of
                // yesterday's week.
                periodStart = ComputePeriodStart();
            }

            /// <summary>
            ///  期間の単位が日以下か
            /// </summary>
            internal bool IsShortUnit
                { get { switch (periodUnit) { case PeriodUnits.Hour:case PeriodUnits.Hour24:case PeriodUnits.Day3:case PeriodUnits.Day2:case PeriodUnits.Day: return true; } return false; } }

            /// <summary>
            /// 指定された時刻が祝日か
            /// </summary>
            /// <param name="dateTime">検索時刻</param>
            /// <returns>祝日か</returns>
            public bool IsHoliday(System.DateTime dateTime)
            {
                if (context == null || holidayProperty == null)
                {
                    // Without a context or a holiday property, the answer comes from
                    // Model.IsHoliday, and the records are not consulted.
                    return Model.IsHoliday(dateTime, false);
                }

                // The lookup uses the start of the unit instead of the exact time. With a Day
                // unit, 15:30 becomes 00:00 of the same day.
                System.DateTime dt = TruncateToUnit(dateTime);
                // timeProperty2 is defaulted to the key property here, as GetStartTime does.
                timeProperty2 ??= context.GetKeyProperty();
                Entity.Attribute? attribute = timeProperty2.Attribute;
                // 検索する
                EntityData? ed = context.EntityClass.GetData(attribute, dt);
                if (ed == null)
                {
                    // Returns false when no entity matches the truncated time, or when the entity
                    // has no record in the context.
                    return false;
                }
                ContextData? data = context.FindRecord(ed);
                if (data == null)
                {
                    return false;
                }
                object? val = data[holidayProperty];
                // Only a stored true counts. Null, false or a non-boolean value all give false.
                return (val is bool b && b == true);
            }

            /// <summary>
            /// 時刻表記の書式
            /// </summary>
            internal string DateFormatFor(PeriodUnits unit)
            {
                // These are .NET custom date format strings, and ddd is the culture's abbreviated
                // day name. Day2, Day3 and every unit of a day or longer other than WeekDay fall
                // through to "M/d", which shows no time.
                if (unit == PeriodUnits.Hour || unit == PeriodUnits.Hour24)
                {
                    return "M/d H:mm";
                }
                if (unit == PeriodUnits.WeekDay)
                {
                    return "M/d(ddd)";
                }
                if (unit == PeriodUnits.Minutes1 || unit == PeriodUnits.Minutes10 || unit == PeriodUnits.Minutes30)
                {
                    return "H:mm";
                }
                return "M/d";
            }
        }
    }
}
