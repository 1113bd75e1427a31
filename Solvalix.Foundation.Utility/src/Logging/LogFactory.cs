/*
 * Keeps at most one log4net logger per LogType and registers it the first time an appender is
 * supplied for that type. Each appender is added to the root of the default repository, so it
 * receives events from every logger in that repository, not only the one stored here.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace Solvalix.Foundation.Utility.Logging
{
    public static class LogFactory
    {
        private static readonly Dictionary<LogType, ILog> Loggers = new Dictionary<LogType, ILog>();

        public static void RollingFileAppender(RollingFileAppender appender, Type t)
        {
            if (Loggers.ContainsKey(LogType.RollingFile))
                return;
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;

            Loggers.Add(LogType.RollingFile, LogManager.GetLogger(t));
        }

        public static void EventLogAppender(EventLogAppender appender, Type t)
        {
            if (Loggers.ContainsKey(LogType.EventLog))
                return;
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;

            Loggers.Add(LogType.EventLog, LogManager.GetLogger(t));
        }

        public static ILog Log(LogType type)
        {
            // Throws KeyNotFoundException when no appender has been registered for the type.
            return Loggers[type];
        }
    }
}
