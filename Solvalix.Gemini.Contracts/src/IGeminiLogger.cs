/*
 * Logging contract that writes error, debug and information entries, each keyed by a source string
 * or built from an exception. It can also log a whole SystemMessage, and it has a switch that
 * turns debug mode on or off.
 */
using Solvalix.Gemini.Commons.System;
using System;

namespace Solvalix.Gemini.Contracts
{
   /// <summary>
   /// IGeminiLogger Logger Definition
   /// </summary>
    public interface IGeminiLogger
    {
        #region Interface Members

        void LogMessage(SystemMessage message);
        void LogError(string source, string msg);
        void LogError(Exception ex, string msg);
        void LogError(Exception ex);
        void LogDebug(string source, string msg);
        void LogInformation(string source, string msg);
        void SetDebug(Boolean debug);

        #endregion
    }
}
