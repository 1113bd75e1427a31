namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// Kind of app add-in; values are explicit so persisted numbers keep their meaning.
    /// </summary>
    public enum AppTypeEnum
    {
        FullPage = 0,
        Widget = 1,
        Event = 2,
        Timer = 3,
        SideWidget = 4,
        API = 5,
        Config = 6
    }
}
