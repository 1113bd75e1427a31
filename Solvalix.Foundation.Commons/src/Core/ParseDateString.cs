using System;
using System.Globalization;

namespace Solvalix.Foundation.Commons.Core
{
    /// <summary>
    /// Reads the date bounds of a filter. Besides a date, a bound can hold one of the choice
    /// markers that the filter lists offer: any value (no filter), has a value, has no value.
    /// </summary>
    public static class ParseDateString
    {
        /// <summary>
        /// "Any": the bound does not filter.
        /// </summary>
        public const string RECENTUNKNOWN = "-|1";

        /// <summary>
        /// "Populated": the field must have a value.
        /// </summary>
        public const string RECENTHASVALUE = "-|2";

        /// <summary>
        /// "Empty": the field must have no value.
        /// </summary>
        public const string RECENTHASNOVALUE = "-|3";

        /// <summary>
        /// The date a bound holds, read in the current culture and then in the invariant one (ISO
        /// dates). Null, empty text, a marker or text that is no date give null.
        /// </summary>
        public static DateTime? GetDateForString(this string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == RECENTUNKNOWN || value == RECENTHASVALUE || value == RECENTHASNOVALUE)
            {
                return null;
            }

            DateTime result;

            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result) ||
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                return result;
            }

            return null;
        }
    }
}
