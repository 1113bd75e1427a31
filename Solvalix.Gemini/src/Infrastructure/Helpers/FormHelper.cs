/*
 * Static helpers that clean posted form text. Input for which HasValue() is false becomes an empty
 * string or a given default, other input is trimmed, and results can be cut to a length or have
 * commas turned into pipes.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;


namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public static class FormHelper
    {  
        public static string GetNonNullValueMaxLength(string textboxValue, int maxLength)
        {
            var value = GetNonNullValue(textboxValue);

            if (value.Length <= maxLength)
                return value;

            // Trimming happens before the length check, e.g. "  abcdef " with maxLength 4 gives
            // "abcd".
            return value.Substring(0, maxLength);
        }

        public static string GetNonNullValue(string textboxValue)
        {
            return !textboxValue.HasValue() ? String.Empty : textboxValue.Trim();
        }

        public static string GetNonEmptyValue(string textboxValue, string defaultValue)
        {
            return !textboxValue.HasValue() ? defaultValue : textboxValue.Trim();
        }

        public static string FormValueAsDelimitedOptions(string value)
        {
            // Null gives an empty string, and the text is not trimmed. For example "a,b,c" becomes
            // "a|b|c".
            if (value == null)
                return string.Empty;

            value = value.Replace(',', '|');

            return value;
        }
    }
}
