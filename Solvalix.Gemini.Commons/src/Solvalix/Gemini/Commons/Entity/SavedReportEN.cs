/*
 * Entity for a stored report definition: owner, optional project and filter, visibility, name,
 * description, parameter string, report type and chart type. Instances are ordered by name, and
 * then by ID when names are equal. The project getter turns a stored -2 into null.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(SavedReportEN))]
	public class SavedReportEN : BaseEN, IComparable<SavedReportEN>
	{
		private int m_Reportid;
		private int m_UserId;
		private int? m_ProjectId;
		private int? m_FilterId;
		private int m_ChartType;
		private Boolean m_IsPublic;
		private string m_ReportName;
		private string m_ReportDescription;
		private string m_ReportParameters;
		private GeminiConstant.ReportType m_ReportType;

		public SavedReportEN()
		{
			m_ReportName = String.Empty;
			m_ReportDescription = String.Empty;
			m_ReportParameters = String.Empty;
		}

		public int ReportID
		{
			get { return m_Reportid; }
			set { m_Reportid = value; }
		}

		public int UserID
		{
			get { return m_UserId; }
			set { m_UserId = value; }
		}

		public int? ProjectID
		{
			get { 
                // A stored -2 reads back as null, just as a stored null does. Setting ProjectID to
                // -2 and reading it returns null, while 5 returns 5.
                if (m_ProjectId != -2 && m_ProjectId != null)
                    return m_ProjectId.Value;
                return null; 
            }
			set { m_ProjectId = value; }
		}

		public int? FilterID
		{
			get {
			    if (m_FilterId != null)
					return m_FilterId;
				else
					return null;}
			set {m_FilterId = value; }
		}

		public Boolean IsPublic
		{
			get { return m_IsPublic; }
			set { m_IsPublic = value; }
		}

		public string ReportName
		{
			get { return m_ReportName; }
			set { m_ReportName = value; }
		}

		public string ReportDesc
		{
			get { return m_ReportDescription; }
			set { m_ReportDescription = value; }
		}

		public string ReportParameters
		{
			get { return m_ReportParameters; }
			set { m_ReportParameters = value; }
		}

		public GeminiConstant.ReportType ReportType
		{
			get { return m_ReportType; }
			set { m_ReportType = value; }
		}

		public Int32 ChartType {
			get { return m_ChartType; }
			set { m_ChartType = value; }
		}

		#region IComparable<SavedReportEN> Members

		/// <summary>
		/// Compares names with string.CompareTo. For example, "Alpha" sorts before "Bugs". Equal
		/// names fall back to ReportID, so IDs 3 and 7 give a negative result. A null other throws.
		/// </summary>
		public int CompareTo(SavedReportEN other)
		{
			if (this.ReportName != other.ReportName)
				return this.ReportName.CompareTo(other.ReportName);
			else
				return this.ReportID.CompareTo(other.ReportID);
		}

		#endregion
	}
}
