// Stand-in for Microsoft.Security.Application.Sanitizer of the AntiXSS library (not served by any
// package registry), written for this code base. It hands on to the HtmlSanitizer package, which
// keeps a safe list of elements, attributes, URL schemes and CSS and drops the rest (scripts,
// event handlers, javascript: links).

namespace Microsoft.Security.Application
{
    using Ganss.Xss;

    public static class Sanitizer
    {
        /// <summary>
        /// The HTML fragment with everything outside the safe list removed; empty for null input.
        /// </summary>
        public static string GetSafeHtmlFragment(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return new HtmlSanitizer().Sanitize(input);
        }
    }
}
