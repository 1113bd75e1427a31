using System;

namespace SolvaLix.Gemini.Commons.Entity
{
    /// <summary>
    /// Class to handle visibility of report
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(SavedReportEN))]
    public class ReportsVisibilityEN : BaseEN
    {
        #region Variables
        
        private int m_ReportVisibilityID;

        private int m_ReportID;

        private int m_ProjectID;

        private GeminiConstant.ReportType m_ReportType;

        private int m_VisibilityID;

        private GeminiConstant.SecurityMemberType m_VisibilityMemberType;

        #endregion Variables
        #region Properties

        /// <summary>
        /// Gets or sets the report visibility ID.
        /// </summary>
        /// <value>The report visibility ID.</value>
        public int ReportVisibilityID
        {
            get { return m_ReportVisibilityID; }
            set { m_ReportVisibilityID = value; }
        }

        /// <summary>
        /// Gets or sets the report ID.
        /// </summary>
        /// <value>The report ID.</value>
        public int ReportID
        {
            get { return m_ReportID; }
            set { m_ReportID = value; }
        }

        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        /// <value>The project ID.</value>
        public int ProjectID
        {
            get { return m_ProjectID; }
            set { m_ProjectID = value; }
        }

        /// <summary>
        /// Gets or sets the type of the report.
        /// </summary>
        /// <value>The type of the report.</value>
        public GeminiConstant.ReportType ReportType
        {
            get { return m_ReportType; }
            set { m_ReportType = value; }
        }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>The visibility.</value>
        public int Visibility
        {
            // The property is called Visibility but holds the ID of the member that may see the
            // report. VisibilityMemberType tells how that ID is read.
            get { return m_VisibilityID; }
            set { m_VisibilityID = value; }
        }

        /// <summary>
        /// Gets or sets the type of the visibility member.
        /// </summary>
        /// <value>The type of the visibility member.</value>
        public GeminiConstant.SecurityMemberType VisibilityMemberType
        {
            get { return m_VisibilityMemberType; }
            set { m_VisibilityMemberType = value; }
        }

        #endregion Properties

    }
}
