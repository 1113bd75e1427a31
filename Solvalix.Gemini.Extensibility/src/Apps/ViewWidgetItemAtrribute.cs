/*
 * Defines two subclasses of ViewWidgetItemAttribute: a tab variant that adds nothing, and a
 * content variant that also carries a list of buttons.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Extensibility.Apps;

namespace Solvalix.Gemini.Extensibility.Apps
{
    public class ViewWidgetItemTabAtrribute : ViewWidgetItemAttribute
    {
        public ViewWidgetItemTabAtrribute()
        {
        }
    }

    public class ViewWidgetItemContentAttribute : ViewWidgetItemAttribute
    {
        /// <summary>
        /// Stays null until a caller assigns it, because neither the constructor nor an initializer
        /// sets it.
        /// </summary>
        public List<AppButton> Buttons { get; set; }

        public ViewWidgetItemContentAttribute()
        {
        }
    }
}
