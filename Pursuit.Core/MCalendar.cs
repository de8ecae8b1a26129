/*
 * Caches a day-based view of the calendar, all derived from one Today value. Initialize sets
 * Today, and UpdateInstanceAttributes computes every relative date, count and string from it.
 * OnTimeChanged repeats that work when the system date moves on. The properties are snapshots:
 * they stay on the old day until OnTimeChanged runs, and they read as default values before
 * Initialize is called. Workweeks run Monday to Friday with the weekend on Saturday and Sunday,
 * while BeginingOfWeek uses Sunday. The static helpers convert dates to and from fixed record
 * strings and to display text compared against the cached Today.
 */
using System;

namespace Pursuit.Core
{
    /// <summary>
    /// This class represents our definition of days. The user may have defined the start of their day 
    /// to be different from midnight, but we don't do that here. What we call Today always starts at
    /// 00:00 at Now.
    /// </summary>
    public static class MCalendar
    {
        /// <summary>
        /// Equal to DateTime.MinValue, which is also default(DateTime); Initialize treats it as "no
        /// date given" and falls back to the system date.
        /// </summary>
        public static readonly System.DateTime Unset = System.DateTime.MinValue;
        public static readonly System.DateTime BeginingOfTime = new System.DateTime(1900, 1, 1);
        public static readonly System.DateTime BeginingOfService = new System.DateTime(2018, 1, 1);
        public static readonly System.DateTime EndOfTime = new System.DateTime(4000, 12, 31);

        private const System.DayOfWeek FirstDayOfWeek = System.DayOfWeek.Sunday;
        private const System.DayOfWeek FirstDayOfWorkWeek = System.DayOfWeek.Monday;
        private const System.DayOfWeek FirstDayOfWeekend = System.DayOfWeek.Saturday;

        // ---- Dates ----

        public static System.DateTime SevenDaysAgo { get; private set; }
        public static System.DateTime SevenDaysLater { get; private set; }

        public static System.DateTime DayBefore { get; private set; }
        public static System.DateTime Yesterday { get; private set; }

        public static System.DateTime Now
        {
            get { return System.DateTime.Now; }
        }

        public static System.DateTime UtcNow 
        {
            get { return System.DateTime.UtcNow; }
        }

        /// <summary>
        /// Gives minutes since midnight, so 14:35 yields 14 * 60 + 35 = 875.
        /// </summary>
        public static int NowMinute
        {
            get { System.DateTime now = System.DateTime.Now; return now.Hour * 60 + now.Minute; }
        }

        public static int NowSecond
        {
            get { return System.DateTime.Now.Second; }
        }

        /// <summary>
        /// Packs the time as an HHMM integer: 875 minutes gives (875 / 60) * 100 + 875 % 60 = 1400
        /// + 35 = 1435. Reading NowMinute once keeps the hour and minute from the same moment.
        /// </summary>
        public static int NowTimeHHMM
        {
            get { int nowMinute = NowMinute; return (nowMinute / 60) * 100 + nowMinute % 60; }
        }

        public static System.DateTime Today { get; private set; }
        
        public static System.DateTime Tomorrow { get; private set; }
        public static System.DateTime DayAfter { get; private set; }
        public static System.DateTime NextWorkday { get; private set; }

        public static System.DateTime FirstDayOfThisWorkweek { get; private set; }  //== StartOfCurrentWeek
        public static System.DateTime FirstDayOfThisWeekend { get; private set; }
        public static System.DateTime FirstDayOfNextWorkweek { get; private set; }
        public static System.DateTime FirstDayOfNextWeekend { get; private set; }

        public static System.DateTime LastDayOfThisWorkweek { get; private set; }
        public static System.DateTime LastDayOfThisWeekend { get; private set; }
        public static System.DateTime LastDayOfNextWorkweek { get; private set; }
        public static System.DateTime LastDayOfNextWeekend { get; private set; }

        public static System.DateTime LastDayOfThisMonth { get; private set; }
        public static System.DateTime LastDayOfNextMonth { get; private set; }

        public static System.DateTime LastDayOfThisYear { get; private set; }

