/*
 * Holds header text with an optional link; the one-argument constructor sets Url to an empty
 * string rather than null.
 */
namespace Solvalix.Gemini.Models
{
    public class HeaderTextItem
    {
        public string Text { get; set; }
        public string Url { get; set; }
        public HeaderTextItem(string text, string url)
        {
            Text = text;
            Url = url;
        }

        public HeaderTextItem(string text)
        {
            Text = text;
            Url = string.Empty;
        }
    }
}
