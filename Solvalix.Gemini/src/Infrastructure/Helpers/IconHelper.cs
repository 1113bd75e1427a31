/*
 * Turns icon names into Font Awesome `<i>` markup wrapped in HtmlString, so Razor writes it
 * unescaped. A plain name becomes one `<i>` carrying a style class and a fa- class; the style
 * comes from the FontAwesomeStyles argument or, when none is given, the configured IconTheme. A
 * name containing "|" is parsed into a base and an overlay icon and rendered as a two-layer stack.
 * GetStyleCode maps the enum to its class prefix for both paths.
 */
using System;
using System.Text;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class IconHelper
    {
        /// <summary>
        /// Numbered from 1, so default(FontAwesomeStyles), which is 0, matches no member and makes
        /// GetStyleCode throw.
        /// </summary>
        public enum FontAwesomeStyles
        {
            Solid = 1,
            Regular = 2,
            Light = 3,
            Duotone = 4
        }

        /// <summary>
        /// Icon names for Icon; values holding a "|", such as "clipboard|sync-alt", render as a
        /// stacked pair with clipboard as the base and sync-alt as the overlay.
        /// </summary>
        public class IconNames
        {
            public const string ChangeLog = "clipboard|sync-alt";
            public const string Activity = "user-clock";
            public const string Dashboard = "chart-network";
            public const string Reports = "file-chart-pie";
            public const string Grid = "th-list";
            public const string Calendar = "calendar-alt";
            public const string Timeline = "clock";
            public const string Progress = "tasks";
            public const string BurnDown = "chart-line";
            public const string ExpandRight = "caret-right";
            public static string Documents = "folders|candle-holder";
            public static string Board = "th";
            public const string UserProfile = "user-cog";
            public const string Road = "road";
        }

        public static IHtmlString Icon(string name, FontAwesomeStyles? style = null)
        {
            // Null becomes empty so the Contains call below cannot throw; an empty name still
            // produces an `<i>` element.
            if (String.IsNullOrEmpty(name))
                name = String.Empty;

            // Stacked names ignore the style argument; each layer takes its style from the
            // configured theme or from a "#" prefix in its own segment.
            if (name.Contains("|"))
                return ConvertStackedEncodedString(name);

            var styleCode = style.HasValue ? GetStyleCode(style.Value) : GeminiApp.Config.IconTheme;
            return new HtmlString(string.Format("<i class=\"{0} fa-{1}\"></i>", styleCode, name));
        }
        
        private static IHtmlString ConvertStackedEncodedString(string name)
        {
            
            var splitted = name.Split('|');
            if (splitted.Length == 1)
                return Icon(splitted[0]);

            var baseStyle = GeminiApp.Config.IconTheme;
            string baseName;
            // A segment may carry its own style code before "#". For example, "fal#folders" gives
            // style "fal" and name "folders"; without "#" the configured theme is kept.
            if (splitted[0].Contains("#")){
                var nameStyle = splitted[0].Split('#');
                baseStyle = nameStyle[0];
                baseName = nameStyle[1];
            }
            else
                baseName = splitted[0];

            var overlayStyle = GeminiApp.Config.IconTheme;
            string overlayName;
            if (splitted[1].Contains("#"))
            {
                var nameStyle = splitted[1].Split('#');
                overlayStyle = nameStyle[0];
                overlayName = nameStyle[1];
            }
            else
                overlayName = splitted[1];
            
            // Only the first two segments are used. The string overload is chosen because both
            // styles are already class codes, not enum values.
            return StackedIcon(baseName, overlayName, baseStyle, overlayStyle);
        }
        
        public static IHtmlString StackedIcon(string baseName, string overlayName, FontAwesomeStyles? baseStyle = null, FontAwesomeStyles? overlayStyle = null)
        {
            
            // A null style falls back to IconTheme for that layer only, so one layer can be fixed
            // while the other follows the theme.
            var baseStyleCode = baseStyle.HasValue ? GetStyleCode(baseStyle.Value) : GeminiApp.Config.IconTheme;
            var overlayStyleCode = overlayStyle.HasValue ? GetStyleCode(overlayStyle.Value) : GeminiApp.Config.IconTheme;
            
            return StackedIcon(baseName, overlayName, baseStyleCode, overlayStyleCode);
        }
        
        private static IHtmlString StackedIcon(string baseName, string overlayName, string baseStyle, string overlayStyle)
        {
            StringBuilder html = new StringBuilder();
            // The base icon fills the stack at fa-stack-2x and the overlay sits centred on it at
            // fa-stack-1x with fa-inverse colouring.
            html.AppendLine("<span class=\"fa-stack fa-2x\">");
            html.Append("<i class=\"").Append(baseStyle).Append(" fa-").Append(baseName).Append(" fa-stack-2x\"></i>");
            html.Append("<i class=\"").Append(overlayStyle).Append(" fa-").Append(overlayName).Append(" fa-stack-1x fa-inverse\"></i>");
            html.Append("</span>");
            return new HtmlString(html.ToString());
        }

        public static string GetStyleCode(FontAwesomeStyles style)
        {
            switch (style)
            {
                case FontAwesomeStyles.Solid:
                    return "fas";
                case FontAwesomeStyles.Regular:
                    return "far";
                case FontAwesomeStyles.Light:
                    return "fal";
                case FontAwesomeStyles.Duotone:
                    return "fad";
                
                default:
                    // Reached by any value outside 1 to 4.
                    throw new ArgumentOutOfRangeException("style", style, null);
            }
        }
        
    }
}
