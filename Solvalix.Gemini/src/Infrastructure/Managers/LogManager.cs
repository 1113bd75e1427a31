/*
 * Records system messages in two places: the Gemini store, through GeminiContext.SystemMessages,
 * and the application log, through Logger.Log. The public LogError, LogDebug and LogInformation
 * overloads build a SystemMessage of the matching type. Where a request is available, they prefix
 * it with the request URL and HTTP method. They then pass it to LogMessage, which fills in the
 * user name, stores the message and writes it at a level chosen by its type. Exception logging
 * also walks inner exceptions and loader exceptions. Debug messages are kept only when Debug or
 * SchedulerDebugMode is on in UserContext.Config.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Foundation.Utility.Logging;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class LogManager : BaseManager, Contracts.IGeminiLogger
    {
        /// <summary>
        /// Reuses another manager's cache, user context and Gemini context objects instead of
        /// taking them one by one.
        /// </summary>
        public LogManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public LogManager(ICacheContainer cache, Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
        }

        public void LogMessage(SystemMessage message)
        {
            try
            {
                // A null message returns here, inside the try, so the level switch below is never
                // reached with null.
                if (message == null) return;

                // Name fallback: an empty Username takes the user's Fullname, and if that is also
                // empty, the entity's Username. Without a user, the field stays as given.
                if (UserContext != null && UserContext.User != null)
                {
                    if (!message.Username.HasValue())
                    {
                        message.Username = UserContext.User.Fullname;
                    }

                    if (!message.Username.HasValue())
                    {
                        message.Username = UserContext.User.Entity.Username;
                    }
                }
                // Source is set to empty rather than left null before storing; inner exceptions
                // logged from LogError arrive here without a Source.
                if (message.Source == null) message.Source = string.Empty;

                GeminiContext.SystemMessages.Create(message);
            }
            catch (Exception ex)
            {
                // A failure to store the message is logged on its own and swallowed, and the
                // switch below still writes the original message to the log.
                Logger.Log.Error("Error logging exception", ex);
            }

            // Debug and Information map to their own levels; Error and any other type go to the
            // error level.
            switch (message.Type)
            {
                case SystemMessage.SystemMessageType.Debug:
                    Logger.Log.DebugFormat("User:{0}, Source: {1}{2}Message:{3}", message.Username, message.Source, Environment.NewLine, message.Message);
                    break;

                case SystemMessage.SystemMessageType.Information:
                    Logger.Log.InfoFormat("User:{0}, Source: {1}{2}Message:{3}", message.Username, message.Source, Environment.NewLine, message.Message);
                    break;

                default:
                    Logger.Log.ErrorFormat("User:{0}, Source: {1}{2}Message:{3}", message.Username, message.Source, Environment.NewLine, message.Message);
                    break;
            }
        }

        public void LogError(string source, string msg)
        {
            SystemMessage message = new SystemMessage()
            {
                Type = SystemMessage.SystemMessageType.Error,
                Message = msg,
                Source = source
            };

            try
            {
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && 
                    !HttpContext.Current.Request.Url.ToString().Contains("dummy?dummy", StringComparison.InvariantCultureIgnoreCase))
                    message.Message = string.Format("Url: {0} ({2}){1}{1}{3}", HttpContext.Current.Request.Url.ToString(), Environment.NewLine, HttpContext.Current.Request.HttpMethod, message.Message);
            }
            catch
            {
                
            }

            LogMessage(message);
        }

        public void LogError(Exception ex, string msg)
        {
            SystemMessage message = new SystemMessage()
            {
                Type = SystemMessage.SystemMessageType.Error,
                Message = GetMessage(ex, msg),
                Source = ex.Source
            };

            try
            {
                // Same URL prefix rule as in LogError(string, string).
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && 
                    !HttpContext.Current.Request.Url.ToString().Contains("dummy?dummy", StringComparison.InvariantCultureIgnoreCase))
                    message.Message = string.Format("Url: {0} ({2}){1}{1}{3}", HttpContext.Current.Request.Url.ToString(), Environment.NewLine, HttpContext.Current.Request.HttpMethod, message.Message);
            }
            catch
            {

            }

            LogMessage(message);

            // Logs at most 10 inner exceptions, each as a separate Error message with msg but with
            // no Source and no URL prefix. For example, a chain of 12 inner exceptions yields the
            // outer message plus the first 10 inner ones.
            Exception current = ex.InnerException;

            int max = 0;
            while (current != null && max < 10)
            {
                message = new SystemMessage()
                {
                    Type = SystemMessage.SystemMessageType.Error,
                    Message = GetMessage(current, msg)
                };

                LogMessage(message);
                current = current.InnerException;
                max++;
            }

            //if there is missing files to load, loop out to user
            if (ex is System.Reflection.ReflectionTypeLoadException)
            {
                // Each loader exception goes back through this same method, so it gets its own URL
                // prefix, its own inner-exception chain and any nested loader exceptions.
                var Ex = ex as System.Reflection.ReflectionTypeLoadException;

                if (Ex.LoaderExceptions != null && Ex.LoaderExceptions.Length > 0)
                {
                    foreach (var e in Ex.LoaderExceptions)
                    {
                        LogError(e, msg);
                    }
                }
            }
        }
        public void LogError(Exception ex)
        {
            // Passing null text makes GetMessage use only the exception's own details.
            LogError(ex, null);
        }

        public void LogDebug(string source, string msg)
        {
            // Returns before building anything unless Debug or SchedulerDebugMode is set.
            if (!UserContext.Config.Debug && !UserContext.Config.SchedulerDebugMode ) return; //no point keeping these

            SystemMessage message = new SystemMessage()
            {
                Type = SystemMessage.SystemMessageType.Debug,
                Message = msg,
                Source = source
            };

            try
            {
                // Same URL prefix rule as in LogError(string, string).
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && 
                    !HttpContext.Current.Request.Url.ToString().Contains("dummy?dummy", StringComparison.InvariantCultureIgnoreCase))
                    message.Message = string.Format("Url: {0} ({2}){1}{1}{3}", HttpContext.Current.Request.Url.ToString(), Environment.NewLine, HttpContext.Current.Request.HttpMethod, message.Message);
            }
            catch
            {

            }

            LogMessage(message);
        }

        public void LogInformation(string source, string msg)
        {
            SystemMessage message = new SystemMessage()
            {
                Type = SystemMessage.SystemMessageType.Information,
                Message = msg,
                Source = source
            };

            try
            {
                // Same URL prefix rule as in LogError(string, string).
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && 
                    !HttpContext.Current.Request.Url.ToString().Contains("dummy?dummy", StringComparison.InvariantCultureIgnoreCase))
                    message.Message = string.Format("Url: {0} ({2}){1}{1}{3}", HttpContext.Current.Request.Url.ToString(), Environment.NewLine, HttpContext.Current.Request.HttpMethod, message.Message);
            }
            catch
            {

            }

            LogMessage(message);
        }

        public void SetDebug(bool debug)
        {
            // Turning this on lets LogDebug store messages even while Config.Debug is off.
            UserContext.Config.SchedulerDebugMode = debug;
        }

        /// <summary>
        /// Builds the stored text from the optional caller text, the exception message, its source
        /// and, when present, its stack trace, each separated by a newline with spaces around it.
        /// For example, with message null and no stack trace, the result is ex.Message, a newline,
        /// then ex.Source.
        /// </summary>
        private string GetMessage(Exception ex, string message)
        {
            if (!message.HasValue())
            {
                if (string.IsNullOrEmpty(ex.StackTrace))
                    return string.Format("{0} {1} {2}", ex.Message, Environment.NewLine, ex.Source);
                else
                    return string.Format("{0} {1} {2} {3} {4}", ex.Message, Environment.NewLine, ex.Source, Environment.NewLine, ex.StackTrace);
            }

            // When caller text is present it comes first, followed by the exception's message, its
            // source and its stack trace if there is one.
            if (string.IsNullOrEmpty(ex.StackTrace))
                return string.Format("{0} {1} {2} {3} {4}", message, Environment.NewLine, ex.Message, Environment.NewLine, ex.Source);
            else
                return string.Format("{0} {1} {2} {3} {4} {5} {6}", message, Environment.NewLine, ex.Message, Environment.NewLine, ex.Source, Environment.NewLine, ex.StackTrace);
        }
    }
}
