using Solvalix.Gemini.Infrastructure.Managers;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.TimerJobs
{
    /// <summary>
    /// data is passed as a List reference, so anything Run changes in it is visible to the caller.
    /// </summary>
    public interface IGeminiJob
    {
        /// <summary>
        /// Called by the timer
        /// </summary>
        /// <returns>Return false if were unable to run the job</returns>
        bool Run(IssueManager issueManager, List<string> data);
    }
}
