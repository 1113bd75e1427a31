using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Stores information about reports defined for a particular issue ID or for computing statistics across multiple issues in a project.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(ProjectReportEN))]
    public class ProjectReportEN : BaseEN, IComparable<ProjectReportEN>
	{
        #region Variables

        private Int32 m_ireportid;
        private string m_strReportname;
        private string m_strReportdescription;
        private string m_strReportsource;
        #endregion Variables
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectReportEN"/> class.
        /// </summary>
        public ProjectReportEN()
        {
            // Strings start empty so that CompareTo does not throw on a new instance that has no
            // name yet.
            m_strReportname = "";
            m_strReportdescription = "";
            m_strReportsource = "";
        }
        #endregion Constructor
		#region Properties

        /// <summary>
        /// Gets or sets the report id.
        /// </summary>
        /// <value>The report id.</value>
        public Int32 ReportId
        {
            get { return m_ireportid; }
            set { m_ireportid = value; }
        }

        /// <summary>
        /// Gets or sets the name of the report.
        /// </summary>
        /// <value>The name of the report.</value>
		public string ReportName
		{
            get { return m_strReportname; }
            set { m_strReportname = value; }
		}
        /// <summary>
        /// Gets or sets the report description.
        /// </summary>
        /// <value>The report description.</value>
		public string ReportDescription
		{
            get { return m_strReportdescription; }
            set { m_strReportdescription = value; }
		}
        /// <summary>
        /// Gets or sets the report source.
        /// </summary>
        /// <value>The report source.</value>
		public string ReportSource
		{
            get { return m_strReportsource; }
            set { m_strReportsource = value; }
		}
		#endregion Properties

        #region IComparable<ProjectReport> Members

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance is less than <paramref name="other"/>. Zero This instance is equal to <paramref name="other"/>. Greater than zero This instance is greater than <paramref name="other"/>. 
        /// </returns>
        public int CompareTo(ProjectReportEN other)
        {
            // Orders by name first and breaks ties by ReportId, so two reports with the same name
            // still sort in a stable, repeatable way. The comparison is culture-sensitive, and a
            // null other or a null ReportName throws.
            if (ReportName != other.ReportName)
            {
                return ReportName.CompareTo(other.ReportName);
            }

            return ReportId.CompareTo(other.ReportId);
        }

        #endregion

    }
}
