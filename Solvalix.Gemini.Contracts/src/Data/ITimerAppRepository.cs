using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface ITimerAppRepository : IRepository<TimerApp, UserContext>
    {
        /// <summary>
        /// Looked up by its string app id rather than the integer key of the base repository.
        /// </summary>
        TimerApp Get(string appId);

        /// <summary>
        /// Will mark the timerApp as being checked.
        /// </summary>
        bool UpdateCheckStatus(TimerApp timerApp, bool force);

        /// <summary>
        /// Works on a node id string.
        /// </summary>
        void ResetNode(string nodeId);
    }
}
