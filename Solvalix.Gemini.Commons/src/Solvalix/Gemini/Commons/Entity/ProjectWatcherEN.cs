using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Stores information about people linked to an issue(assignto, reportedby, verifiedby, taskassignedto) who are to receive selected email notifications about the issue.
	/// </summary>
	[Serializable]
    [XmlInclude(typeof(ProjectWatcherEN))]
    public class ProjectWatcherEN : BaseEN
	{
        #region Variables

        /// <summary>
        /// All IDs default to 0 until set, so a fresh watcher carries no link to a project, issue
        /// or user.
        /// </summary>
        private int m_iWatchID;
        private int m_iProjID;
        private int m_iIssueID;
        private int m_iUserID;
        /// <summary>
        /// Plain integer code with no range checks here. Its meanings are defined by whatever reads
        /// it.
        /// </summary>
        private int m_iWatchCode;
        #endregion Variables
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectWatcherEN"/> class.
        /// </summary>
        public ProjectWatcherEN()
        {
        }
        #endregion Constructor
        #region Properties

        /// <summary>
        /// Gets or sets the watch ID.
        /// </summary>
        /// <value>The watch ID.</value>
        public int WatchID
        {
            get { return m_iWatchID; }
            set { m_iWatchID = value; }
        }

        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        /// <value>The project ID.</value>
        public int ProjectID
        {
            get { return m_iProjID; }
            set { m_iProjID = value; }
        }

        /// <summary>
        /// Gets or sets the issue ID.
        /// </summary>
        /// <value>The issue ID.</value>
        public int IssueID
        {
            get { return m_iIssueID; }
            set
            { 
                m_iIssueID = value;
            }
        }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        /// <value>The user ID.</value>
        public int UserID
        {
            get { return m_iUserID; }
            set { m_iUserID = value; }
        }

        /// <summary>
        /// Gets or sets the watch code.
        /// </summary>
        /// <value>The watch code.</value>
        public int WatchCode
        {
            get { return m_iWatchCode; }
            set { m_iWatchCode = value; }
        }
        #endregion Properties

    }
}
