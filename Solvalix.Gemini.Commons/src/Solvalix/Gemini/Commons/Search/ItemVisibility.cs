namespace Solvalix.Gemini.Commons.Search
{
    /// <summary>
    /// Visibility values that name no project group: shown to everyone (Public), or set while the
    /// system checks an item's fields so that its own visibility hides nothing (System).
    /// </summary>
    public enum ItemVisibility
    {
        Public = 0,
        System = -1
    }
}
