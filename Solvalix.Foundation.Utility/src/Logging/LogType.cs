namespace Solvalix.Foundation.Utility.Logging
{
    /// <summary>
    /// The kinds of log that LogFactory keeps one logger for.
    /// </summary>
    public enum LogType
    {
        RollingFile,
        EventLog
    }
}
