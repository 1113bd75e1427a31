/*
 * Rewrites HTML strings: adds a no-chosen class to select tags, builds runs of non-breaking
 * spaces, turns encoded CR and LF entities into line breaks, and strips script and base elements
 * with HtmlAgilityPack. No method keeps state.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class TextHelper
    {
        public static string CleanHtml(string text)
        {
            if (text == null)
                return null;

            // Text without any '<' cannot hold a tag, so it returns unchanged without running the
            // regex.
            if (text.IndexOf("<", StringComparison.Ordinal) == -1)
                return text;

            var matches = Regex.Matches(text, "<select[^>]*>", RegexOptions.IgnoreCase);

            foreach(Match match in matches)
            {
                string repl = match.Value;
                // A tag that already has a class gets no-chosen prepended inside its double-quoted
                // value; otherwise the attribute goes right after '<select', so '<select id="a">'
                // becomes '<select class="no-chosen" id="a">'.
                repl = repl.IndexOf("class", StringComparison.Ordinal) > 0 ? repl.Replace("class=\"", "class=\"no-chosen ") : repl.Insert("<select".Length, " class=\"no-chosen\"");

                text = text.Replace(match.Value, repl);
            }

            return text;
        }

        public static string GetStringWithSpaces(int numberOfSpaces, string text ="")
        {
            var builder = new StringBuilder(numberOfSpaces * 10 + 1);

            // The loop runs numberOfSpaces + 1 times with two entities each, so 2 gives six &nbsp;
            // entities, which HtmlDecode turns into six non-breaking space characters.
            for (var space = 0; space <= numberOfSpaces; space++)
            {
                builder.Append("&nbsp;&nbsp;");
            }

            builder.Append(text);

            return HttpUtility.HtmlDecode(builder.ToString());
        }

        public static string ConvertEncodedTextToHTMLNewLine(string html)
        {
            // Two-entity pairs are replaced first so each CR/LF pair yields one <br/> rather than
            // two.
            return html.Replace("&#10;&#13;", "<br/>").Replace("&#13;&#10;", "<br/>").Replace("&#10;", "<br/>").Replace("&#13;", "<br/>");
        }

        // remove script tags (dont want those on the client)
        public static string RemoveScriptTags(string html)
        {
            // Any exception is swallowed and html is returned as last assigned, which may already
            // lack its script elements.
            try
            {
                if (html == null)
                    return null;

                // Input with neither tag skips parsing and comes back unchanged.
                if (html.Contains("<script", StringComparison.InvariantCultureIgnoreCase) || html.Contains("<base", StringComparison.InvariantCultureIgnoreCase))
                {
                    var doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(html);
                    var nodes = doc.DocumentNode.SelectNodes("//script");

                    if (nodes != null)
                    {
                        foreach (var node in nodes)
                        {
                            node.ParentNode.RemoveChild(node);
                        }

                        html = doc.DocumentNode.InnerHtml;
                    }

                    nodes = doc.DocumentNode.SelectNodes("//base");

                    if (nodes != null)
                    {
                        foreach (var node in nodes)
                        {
                            node.ParentNode.RemoveChild(node);
                        }

                        html = doc.DocumentNode.InnerHtml;
                    }
                }
            }
            catch { }

            return html;
        }
    }
}
