namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// A field an app can take values for when items are imported; the import identifies it by
    /// app id, control id and field id.
    /// </summary>
    public class WidgetImportField
    {
        public string AppId { get; set; }

        public string ControlId { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }
    }
}
