/*
 * Records one transition entry of a workflow item as four integers: its own ID, the owning
 * workflow item and workflow, and a target status ID. Every field starts at 0 and is stored
 * exactly as set. Nothing here checks that the target status belongs to the same workflow, or that
 * WorkflowID agrees with the workflow item's own WorkflowID.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueWorkflowItemTransitionEN))]
    [Serializable]
    public class IssueWorkflowItemTransitionEN : BaseEN
    {
        private Int32 m_WorkflowItemTransitionID;
        private Int32 m_WorkflowItemID;
        private Int32 m_WorkflowID;
        private Int32 m_TargetStatusID;            

        public IssueWorkflowItemTransitionEN()
        {
            m_WorkflowItemTransitionID = 0;
            m_WorkflowItemID = 0;
            m_WorkflowID = 0;
            m_TargetStatusID = 0;
        }

        public Int32 WorkflowItemTransitionID
        {
            get { return m_WorkflowItemTransitionID; }
            set { m_WorkflowItemTransitionID = value; }
        }

        public Int32 WorkflowItemID
        {
            get { return m_WorkflowItemID; }
            set { m_WorkflowItemID = value; }
        }
        
        public Int32 WorkflowID
        {
            get { return m_WorkflowID; }
            set { m_WorkflowID = value; }
        }

        public Int32 TargetStatusID
        {
            get { return m_TargetStatusID; }
            set { m_TargetStatusID = value; }
        }
    }
}
