/*
 * Tracks the run state of a timed app on a node: the app and node ids, whether it is Idle or
 * Running, the last and next run times, and the last error and debug messages.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(TimerApp))]
    public class TimerApp : BaseEntity
    {
        /// <summary>
        /// Strings start empty and Status starts as Idle, while the run times stay null until set.
        /// </summary>
        public TimerApp()
        {
            AppId = string.Empty;
            NodeId = string.Empty;
            LastErrorMessage = string.Empty;
            LastDebugMessage = string.Empty;
            Status = RunStatus.Idle;
        }

        public string AppId { get; set; }

        public string NodeId { get; set; }

        public RunStatus Status { get; set; }

        public DateTime? LastRunTime { get; set; }
        
        public DateTime? NextRunTime { get; set; }

        public string LastErrorMessage { get; set; }

        public string LastDebugMessage { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        /// <summary>
        /// NA and Idle share the value 0, so the two compare equal and a stored 0 cannot be told
        /// apart.
        /// </summary>
        public enum RunStatus
        {
            Idle = 0,
            Running = 1,
            // not running: free for any node to claim, stored as Idle
            NA = 0
        }
    }
}