        public static System.DateTime LastDayForLastWeek { get; private set; }   //== EndOfLastWeek
        public static System.DateTime LastDayForWeeksAgo {get; private set; }

        public static System.DateTime LastDayForLastMonth { get; private set; }
        public static System.DateTime LastDayForMonthsAgo { get; private set; }

        public static System.DateTime LastDayForLastYear { get; private set; }
        public static System.DateTime LastDayForYearsAgo { get; private set; }

        public static int ThisMonth { get; private set; }
        public static int NextMonth { get; private set; }
        public static int ThisYear { get; private set; }

        public static int DaysRemainingThisWorkweek { get; private set; }   //== daysLeftInWeek
        public static int DaysRemainingThisWeek { get; private set; }
        public static int DaysRemainingThisMonth { get; private set; }
        public static int DaysRemainingThisYear {get; private set; }

        public static int DaysPastBeginingOfWorkweek { get; private set; }
        public static int DaysSinceLastMonth { get; private set; }
        public static int DaysSinceLastYear { get; private set; }

        // ---- Strings ----

        public static string TodayString { get; private set; }


        // ---- Initialization ----

        internal static void Initialize(System.DateTime initialSessionDate)
        {
            // Drops the time of day so that every derived date starts at midnight.
            // UpdateInstanceAttributes must follow, because all other properties are computed from
            // Today.
            Today = (initialSessionDate == Unset) ? System.DateTime.Today : initialSessionDate.Date;
            UpdateInstanceAttributes();
        }

        internal static void OnTimeChanged()
        {
            bool isDateChange = false;
            // Only a change of calendar day triggers recomputation, so repeated calls within one
            // day leave the cached values untouched.
            if (MCalendar.Today != System.DateTime.Today.Date)
            {
                MCalendar.Today = System.DateTime.Today.Date;
                UpdateInstanceAttributes();
                isDateChange = true;
            }

            // The event is raised only after the new values are stored, so handlers already read
            // the new day.
            if (isDateChange)
            {
                AppCore.RaiseEvent(SessionEvent.CurrentDateChanged);
            }

            // The store is notified on every call, whether or not the date changed.
            AppCore.MemStore.OnTimeChanged();
        }

