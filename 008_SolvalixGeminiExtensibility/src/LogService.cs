using Solvalix.Gemini.Contracts;

namespace Solvalix.Gemini.Extensibility
{
    /// <summary>
    /// Process-wide logger for apps and timer jobs, beside SQLService; the app manager sets it to
    /// the site's log manager when it starts, and the system log screen switches its debug mode.
    /// </summary>
    public static class LogService
    {
        public static IGeminiLogger Logger { get; set; }
    }
}
