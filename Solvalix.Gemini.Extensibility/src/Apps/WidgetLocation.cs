namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// Where a widget is placed: on which side of which page element.
    /// </summary>
    public class WidgetLocation
    {
        public WidgetLocation(Position position, LocationElement element)
        {
            Position = position;
            Element = element;
        }

        public Position Position { get; private set; }

        public LocationElement Element { get; private set; }
    }

    /// <summary>
    /// The page element a widget is placed against; Unknown when the app does not say.
    /// </summary>
    public enum LocationElement
    {
        Unknown = 0
    }
}