        private static void UpdateInstanceAttributes()
        {
            Logger.Trace("Today's value = " + Today.ToString());

            // ThisYear must be set before DaysInMonth is called below, because February's length
            // is taken from it.
            TodayString = Today.ToString("yyyy-MM-dd");
            ThisMonth = MCalendar.Today.Month;
            ThisYear = MCalendar.Today.Year;

            SevenDaysAgo = Today.AddDays(-7);
            DayBefore = Today.AddDays(-2);
            Yesterday = Today.AddDays(-1);
            Tomorrow = Today.AddDays(1);
            DayAfter = Today.AddDays(2);
            SevenDaysLater = Today.AddDays(7);

            // With the weekend starting on Saturday: on a Friday tomorrow is Saturday, so Today +
            // 3 gives Monday; on a Saturday DayAfter gives Monday; on Sunday through Thursday the
            // result is Tomorrow.
            NextWorkday = ((Tomorrow.DayOfWeek != MCalendar.FirstDayOfWeekend)
                          ? ((Today.DayOfWeek == MCalendar.FirstDayOfWeekend)
                            ? MCalendar.DayAfter
                            : MCalendar.Tomorrow)
                          : Today.AddDays(3));

            // Counts days since Monday. A Wednesday (3) gives 3 - 1 = 2. A Sunday (0) gives 7 - (1
            // - 0) = 6, so Sunday is treated as the last day of the week that began the Monday
            // before.
            DaysPastBeginingOfWorkweek = ((int)Today.DayOfWeek >= (int)MCalendar.FirstDayOfWorkWeek)
                          ? (int)Today.DayOfWeek - (int)MCalendar.FirstDayOfWorkWeek
                          : 7 - ((int)MCalendar.FirstDayOfWorkWeek - (int)Today.DayOfWeek);

            // Counts the days left in the full seven-day week, today included: a Monday gives 7
            // and a Sunday gives 1.
            DaysRemainingThisWorkweek = 7 - DaysPastBeginingOfWorkweek;

            // Zero means Today is Monday; otherwise the code steps back, so a Wednesday minus 2
            // days lands on Monday.
            FirstDayOfThisWorkweek = ((DaysPastBeginingOfWorkweek <= 0) ? Today : Today.AddDays(-DaysPastBeginingOfWorkweek));
            // Monday + 4 is Friday; the weekend below is Monday + 5 and Monday + 6, that is
            // Saturday and Sunday.
            LastDayOfThisWorkweek = FirstDayOfThisWorkweek.AddDays(4);

            FirstDayOfNextWorkweek = FirstDayOfThisWorkweek.AddDays(7);
            LastDayOfNextWorkweek = LastDayOfThisWorkweek.AddDays(7);



            FirstDayOfThisWeekend = FirstDayOfThisWorkweek.AddDays(5);
            LastDayOfThisWeekend = FirstDayOfThisWeekend.AddDays(1);

            FirstDayOfNextWeekend = FirstDayOfThisWeekend.AddDays(7);
            LastDayOfNextWeekend = LastDayOfThisWeekend.AddDays(7);



            // Only the month number is kept, so in December this gives 1.
            NextMonth = Today.AddMonths(1).Month;
            DaysSinceLastMonth = MCalendar.Today.Day;
            // On the 20th of a 31-day month, 31 - 20 = 11, and Today + 11 lands on the 31st.
            DaysRemainingThisMonth = MCalendar.DaysInMonth(MCalendar.ThisMonth) - MCalendar.Today.Day;

            LastDayOfThisMonth = Today.AddDays(DaysRemainingThisMonth);
            // Adds next month's full length to this month's last day: the 31st of January + 28 is
            // February 28 in a non-leap year, and December 31 + 31 is January 31.
            LastDayOfNextMonth = LastDayOfThisMonth.AddDays(DaysInMonth(MCalendar.NextMonth));

            DaysSinceLastYear = MCalendar.Today.DayOfYear;
            // DayOfYear counts from 1, so Today plus the remaining days lands on December 31; on
            // December 31 of a non-leap year the result is 365 - 365 = 0.
            DaysRemainingThisYear = MCalendar.DaysInYear(MCalendar.ThisYear) - MCalendar.Today.DayOfYear;
            LastDayOfThisYear = Today.AddDays(DaysRemainingThisYear);



            // > Ago == Last
            LastDayForLastWeek = FirstDayOfThisWorkweek.AddDays(-1);
            // Last week ends on the Sunday before this week's Monday, and one more week back gives
            // the Sunday before that.
            LastDayForWeeksAgo = LastDayForLastWeek.AddDays(-7);

            // Subtracting the day of the month lands on the previous month's last day, so March 10
            // minus 10 is February 28 or 29. Repeating this with that date's Day gives January 31.
            LastDayForLastMonth = Today.AddDays(-DaysSinceLastMonth);
            LastDayForMonthsAgo = LastDayForLastMonth.AddDays(-LastDayForLastMonth.Day);

            // Subtracting the day of the year gives December 31 of last year, and AddYears(-1)
            // then gives December 31 of the year before.
            LastDayForLastYear = Today.AddDays(-DaysSinceLastYear);
            LastDayForYearsAgo = LastDayForLastYear.AddYears(-1);
        }

        //Days in given month
        public static int DaysInMonth(int month)
        {
            // Takes only a month number, so February's length always follows ThisYear; any number
            // outside 1 to 12 throws.
            switch (month)
            {
                case 2:
                    return (System.DateTime.IsLeapYear(ThisYear) ? 29 : 28);
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    return 31;
                case 4:
                case 6:
                case 9:
                case 11:
                    return 30;
                default:
                    throw new System.Exception("Invalid month" + month);
            }
        }

        //Days in given year
        public static int DaysInYear(int year)
        {
            return (System.DateTime.IsLeapYear(year) ? 366 : 365);
        }

