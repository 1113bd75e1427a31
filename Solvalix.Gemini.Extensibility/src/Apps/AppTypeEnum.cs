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
        Config = 6,
        // Kinds the app manager and the built-in apps name; appended so the numbers above keep their meaning.
        Page = 7,
        ContentItem = 8,
        ItemAttribute = 9,
        Global = 10,
        Action = 11,
        System = 12,
        InternalCoreApp = 13
    }
}
