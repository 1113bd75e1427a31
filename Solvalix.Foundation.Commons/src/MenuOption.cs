namespace Solvalix.Foundation.Commons
{
    /// <summary>
    /// One entry of a page menu: a label with an icon name and a link, or a divider line.
    /// </summary>
    public class MenuOption
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Url { get; set; }

        public bool IsDivider { get; set; }
    }
}