        //Get beginning of week (presumably this is Sunday) from a date
        public static System.DateTime BeginingOfWeek(System.DateTime date)
        {
            // Steps back by the weekday number to the Sunday on or before the date, so a Wednesday
            // (3) moves back 3 days and a Sunday stays put. The time of day is kept.
            return date.AddDays(0 - (int)date.DayOfWeek + (int)FirstDayOfWeek);
        }

        //Get ordinal extenions for numbers
        public static string DaySuffix(int day)
        {
            // Handles days of the month: 11, 12 and 13 fall to the default "th", as does any value
            // not listed.
            switch (day)
            {
                case 1:
                case 21:
                case 31:
                    return "st";
                case 2:
                case 22:
                    return "nd";
                case 3:
                case 23:
                    return "rd";
                default:
                    return "th";
            }
        }

        // ---- Serialization and Map Keys ----

        public static string DateToRecordString(System.DateTime date)
        {
            // Date-only record form paired with DateFromRecordString; the time of day is
            // discarded.
            return date.ToString("yyyy-MM-dd");
        }

        public static System.DateTime DateFromRecordString(string dateString)
        {
            // ParseExact with a null provider uses the current culture. It throws FormatException
            // for any string not in exactly this form, including one that carries a time part.
            return System.DateTime.ParseExact(dateString, "yyyy-MM-dd", null);
        }

        public static string DateTimeToRecordString(System.DateTime dateTime)
        {
            // HH is the 24-hour clock, so 14:05:09 round-trips through DateTimeFromRecordString,
            // but fractions of a second are lost.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss"); 
        }

        public static System.DateTime DateTimeFromRecordString(string dateTimeString)
        {
            return System.DateTime.ParseExact(dateTimeString, "yyyy-MM-dd HH:mm:ss", null);
        }

        // ---- User Friendly Display Strings ----

        public static string ToStringShort(System.DateTime date)
        {
            // Adds the year only when the date falls outside the cached ThisYear.
            return ((date.Year == MCalendar.ThisYear)
                    ? date.ToString("MMM-dd")
                    : date.ToString("MMM-dd, yyyy")
                   );
        }

        public static string ToStringUserFriendly(this System.DateTime date)
        {
            // Checks run in order against cached values, and the first match wins. Today, Tomorrow
            // and Yesterday get names. Dates from SevenDaysAgo to LastDayOfNextWeekend, or
            // anywhere in this year, get weekday and date. Anything else also shows the year.
            return ((date.Date == MCalendar.Today)
                    ? "Today, " + date.ToString("MMM-dd") 
                    : ((date.Date == MCalendar.Tomorrow)
                       ? "Tomorrow, " + date.ToString("MMM-dd") 
                       : ((date.Date == Yesterday)
                          ? "Yesterday, " + date.ToString("MMM-dd")
                          : ((date.Date >= SevenDaysAgo && date.Date <= LastDayOfNextWeekend)
                             ? date.ToString("ddd, MMM-dd")
                             : ((date.Year == ThisYear)
                                ? date.ToString("ddd, MMM-dd")
                                : date.ToString("MMM-dd, yyyy")
                               )
                            )
                         )
                      )
                   );
        }



        public static string ToStringUserFriendlyShort(this System.DateTime date)
        {
            // Bounds here are strict. Dates 2 to 6 days ahead show only the weekday, and dates 2
            // to 6 days back show weekday and date. Exactly 7 days either way falls through to
            // month and day. The three named results end with a space.
            return ((date.Date == MCalendar.Today)
                    ? "Today "
                    : ((date.Date == MCalendar.Tomorrow)
                       ? "Tomorrow "
                       : ((date.Date == Yesterday)
                          ? "Yesterday "
                          : ((date.Date > Today && date.Date < SevenDaysLater)
                             ? date.ToString("ddd")
                             : ((date.Date > SevenDaysAgo && date.Date < Today)
                                ? date.ToString("ddd, MMM-dd")
                                : ((date.Year == MCalendar.ThisYear)
                                   ? date.ToString("MMM-dd")
                                   : date.ToString("MMM-dd, yyyy")
                                  )
                               )
                            )
                         )
                      )
                   );
        }
    }
}
