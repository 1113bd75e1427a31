/*
 * Extension helpers that turn objects into JSON and strings into ints, booleans or length-limited
 * text. The parse helpers catch failures and fall back to a default instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Newtonsoft.Json.Converters;
namespace SolvaLix.Gemini.Commons.Extensions
{
    public static class ToExtensions
    {
        public static string ToJSON(this object o)
        {
            // A new serializer is created on each call; it writes dates in ISO form and leaves out
            // null-valued members.
            JsonSerializer _serializer = new JsonSerializer();
            _serializer.Converters.Add(new IsoDateTimeConverter());
            _serializer.NullValueHandling = NullValueHandling.Ignore;
           

            using (TextWriter sw = new StringWriter())
            {
                _serializer.Serialize(sw, o);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Any exception from int.Parse returns defaultValue, for example with null, "12a" or an
        /// overflowing "99999999999". Surrounding whitespace is accepted, so " 42 " still parses to
        /// 42.
        /// </summary>
        public static int ToInt(this string s, int defaultValue)
        {
            try
            {
                return int.Parse(s);
            }
            catch
            {
            }

            return defaultValue;
        }

        public static int ToInt(this string s)
        {
            // With a default of 0, an input of "0" and an unparsable input give the same result.
            return s.ToInt(0);
        }

        public static bool ToBool(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }

            // Uppercasing first makes the fallback checks case-insensitive, so "yes" and "y"
            // become true, while "no" or "2" reach the final false.
            try
            {
                s = s.ToUpper();
                return bool.Parse(s);
            }
            catch
            {
                if (s == "T") { return true; }
                if (s == "Y") { return true; }
                if (s == "1") { return true; }
                if (s == "YES") { return true; }
                if (s == "TRUE") { return true; }
            }


            return false;
        }

        /// <summary>
        /// Truncates a string to a max length
        /// </summary>
        /// <param name="s"></param>
        /// <param name="len"></param>
        /// <returns>The truncated string</returns>
        public static string ToMax(this string s, int len)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }                

            // Example: ("abcdef", 3) returns "abc"; strings within the limit come back unchanged.
            if (s.Length > len)
            {
                return s.Substring(0, len);
            }

            return s;    
        }

        /// <summary>
        /// Truncates a string to a max length
        /// </summary>
        /// <param name="s"></param>
        /// <param name="len"></param>
        /// <returns>The truncated string with "..." appended</returns>
        public static string ToMaxMore(this string s ,int len)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            // The ellipsis is added after cutting, so ("abcdef", 3) gives "abc...", six characters
            // in all.
            if (s.Length > len)
            {
                return s.Substring(0, len) + "...";
            }

            return s;    
        }
    }
}
