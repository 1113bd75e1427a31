/*
 * Contract for an app widget: settable ids, debug flag and location, a connection-string setter,
 * and a handler that takes a button's action name with the posted form values.
 */
using System.Collections.Specialized;

namespace Solvalix.Gemini.Extensibility.Apps
{
    public interface IWidget
    {
        string AppId { get; set; }

        string ControlId { get; set; }

        void SetConnectionString(string connectionString);

        bool DebugMode { get; set; }

        WidgetLocation Location { get; set; }

        WidgetResult OnButtonAction(WidgetArguments args, string action, NameValueCollection form);
    }
}
