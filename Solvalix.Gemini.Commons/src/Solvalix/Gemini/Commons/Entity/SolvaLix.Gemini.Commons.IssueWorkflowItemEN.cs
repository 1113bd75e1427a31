/*
 * Describes one status within a workflow: which status it is, its sequence, and the status's
 * description, image, finality and type. It also holds two child lists: the groups attached to it
 * and its transition entries. Each list is held in one IList field. A protected virtual IList
 * property, hidden from JSON and XML serialization, gives direct access to that field. A public
 * array property returns a fresh copy on each read and stores the given array on write. Only the
 * description setter changes its input, through GeminiHelper.ReplaceSpurious.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueWorkflowItemEN))]
    [Serializable]
    public class IssueWorkflowItemEN : BaseEN
    {
        private Int32 m_WorkflowItemID;
        private Int32 m_WorkflowID;
        private Int32 m_IssueStatusID;
        private Int32 m_Sequence;
        private Boolean m_IsFinal;
        private IssueStatusEN.IssueStatusType m_StatusType;
        private String m_Description;
        private String m_ImagePath;

        private IList<IssueWorkflowItemGroupEN> m_Groups;
        private IList<IssueWorkflowItemTransitionEN> m_Transitions;
        
        public IssueWorkflowItemEN()
        {
            m_WorkflowItemID = 0;
            m_WorkflowID = 0;
            m_IssueStatusID = 0;
            m_Sequence = 0;
            // A new item has status type None and IssueStatusIsFinal false until they are loaded.
            m_StatusType = IssueStatusEN.IssueStatusType.None;
            m_IsFinal = false;
            m_Description = "";
            m_ImagePath = "";
            m_Groups = new List<IssueWorkflowItemGroupEN>();
            m_Transitions = new List<IssueWorkflowItemTransitionEN>();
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

        public Int32 IssueStatusID
        {
            get { return m_IssueStatusID; }
            set { m_IssueStatusID = value; }
        }

        public String IssueStatusDescription
        {
            get { return m_Description; }
            set 
            {
                // The replacement runs on every set, so a value read back can differ from the one
                // assigned.
                m_Description = GeminiHelper.ReplaceSpurious(value);
            }
        }

        public String IssueStatusImagePath
        {
            get { return m_ImagePath; }
            // Stored as given, with no length limit, unlike IssueSeverityEN.ImagePath.
            set { m_ImagePath = value; }
        }

        public Boolean IssueStatusIsFinal
        {
            get { return m_IsFinal; }
            set { m_IsFinal = value; }
        }

        public IssueStatusEN.IssueStatusType IssueStatusType
        {
            get { return m_StatusType; }
            set { m_StatusType = value; }
        }

        public Int32 Sequence
        {
            get { return m_Sequence; }
            set { m_Sequence = value; }
        }

        [JsonIgnore]
        [XmlIgnore]
        protected virtual IList<IssueWorkflowItemGroupEN> GroupsNH
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }

        public virtual IssueWorkflowItemGroupEN[] Groups
        {
            get 
            {
                // Copies on each read, so replacing a slot in the returned array leaves m_Groups
                // unchanged, though the group objects are shared. If m_Groups is null, this throws
                // ArgumentNullException.
                var g = new List<IssueWorkflowItemGroupEN>(m_Groups);
                return g.ToArray();
            }
            set
            {
                // The array becomes the stored IList, which is fixed-size, so GroupsNH.Add
                // afterwards throws NotSupportedException.
                m_Groups = value;
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual IList<IssueWorkflowItemTransitionEN> TransitionsNH
        {
            get { return m_Transitions; }
            set { m_Transitions = value; }
        }

        public virtual IssueWorkflowItemTransitionEN[] Transitions
        {
            get 
            {
                // Follows the same copy-on-read rule as Groups, including ArgumentNullException
                // when m_Transitions is null.
                var t = new List<IssueWorkflowItemTransitionEN>(m_Transitions);
                return t.ToArray();
            }
            set
            {
                // Has the same fixed-size effect as the Groups setter, so TransitionsNH.Add
                // afterwards throws NotSupportedException.
                m_Transitions = value;
            }
        }
    }
}
