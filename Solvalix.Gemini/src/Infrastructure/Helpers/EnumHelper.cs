/*
 * Splits PascalCase text into words.
 */
using System;
using System.Text.RegularExpressions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public static class EnumHelper
    {
        public static string FromCamel(Enum e)
        {
            return FromCamel(e.ToString());
        }

        /// <summary>
        /// Each capital gets a space before it and Trim drops the leading one: "OrderStatus"
        /// becomes "Order Status".
        /// </summary>
        public static string FromCamel(string camelCase)
        {
            return Regex.Replace(camelCase, "([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }
    }
}
