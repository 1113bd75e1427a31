/*
 * HTML-encodes a string and turns each encoded carriage return, line feed or CRLF pair into a
 * <br/> tag.
 */
using System;
using Microsoft.Security.Application;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class EncodingHelper
    {
        public static string EncodeString(string value)
        {
            return Solvalix.Foundation.Utility.Helpers.HtmlHelper.HtmlEncode(value).Replace("&#13;&#10;","<br/>").Replace("&#13;","<br/>").Replace("&#10;","<br/>");
        }
    }
}
