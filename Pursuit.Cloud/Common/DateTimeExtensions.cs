/*
 * Keeps DateTime values in UTC for storage: it normalizes a value's Kind, formats it as ISO-8601
 * with milliseconds and a Z suffix, and parses such strings back into UTC values.
 */
using System;
using System.Globalization;

namespace Pursuit.Common
{
    public static class DateTimeExtensions
    {
        public static DateTime AsUtc(this DateTime value)
        {
            // Local values throw instead of being converted. Unspecified values are relabelled Utc
            // with their clock reading unchanged, and Utc values pass through.
            switch (value.Kind)
            {
                case DateTimeKind.Local:
                    throw new InvalidOperationException("Only UTC DateTime allowed in storage");
                case DateTimeKind.Unspecified:
                    return DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }

            return value;
        }

        public static string ToIsoUTCString(this DateTime value)
        {
            // No conversion happens here, so a Local value would still be written with a Z suffix.
            return value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        public static DateTime ToUtcDateTime(this string value)
        {
            // A string without an offset is read as UTC, and one with an offset is shifted to UTC;
            // either way the result's Kind is Utc.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
