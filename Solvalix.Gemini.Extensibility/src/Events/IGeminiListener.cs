namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Implement this interface to listen in on Gemini events.
    /// </summary>
    public interface IGeminiListener
    {
        /// <summary>
        /// Listener description.
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// Listener name.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Listener GUID.
        /// </summary>
        string AppGuid { get; set; }
    }
}
