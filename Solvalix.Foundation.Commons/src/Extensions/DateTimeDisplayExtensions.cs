using System;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Long display form of a date with its time, in the current culture.
    /// </summary>
    public static class DateTimeDisplayExtensions
    {
        /// <summary>
        /// The long date and the short time, for example "Monday, 3 May 2021 14:05".
        /// </summary>
        public static string ToLongDateTime(this DateTime value)
        {
            return string.Format("{0} {1}", value.ToLongDateString(), value.ToShortTimeString());
        }
    }
}
