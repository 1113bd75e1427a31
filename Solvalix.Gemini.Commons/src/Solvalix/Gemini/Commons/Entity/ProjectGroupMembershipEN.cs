/*
 * Records that a user belongs to a project group within a project, keyed by the record's own
 * membership ID. It carries the group and project names alongside their IDs. The constructor
 * starts the integer fields at 0 and the group name as empty. The setters store values without
 * checking them against each other.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(ProjectGroupMembershipEN))]
    public class ProjectGroupMembershipEN  : BaseEN
    {
        private int m_ProjectGroupMembershipID;
        private int m_ProjectID;
        private int m_ProjectGroupID;
        private int m_UserID;

        /// <summary>
        /// The names are stored as given and are not updated when ProjectGroupID or ProjectID
        /// changes.
        /// </summary>
        private string m_ProjectGroupName;
        private string m_ProjectName;

        
        public ProjectGroupMembershipEN()
        {
            m_ProjectID = 0;
            m_ProjectGroupID = 0;
            m_UserID = 0;
            m_ProjectGroupMembershipID = 0;
            m_ProjectGroupName = "";
        }

        #region Properties

        public int ProjectGroupID
        {
            get { return m_ProjectGroupID; }
            set { m_ProjectGroupID = value; }
        }

        public int ProjectID
        {
            get { return m_ProjectID; }
            set { m_ProjectID = value; }
        }

        public int UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }

        public int ProjectGroupMembershipID
        {
            get { return m_ProjectGroupMembershipID; }
            set { m_ProjectGroupMembershipID = value; }
        }

        public string ProjectGroupName
        {
            get { return m_ProjectGroupName; }
            set { m_ProjectGroupName = value; }
        }

        public string ProjectName
        {
            get { return m_ProjectName; }
            set { m_ProjectName = value; }
        }

        #endregion
    }
   
}
