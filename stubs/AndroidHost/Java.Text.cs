// Stand-in for Java.Text: SimpleDateFormat with the numeric fields y M d H m s, lenient as Java's (out-of-range
// fields roll over: "0000/00/00 00:00:00" is 30 November 2 BC), in the device's default zone; ParseException.
using System;
using System.Collections.Generic;
using System.Text;

namespace Java.Text
{
    public class ParseException : Java.Lang.Exception
    {
        public ParseException(string detailMessage, int location) : base(detailMessage) { ErrorOffset = location; }
        public int ErrorOffset { get; }
    }

    public class SimpleDateFormat : Java.Lang.Object
    {
        private const string Fields = "yMdHms";
        private readonly List<(char letter, int count)> tokens = new List<(char, int)>();

        public SimpleDateFormat(string pattern)
        {
            for (int i = 0; i < pattern.Length;)
            {
                char c = pattern[i];
                int n = 1;
                if (char.IsAsciiLetter(c))
                {
                    // Only y M d H m s are accepted here; Java also accepts letters such as E, a,
                    // S or z, which throw IllegalArgumentException in this stub.
                    if (Fields.IndexOf(c) < 0) throw new Java.Lang.IllegalArgumentException("Illegal pattern character '" + c + "'");
                    while (i + n < pattern.Length && pattern[i + n] == c) n++;
                    tokens.Add((c, n));
                }
                else tokens.Add((c, 0));
                i += n;
            }
        }

        public SimpleDateFormat(string pattern, Java.Util.Locale locale) : this(pattern) { }

        public string Format(Java.Util.Date date)
        {
            var f = StandIn.JavaCalendar.ToFields(StandIn.JavaCalendar.ToLocal(date.Time));
            var text = new StringBuilder();
            foreach (var (letter, count) in tokens)
            {
                long value = letter switch { 'y' => f.year, 'M' => f.month, 'd' => f.day, 'H' => f.hour, 'm' => f.minute, 's' => f.second, _ => -1 };
                if (count == 0) text.Append(letter);
                else if (letter == 'y' && count == 2) text.Append((value % 100).ToString("00"));
                else text.Append(value.ToString().PadLeft(count, '0'));
            }
            return text.ToString();
        }

        /// <summary>Parses from the start of the text (text after the pattern is ignored); numbers may be signed and of
        /// any length, and any value rolls over into the next field as Java's lenient calendar does.</summary>
        public Java.Util.Date Parse(string source)
        {
            if (source == null) throw new Java.Lang.NullPointerException();
            var values = new Dictionary<char, long>();
            int pos = 0;
            foreach (var (letter, count) in tokens)
            {
                if (count == 0)
                {
                    if (pos >= source.Length || source[pos] != letter) throw Unparseable(source, pos);
                    pos++;
                    continue;
                }
                while (pos < source.Length && (source[pos] == ' ' || source[pos] == '\t')) pos++;
                int start = pos;
                if (pos < source.Length && source[pos] == '-') pos++;
                int digits = pos;
                while (pos < source.Length && char.IsAsciiDigit(source[pos])) pos++;
                if (pos == digits) throw Unparseable(source, start);
                values[letter] = (int)long.Parse(source.AsSpan(start, pos - start));
            }
            long Get(char c, long otherwise) => values.TryGetValue(c, out long v) ? v : otherwise;
            long local = StandIn.JavaCalendar.FromFields(Get('y', 1970), Get('M', 1) - 1, Get('d', 1), Get('H', 0), Get('m', 0), Get('s', 0));
            return new Java.Util.Date(StandIn.JavaCalendar.ToUtc(local));
        }

        private static ParseException Unparseable(string source, int errorOffset) => new ParseException("Unparseable date: \"" + source + "\"", errorOffset);
    }
}
