using System;
using System.Globalization;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Time zone shifts and display forms of dates. Stored dates are UTC; a user sees them in the
    /// zone of the user's settings.
    /// </summary>
    public static class DateExtensions
    {
        /// <summary>
        /// Midnight of the same day.
        /// </summary>
        public static DateTime ClearTime(this DateTime value)
        {
            return value.Date;
        }

        /// <summary>
        /// The same day at the given hour, as a new value.
        /// </summary>
        public static DateTime SetTime(this DateTime value, int hour)
        {
            return value.Date.AddHours(hour);
        }

        /// <summary>
        /// A UTC time shown in the given zone; a null zone leaves the time as it is.
        /// </summary>
        public static DateTime ToLocal(this DateTime utc, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                return utc;
            }

            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), timeZone);
        }

        public static DateTime? ToLocal(this DateTime? utc, TimeZoneInfo timeZone)
        {
            return utc.HasValue ? utc.Value.ToLocal(timeZone) : (DateTime?)null;
        }

        /// <summary>
        /// A time of the given zone brought back to UTC; a null zone leaves the time as it is. A
        /// time that the zone skips (a daylight-saving gap) is moved by the zone's base offset.
        /// </summary>
        public static DateTime ToUtc(this DateTime local, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                return local;
            }

            var unspecified = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);

            if (timeZone.IsInvalidTime(unspecified))
            {
                return DateTime.SpecifyKind(unspecified - timeZone.BaseUtcOffset, DateTimeKind.Utc);
            }

            return TimeZoneInfo.ConvertTimeToUtc(unspecified, timeZone);
        }

        public static DateTime? ToUtc(this DateTime? local, TimeZoneInfo timeZone)
        {
            return local.HasValue ? local.Value.ToUtc(timeZone) : (DateTime?)null;
        }

        public static bool IsNull(this DateTime? value)
        {
            return !value.HasValue;
        }

        /// <summary>
        /// The short date of the current culture; no value gives "".
        /// </summary>
        public static string ToShortDateString(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToShortDateString() : string.Empty;
        }

        /// <summary>
        /// Date and short time in the current culture.
        /// </summary>
        public static string GetString(this DateTime value)
        {
            return value.ToString("g", CultureInfo.CurrentCulture);
        }

        public static string GetString(this DateTime? value)
        {
            return value.HasValue ? value.Value.GetString() : string.Empty;
        }

        /// <summary>
        /// The short date in the current culture; no value gives "".
        /// </summary>
        public static string GetDateString(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToString("d", CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// How long ago a UTC time was, in words: "just now", "5 minutes ago", "2 hours ago",
        /// "yesterday", "3 days ago"; older times and future times give the short date.
        /// </summary>
        public static string ToRelativeDateStringUtc(this DateTime utc)
        {
            var span = DateTime.UtcNow - utc;

            if (span.TotalSeconds < 0 || span.TotalDays >= 7)
            {
                return utc.ToString("d", CultureInfo.CurrentCulture);
            }

            if (span.TotalMinutes < 1)
            {
                return "just now";
            }

            if (span.TotalHours < 1)
            {
                return Plural((int)span.TotalMinutes, "minute") + " ago";
            }

            if (span.TotalDays < 1)
            {
                return Plural((int)span.TotalHours, "hour") + " ago";
            }

            if (span.TotalDays < 2)
            {
                return "yesterday";
            }

            return Plural((int)span.TotalDays, "day") + " ago";
        }

        private static string Plural(int count, string unit)
        {
            return count == 1 ? "1 " + unit : count + " " + unit + "s";
        }
    }
}
