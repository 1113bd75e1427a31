using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Conversions of form values and stored columns: text to numbers, flags and id lists, and any
    /// object to and from JSON.
    /// </summary>
    public static class ToExtensions
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// The JSON text of any object; null gives "null".
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        /// <summary>
        /// Reads JSON text back into T. Null or empty text gives default(T) (null for classes);
        /// malformed JSON throws.
        /// </summary>
        public static T FromJson<T>(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        /// <summary>
        /// Null, empty, non-numeric or overflowing text gives defaultValue.
        /// </summary>
        public static int ToInt(this string value, int defaultValue)
        {
            int result;

            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// As ToInt(0): a failed parse and a real "0" both give 0.
        /// </summary>
        public static int ToInt(this string value)
        {
            return value.ToInt(0);
        }

        /// <summary>
        /// Null or empty gives false; true in any casing, "T", "Y", "YES", "1" and "ON" (what a
        /// checkbox posts) give true; anything else gives false.
        /// </summary>
        public static bool ToBool(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            switch (value.Trim().ToUpperInvariant())
            {
                case "TRUE":
                case "T":
                case "Y":
                case "YES":
                case "1":
                case "ON":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Null, empty or non-numeric text gives 0. A decimal point is read in the invariant
        /// culture first, then in the current one.
        /// </summary>
        public static double ToDouble(this string value)
        {
            double result;

            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Splits a delimited id list into ints. Empty pieces and pieces that are not numbers are
        /// left out, so positions of real numbers are kept: "3|0|5" gives [3, 0, 5]. With
        /// distinct, repeated ids are kept once. Null gives an empty list.
        /// </summary>
        public static List<int> ToIntList(this string value, char separator, bool distinct)
        {
            var list = new List<int>();

            if (string.IsNullOrEmpty(value))
            {
                return list;
            }

            foreach (var piece in value.Split(separator))
            {
                int id;

                if (!int.TryParse(piece.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    continue;
                }

                if (distinct && list.Contains(id))
                {
                    continue;
                }

                list.Add(id);
            }

            return list;
        }

        public static List<int> ToIntList(this string value, char separator)
        {
            return value.ToIntList(separator, false);
        }

        /// <summary>
        /// A '|' delimited id list.
        /// </summary>
        public static List<int> ToIntList(this string value)
        {
            return value.ToIntList('|', false);
        }

        /// <summary>
        /// Joins the items with the delimiter between them: [3, 9] with "|" gives "3|9". Null or
        /// no items give "".
        /// </summary>
        public static string ToDelimited<T>(this IEnumerable<T> items, string delimiter)
        {
            if (items == null)
            {
                return string.Empty;
            }

            return string.Join(delimiter, items);
        }

        /// <summary>
        /// Parses a '|' list into ints, dropping defaultValue, empty entries and anything that does
        /// not parse. With defaultValue -1, "-1|4|7|" gives [4, 7]; a source equal to defaultValue
        /// alone gives an empty list.
        /// </summary>
        public static List<int> SplitEntries(this string source, int defaultValue)
        {
            var list = new List<int>();

            foreach (var entry in source.SplitEntries(defaultValue.ToString(CultureInfo.InvariantCulture)))
            {
                var id = entry.ToInt(int.MinValue);

                if (id != int.MinValue)
                {
                    list.Add(id);
                }
            }

            return list;
        }

        /// <summary>
        /// Splits a '|' list, dropping every "|defaultValue|" entry (and a leading
        /// "defaultValue|") and blank entries. Null gives an empty list.
        /// </summary>
        public static List<string> SplitEntries(this string source, string defaultValue)
        {
            var list = new List<string>();

            if (source == null)
            {
                return list;
            }

            defaultValue = defaultValue ?? string.Empty;

            if (source.IndexOf(defaultValue + "|", StringComparison.Ordinal) == 0)
            {
                source = "|" + source;
            }
            else if (source == defaultValue)
            {
                return list;
            }

            source = source.Trim().Replace("|" + defaultValue + "|", "|");

            foreach (var entry in source.Split('|'))
            {
                if (entry.Length > 0)
                {
                    list.Add(entry);
                }
            }

            return list;
        }

        /// <summary>
        /// The ids of a '|' list, without 0 entries.
        /// </summary>
        public static List<int> SplitEntries(this string source)
        {
            return source.SplitEntries(0);
        }

        /// <summary>
        /// The ids of a list delimited by separator; empty and non-numeric entries are left out.
        /// </summary>
        public static List<int> SplitEntries(this string source, char separator)
        {
            return source.ToIntList(separator, false);
        }

        /// <summary>
        /// A byte count as text: "512 bytes", "1.5 KB", "2.25 MB", "1.1 GB".
        /// </summary>
        public static string ToFileSize(this int bytes)
        {
            return ((long)bytes).ToFileSize();
        }

        public static string ToFileSize(this long bytes)
        {
            const double kb = 1024;
            const double mb = kb * 1024;
            const double gb = mb * 1024;

            if (bytes < kb)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} bytes", bytes);
            }

            if (bytes < mb)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0.##} KB", bytes / kb);
            }

            if (bytes < gb)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:0.##} MB", bytes / mb);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} GB", bytes / gb);
        }
    }
}
