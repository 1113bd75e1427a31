namespace Solvalix.Gemini.Infrastructure.Helpers
{
    /// <summary>
    /// The views that render an item's side pane and content widgets. The plain names are paths
    /// under the site root for the cached Razor templates; the Partial names are the same views
    /// for MVC's partial rendering.
    /// </summary>
    public static class Templates
    {
        public const string SidePaneAttribute = "Views/Item/SidePaneAttribute.cshtml";

        public const string SidePaneAttributeWidget = "Views/Item/SidePaneAttributeWidget.cshtml";

        public const string ContentWidget = "Views/Item/ContentWidget.cshtml";

        public const string PartialSidePaneAttribute = "~/" + SidePaneAttribute;

        public const string PartialSidePaneAttributeWidget = "~/" + SidePaneAttributeWidget;
    }
}
