/*
 * Describes one SLA action as a type plus ordered string parameters; a new action is None with an
 * empty list.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Entity.SLA
{
    public class Action
    {
        /// <summary>
        /// Members take values by position, None being 0, so inserting or reordering members
        /// changes the number of every later member.
        /// </summary>
        public enum ActionType
        {
            None,
            Email,
            SetField,
            SetCustomField,
            StopClock,
            PauseClock,
            ResetClock,
            ResumeClock,
            VetoAction,
            SwitchSLA,
            AddTime,
            AddWorkLog,
            Attribute,
            Custom,
            Escalate,
            ExecuteWorkflow,
            MoveToResourceQueue,
            RemoveTime,
            RunCustomAction,
            SendEmail,
            SendNotification,
            SLA,
            StopProcessing,
            StopSLA,
            VetoSave
        }

        public ActionType Type { get; set; }
        public List<string> Parameters { get; set; }

        public Action()
        {
            Type = ActionType.None;
            Parameters = new List<string>();
        }
    }
}
