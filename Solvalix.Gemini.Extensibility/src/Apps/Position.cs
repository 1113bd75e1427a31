namespace Solvalix.Gemini.Extensibility.Apps
{
    /// <summary>
    /// Placement relative to a reference point; Before is the default value 0.
    /// </summary>
    public enum Position
    {
        Before = 0,
        After = 1,
        // Beside the reference point, as the app manager places widgets it has no place for.
        Right = 2
    }
}
