/*
 * Attaches one security member to one workflow item. It holds its own ID, the IDs of the workflow
 * item and workflow it belongs to, and the member's ID and type. All IDs start at 0 and every
 * setter stores its value as given. WorkflowID is kept apart from WorkflowItemID, and nothing here
 * checks that they match the owning IssueWorkflowItemEN.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueWorkflowItemGroupEN))]
    [Serializable]
    public class IssueWorkflowItemGroupEN : BaseEN
    {
        private Int32 m_WorkflowItemGroupID;
        private Int32 m_WorkflowItemID;
        private Int32 m_WorkflowID;
        private Int32 m_MemberID;
        private GeminiConstant.SecurityMemberType m_MemberType;
        
        public IssueWorkflowItemGroupEN()
        {
            m_WorkflowItemGroupID = 0;
            m_WorkflowItemID = 0;
            m_WorkflowID = 0;
            m_MemberID = 0;
            // A new record reports GlobalGroup as its member type until MemberType is set, even
            // though MemberID is still 0.
            m_MemberType = GeminiConstant.SecurityMemberType.GlobalGroup;
        }

        public Int32 WorkflowItemGroupID
        {
            get { return m_WorkflowItemGroupID; }
            set { m_WorkflowItemGroupID = value; }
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
        
        public Int32 MemberID
        {
            get { return m_MemberID; }
            set { m_MemberID = value; }
        }
        
        public GeminiConstant.SecurityMemberType MemberType
        {
            get { return m_MemberType; }
            set { m_MemberType = value; }
        }
    }
}
