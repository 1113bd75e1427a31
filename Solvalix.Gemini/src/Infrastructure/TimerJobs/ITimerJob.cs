/*
 * Contract for a scheduled job that can be tested with a log returned through an out string, run
 * against an IssueManager, and shut down. Its schedule is read from and stored in a configuration
 * widget store. It also exposes its name, description, app id, and collected debug and error
 * messages.
 */
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Managers;

using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.TimerJobs
{
    public interface ITimerJob
    {
        bool Test(IssueManager issueManager, out string log);

        bool Run(IssueManager issueManager);

        void Shutdown();

        TimerJobSchedule GetInterval(IGlobalConfigurationWidgetStore dataStore);

        void SetInterval(IGlobalConfigurationWidgetStore dataStore, TimerJobSchedule schedule);

        string AppGuid { get; set; }

        string Description { get; set; }

        string Name { get; set; }

        List<MessageData> DebugMessages { get; set; }

        List<MessageData> ErrorMessages { get; set; }
    }
}
