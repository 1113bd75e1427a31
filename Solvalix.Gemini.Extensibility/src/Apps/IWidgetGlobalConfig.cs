/*
 * Contract for a widget's global settings page: a fixed Title, settable AppId and DebugMode, and
 * GetPage.
 */
namespace Solvalix.Gemini.Extensibility.Apps
{
    public interface IWidgetGlobalConfig
    {
        string Title { get; }

        string AppId { get; set; }

        void Initialize(WidgetArguments args);

        WidgetResult GetPage(WidgetArguments args);

        bool DebugMode { get; set; }
    }
}
