/*
 * Checks HTML text for markup keywords, wraps the AntiXss encoders, and converts HTML to plain
 * text or text to HTML line breaks. IsSafe normalises its input, tests an event-handler pattern,
 * and runs its keyword list only when HasAngleBracket finds a literal or encoded opening bracket;
 * text with no bracket form returns true whatever words it holds. ConvertHtmlToText2 parses with
 * HtmlAgilityPack and walks the node tree through the mutually recursive ConvertTo and
 * ConvertContentTo, writing everything into one StringWriter. ConvertHtmlToText instead runs a
 * fixed sequence of regex replacements in which later steps rely on earlier ones. The class holds
 * no state, so all methods can be called in any order.
 */
using Solvalix.Foundation.Commons.Extensions;
using HtmlAgilityPack;
using Microsoft.Security.Application;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// Static and without fields, which is what allows ConvertHtmlToText2 to be declared as an
    /// extension method on string.
    /// </summary>
    public static class HtmlHelper
    {
        /// <summary>
        /// Checks to see if html contains possible malicious script, use this as an extra check, the html should be validated by the client before submission
        /// SECURITY DANGER
        /// </summary>
        public static bool IsSafe(string s)
        {
            // Normalisation runs before the keyword matches. The text is uppercased (the hex marker
            // `&#X` back to `&#x`, as the patterns spell it), then spaces, some space escapes and
            // line breaks are removed, so `<s c r i p t>` becomes `<SCRIPT>`. All later comparisons
            // are therefore against uppercase text. A null input throws.
            s = s.ToUpper();
            s = s.Replace("&#X", "&#x");
            s = s.Trim();

            // An event-handler attribute (`<P ONCLICK=`) on any tag is found before the space or
            // line break that parts it from the tag name is removed.
            if (Regex.IsMatch(s, @"<[A-Z][^>]*[\s/""']ON[A-Z]+\s*="))
            {
                // For example `<b onmouseover = x>` uppercases to `<B ONMOUSEOVER = X>`, where the
                // space before ONMOUSEOVER fills the separator class and `\s*=` absorbs the space
                // before the equals sign.
                return false;
            }

            // Space removal must come after the event-handler test, because that regex needs a
            // separator before ON; once spaces are gone `<P ONCLICK=` reads `<PONCLICK=` and no
            // longer matches it.
            s = s.Replace(" ", "");
            s = s.Replace("%20", "");
            s = s.Replace("&#x20;", "");
            // This reference is matched without its semicolon, so removing it from `&#32;` leaves
            // a lone `;` in the text.
            s = s.Replace("&#32", "");
            // Line breaks are deleted rather than turned into spaces, so a keyword split across
            // lines, such as SCR on one line and IPT on the next, joins back into SCRIPT.
            s = s.Replace(Environment.NewLine, "");
            s = s.Replace("\r", "");
            s = s.Replace("\n", "");
            s = s.Replace("\r\n", "");
            s = s.Replace("\n\r", "");

            // The keyword tests run only when some bracket form is present; an input such as `div
            // style` becomes `DIVSTYLE`, finds no bracket and returns true.
            if (HasAngleBracket(s))
            {
                // Every test is a plain substring search on the whole normalised text, with no
                // regard for tag boundaries, and the first hit returns false. A literal keyword
                // anywhere after a bracket counts, so `<b>divide</b>` is rejected because DIVIDE
                // contains DIV.
                if (s.IndexOf("&#x41;&#x4C;&#x45;&#x52;&#x54;&#x28;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#65&#76&#69&#82&#84&#40") != -1)
                {
                    return false;
                }

                // Also matches SCRIPT inside longer words such as JAVASCRIPT, so a `javascript:`
                // URL in any attribute is caught here once a bracket is present.
                if (s.IndexOf("SCRIPT") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x53;&#x43;&#x52;&#x49;&#x50;&#x54;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#83&#67&#82&#73&#80&#84") != -1)
                {
                    return false;
                }

                if (s.IndexOf("EMBED") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x45;&#x4D;&#x42;&#x45;&#x44;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#69&#77&#66&#69&#68") != -1)
                {
                    return false;
                }

                if (s.IndexOf("OBJECT") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x4F;&#x42;&#x4A;&#x45;&#x43;&#x54;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#79&#66&#74&#69&#67&#84") != -1)
                {
                    return false;
                }

                // Matches the bare word anywhere, not only as a call, so plain prose containing
                // ALERT is rejected if the text also holds a bracket.
                if (s.IndexOf("ALERT") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x41;&#x4C;&#x45;&#x52;&#x54;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#65&#76&#69&#82&#84") != -1)
                {
                    return false;
                }

                if (s.IndexOf("IFRAME") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x49;&#x46;&#x52;&#x41;&#x4D;&#x45;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#73&#70&#82&#65&#77&#69") != -1)
                {
                    return false;
                }

                // With spaces already removed, `<img src=x>` reaches this point as `<IMGSRC=X>`,
                // which contains IMG.
                if (s.IndexOf("IMG") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x49;&#x4D;&#x47;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#73&#77&#71") != -1)
                {
                    return false;
                }

                if (s.IndexOf("DIV") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x44;&#x49;&#x56;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#68&#73&#86") != -1)
                {
                    return false;
                }

                // Catches both a style element and a style attribute, since both contain the same
                // letters after uppercasing.
                if (s.IndexOf("STYLE") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x53;&#x54;&#x59;&#x4C;&#x45;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#83&#84&#89&#76&#69") != -1)
                {
                    return false;
                }

                // Rejects any link markup, so `<a href=...>` returns false whatever the address
                // is.
                if (s.IndexOf("HREF") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x48;&#x52;&#x45;&#x46;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#72&#82&#69&#70") != -1)
                {
                    return false;
                }

                if (s.IndexOf("APPLET") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x41;&#x50;&#x50;&#x4C;&#x45;&#x54;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#65&#80&#80&#76&#69&#84") != -1)
                {
                    return false;
                }

                // As a substring search this also hits words containing FORM, such as INFORMATION
                // or FORMAT, whenever a bracket is present.
                if (s.IndexOf("FORM") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#x46;&#x4F;&#x52;&#x4D;") != -1)
                {
                    return false;
                }

                if (s.IndexOf("&#70&#79&#82&#77") != -1)
                {
                    return false;
                }
            }

            // Reached when no bracket form was found, or when none of the listed spellings occurs
            // in the normalised text.
            return true;
        }

        /// <summary>
        /// Returns true on the first pattern found: a literal bracket, its URL escape, named forms,
        /// and numeric references in decimal and hex with zero padding and optional semicolons.
        /// Called only from IsSafe on text that is already uppercased and stripped of spaces.
        /// </summary>
        private static bool HasAngleBracket(string s)
        {
            if (s.IndexOf("<") != -1)
            {
                return true;
            }

            if (s.IndexOf("%3C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&lt") != -1)
            {
                return true;
            }

            if (s.IndexOf("&lt;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&LT") != -1)
            {
                return true;
            }

            if (s.IndexOf("&LT;") != -1)
            {
                return true;
            }

            // Each zero-padded form needs its own search, since `&#060` does not contain `&#60` as
            // a substring.
            if (s.IndexOf("&#60") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#060") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#0060") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#00060") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#000060") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#0000060") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#60;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#060;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#0060;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#00060;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#000060;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#0000060;") != -1)
            {
                return true;
            }

            // Hex forms are searched with both cases of the x and of the digit letter, each padded
            // with zero to five leading zeros.
            if (s.IndexOf("&#x3c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x03c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x0003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x00003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x000003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x3c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x03c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x0003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x00003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x000003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X3c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X03c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X0003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X00003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X000003c") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X3c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X03c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X0003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X00003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X000003c;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x3C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x03C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x0003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x00003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x000003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x3C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x03C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x0003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x00003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#x000003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X3C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X03C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X0003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X00003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X000003C") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X3C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X03C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X0003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X00003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("&#X000003C;") != -1)
            {
                return true;
            }

            if (s.IndexOf("<") != -1)
            {
                return true;
            }

            if (s.IndexOf("<") != -1)
            {
                return true;
            }

            if (s.IndexOf("<") != -1)
            {
                return true;
            }

            if (s.IndexOf("<") != -1)
            {
                return true;
            }

            // No listed form was found, so IsSafe skips its keyword tests and returns true.
            return false;
        }

        /// <summary>
        /// Each encode method passes its input straight to the matching method of the AntiXss
        /// Encoder class, so output format and null handling are that library's.
        /// </summary>
        public static string HtmlEncode(string input)
        {
            return Encoder.HtmlEncode(input);
        }

        public static string HtmlAttributeEncode(string input)
        {
            return Encoder.HtmlAttributeEncode(input);
        }

        public static string XmlEncode(string input)
        {
            return Encoder.XmlEncode(input);
        }

        public static string XmlAttributeEncode(string input)
        {
            return Encoder.XmlAttributeEncode(input);
        }

        /// <summary>
        /// Uses the AntiXss encoder rather than HttpUtility, even though System.Web is imported for
        /// the HtmlDecode call further down.
        /// </summary>
        public static string UrlEncode(string input)
        {
            return Encoder.UrlEncode(input);
        }

        public static string JavaScriptEncode(string input)
        {
            return Encoder.JavaScriptEncode(input);
        }

        /// <summary>
        /// Extension method on string: parses the markup with HtmlAgilityPack, writes visible text
        /// into a StringWriter through ConvertTo starting at the document root, and passes the
        /// result through ToMaxMore with 12000 as its argument.
        /// </summary>
        public static string ConvertHtmlToText2(this string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();

            return sw.ToString().ToMaxMore(12000);
        }

        /// <summary>
        /// Visits every child in document order; together with ConvertTo this walks the whole tree
        /// depth first, so text comes out in the order it appears in the source.
        /// </summary>
        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        /// <summary>
        /// Dispatches on node type: comments write nothing, the document node and elements recurse
        /// into their children, and text nodes are written after filtering.
        /// </summary>
        private static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            string html;
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    // Only the immediate parent is checked, so text nested one level deeper, as in
                    // `<head><title>X</title></head>`, has title as its parent and is still
                    // written.
                    if ((parentName == "script") || (parentName == "style") || (parentName == "head"))
                    {
                        break;
                    }

                    // get text
                    html = ((HtmlTextNode)node).Text;

                    // collapse repeating spaces
                    html = System.Text.RegularExpressions.Regex.Replace(html, @"( )+", " ");

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                    {
                        // Text that HtmlAgilityPack reports as an overlapped closing element is a
                        // stray end tag kept as text, so it is skipped rather than written out as
                        // tag text.
                        break;
                    }

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // Whitespace-only runs are dropped, but surviving text keeps its single
                        // leading and trailing spaces, for example `  Hello  ` becomes ` Hello `;
                        // DeEntitize then turns references such as `&amp;` into characters.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }
                    break;

                case HtmlNodeType.Element:
                    // Listed element names write a separator before their children; any other
                    // element writes nothing of its own and just recurses. For `<p>A</p><p>B</p>`
                    // the output is \r\nA\r\nB.
                    switch (node.Name)
                    {
                        case "p":
                            // treat paragraphs as crlf
                            outText.Write("\r\n");
                            break;

                        case "\r":
                            outText.Write(" ");
                            break;

                        case "\n":
                            outText.Write(" ");
                            break;

                        case "\t":
                            outText.Write(string.Empty);
                            break;

                        // br and li write a bare \r, while p writes the full \r\n pair.
                        case "br":
                            outText.Write("\r");
                            break;

                        case "li":
                            outText.Write("\r");
                            break;

                        case "title":
                            outText.Write(" ");
                            break;
                    }

                    // Recursion happens after the separator is written, so a list item's break
                    // comes before its text.
                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }
                    break;
            }
        }

        /// <summary>
        /// Regex pipeline over the raw string. Any exception inside returns the untouched source; a
        /// null source throws at the first Replace and therefore comes back as null.
        /// </summary>
        public static string ConvertHtmlToText(string source, bool ignoreAmp = false)
        {
            try
            {
                string result = source;

                // Remove HTML Development formatting
                // Replace line breaks with space
                // because browsers inserts space
                result = result.Replace("\r", " ");
                // Replace line breaks with space
                // because browsers inserts space
                result = result.Replace("\n", " ");
                // Remove step-formatting
                result = result.Replace("\t", string.Empty);
                // Remove repeating speces becuase browsers ignore them
                result = System.Text.RegularExpressions.Regex.Replace(result, @"( )+", " ");

                // Remove the header (prepare first by clearing attributes)
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*head([^>])*>", "<head>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Opening and closing head tags are first rewritten to bare `<head>` and `</head>`
                // so the removal pattern can stay simple.
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<( )*(/)( )*head( )*>)", "</head>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Newlines were turned into spaces above, which lets `.` here span what were
                // several lines. The match is greedy, so with two head sections everything from
                // the first opening tag to the last closing tag is removed.
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<head>).*(</head>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // remove all scripts (prepare first by clearing attributes)
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*script([^>])*>", "<script>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<( )*(/)( )*script( )*>)", "</script>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // The removal is lazy and runs from each opening tag to the nearest closing
                // tag. Text between two separate script blocks is kept.
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<script>).*?(</script>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // remove all styles (prepare first by clearing attributes)
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*style([^>])*>", "<style>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<( )*(/)( )*style( )*>)", "</style>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Same three steps as for scripts, with the same lazy removal between each opening
                // tag and its nearest closing tag.
                result = System.Text.RegularExpressions.Regex.Replace(result, @"(<style>).*?(</style>)", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // insert tabs in spaces of <td> tags
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*td([^>])*>", "\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // insert line breaks in places of <BR> and <LI> tags
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*br( )*>", "\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*li( )*>", "\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // insert line paragraphs (double line breaks) in place
                // if <P>, <DIV> and <TR> tags
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*div([^>])*>", "\r\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*tr([^>])*>", "\r\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Block tags become two breaks each; their closing tags are left for the general
                // tag removal that follows.
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<( )*p([^>])*>", "\r\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Remove remaining tags like <a>, links, images,
                // comments etc - anything thats enclosed inside < >
                result = System.Text.RegularExpressions.Regex.Replace(result, @"<[^>]*>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // remplace special characters:
                result = System.Text.RegularExpressions.Regex.Replace(result, @" ", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // When ignoreAmp is false the listed named entities map to plain-text forms and
                // every other `&...;` of two to six characters is deleted, so `&amp;` disappears
                // rather than becoming `&`.
                if (!ignoreAmp)
                {
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&bull;", " * ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&lsaquo;", "<", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&rsaquo;", ">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&trade;", "(tm)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&frasl;", "/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // These run after all tag removal, so the brackets they produce stay in the
                    // output as text and are not stripped again.
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&lt;", "<", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&gt;", ">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&copy;", "(c)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&reg;", "(r)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    // Remove all others.
                    result = System.Text.RegularExpressions.Regex.Replace(result, @"&(.{2,6});", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }

                // make line breaking consistent
                result = result.Replace("\n", "\r");

                // Remove extra line breaks and tabs:
                // replace over 2 breaks with 2 and over 4 tabs with 4.
                // Prepare first to remove any whitespaces in between
                // the escaped characters and remove redundant tabs in between line breaks
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\r)( )+(\r)", "\r\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\t)( )+(\t)", "\t\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\t)( )+(\r)", "\t\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\r)( )+(\t)", "\r\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // For example `\r\t\t\r` collapses to `\r\r`, and the next step shrinks any
                // remaining run of tabs after a break to a single tab.
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\r)(\t)+(\r)", "\r\r", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, "(\r)(\t)+", "\r\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Remove multiple tabs following a line break with just one tab
                string breaks = "\r\r\r";
                string tabs = "\t\t\t\t\t"; //other browsers
                // Each pass widens the search strings by one character. Five breaks become four on
                // the first pass, since the first three are replaced and two remain, and two on
                // the second; five tabs become four on the first pass. The bound is rechecked
                // against the shrinking length on each pass.
                for (int index = 0; index < result.Length; index++)
                {
                    result = result.Replace(breaks, "\r\r");
                    result = result.Replace(tabs, "\t\t\t\t");
                    breaks += "\r";
                    tabs += "\t";
                }

                // With ignoreAmp, entities are left in place through the cleanup and decoded here,
                // so `&amp;` becomes `&`.
                if (ignoreAmp)
                {
                    return HttpUtility.HtmlDecode(result);
                }

                return result;
            }
            catch
            {
                // Any failure yields the unconverted source, so callers get raw HTML back instead
                // of an exception.
                return source;
            }
        }

        public static string ConvertTextToHtml(string source)
        {
            try
            {
                // Only \r\n pairs become `<br/>`; a lone \n or \r is left as it is. A null source
                // throws inside the try and returns null.
                return source.Replace("\r\n", "<br/>");
            }
            catch
            {
                return source;
            }
        }

        public static string ConvertTextToHtmlNewLine(string source)
        {
            try
            {
                // The \r\n pair is replaced first; in the other order `a\r\nb` would gain two
                // `<br/>` tags instead of one.
                return source.Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");
            }
            catch
            {
                return source;
            }
        }
    }
}
