// Stand-in for Java.Util (Date, Calendar, Locale) and the imported-only Java.Util.Concurrent and Java.Util.Jar: dates
// as Android's GregorianCalendar keeps them (Julian before 1582-10-15, lenient fields) in the device's default zone.
using System;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date() : this(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) { }
        public Date(long date) { Time = date; }
        public long Time { get; set; }
        public int CompareTo(Date anotherDate) => Time.CompareTo(anotherDate.Time);
        public bool Before(Date when) => Time < when.Time;
    }

    public enum CalendarField { Date = 5, DayOfMonth = 5, Hour = 10, Minute = 12 }

    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country, string variant) { }
    }

    /// <summary>Always Gregorian, as on Android (even for ja_JP_JP).</summary>
    public class Calendar : Java.Lang.Object
    {
        private long millis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static Calendar GetInstance(Locale locale) => new Calendar();
        public Date Time { get => new Date(millis); set => millis = value.Time; }

        /// <summary>Days keep the wall-clock time; hours and minutes add elapsed time.</summary>
        public void Add(CalendarField field, int amount)
        {
            switch (field)
            {
                case CalendarField.Date: millis = StandIn.JavaCalendar.ToUtc(StandIn.JavaCalendar.ToLocal(millis) + amount * 86400000L); break;
                case CalendarField.Hour: millis += amount * 3600000L; break;
                case CalendarField.Minute: millis += amount * 60000L; break;
                default: throw new Java.Lang.IllegalArgumentException("field " + field);
            }
        }
    }
}

namespace Java.Util.Concurrent { public static class Executors { } }

namespace Java.Util.Jar { public class Attributes : Java.Lang.Object { } }

namespace StandIn
{
    /// <summary>Java's GregorianCalendar arithmetic on local wall-clock milliseconds: proleptic years (0 is 1 BC), Julian
    /// dates before the 1582-10-15 cutover, and lenient fields (month -1 is December of the year before, day 0 the last
    /// day of the month before).</summary>
    internal static class JavaCalendar
    {
        private const long Day = 86400000L, CutoverDay = -141427, EpochJdn = 2440588;
        private static readonly long MinMillis = DateTimeOffset.MinValue.ToUnixTimeMilliseconds(), MaxMillis = DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();

        private static long FloorDiv(long a, long b) => a / b - (a % b < 0 ? 1 : 0);

        /// <summary>The default zone's offset at an instant (beyond what .NET can represent, the offset at its limit).</summary>
        private static long OffsetAt(long utcMillis) =>
            (long)TimeZoneInfo.Local.GetUtcOffset(DateTimeOffset.FromUnixTimeMilliseconds(Math.Clamp(utcMillis, MinMillis, MaxMillis))).TotalMilliseconds;

        public static long ToLocal(long utcMillis) => utcMillis + OffsetAt(utcMillis);

        public static long ToUtc(long localMillis) => localMillis - OffsetAt(localMillis - OffsetAt(localMillis));

        private static long Jdn(long year, long month, long day, bool gregorian)
        {
            long a = (14 - month) / 12, y = year + 4800 - a, m = month + 12 * a - 3;
            long jdn = day + (153 * m + 2) / 5 + 365 * y + FloorDiv(y, 4);
            return gregorian ? jdn - FloorDiv(y, 100) + FloorDiv(y, 400) - 32045 : jdn - 32083;
        }

        /// <summary>Local milliseconds for lenient fields (month from 0).</summary>
        public static long FromFields(long year, long month, long day, long hour, long minute, long second)
        {
            long time = ((hour * 60 + minute) * 60 + second) * 1000, extraDays = FloorDiv(time, Day);
            long y = year + FloorDiv(month, 12), m = month - FloorDiv(month, 12) * 12 + 1;
            long g = Jdn(y, m, 1, true) - EpochJdn + day - 1 + extraDays, j = Jdn(y, m, 1, false) - EpochJdn + day - 1 + extraDays;
            long days = year < 1582 ? j : g >= CutoverDay ? g : j;
            return (days - extraDays) * Day + time;
        }

        /// <summary>Fields of local milliseconds: year of its era (BC years counted from 1), month 1..12, day, time.</summary>
        public static (long year, long month, long day, long hour, long minute, long second) ToFields(long localMillis)
        {
            long days = FloorDiv(localMillis, Day), time = localMillis - days * Day, jdn = days + EpochJdn;
            long b = 0, c = jdn + 32082;
            if (days >= CutoverDay)
            {
                long a = jdn + 32044;
                b = FloorDiv(4 * a + 3, 146097);
                c = a - FloorDiv(146097 * b, 4);
            }
            long d = FloorDiv(4 * c + 3, 1461), e = c - FloorDiv(1461 * d, 4), m = FloorDiv(5 * e + 2, 153);
            long year = 100 * b + d - 4800 + m / 10;
            return (year <= 0 ? 1 - year : year, m + 3 - 12 * (m / 10), e - (153 * m + 2) / 5 + 1,
                time / 3600000, time / 60000 % 60, time / 1000 % 60);
        }
    }
}
