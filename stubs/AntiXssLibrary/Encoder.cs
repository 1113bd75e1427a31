// Stand-in for Microsoft.Security.Application.Encoder of the AntiXSS library (not served by any
// package registry), written for this code base. The framework's own successor,
// System.Web.Security.AntiXss.AntiXssEncoder, is missing from Mono's System.Web, so the encoders
// are written out here on the library's safe-list rule: characters known to be safe in the target
// context pass through, everything else becomes an entity or escape. As in the library, CR and LF
// come out of HtmlEncode as "&#13;" and "&#10;" (callers turn those into line breaks), and null or
// empty input is returned as it is ("''" for JavaScriptEncode).

namespace Microsoft.Security.Application
{
    using System;
    using System.Globalization;
    using System.Text;

    public static class Encoder
    {
        public static string HtmlEncode(string input)
        {
            return EncodeMarkup(input, false, false);
        }

        public static string HtmlAttributeEncode(string input)
        {
            return EncodeMarkup(input, true, false);
        }

        public static string XmlEncode(string input)
        {
            return EncodeMarkup(input, false, true);
        }

        public static string XmlAttributeEncode(string input)
        {
            return EncodeMarkup(input, true, true);
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of everything but the unreserved characters, for a URL
        /// query value.
        /// </summary>
        public static string UrlEncode(string input)
        {
            return EncodeUrl(input, false);
        }

        /// <summary>
        /// As UrlEncode, but leaves "/" so that a path keeps its segments.
        /// </summary>
        public static string UrlPathEncode(string input)
        {
            return EncodeUrl(input, true);
        }

        /// <summary>
        /// A single-quoted JavaScript string literal with \xHH and \uHHHH escapes.
        /// </summary>
        public static string JavaScriptEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "''";
            }

            var builder = new StringBuilder(input.Length + 2);

            builder.Append('\'');

            foreach (var c in input)
            {
                if (IsAsciiLetterOrDigit(c) || c == ' ' || c == ',' || c == '.' || c == '-' || c == '_')
                {
                    builder.Append(c);
                }
                else if (c < 0x100)
                {
                    builder.Append("\\x").Append(((int)c).ToString("x2", CultureInfo.InvariantCulture));
                }
                else
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
            }

            return builder.Append('\'').ToString();
        }

        private static string EncodeMarkup(string input, bool attribute, bool xml)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var builder = new StringBuilder(input.Length + 16);

            for (var i = 0; i < input.Length; i++)
            {
                var c = input[i];

                switch (c)
                {
                    case '<':
                        builder.Append("&lt;");
                        continue;
                    case '>':
                        builder.Append("&gt;");
                        continue;
                    case '&':
                        builder.Append("&amp;");
                        continue;
                    case '"':
                        builder.Append("&quot;");
                        continue;
                    case '\'':
                        builder.Append(xml ? "&apos;" : "&#39;");
                        continue;
                }

                var safe = attribute
                    ? IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == ','
                    : c >= 0x20 && c < 0x7F;

                if (safe || (c > 0x7F && char.IsLetterOrDigit(c)))
                {
                    builder.Append(c);
                }
                else if (char.IsHighSurrogate(c) && i + 1 < input.Length && char.IsLowSurrogate(input[i + 1]))
                {
                    builder.Append("&#").Append(char.ConvertToUtf32(c, input[++i]).ToString(CultureInfo.InvariantCulture)).Append(';');
                }
                else
                {
                    builder.Append("&#").Append(((int)c).ToString(CultureInfo.InvariantCulture)).Append(';');
                }
            }

            return builder.ToString();
        }

        private static string EncodeUrl(string input, bool keepSlash)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var builder = new StringBuilder(input.Length + 16);

            foreach (var b in Encoding.UTF8.GetBytes(input))
            {
                var c = (char)b;

                if (IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '~' || (keepSlash && c == '/'))
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }

            return builder.ToString();
        }

        private static bool IsAsciiLetterOrDigit(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
        }
    }
}
