/*
 * Plain data holder for one attribute shown on an item view: title, value, image, id, screen order
 * and an HtmlRaw flag.
 */
using System;

namespace Solvalix.Gemini.Commons.System
{
    public class ViewItemAttribute
    {
        public int ScreenOrder { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }

        public string Image { get; set; }

        public string Id { get; set; }

        public string Attribute { get; set; }

        public bool HtmlRaw { get; set; }
    }
}
