using System.Collections.Generic;

namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// A widget's answer: whether it worked (Message says why not), its markup and the buttons to
    /// show with it.
    /// </summary>
    public class WidgetResult
    {
        public WidgetResult()
        {
            Markup = new WidgetMarkup();
        }

        public bool Success { get; set; }

        public string Message { get; set; }

        public WidgetMarkup Markup { get; set; }

        public List<AppButton> Buttons { get; set; }
    }

    /// <summary>
    /// Ready HTML, or a Razor template of the app that the host renders with its parameter.
    /// </summary>
    public class WidgetMarkup
    {
        public string Html { get; set; }

        public WidgetTemplate Template { get; set; }

        public bool RequiresRendering()
        {
            return Template != null;
        }
    }

    /// <summary>
    /// A template file in the app's folder and the model it is rendered with.
    /// </summary>
    public class WidgetTemplate
    {
        public string Name { get; set; }

        public object Parameter { get; set; }
    }

    /// <summary>
    /// A button shown with a widget; clicking it calls the widget's OnButtonAction with Name as
    /// the action.
    /// </summary>
    public class AppButton
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public AppButtonStyle Style { get; set; }
    }
}
