using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// An item attribute that an app widget renders, known by its app and control.
    /// </summary>
    public class ViewWidgetItemAttribute : ViewItemAttribute
    {
        public string AppId { get; set; }

        public string ControlId { get; set; }

        public string Icon { get; set; }
    }
}
