using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Tests and small conversions on strings, written to accept null wherever a form or a stored
    /// column can give one.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex EmailExpression = new Regex(@"^[^@\s<>()\[\],;:""]+@[^@\s<>()\[\],;:""]+\.[^@\s<>()\[\],;:""]+$", RegexOptions.Compiled);

        /// <summary>
        /// True when the text is neither null nor empty; white space counts as a value.
        /// </summary>
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The opposite of HasValue: null or "".
        /// </summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        /// <summary>
        /// Null becomes "", any other text is returned as it is.
        /// </summary>
        public static string EnsureValue(this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// Contains with a comparison rule; a null source or value gives false.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            if (source == null || value == null)
            {
                return false;
            }

            return source.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// One address of the form name@domain.tld, with no spaces or list separators.
        /// </summary>
        public static bool IsEmail(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return EmailExpression.IsMatch(value.Trim());
        }

        /// <summary>
        /// Parses an enum member by name (any casing) or number; null, empty or unknown text gives
        /// defaultValue.
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            T result;

            if (Enum.TryParse(value.Trim(), true, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// As ToEnum(defaultValue), falling back to the enum's zero value.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct
        {
            return value.ToEnum(default(T));
        }

        public static string ReplaceIgnoreCase(this string source, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(oldValue))
            {
                return source;
            }

            return Regex.Replace(source, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Splits on the separator and drops empty pieces; null gives an empty list.
        /// </summary>
        public static List<string> SplitIgnoreEmpty(this string value, char separator)
        {
            if (value == null)
            {
                return new List<string>();
            }

            return value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// How often text occurs in the string, counting matches that do not overlap.
        /// </summary>
        public static int Occurence(this string source, string text)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(text))
            {
                return 0;
            }

            int count = 0;
            int index = source.IndexOf(text, StringComparison.Ordinal);

            while (index >= 0)
            {
                count++;
                index = source.IndexOf(text, index + text.Length, StringComparison.Ordinal);
            }

            return count;
        }

        /// <summary>
        /// Splits a camel-cased name into words: "StatusIsEqual" gives "Status Is Equal".
        /// </summary>
        public static string FromCamel(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            var builder = new StringBuilder(value.Length + 8);

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                if (i > 0 && char.IsUpper(c) && (char.IsLower(value[i - 1]) || (i + 1 < value.Length && char.IsLower(value[i + 1]) && char.IsUpper(value[i - 1]))))
                {
                    builder.Append(' ');
                }

                builder.Append(c);
            }

            return builder.ToString();
        }

        public static string FromCamel(this Enum value)
        {
            return value.ToString().FromCamel();
        }

        /// <summary>
        /// Cuts the text to len characters; null gives "".
        /// </summary>
        public static string ToMax(this string value, int len)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Length > len ? value.Substring(0, len) : value;
        }

        /// <summary>
        /// Cuts the text to len characters and marks the cut with "..."; null gives "".
        /// </summary>
        public static string ToMaxMore(this string value, int len)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Length > len ? value.Substring(0, len) + "..." : value;
        }
    }
}
