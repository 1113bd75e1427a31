using Solvalix.Gemini.Contracts;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// The system log that apps and background jobs write to. The app manager sets it once at
    /// start from the site's log manager; the system log page switches its debug output.
    /// </summary>
    public static class LogService
    {
        public static IGeminiLogger Logger { get; set; }
    }
}
