using System.Xml.Serialization;
using System.Collections;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This class encapsulates an issues filter.
	/// Filters allow users to limit or filter the collection of issues they have access to based on different criteria such
	/// as priority, status, modification date. etc.
	/// There are 2 types of issue filters - 
	/// saved filters, which are user defined and
	/// system filters, which are built into the system.
	/// </summary>
	[XmlInclude(typeof(IssuesFilterEN))]
    [Serializable]
	public class IssuesFilterEN : BaseEN {
		/// <summary>
		/// Used to construct an issues filter.
		/// </summary>
		public IssuesFilterEN() {
			// A new filter sorts by DateRevised descending. CreateBlankFilter later switches the
			// order to ascending but keeps this sort field.
			m_strSortField="DateRevised";
			m_sdSortOrder=GeminiConstant.SortDirection.Descending;
			m_strProjID="";
			m_strComponents="";
			m_strVersions="";
			m_strAffectedVersions="";
			m_strResources="";
			m_strIssueTypes="";
			m_strIssuePriorities="";
			m_strIssueSeverity="";
			m_strIssueStatus="";
			m_strIssueResolutions="";
			m_strIssueRiskLevels="";
			m_strCreatedAfter="";
			m_strCreatedBefore="";
			m_strFilterName="";
			m_strIssueID="";
			m_strKeywords="";
			m_strRevisedAfter="";
			m_strRevisedBefore="";
			m_strTag="";
			m_strStartDate="";
			m_strDueDate="";
			m_strStartInitial="";
			m_strStartFinal="";
			m_strDueInitial="";
			m_strDueFinal="";

			// An empty array rather than null lets callers enumerate CustomFields without a null
			// check.
			m_cusotmFields=new GenericEN[0];
            this.SavedCustomFieldValues = string.Empty;
		}

        /// <summary>
        /// The values start at 0 with NoType, which is also the default of m_sftSystemFilter.
        /// Members should be added at the end so that stored numeric values keep their meaning.
        /// </summary>
        public enum SystemFilterTypes : int {
            NoType,
            OpenIssues,
            ClosedIssues,
            LateIssues,
            RecentlyCreatedIssues,
            RecentlyUpdatedIssues,
            DueYesterdayIssues,
            DueTodayIssues,
            DueTomorrowIssues,
            DueNext7DaysIssues,
            DueNext14DaysIssues,
            DueNext30DaysIssues,
            SubmittedByMeIssues,
            ToSynch,
            DueNext7DaysIssuesAfterTomorrow
        }

		#region Properties
		/// <summary>
		/// Gets/sets the filter ID.
		/// </summary>
		public int FilterID {
			get { return m_iFilterID; }
			set { m_iFilterID=value; }
		}

		/// <summary>
		/// Gets/sets the filter name.
		/// </summary>
		public string FilterName {
			get { return m_strFilterName; }
			set { m_strFilterName=GetStringWithMaxLength(value, m_siFilterNameLength); }
		}

		/// <summary>
		/// Gets/sets the user ID for the filter. This is used in the database to associate this filter with a user.
		/// </summary>
		public int UserID {
			get { return m_iUserID; }
			set { m_iUserID=value; }
		}

		/// <summary>
		/// Gets/Sets the ID of the project the filter was saved from.
		/// </summary>
		public int SavedFromProjectID {
			get { return m_iSavedFromProjID; }
			set { m_iSavedFromProjID=value; }
		}


		public int? SavedFromProjectIDNH
		{
			get 
			{ 
				// The value -2 stands for "no project" here. Setting null stores -2 and reading -2
				// gives null, so a real ID of -2 cannot be told apart from null.
				if (m_iSavedFromProjID == -2)
					return null;
				else
					return m_iSavedFromProjID;
			}
			set 
			{
				if (value.HasValue)
					m_iSavedFromProjID = value.Value;
				else
					m_iSavedFromProjID = -2;
			}
		}

		/// <summary>
		/// Gets/sets the humanized value for project IDs to filter by. "0" or null means any project.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are project IDs
		/// from the users associated projects.
		/// </summary>
		public string ProjectID {
			get { return m_strProjID; }
			// Null becomes "" and other text is trimmed. There is no length limit here, unlike the
			// date fields.
			set { m_strProjID=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of project IDs from the ProjectID property which is humanized.
		/// If no project IDs are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetProjects() {
			// Projects use "0" as the "any" marker. For example, "0|" returns an empty array, and
			// "3|5|" returns ["3","5"].
			return SplitEntries(m_strProjID, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for issue IDs to filter by. "0" or null means any issue.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue IDs
		/// from the users associated projects.
		/// </summary>
		public string IssueID
		{
			get { return m_strIssueID; }
			// Unlike the other ID lists, this setter does not map null to "" or trim. A null
			// stored here makes GetIssues return an empty array.
			set { m_strIssueID = value; }
		}

		/// <summary>
		/// Gets a string list of issue IDs from the IssueID property which is humanized.
		/// If no issue IDs are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssues()
		{
			return SplitEntries(m_strIssueID, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for components to filter by. "0" or null means any component.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are component IDs
		/// from the projects in the ProjectID propery list.
		/// </summary>
		public string Components {
			get { return m_strComponents; }
			set { m_strComponents=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of component IDs from the Components property which is humanized.
		/// If no components are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetComponents() {
			return SplitEntries(m_strComponents, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for versions to filter by. "0" or null means any version or "-1" unassigned.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are version IDs
		/// from the projects in the ProjectID propery list.
		/// </summary>
		public string Versions {
			get { return m_strVersions; }
			set { m_strVersions=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of version IDs from the Versions property which is humanized.
		/// If no version are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetVersions() {
			// Versions use "-1" as the marker that SplitEntries drops, not "0". For example,
			// "-1|7|" returns ["7"], while "0|" returns ["0"].
			return SplitEntries(m_strVersions, "-1");
		}

		/// <summary>
		/// Gets/sets the affected versions humanized property.
		/// </summary>
		public string AffectedVersions {
			get { return m_strAffectedVersions; }
			set { m_strAffectedVersions=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of version IDs from the AffectedVersions property which is humanized.
		/// If no version are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetAffectedVersions() {
			// Affected versions also use "-1" as the marker, the same as Versions.
			return SplitEntries(m_strAffectedVersions, "-1");
		}

		/// <summary>
		/// Gets/sets the humanized value for resources to filter by. "0" or null means any resources or "-1" unassigned.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are user IDs
		/// from the projects in the ProjectID propery list. 
		/// </summary>
		public string Resources {
			get { return m_strResources; }
			set { m_strResources=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of user IDs from the Resources property which is humanized.
		/// If no resources are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetResources() {
			// Resources use "-1" as the marker, matching the "-1|" default that CreateBlankFilter
			// sets.
			return SplitEntries(m_strResources, "-1");
		}

		/// <summary>
		/// Gets/sets the humanized value for issue types to filter by. "0" or null means any type.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issuetype IDs.
		/// </summary>
		public string IssueTypes {
			get { return m_strIssueTypes; }
			set { m_strIssueTypes=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of issue types IDs from the IssueTypes property which is humanized.
		/// If no issue types are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssueTypes() {
			return SplitEntries(m_strIssueTypes, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for priorities to filter by. "0" or null means any priority.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue priority IDs.
		/// </summary>
		public string IssuePriorities {
			get { return m_strIssuePriorities; }
			set { m_strIssuePriorities=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets/sets the humanized value for severity to filter by. "0" or null means any severity.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue severity IDs.
		/// </summary>
		public string IssueSeverity {
			get { return m_strIssueSeverity; }
			set { m_strIssueSeverity=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of issue priority IDs from the IssuePriorities property which is humanized.
		/// If no issue priorities are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssuePriorities() {
			return SplitEntries(m_strIssuePriorities, "0");
		}

		/// <summary>
		/// Gets a string list of severity IDs from the IssueSeverity property which is humanized.
		/// If no serverities are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssueSeverity() {
			return SplitEntries(m_strIssueSeverity, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for statuss to filter by. "0" or null means any status.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue status IDs.
		/// </summary>
		public string IssueStatus {
			get { return m_strIssueStatus; }
			set { m_strIssueStatus=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of issue status IDs from the IssueStatus property which is humanized.
		/// If no issue status are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssueStatus() {
			return SplitEntries(m_strIssueStatus, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for resolutions to filter by. "0" or null means any resolution.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue resolution IDs.
		/// </summary>
		public string IssueResolutions {
			get { return m_strIssueResolutions; }
			set { m_strIssueResolutions=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of resolution IDs from the Resolution property which is humanized.
		/// If no resolutions are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssueResolutions() {
			return SplitEntries(m_strIssueResolutions, "0");
		}

		/// <summary>
		/// Gets/sets the humanized value for risk levels to filter by. "0" or null means any risk level.
		/// Otherwise it should be a string of the form "a|b|c|d|" where a, b, c, d are issue risk IDs.
		/// </summary>
		public string RiskLevels {
			get { return m_strIssueRiskLevels; }
			set { m_strIssueRiskLevels=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets a string list of risk level IDs from the RiskLevel property which is humanized.
		/// If no risk levels are specified in the filter null is returned.
		/// </summary>
		/// <returns></returns>
		public string[] GetIssueRiskLevels() {
			return SplitEntries(m_strIssueRiskLevels, "0");
		}

		/// <summary>
		/// Gets/sets the keywords to filter issues by.
		/// </summary>
		public string SearchKeywords {
			get { return m_strKeywords; }
			set { m_strKeywords=(value == null ? "" : value.Trim()); }
		}

		/// <summary>
		/// Gets/sets whether to exclude closed issues.
		/// </summary>
		public bool ExcludeClosed {
			get { return m_bExcludeClosed; }
			set { m_bExcludeClosed=value; }
		}

		/// <summary>
		/// Gets/Sets the system filter type.
		/// </summary>
		public SystemFilterTypes SystemFilter {
			get { return m_sftSystemFilter; }
			set { m_sftSystemFilter=value; }
		}

		/// <summary>
		/// Gets/sets the sort field.
		/// </summary>
		public string SortField {
			get { return m_strSortField; }
			// The sort field is capped at 5000 characters, a much larger limit than the 100 used
			// for the date fields.
			set { m_strSortField=GetStringWithMaxLength(value, m_siSortFieldLength); }
		}

		/// <summary>
		/// Gets/Sets the direction for the sort order.
		/// </summary>
		public GeminiConstant.SortDirection SortOrder {
			get { return m_sdSortOrder; }
			set { m_sdSortOrder=value; }
		}

		/// <summary>
		/// Gets/sets the tag.
		/// Humanized string.
		/// </summary>
		public string Tag {
			get { return m_strTag; }
			// Null becomes "", but the tag is not trimmed, unlike the ID list properties.
			set { m_strTag=(value == null ? "" : value); }
		}

		/// <summary>
		/// Gets/sets the created on before this date filter.
		/// </summary>
		public string CreatedBefore {
			get { return m_strCreatedBefore; }
			set { m_strCreatedBefore=GetStringWithMaxLength(value, m_siCreatedBeforeLength); }
		}

		/// <summary>
		/// Gets/Sets the created on after this date filter.
		/// </summary>
		public string CreatedAfter {
			get { return m_strCreatedAfter; }
			set { m_strCreatedAfter=GetStringWithMaxLength(value, m_siCreatedAfterLength); }
		}

		public string RevisedBefore {
			get { return m_strRevisedBefore; }
			set { m_strRevisedBefore=GetStringWithMaxLength(value, m_siRevisedBeforeLength); }
		}

		public string RevisedAfter {
			get { return m_strRevisedAfter; }
			set { m_strRevisedAfter=GetStringWithMaxLength(value, m_siRevisedAfterLength); }
		}

		public string StartDate
		{
			get { return m_strStartDate; }
			set { m_strStartDate = GetStringWithMaxLength(value, m_siStartDateLength); }
		}

		public string DueDate
		{
			get { return m_strDueDate; }
			set { m_strDueDate = GetStringWithMaxLength(value, m_siDueDateLength); }
		}

		public string InitialStartDate
		{
			get { return m_strStartInitial; }
			set { m_strStartInitial = GetStringWithMaxLength(value, m_siStartInitialLength); }
		}

		public string FinalStartDate
		{
			get { return m_strStartFinal; }
			set { m_strStartFinal = GetStringWithMaxLength(value, m_siStartFinalLength); }
		}

		public string InitialDueDate
		{
			get { return m_strDueInitial; }
			set { m_strDueInitial = GetStringWithMaxLength(value, m_siDueInitialLength); }
		}

		public string FinalDueDate
		{
			get { return m_strDueFinal; }
			set { m_strDueFinal = GetStringWithMaxLength(value, m_siDueFinalLength); }
		}

		/// <summary>
		/// Gets/sets the user ID of the person who created the filtered issue.
		/// </summary>
		public int ReportedByUserId {
			get { return m_iReportedBy; }
			set { m_iReportedBy=value; }
		}

		/// <summary>
		/// Gets/sets the custom value for fields to filter by.
		/// </summary>
		public GenericEN[] CustomFields {
			get { return m_cusotmFields; }
			// A null assigned here is kept as is. Only the constructor guarantees a non-null empty
			// array.
			set { m_cusotmFields=value; }
		}

		/// <summary>
		/// Gets/Sets whether this filter was saved from report
		/// </summary>
		public bool SavedFromReports {
			get { return m_bSavedFromReports; }
			set { m_bSavedFromReports=value; }
		}

        /// <summary>
        /// This starts as string.Empty and the shown code never parses it.
        /// </summary>
        public string SavedCustomFieldValues { get; set; }

		#endregion

		///<summary>
		///Split humanized listsinto an array.
		/// </summary>
		public string[] SplitEntries(string strTarget, string strDefaultValue) {
			// A null list returns an empty array, never null, even though the summaries above say
			// null.
			if(strTarget == null)
				return new string[0];

			// When the list starts with the marker, as in "0|4|", a leading "|" is added to make
			// "|0|4|". This lets the replace below also remove the leading marker. A list that is
			// exactly the marker, such as "0", returns empty.
			if(strTarget.IndexOf(string.Format("{0}|", strDefaultValue)) == 0)
				strTarget=string.Format("|{0}", strTarget);
			else if(strTarget == strDefaultValue)
				return new string[0];

			// Every "|marker|" becomes "|". For example, "|0|4|" becomes "|4|", and "3|0|5" becomes
			// "3|5", keeping its neighbours apart. The trimming here happens after
			// the leading-marker check above.
			string strTemp=strTarget.Trim().Replace(string.Format("|{0}|", strDefaultValue), "|");
			string[] arrIDs=strTemp.Split('|');
			ArrayList arrList=new ArrayList();
			foreach(string strID in arrIDs) {
				// Empty pieces from trailing or doubled pipes are dropped, so "4|" gives ["4"].
				if(strID.Length > 0)
					arrList.Add(strID);
			}
			return (string[])arrList.ToArray(typeof(System.String));
		}

		static private IssuesFilterEN CreateBlankFilter() {
			IssuesFilterEN ifenRet=new IssuesFilterEN();
			// Resources and Versions are set to "-1|" and the other ID lists to "0|", matching the
			// marker each Get method strips. So a blank filter returns empty arrays from every Get
			// method.
			ifenRet.Resources="-1|";
			ifenRet.Components="0|";
			// A blank filter hides closed issues by default.
			ifenRet.ExcludeClosed=true;
			ifenRet.IssuePriorities="0|";
			ifenRet.IssueSeverity="0|";
			ifenRet.IssueResolutions="0|";
			ifenRet.IssueStatus="0|";
			ifenRet.IssueTypes="0|";
			ifenRet.RiskLevels="0|";
			ifenRet.SearchKeywords="";
			ifenRet.SystemFilter=SystemFilterTypes.NoType;
			ifenRet.Versions="-1|";
			ifenRet.IssueID="";

			ifenRet.ReportedByUserId=0;
			ifenRet.CreatedAfter="";
			ifenRet.CreatedBefore="";
			ifenRet.RevisedAfter="";
			ifenRet.RevisedBefore="";
			ifenRet.StartDate="";
			ifenRet.DueDate="";

			// This overrides the Descending order set by the constructor.
			ifenRet.SortOrder=GeminiConstant.SortDirection.Ascending;
			ifenRet.InitialStartDate="";
			ifenRet.InitialDueDate="";
			ifenRet.FinalStartDate="";
			ifenRet.FinalDueDate="";
			return ifenRet;
		}


		/// <summary>
		/// Creates a blank issue filter for a project.
		/// </summary>
		/// <param name="iProjectID">Project ID to associate with the filter.</param>
		/// <param name="iUserID">User ID to associate with the filter.</param>
		/// <returns></returns>
		static public IssuesFilterEN CreateProjectFilter(int iUserID, int iProjectID) {
			IssuesFilterEN ifenRet=CreateBlankFilter();
			// The project list gets a trailing pipe, as in "12|", so it takes the "a|b|" form that
			// SplitEntries expects.
			ifenRet.ProjectID=string.Format("{0}|", iProjectID);
			ifenRet.UserID=iUserID;
			return ifenRet;
		}

		/// <summary>
		/// Creates a blank issue filter for a project version.
		/// </summary>
		/// <param name="iProjectID">Project ID to associate with the filter.</param>
		/// <param name="iUserID">User ID to associate with the filter.</param>
		/// <param name="iVersionID">The version ID to associate with the filter.</param>
		/// <returns></returns>
		static public IssuesFilterEN CreateVersionFilter(int iUserID, int iProjectID, int iVersionID) {
			IssuesFilterEN ifenRet=CreateBlankFilter();
			ifenRet.ProjectID=string.Format("{0}|", iProjectID);
			ifenRet.UserID=iUserID;
			// This replaces the "-1|" from CreateBlankFilter with a single version, for example
			// "9|".
			ifenRet.Versions=string.Format("{0}|", iVersionID);
			return ifenRet;
		}


		/// <summary>
		/// Creates a blank issue filter for a project component.
		/// </summary>
		public static IssuesFilterEN CreateComponentFilter(int userId, int projectId, int compId) {
			IssuesFilterEN ifenRet=CreateBlankFilter();
			ifenRet.ProjectID = string.Format("{0}|", projectId);
			ifenRet.UserID = userId;
			// This replaces the "0|" from CreateBlankFilter with a single component.
			ifenRet.Components = string.Format("{0}|", compId);
			return ifenRet;
		}
		
		/// <summary>
		/// Duplicate the filter with all values intact. Callers are expected
		/// to set the different filter values desired.
		/// </summary>
		public IssuesFilterEN Clone() {
			// This is a shallow copy. Strings are immutable, so the copies do not interfere, but
			// the CustomFields array and its GenericEN items are shared with the original, so
			// changing them affects both filters.
			return (IssuesFilterEN)MemberwiseClone();
		}

		private int m_iFilterID;
		private string m_strFilterName;
		private int m_iUserID;
		private int m_iSavedFromProjID;
		private string m_strProjID;
		private string m_strComponents;
		private string m_strVersions;
		private string m_strAffectedVersions;
		private string m_strResources;
		private string m_strIssueTypes;
		private string m_strIssuePriorities;
		private string m_strIssueSeverity;
		private string m_strIssueStatus;
		private string m_strIssueResolutions;
		private string m_strIssueRiskLevels;
		private string m_strKeywords;
		private bool m_bExcludeClosed;
		private SystemFilterTypes m_sftSystemFilter;
		private string m_strIssueID;
		private string m_strSortField;
		private GeminiConstant.SortDirection m_sdSortOrder;
		private string m_strCreatedBefore;
		private string m_strCreatedAfter;
		private string m_strRevisedBefore;
		private string m_strRevisedAfter;
		private int m_iReportedBy;
		private string m_strTag;
		private string m_strStartDate;
		private string m_strDueDate;
		private string m_strStartInitial;
		private string m_strStartFinal;
		private string m_strDueInitial;
		private string m_strDueFinal;

		// custom fields
		private GenericEN[] m_cusotmFields;
		private bool m_bSavedFromReports;

		private static readonly int m_siFilterNameLength=100;
		private static readonly int m_siSortFieldLength=5000;
		private static readonly int m_siCreatedBeforeLength=100;
		private static readonly int m_siCreatedAfterLength=100;
		private static readonly int m_siRevisedBeforeLength=100;
		private static readonly int m_siRevisedAfterLength=100;
		private static readonly int m_siStartDateLength=100;
		private static readonly int m_siDueDateLength=100;
		private static readonly int m_siStartInitialLength=100;
		private static readonly int m_siStartFinalLength=100;
		private static readonly int m_siDueInitialLength=100;
		private static readonly int m_siDueFinalLength=100;


	} // end of class IssuesFilterEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
