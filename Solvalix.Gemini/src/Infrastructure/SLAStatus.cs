namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// The SLA state stored in an item's SLAStatus column: the colours while the clock runs, then
    /// breached, paused or finished (stopped).
    /// </summary>
    public enum SLAStatus
    {
        Breached = 0,
        Red = 1,
        Amber = 2,
        Green = 3,
        Paused = 998,
        Finished = 999
    }

    /// <summary>
    /// The same stored values as constants, for code that switches on the nullable column itself.
    /// </summary>
    public static class IssueSLAStatus
    {
        public const int Breached = (int)SLAStatus.Breached;
        public const int Red = (int)SLAStatus.Red;
        public const int Amber = (int)SLAStatus.Amber;
        public const int Green = (int)SLAStatus.Green;
        public const int Paused = (int)SLAStatus.Paused;
        public const int Finished = (int)SLAStatus.Finished;
    }
}
