namespace SolvaLix.Gemini.Commons.Entity {
    #region Required Files
    using System;
    using System.Xml.Serialization;
    using System.Reflection;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Net;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    #endregion

    /// <summary>Holds information about an Issue.
    /// <para></para></summary>
    [XmlInclude(typeof(IssueEN))]
    [Serializable]
    public class IssueEN : BaseEN {

    #region Class Member Declarations
        /// <summary>
        /// Character limits applied by the IssueSummary and UserData1 to UserData3 setters. Each of
        /// those setters trims the value before applying its limit, so leading and trailing
        /// whitespace does not count against the 255.
        /// </summary>
        private static readonly int m_siSummaryLength = 255;
        private static readonly int m_siUserData1Length = 255;
        private static readonly int m_siUserData2Length = 255;
        private static readonly int m_siUserData3Length = 255;

        /// <summary>
        /// The integer IDs below are stored as given; nothing in this class checks them against
        /// lookups or ranges, and 0 is the value a new instance starts with.
        /// </summary>
        private int m_iIssueID; 
        private int m_iProjID; 
        private int m_iFixedInVerID; 
        private int m_iReportedBy; 
        private string m_strSummary; 
        private string m_strLongDesc; 
        private int m_iIssueType; 
        private int m_iIssuePriority; 
        private int m_iIssueSeverity; 
        /// <summary>
        /// Sequence values kept next to the priority, severity and status IDs. GetSortPropertyName
        /// sends sorting on those three attributes to these sequence fields instead of to the IDs.
        /// </summary>
        private int m_iIssuePrioritySeq; 
        private int m_iIssueSeveritySeq; 
        private int m_iIssueStatusSeq; 
        private int m_iIssueStatus; 
        private int m_iIssueResolution; 
        /// <summary>
        /// The constructor does not set the dates, so they start at DateTime's default with year 1.
        /// GetChangeLog treats a year of 1 as "no date" when comparing start and due dates.
        /// </summary>
        private DateTime m_dtRevisedDate; 
        private DateTime m_dtStartDate; 
        private DateTime m_dtDueDate; 
        private DateTime m_dtResolvedDate; 
        private DateTime m_dtClosedDate; 
        private int m_iRiskLevel; 
        private int m_iVotes; 
        private string m_strUserData1; 
        private string m_strUserData2; 
        private string m_strUserData3; 
        /// <summary>
        /// The estimate is stored in three separate parts. TimeRemaining, ExcessTime,
        /// TotalEstimatedTimeAsMinutes and the EstimatedEffort output combine only hours and
        /// minutes, so EstimateDays is never folded into those totals.
        /// </summary>
        private int m_iEstimateDays; 
        private int m_iEstimateHours; 
        private int m_iEstimateMinutes;
        /// <summary>
        /// Logged totals. CalculateTimeLogged fills them from m_TimeEntries on the first read of
        /// LoggedHours or LoggedMinutes; after that, the public setters can overwrite them.
        /// </summary>
        private int m_LoggedHours; 
        private int m_LoggedMinutes;
        /// <summary>
        /// History, source-control files and links are untyped ArrayLists. Their array properties
        /// cast every element when read, so an element of the wrong type makes the getter throw
        /// InvalidCastException.
        /// </summary>
        private ArrayList m_alIssueHistory;
        private ArrayList m_alIssueSourceControlFiles;
        private ArrayList m_alIssueLinks;
        private List<FileEN> m_lfeIssueAttachment;
        /// <summary>
        /// Set once CalculateTimeLogged has finished a full pass over the time entries. Only that
        /// method sets it, and no shown code clears it, so the calculation runs at most once per
        /// instance.
        /// </summary>
        private bool m_bHaveCalculatedTimeLogged;

        // joins
        private string m_strProjCode;
        /// <summary>
        /// Display strings for joined lookups, filled in by the caller. GetChangeLog compares these
        /// descriptions, not the underlying IDs, for type, priority, severity, status, resolution
        /// and risk level.
        /// </summary>
        private string m_strDescReportedBy;
        private string m_strDescIssType; 
        private string m_strDescIssPriority; 
        private string m_strDescIssSeverity; 
        private string m_strDescIssStatus; 
        private string m_strDescIssResolution;
        private string m_strDescFixedInVerNumber;
        private string m_strDescFixedInVerName;
        private string m_strDescFixedInVerDesc;
        private int m_iFixedInVerOrder;
        private bool m_bFixedInVerArchived;
        private string m_strFixedInVerReleased;
        /// <summary>
        /// Date strings kept apart from the DateTime fields. The StartDate and DueDate setters
        /// rewrite the start and due strings, and GetChangeLog may blank them.
        /// </summary>
        private string m_strDescDateCreated; 
        private string m_strDescDateRevised;
        private string m_strDescIssueKey;
        private string m_strDescStartDate;
        private string m_strDescDueDate;
        private string m_strDescRiskLevel;
        /// <summary>
        /// Child collections are typed as IList so that either a List or an array can be stored.
        /// The array properties copy them on read, the NH properties return them as they are, and
        /// ConvertLists replaces them with List copies.
        /// </summary>
        private IList<IssueComponentEN> m_Components;
        private IList<AffectedVersionEN> m_AffectedVersions;
        private IList<IssueResourceEN> m_IssueResources;
        private IList<CustomFieldDataEN> m_CustomFieldData;
        private IList<IssueCommentEN> m_Comments;
        private IList<IssueTimeEntryEN> m_TimeEntries;
        private IList<IssueWatcherEN> m_Watchers;
        /// <summary>
        /// Image paths are not set by the constructor and stay null until assigned. The HTML output
        /// encodes them into the src attribute of img tags.
        /// </summary>
        private string m_IssueTypeImagePath;
        private string m_IssuePriorityImagePath;
        private string m_IssueSeverityImagePath;
        private string m_IssueStatusImagePath;
        /// <summary>
        /// Visibility 1 together with the GlobalGroup member type is the only pair that
        /// HasRestrictedVisibility treats as unrestricted; comments are judged by the same rule.
        /// </summary>
        private int m_Visibility;
        private GeminiConstant.SecurityMemberType m_VisibilityMemberType;
        /// <summary>
        /// Preformatted custom field values. They are exposed only through
        /// IssueCustomFieldDataFormatted and are not used by the keyword search, which reads
        /// CustomFieldDataEN instead.
        /// </summary>
        private List<GenericEN> m_CustomFieldsFormatted;

        /// <summary>
        /// Nullable parent link. The ParentIssueID getter turns null into 0, so callers never
        /// receive null, and IsSubIssue relies on that.
        /// </summary>
        private int? m_ParentIssueID;

    #endregion Class Member Declarations


    #region Class Constructors

        /// <summary>
        /// Gives every string field an empty value and every collection an empty list. As a result,
        /// the concat helpers, the keyword searches, the array getters and Equals can run on a new
        /// instance without null checks. Dates, image paths, ProjectName and the originator fields
        /// stay at their type defaults.
        /// </summary>
        public IssueEN() {
            m_iIssueID = 0; 
            m_iProjID = 0; 
            m_iFixedInVerID = 0; 
            m_iReportedBy = 0; 
            m_strSummary = ""; 
            m_strLongDesc = ""; 
            m_iIssueType = 0; 
            m_iIssuePriority = 0; 
            m_iIssueSeverity = 0; 
            m_iIssuePrioritySeq = 0; 
            m_iIssueSeveritySeq = 0; 
            m_iIssueStatusSeq = 0; 
            m_iIssueStatus = 0; 
            m_iIssueResolution = 0; 
            m_iRiskLevel = 0; 
            m_iVotes = 0; 
            m_strUserData1 = ""; 
            m_strUserData2 = ""; 
            m_strUserData3 = ""; 
            m_iEstimateDays = 0; 
            m_iEstimateHours = 0; 
            m_iEstimateMinutes = 0; 
            m_LoggedHours = 0; 
            m_LoggedMinutes = 0; 
            // The ArrayLists must be non-null here because their array getters call ToArray on
            // them directly.
            m_alIssueHistory = new ArrayList();
            m_alIssueSourceControlFiles = new ArrayList();
            m_alIssueLinks = new ArrayList();
            m_lfeIssueAttachment = new List<FileEN>();
            // A new issue starts uncalculated, so the first read of logged time sums whatever time
            // entries have been assigned by then.
            m_bHaveCalculatedTimeLogged = false;

            // joined values
            m_strProjCode = "";
            m_strDescReportedBy = "";
            m_strDescIssType = ""; 
            m_strDescIssPriority = ""; 
            m_strDescIssSeverity = ""; 
            m_strDescIssStatus = ""; 
            m_strDescIssResolution = ""; 
            m_strDescFixedInVerName = "";
            m_strDescFixedInVerNumber = ""; 
            m_strDescFixedInVerDesc = ""; 
            m_iFixedInVerOrder = 0; 
            m_bFixedInVerArchived = false; 
            m_strFixedInVerReleased = ""; 
            m_strDescDateCreated = ""; 
            m_strDescDateRevised = "";
            m_strDescIssueKey = "";
            m_strDescStartDate = "";
            m_strDescDueDate = "";
            m_strDescRiskLevel = "";
            // Defaults to the unrestricted pair, so HasRestrictedVisibility is false for a freshly
            // built issue until one of the two values changes.
            m_Visibility = 1;
            m_VisibilityMemberType = GeminiConstant.SecurityMemberType.GlobalGroup;
            // Empty lists, not null, so ConcatAffectedVersions, ConcatIssueResources and
            // ConcatIssueComponents return an empty string for a new issue.
            m_AffectedVersions = new List<AffectedVersionEN>();
            m_IssueResources = new List<IssueResourceEN>();
            m_Components = new List<IssueComponentEN>();
            m_Comments = new List<IssueCommentEN>();
            m_CustomFieldData = new List<CustomFieldDataEN>();
            m_TimeEntries = new List<IssueTimeEntryEN>();
            m_CustomFieldsFormatted = new List<GenericEN>();

            m_Watchers = new List<IssueWatcherEN>();
        }
    #endregion Class Constructors


    #region Public Properties

        /// <summary>Gets or sets the IssueID for this Issue.
        /// <para></para></summary>
        public virtual int IssueID {
            get { return m_iIssueID; }
            set { m_iIssueID = value; }
        }

        /// <summary>Gets or sets the ProjID for this Issue.
        /// <para></para></summary>
        public virtual int ProjectID {
            get { return m_iProjID; }
            set { m_iProjID = value; }
        }

        /// <summary>Gets or sets the ComponentID for this Issue.
        /// <para></para></summary>
        public virtual string ComponentID {
            // Read-only value rebuilt on every read by joining the component IDs with ", ", in the
            // order produced by the Components property's sort. For example, components 4 and 9
            // give "4, 9"; no components give an empty string.
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsID, ", "); }
        }

        /// <summary>Gets or sets the FixedInVersion for this Issue.
        /// <para></para></summary>
        public virtual int FixedInVersion {
            get { return m_iFixedInVerID; }
            set { m_iFixedInVerID = value; }
        }

        /// <summary>Gets or sets the AssignedTo for this Issue.
        /// <para></para></summary>
        public virtual string AssignedTo {
            // Joins the assigned users' IDs in stored list order, because ConcatIssueResources
            // reads m_IssueResources rather than the sorted copy. The result is a string that can
            // hold several IDs, not a single user ID.
            get { return ConcatIssueResources(GeminiConstant.IssueAttribute.IssueResourcesID, ", "); }
        }

        /// <summary>Gets or sets the ReportedBy for this Issue.
        /// <para></para></summary>
        public virtual int ReportedBy {
            get { return m_iReportedBy; }
            set { m_iReportedBy = value; }
        }

        /// <summary>Gets or sets the Summary for this Issue.
        /// <para></para></summary>
        public virtual string IssueSummary {
            get { return m_strSummary; }
            // A null value becomes an empty string. Otherwise the value is trimmed, passed with
            // the 255 limit to GetStringWithMaxLength, and the result goes through
            // GeminiHelper.ReplaceSpurious before being stored. The getter returns the stored
            // value unchanged.
            set { m_strSummary = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siSummaryLength)); }
        }

        /// <summary>Gets or sets the LongDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssueLongDesc {
            get { return m_strLongDesc; }
            // Same null and trim handling as IssueSummary, then ReplaceSpurious, but with no
            // length limit applied here.
            set { m_strLongDesc = GeminiHelper.ReplaceSpurious(value == null ? "" : value.Trim()); }
        }

        /// <summary>Gets or sets the IssueType for this Issue.
        /// <para></para></summary>
        public virtual int IssueType {
            get { return m_iIssueType; }
            set { m_iIssueType = value; }
        }

        /// <summary>Gets or sets the Priority for this Issue.
        /// <para></para></summary>
        public virtual int IssuePriority {
            get { return m_iIssuePriority; }
            set { m_iIssuePriority = value; }
        }

        /// <summary>Gets or sets the Severity for this Issue.
        /// <para></para></summary>
        public virtual int IssueSeverity {
            get { return m_iIssueSeverity; }
            set { m_iIssueSeverity = value; }
        }

        /// <summary>Gets or sets the SeveritySequence for this Issue.
        /// <para></para></summary>
        public virtual int IssueSeveritySequence {
            get { return m_iIssueSeveritySeq; }
            set { m_iIssueSeveritySeq = value; }
        }

        /// <summary>Gets or sets the PrioritySequence for this Issue.
        /// <para></para></summary>
        public virtual int IssuePrioritySequence {
            get { return m_iIssuePrioritySeq; }
            set { m_iIssuePrioritySeq = value; }
        }

        /// <summary>Gets or sets the StatusSequence for this Issue.
        /// <para></para></summary>
        public virtual int IssueStatusSequence {
            get { return m_iIssueStatusSeq; }
            set { m_iIssueStatusSeq = value; }
        }

        /// <summary>Gets or sets the IssueStatus for this Issue.
        /// <para></para></summary>
        public virtual int IssueStatus {
            get { return m_iIssueStatus; }
            set { m_iIssueStatus = value; }
        }

        /// <summary>Gets or sets the IssueResolution for this Issue.
        /// <para></para></summary>
        public virtual int IssueResolution {
            get { return m_iIssueResolution; }
            set { m_iIssueResolution = value; }
        }

        /// <summary>Gets or sets the DateRevised for this Issue.
        /// <para></para></summary>
        public virtual DateTime DateRevised {
            // DateRevised is reformatted by DateRevisedString on every read and is compared by
            // neither Equals nor GetChangeLog.
            get { return m_dtRevisedDate; }
            set { m_dtRevisedDate = value; }
        }

        /// <summary>Gets or sets the StartDate for this Issue.
        /// <para></para></summary>
        public virtual DateTime StartDate {
            get { return m_dtStartDate; }
            set {
                m_dtStartDate = value;
                // DateTime.Equals(object) returns false for DBNull.Value, so this branch runs on
                // every assignment. StartDateString therefore always follows the new date,
                // including the short-date form of year 1 when a default date is assigned;
                // GetChangeLog later blanks that case.
                if (!m_dtStartDate.Equals(DBNull.Value)) {
                    m_strDescStartDate = m_dtStartDate.ToShortDateString();
                }
            }
        }

        /// <summary>Gets or sets the DueDate for this Issue.
        /// <para></para></summary>
        public virtual DateTime DueDate {
            get { return m_dtDueDate; }
            set {
                m_dtDueDate = value;
                // Same refresh rule as StartDate: DueDateString takes the current culture's short
                // date pattern on every assignment, including for a default date.
                if (!m_dtDueDate.Equals(DBNull.Value)) {
                    m_strDescDueDate = m_dtDueDate.ToShortDateString();
                }
            }
        }

        /// <summary>Gets or sets the ResolvedDate for this Issue.
        /// <para></para></summary>
        public virtual DateTime ResolvedDate {
            // Resolved and closed dates are compared in Equals, but GetChangeLog does not log
            // them.
            get { return m_dtResolvedDate; }
            set { m_dtResolvedDate = value; }
        }

        /// <summary>Gets or sets the ClosedDate for this Issue.
        /// <para></para></summary>
        public virtual DateTime ClosedDate {
            get { return m_dtClosedDate; }
            set { m_dtClosedDate = value; }
        }

        /// <summary>Gets or sets the RiskLevel for this Issue.
        /// <para></para></summary>
        public virtual int RiskLevel {
            get { return m_iRiskLevel; }
            set { m_iRiskLevel = value; }
        }

        /// <summary>Gets or sets the Votes for this Issue.
        /// <para></para></summary>
        public virtual int Votes {
            get { return m_iVotes; }
            set { m_iVotes = value; }
        }

        /// <summary>Gets or sets the UserData1 for this Issue.
        /// <para></para></summary>
        public virtual string UserData1 {
            get { return m_strUserData1; }
            // The three UserData setters share IssueSummary's rule: null becomes empty, then the
            // value is trimmed, limited to 255 through GetStringWithMaxLength and passed through
            // ReplaceSpurious.
            set { m_strUserData1 = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siUserData1Length)); }
        }

        /// <summary>Gets or sets the UserData2 for this Issue.
        /// <para></para></summary>
        public virtual string UserData2 {
            get { return m_strUserData2; }
            set { m_strUserData2 = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siUserData2Length)); }
        }

        /// <summary>Gets or sets the UserData3 for this Issue.
        /// <para></para></summary>
        public virtual string UserData3 {
            get { return m_strUserData3; }
            set { m_strUserData3 = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siUserData3Length)); }
        }

        /// <summary>
        /// Stored percentage, read back through Progress and compared in Equals and GetChangeLog.
        /// Nothing in this class clamps it to 0 to 100, and the HTML progress bar draws it at half
        /// its value in pixels.
        /// </summary>
        public virtual int PercentageComplete { get; set; }

        /// <summary>
        /// Left out of XmlSerializer and Json.NET output. The formatters handle the PercentComplete
        /// attribute through Progress, not through this string.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public virtual string PercentComplete { get; set; }
        /// <summary>
        /// Also left out of XML and JSON output. The EstimatedEffort attribute is formatted from
        /// EstimateHours and EstimateMinutes, not from this value.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public int EstimatedEffort { get; set; }

        /// <summary>Gets or sets the EstimateDays for this Issue.
        /// <para></para></summary>
        public virtual int EstimateDays {   
            get { return m_iEstimateDays; } 
            set { m_iEstimateDays = value; }
        }

        /// <summary>Gets or sets the EstimateHours for this Issue.
        /// <para></para></summary>
        public virtual int EstimateHours { 
            get { return m_iEstimateHours; } 
            set { m_iEstimateHours = value; }
        }
        
        /// <summary>Gets or sets the EstimateMinutes for this Issue.
        /// <para></para></summary>
        public virtual int EstimateMinutes { 
            get { return m_iEstimateMinutes; } 
            set { m_iEstimateMinutes = value; }
        }        

        /// <summary>Gets the HoursLogged for this Issue.
        /// <para></para></summary>
        public int HoursLogged {
            // Alias that reads LoggedHours, so the first read also triggers the one-time
            // time-entry calculation.
            get { return LoggedHours; }
        }
        
        /// <summary>Gets the MinutesLogged for this Issue.
        /// <para></para></summary>
        public int MinutesLogged {
            // Alias for LoggedMinutes with the same lazy calculation; this property has no setter
            // of its own.
            get { return LoggedMinutes; }
        }

        /// <summary>Gets or sets the LoggedHours for this Issue.
        /// <para></para></summary>
        public virtual int LoggedHours {
            // The getter calls CalculateTimeLogged first. The first read therefore replaces any
            // value set earlier with the sum of m_TimeEntries; after that the cache flag stops
            // recalculation, and a value written through this setter is returned as is.
            get { CalculateTimeLogged(); return m_LoggedHours; }
            set { m_LoggedHours = value; }
        }
        
        /// <summary>Gets or sets the LoggedMinutes for this Issue.
        /// <para></para></summary>
        public virtual int LoggedMinutes {   
            // Same lazy rule as LoggedHours. Both share one calculation, so reading either
            // property fills both totals.
            get { CalculateTimeLogged(); return m_LoggedMinutes; }
            set { m_LoggedMinutes = value; }
        }  
        
        /// <summary>Gets or sets the TotalLoggedTimeAsMinutes for this Issue.
        /// <para></para></summary>
        public int TotalLoggedTimeAsMinutes {
            // Example: 3 hours and 20 minutes logged gives 3 * 60 + 20 = 200. Reading it triggers
            // the time-entry calculation if it has not run yet.
            get { return ((LoggedHours * 60) + LoggedMinutes); }
        }

        /// <summary>Gets or sets the TotalEstimatedTimeAsMinutes for this Issue.
        /// <para></para></summary>
        public int TotalEstimatedTimeAsMinutes {
            // EstimateDays is left out: an estimate of 1 day, 2 hours and 15 minutes gives 2 * 60
            // + 15 = 135.
            get { return ((EstimateHours * 60) + EstimateMinutes); }
        }
        
        /// <summary>
        /// Auto-property with no constructor default, so it is null until assigned. The HTML output
        /// passes it through EncodeHtml inside the project link.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>Gets or sets the ProjectCode for this Issue.
        /// <para></para></summary>
        public virtual string ProjectCode { 
            get { return m_strProjCode; } 
            set { m_strProjCode = value; }
        }
    
        /// <summary>Gets or sets the ComponentName for this Issue.
        /// <para></para></summary>
        public virtual string ComponentName {
            // Joins the component names in sorted order with ", ". It returns the same string as
            // ComponentsName.
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsName, ", "); }
        }
    
        /// <summary>Gets or sets the ComponentDesc for this Issue.
        /// <para></para></summary>
        public virtual string ComponentDesc {
            // Joins the component descriptions in sorted order, the same string as ComponentsDesc.
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsDesc, ", "); }
        }

        /// <summary>Gets or sets the ReportedByUsername for this Issue.
        /// <para></para></summary>
        public virtual string ReportedByUsername { 
            get { return m_strDescReportedBy; } 
            set { m_strDescReportedBy = value; }
        }

        /// <summary>Gets or sets the AssignedToUsername for this Issue.
        /// <para></para></summary>
        public virtual string AssignedToUsername {
            // Joins the assigned users' full names in stored list order. It returns the same
            // string as IssueResourcesFullName.
            get { return ConcatIssueResources(GeminiConstant.IssueAttribute.IssueResourcesFullName, ", "); }
        }

        /// <summary>Gets or sets the IssueTypeDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssueTypeDesc { 
            get { return m_strDescIssType; } 
            set { m_strDescIssType = value; }
        }

        /// <summary>Gets or sets the IssuePriorityDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssuePriorityDesc { 
            get { return m_strDescIssPriority; } 
            set { m_strDescIssPriority = value; }
        }

        /// <summary>Gets or sets the IssueSeverityDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssueSeverityDesc { 
            get { return m_strDescIssSeverity; } 
            set { m_strDescIssSeverity = value; }
        }

        /// <summary>Gets or sets the IssueStatusDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssueStatusDesc { 
            get { return m_strDescIssStatus; } 
            set { m_strDescIssStatus = value; }
        }

        /// <summary>Gets or sets the IssueResolutionDesc for this Issue.
        /// <para></para></summary>
        public virtual string IssueResolutionDesc { 
            get { return m_strDescIssResolution; } 
            set { m_strDescIssResolution = value; }
        }

        /// <summary>Gets or sets the FixedInVersionNumber for this Issue.
        /// <para></para></summary>
        public virtual string FixedInVersionNumber { 
            get { return m_strDescFixedInVerNumber; } 
            set { m_strDescFixedInVerNumber = value; }
        }

        /// <summary>Gets or sets the FixedInVersionName for this Issue.
        /// <para></para></summary>
        public virtual string FixedInVersionName { 
            get { return m_strDescFixedInVerName; } 
            set { m_strDescFixedInVerName = value; }
        }

        /// <summary>Gets or sets the FixedInVersionDesc for this Issue.
        /// <para></para></summary>
        public virtual string FixedInVersionDesc { 
            get { return m_strDescFixedInVerDesc; } 
            set { m_strDescFixedInVerDesc = value; }
        }

        /// <summary>Gets or sets the FixedInVersionOrder for this Issue.
        /// <para></para></summary>
        public virtual int FixedInVersionOrder { 
            get { return m_iFixedInVerOrder; } 
            set { m_iFixedInVerOrder = value; }
        }

        /// <summary>Gets or sets the FixedInVersionArchived for this Issue.
        /// <para></para></summary>
        public virtual bool FixedInVersionArchived { 
            get { return m_bFixedInVerArchived; } 
            set { m_bFixedInVerArchived = value; }
        }

        /// <summary>Gets or sets the FixedInVersionReleased for this Issue.
        /// <para></para></summary>
        public virtual string FixedInVersionReleased { 
            get { return m_strFixedInVerReleased; } 
            set { m_strFixedInVerReleased = value; }
        }

        /// <summary>Gets or sets the DateCreatedString for this Issue.
        /// <para></para></summary>
        public virtual string DateCreatedString { 
            get { return m_strDescDateCreated; } 
            set { m_strDescDateCreated = value; }
        }

        /// <summary>Gets or sets the DateRevisedString for this Issue.
        /// <para></para></summary>
        public virtual string DateRevisedString { 
            // Formats DateRevised on every read using DateTime.ToString with the current culture's
            // default pattern, so the result follows DateRevised.
            get { return DateRevised.ToString(); } 
            set { m_strDescDateRevised = value; }
        }

        /// <summary>Gets or sets the IssueKey for this Issue.
        /// <para></para></summary>
        public virtual string IssueKey { 
            get { return m_strDescIssueKey; } 
            set { m_strDescIssueKey = value; }
        }

        /// <summary>Gets or sets the StartDateString for this Issue.
        /// <para></para></summary>
        public virtual string StartDateString { 
            get { return m_strDescStartDate; } 
            set { m_strDescStartDate = value; }
        }

        /// <summary>Gets or sets the DueDateString for this Issue.
        /// <para></para></summary>
        public virtual string DueDateString { 
            get { return m_strDescDueDate; } 
            set { m_strDescDueDate = value; }
        }

        /// <summary>Gets or sets the RiskLevelDesc for this Issue.
        /// <para></para></summary>
        public virtual string RiskLevelDesc { 
            get { return m_strDescRiskLevel; } 
            set { m_strDescRiskLevel = value; }
        }

        /// <summary>Gets or sets the Visibility for this Issue.
        /// <para></para></summary>
        public virtual int Visibility { 
            get { return m_Visibility; } 
            set { m_Visibility = value; }
        }

        /// <summary>Gets or sets the Days for this Issue.
        /// <para></para></summary>
        public virtual int Days { 
            // Delegates to GeminiHelper.GetDaysLeft with StartDate and DueDate, recomputed on
            // every read. DaysLeft formats this same number for display.
            get { return GeminiHelper.GetDaysLeft(StartDate, DueDate); }
        }

        /// <summary>Gets or sets the Age for this Issue.
        /// <para></para></summary>
        public int Age {
            // Whole days since DateCreated, truncated toward zero: an issue created 36 hours ago
            // reports 1. It uses local DateTime.Now, so DateCreated is compared as a local time.
            get { return DateTime.Now.Subtract(DateCreated).Days; }
        }

        /// <summary>Gets or sets the Progress for this Issue.
        /// <para></para></summary>
        public int Progress {
            // Read-only mirror of PercentageComplete. The formatters use it for both the Progress
            // and the PercentComplete attributes.
            get { return PercentageComplete; }
        }
        
        /// <summary>Gets or sets the TimeRemaining for this Issue.
        /// <para></para></summary>
        public int TimeRemaining {
            get {
                // Works in minutes and ignores EstimateDays. Example: an estimate of 2h 30m is 150
                // and 1h 45m logged is 105, so 45 minutes remain. When logged time exceeds the
                // estimate, the result is clamped to 0 and the overrun shows up in ExcessTime
                // instead.
                int estimatedEffort = EstimateHours * 60 + EstimateMinutes;
                int loggedEffort = LoggedHours * 60 + LoggedMinutes;
                var timeRemaining = estimatedEffort - loggedEffort;
                return timeRemaining >= 0 ? timeRemaining : 0;
            }
        }
    
        /// <summary>Gets or sets the ExcessTime for this Issue.
        /// <para></para></summary>
        public int ExcessTime {
            get {
                // Mirror of TimeRemaining: an estimate of 150 minutes with 190 logged returns 40,
                // and the result is 0 whenever logged time stays within the estimate. At most one
                // of the two properties is therefore non-zero.
                int estimatedEffort = EstimateHours * 60 + EstimateMinutes;
                int loggedEffort = LoggedHours * 60 + LoggedMinutes;
                var excessTime =  loggedEffort - estimatedEffort;
                return excessTime >= 0 ? excessTime : 0;
            }
        }
        /// <summary>Gets or sets the DaysLeft for this Issue.
        /// <para></para></summary>
        public virtual string DaysLeft {
            // Formats Days through GeminiHelper.DaysFormat on every read. Only the HTML output
            // branches use it.
            get { return GeminiHelper.DaysFormat(Days); }
        }

        public virtual GeminiConstant.SecurityMemberType VisibilityMemberType {
            get { return m_VisibilityMemberType; }
            set { m_VisibilityMemberType = value; }
        }

        /// <summary>
        /// The NH members hand out the stored collection without copying or sorting, and they are
        /// left out of XML and JSON output. Changes made through them change the issue directly.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<IssueCommentEN> IssueCommentsNH {
            get { return m_Comments; }
            set { m_Comments = value; }
        }

        public virtual IssueCommentEN[] IssueComments {
            get {
                // Returns a sorted copy, so callers cannot reorder or replace stored comments
                // through it. List.Sort uses the elements' default comparer and throws
                // InvalidOperationException if IssueCommentEN cannot be compared. Every read
                // allocates and sorts again.
                var comments =  new List<IssueCommentEN>(m_Comments);
                comments.Sort();
                return comments.ToArray();
            }
            // Stores the array itself in the IList field. An array has a fixed size, so adding
            // through IssueCommentsNH afterwards throws NotSupportedException until ConvertLists
            // swaps the array for a List copy.
            set { m_Comments = value; }
        }


        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<CustomFieldDataEN> IssueCustomFieldDataNH {
            get { return m_CustomFieldData; }
            set { m_CustomFieldData = value; }
        }
        
        public virtual CustomFieldDataEN[] IssueCustomFieldData {
            get {
                // Copies without sorting, so custom field data comes out in stored order.
                var customFieldData = new List<CustomFieldDataEN>(m_CustomFieldData);
                return customFieldData.ToArray();
            }
            set { m_CustomFieldData = value; }
        }

        public virtual GenericEN[] IssueCustomFieldDataFormatted {
            get { return m_CustomFieldsFormatted.ToArray(); }
            // Copies the incoming array into a new list. A null value makes the List constructor
            // throw ArgumentNullException.
            set { m_CustomFieldsFormatted = new List<GenericEN>(value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<IssueTimeEntryEN> IssueTimeEntriesNH {
            get { return m_TimeEntries; }
            set { m_TimeEntries = value; }
        }

        public virtual IssueTimeEntryEN[] IssueTimeEntries {
            get
            {
                // Sorted copy of the time entries. CalculateTimeLogged reads the unsorted field,
                // so the order of entries has no effect on the logged totals.
                var timeEntries = new List<IssueTimeEntryEN>(m_TimeEntries);
                timeEntries.Sort();
                return timeEntries.ToArray();
            }
            // Assigning new entries after logged time has been read does not change LoggedHours or
            // LoggedMinutes, because the calculation is already cached.
            set { m_TimeEntries = value; }
        }

        public virtual IssueExtraEN[] IssueHistory {
            // ArrayList.ToArray(Type) builds a typed array and throws InvalidCastException if any
            // stored element is not an IssueExtraEN.
            get { return (IssueExtraEN[])m_alIssueHistory.ToArray(typeof(IssueExtraEN));} 
            set { m_alIssueHistory = new ArrayList(value); }
        }

        [JsonIgnore]
        [XmlIgnore]
        public virtual IList IssueSourceControlFilesNH {
            // Returns the typed array copy from IssueSourceControlFiles, not the stored ArrayList,
            // so changes made through the returned list do not reach the issue.
            get { return IssueSourceControlFiles; }
            set { 
                // A null value makes the ArrayList constructor throw. The empty catch swallows the
                // exception and leaves the previous list in place.
                try { m_alIssueSourceControlFiles = new ArrayList(value); }
                catch {}
            }
        }

        public virtual SourceControlEN [] IssueSourceControlFiles {
            get { return (SourceControlEN[])m_alIssueSourceControlFiles.ToArray(typeof(SourceControlEN));} 
            set { m_alIssueSourceControlFiles = new ArrayList(value); }
        }

        public virtual IssueLinkEN[] IssueLinks {
            get { return (IssueLinkEN[])m_alIssueLinks.ToArray(typeof(IssueLinkEN));}
            // Each assignment copies into a new ArrayList, so later changes to the caller's array
            // are not seen here. A null array makes the constructor throw.
            set { m_alIssueLinks = new ArrayList(value); }
        }

        public virtual FileEN[] Attachments {
            // Attachments are held in a typed List, so no cast is needed. The getter returns a
            // copy in stored order.
            get { return m_lfeIssueAttachment.ToArray(); }
            set { m_lfeIssueAttachment = new List<FileEN>(value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<AffectedVersionEN> AffectedVersionsNH {
            get { return m_AffectedVersions; }
            set { m_AffectedVersions = value; }
        }
        
        public virtual AffectedVersionEN[] AffectedVersion {
            get {
                // Sorted copy. ConcatAffectedVersions reads this property, so the joined ID, name,
                // number and description strings all follow the same sorted order.
                var affectedVersions = new List<AffectedVersionEN>(m_AffectedVersions);
                affectedVersions.Sort();
                return affectedVersions.ToArray();
            }
            // As with IssueComments, the array itself becomes the stored collection until
            // ConvertLists copies it into a List.
            set { m_AffectedVersions = value; }
        }

        public virtual string AffectedVersionsName {
            // The setter discards any value, because the string is always rebuilt from the
            // affected versions. For example, version numbers 1.0 and 1.1 give "1.0, 1.1".
            get { return ConcatAffectedVersions(GeminiConstant.IssueAttribute.AffectedVersionsName, ", "); }
            set { }
        }
        public virtual string AffectedVersionsDesc {
            get { return ConcatAffectedVersions(GeminiConstant.IssueAttribute.AffectedVersionsDesc, ", "); }
            set { }
        }
        public virtual string AffectedVersionsNumber {
            get { return ConcatAffectedVersions(GeminiConstant.IssueAttribute.AffectedVersionsNumber, ", "); }
            set { }
        }
        public virtual string AffectedVersionsID {
            // IDs joined in sorted order. GetChangeLog and Equals compare this string to detect a
            // change in the set of affected versions.
            get { return ConcatAffectedVersions(GeminiConstant.IssueAttribute.AffectedVersionsID, ", "); }
            set { }
        }

        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<IssueResourceEN> IssueResourcesNH {
            // Unlike the other NH getters, this one returns IssueResources, a sorted array copy,
            // so edits made through it do not reach m_IssueResources. Only the setter replaces the
            // stored list.
            get { return IssueResources; }
            set { m_IssueResources = value; }
        }

        public virtual IssueResourceEN[] IssueResources {
            get {
                // Sorted copy for display. The concat helpers and IsAssignedTo walk
                // m_IssueResources in stored order instead.
                var issueResources = new List<IssueResourceEN>(m_IssueResources);
                issueResources.Sort();
                return issueResources.ToArray();
            }
            set { m_IssueResources = value; }
        }
        public virtual string IssueResourcesUserName {
            get { return ConcatIssueResources(GeminiConstant.IssueAttribute.IssueResourcesUserName, ", "); }
            set { }
        }
        public virtual string IssueResourcesFullName {
            get { return ConcatIssueResources(GeminiConstant.IssueAttribute.IssueResourcesFullName, ", "); }
            set { }
        }
        public virtual string IssueResourcesID {
            // Joins user IDs in stored order. Because GetChangeLog and Equals compare this string,
            // the same users held in a different order compare as different.
            get { return ConcatIssueResources(GeminiConstant.IssueAttribute.IssueResourcesID, ", "); }
            set { }
        }

        public virtual IssueWatcherEN[] Watchers {
            get {
                // Unsorted copy of the watchers. There is no NH counterpart, and ConvertLists does
                // not copy this list.
                var watchers = new List<IssueWatcherEN>(m_Watchers);
                return watchers.ToArray();
            }
            set { m_Watchers = value; }
        }

        public virtual IssueComponentEN[] Components { 
            get {
                var components = new List<IssueComponentEN>(m_Components);
                // Sorted copy that ConcatIssueComponents iterates, which fixes the order of
                // ComponentID, ComponentName and ComponentDesc.
                components.Sort();
                return components.ToArray();
            }
            set { m_Components = value; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public virtual IList<IssueComponentEN> ComponentsNH {
            // Live component list for callers that add or remove components in place. The next
            // read of ComponentID or ComponentName reflects those changes.
            get { return m_Components; }
            set { m_Components = value; }
        }

        public virtual string ComponentsName {
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsName, ", "); }
        }
        public virtual string ComponentsDesc {
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsDesc, ", "); }
        }
        public virtual string ComponentsID {
            get { return ConcatIssueComponents(GeminiConstant.IssueAttribute.ComponentsID, ", "); }
        }

        /// <summary>
        /// These paths are used only by the HTML output, where they are HTML-encoded into img src
        /// attributes.
        /// </summary>
        public virtual string IssueTypeImagePath {
            get { return m_IssueTypeImagePath; }
            set { m_IssueTypeImagePath = value; }
        }
        public virtual string IssuePriorityImagePath {
            get { return m_IssuePriorityImagePath; }
            set { m_IssuePriorityImagePath = value; }
        }
        public virtual string IssueSeverityImagePath {
            get { return m_IssueSeverityImagePath; }
            set { m_IssueSeverityImagePath = value; }
        }
        public virtual string IssueStatusImagePath {
            get { return m_IssueStatusImagePath; }
            set { m_IssueStatusImagePath = value; }
        }

        public virtual bool HasRestrictedVisibility {
            get {
                // True when either part differs from the default pair set by the constructor. For
                // example, Visibility 2 with GlobalGroup is restricted, and so is Visibility 1
                // with another member type.
                return (m_Visibility != 1 || m_VisibilityMemberType != GeminiConstant.SecurityMemberType.GlobalGroup);
            }
        }

        public virtual bool HasCommentsWithRestrictedVisibility {
            get {
                // Applies HasRestrictedVisibility's rule to each comment and stops at the first
                // restricted one. It iterates the sorted copy, so each read allocates and sorts
                // the comments.
                foreach (IssueCommentEN comment in IssueComments) {
                    if (comment.Visibility != 1 || comment.VisibilityMemberType != GeminiConstant.SecurityMemberType.GlobalGroup) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Gets or sets the ParentIssueID for this Issue.
        /// <para></para></summary>
        public virtual int? ParentIssueID
        {
            get {
                // Null maps to 0, so the nullable type never yields null to callers.
                if (m_ParentIssueID != null) {
                    return m_ParentIssueID;
                }
                return 0;
            }
            set { m_ParentIssueID = value; }
        }
        public bool IsSubIssue {
            // True only for a positive parent ID such as 42. Because the getter turns null into 0,
            // the null test never changes the result.
            get { return ParentIssueID > 0 && ParentIssueID != null; }
        }
        public bool IsParentIssue {
            // Any issue that is not a sub-issue counts as a parent, including one with no children
            // at all.
            get { return !IsSubIssue; }
        }
        /// <summary>
        /// The originator fields are plain auto-properties with no logic or defaults in this class.
        /// </summary>
        public virtual IssueOriginatorType OriginatorType { get; set; }
        public virtual IssueOriginatorReply OriginatorReply { get; set; }
        public virtual string OriginatorData { get; set; }
        public virtual DateTime? OriginatorProcessed { get; set; }

    #endregion Public Properties


    #region Public Static Members

        /// <summary>Returns a description for the given Issue attribute.
        /// </summary>
        public static string GetPropertyLabel(GeminiConstant.IssueAttribute iaIssueAttribute) {
            // Maps an attribute to its column label; attributes without a case return an empty
            // string. Priority, severity and status share the label of their sequence variants,
            // and the singular and plural component attributes share one label.
            String strLabel = "";
            switch (iaIssueAttribute) {
                case GeminiConstant.IssueAttribute.IssueID :
                    strLabel = "Issue ID";
                    break;
                case GeminiConstant.IssueAttribute.IssueKey :
                    strLabel = "Issue";
                    break;
                case GeminiConstant.IssueAttribute.ProjectID :
                    strLabel = "Project ID";
                    break;
                case GeminiConstant.IssueAttribute.ProjectCode :
                    strLabel = "Project";
                    break;
                case GeminiConstant.IssueAttribute.ProjectName :
                    strLabel = "Project Name";
                    break;
                case GeminiConstant.IssueAttribute.Age:
                    strLabel = "Age";
                    break;
                case GeminiConstant.IssueAttribute.Progress:
                    strLabel = "Progress";
                    break;
                case GeminiConstant.IssueAttribute.TimeRemaining:
                    strLabel = "Time Remaining";
                    break;
                case GeminiConstant.IssueAttribute.ExcessTime:
                    strLabel = "Excess Time";
                    break;
                case GeminiConstant.IssueAttribute.IssueSummary :
                    strLabel = "Summary";
                    break;
                case GeminiConstant.IssueAttribute.IssueLongDesc :
                    strLabel = "Description";
                    break;
                case GeminiConstant.IssueAttribute.ReportedBy :
                    strLabel = "Reporter";
                    break;
                case GeminiConstant.IssueAttribute.ReportedByUsername :
                    strLabel = "Reported By";
                    break;
                case GeminiConstant.IssueAttribute.AssignedTo :
                    strLabel = "Assignee";
                    break;
                case GeminiConstant.IssueAttribute.AssignedToUsername :
                    strLabel = "Assigned To";
                    break;
                case GeminiConstant.IssueAttribute.IssueType :
                    strLabel = "Type ID";
                    break;
                case GeminiConstant.IssueAttribute.IssueTypeDesc :
                    strLabel = "Type";
                    break;
                case GeminiConstant.IssueAttribute.IssuePriority :
                // The sequence attribute shares this label, which matches GetSortPropertyName's
                // swap of ID for sequence when sorting.
                case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                    strLabel = "Priority ID";
                    break;
                case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                    strLabel = "Priority";
                    break;
                case GeminiConstant.IssueAttribute.IssueSeverity :
                case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                    strLabel = "Severity ID";
                    break;
                case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                    strLabel = "Severity";
                    break;
                case GeminiConstant.IssueAttribute.IssueStatus :
                case GeminiConstant.IssueAttribute.IssueStatusSequence :
                    strLabel = "Status ID";
                    break;
                case GeminiConstant.IssueAttribute.IssueStatusDesc :
                    strLabel = "Status";
                    break;
                case GeminiConstant.IssueAttribute.IssueResolution :
                    strLabel = "Resolution ID";
                    break;
                case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                    strLabel = "Resolution";
                    break;
                case GeminiConstant.IssueAttribute.RiskLevel :
                    strLabel = "Risk Level ID";
                    break;
                case GeminiConstant.IssueAttribute.RiskLevelDesc :
                    strLabel = "Risk Level";
                    break;
                case GeminiConstant.IssueAttribute.Votes :
                    strLabel = "Votes";
                    break;
                case GeminiConstant.IssueAttribute.FixedInVersion :
                    strLabel = "Fixed In Ver.";
                    break;
                case GeminiConstant.IssueAttribute.FixedInVersionName :
                    strLabel = "Fixed In Ver. Name";
                    break;
                case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                    strLabel = "Fixed In Ver. No.";
                    break;
                case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                    strLabel = "Fixed In Ver. Desc.";
                    break;
                case GeminiConstant.IssueAttribute.ComponentID :
                // ComponentID and ComponentsID resolve to the same joined value in the formatters,
                // so they get the same label.
                case GeminiConstant.IssueAttribute.ComponentsID :
                    strLabel = "Component ID";
                    break;
                case GeminiConstant.IssueAttribute.ComponentName :
                case GeminiConstant.IssueAttribute.ComponentsName :
                    strLabel = "Component";
                    break;
                case GeminiConstant.IssueAttribute.ComponentDesc :
                case GeminiConstant.IssueAttribute.ComponentsDesc :
                    strLabel = "Component Desc.";
                    break;
                case GeminiConstant.IssueAttribute.IsPrivate :
                    strLabel = "Is Private";
                    break;
                case GeminiConstant.IssueAttribute.PercentComplete :
                    strLabel = "Percent Complete";
                    break;
                case GeminiConstant.IssueAttribute.EstimateDays :
                    strLabel = "Estimate Days";
                    break;
                case GeminiConstant.IssueAttribute.EstimateHours :
                    strLabel = "Estimate Hours";
                    break;
                case GeminiConstant.IssueAttribute.EstimateMinutes :
                    strLabel = "Estimate Minutes";
                    break;
                case GeminiConstant.IssueAttribute.DaysLogged :
                    strLabel = "Days Logged";
                    break;
                case GeminiConstant.IssueAttribute.HoursLogged :
                    strLabel = "Hours Logged";
                    break;
                case GeminiConstant.IssueAttribute.MinutesLogged :
                    strLabel = "Minutes Logged";
                    break;
                case GeminiConstant.IssueAttribute.TotalLogged :
                    strLabel = "Time Logged";
                    break;
                case GeminiConstant.IssueAttribute.UserData1 :
                    strLabel = "User Data 1";
                    break;
                case GeminiConstant.IssueAttribute.UserData2 :
                    strLabel = "User Data 2";
                    break;
                case GeminiConstant.IssueAttribute.UserData3 :
                    strLabel = "User Data 3";
                    break;
                case GeminiConstant.IssueAttribute.StartDate :
                    strLabel = "Start Date";
                    break;
                case GeminiConstant.IssueAttribute.DueDate :
                    strLabel = "Due Date";
                    break;
                case GeminiConstant.IssueAttribute.DateCreated :
                    strLabel = "Created";
                    break;
                case GeminiConstant.IssueAttribute.DateRevised :
                    strLabel = "Revised";
                    break;
                case GeminiConstant.IssueAttribute.ResolvedDate :
                    strLabel = "Resolved";
                    break;
                case GeminiConstant.IssueAttribute.ClosedDate :
                    strLabel = "Closed";
                    break;
                case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                    strLabel = "Affected Ver. Desc.";
                    break;
                case GeminiConstant.IssueAttribute.AffectedVersionsID :
                    strLabel = "Affected Ver. ID";
                    break;
                case GeminiConstant.IssueAttribute.AffectedVersionsName :
                    strLabel = "Affected Ver. Name";
                    break;
                case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                    strLabel = "Affected Ver. Number";
                    break;
                case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                    strLabel = "Resource Fullname";
                    break;
                case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                    strLabel = "Resource User Name";
                    break;
                case GeminiConstant.IssueAttribute.IssueResourcesID :
                    strLabel = "Resource ID";
                    break;
                case GeminiConstant.IssueAttribute.DaysLeft :
                    strLabel = "Days Left";
                    break;
            }
            return strLabel;
        }


        /// <summary>Returns a bool which indicates if the given Issue attribute can be sorted.
        /// </summary>
        public static bool CanSortByAttribute(GeminiConstant.IssueAttribute iaAttribute) {
            // Values computed on read (days left, age, remaining time, excess time and total
            // logged time) report false. Every other attribute, including values with no case
            // here, reports true.
            switch (iaAttribute) {
                case GeminiConstant.IssueAttribute.DaysLeft :
                case GeminiConstant.IssueAttribute.Age :
                case GeminiConstant.IssueAttribute.TimeRemaining :
                case GeminiConstant.IssueAttribute.ExcessTime :
                case GeminiConstant.IssueAttribute.TotalLogged :
                    return false;
                default :
                    return true;
            }
        }


        public static string GetPropertyName(GeminiConstant.IssueAttribute iaAttribute) {
            // Returns the enum member's name, which GetPropertyValue uses as the property name for
            // reflection. An undefined value gives null, and that lookup then throws
            // ArgumentNullException, so the attribute must be a defined member.
            return Enum.GetName(typeof(GeminiConstant.IssueAttribute), iaAttribute);
        }

        public static string GetSortPropertyName(GeminiConstant.IssueAttribute iaAttribute) {
            // Swaps priority, severity and status for their sequence attributes, so sorting
            // follows the stored sequence order rather than the ID numbers. Every other attribute,
            // including the Desc ones, keeps its own name.
            switch (iaAttribute) {
                case GeminiConstant.IssueAttribute.IssuePriority :
                    iaAttribute = GeminiConstant.IssueAttribute.IssuePrioritySequence;
                    break;
                case GeminiConstant.IssueAttribute.IssueSeverity :
                    iaAttribute = GeminiConstant.IssueAttribute.IssueSeveritySequence;
                    break;
                case GeminiConstant.IssueAttribute.IssueStatus :
                    iaAttribute = GeminiConstant.IssueAttribute.IssueStatusSequence;
                    break;
                case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                case GeminiConstant.IssueAttribute.IssueStatusDesc :
                default :
                    break;
            }

            return Enum.GetName(typeof(GeminiConstant.IssueAttribute), iaAttribute);
        }

        public static bool HasProperty(string strPropertyName) {
            // Any name starting with "CF_" is accepted without a lookup. Other names must match a
            // public property of IssueEN exactly, case included. A null name throws at StartsWith.
            var strCFName = strPropertyName;
            if (strCFName.StartsWith("CF_")) {
                return true;
            }
            // A new instance is built only to obtain its type for the reflection lookup below.
            IssueEN ienFakeIssue = new IssueEN();
            PropertyInfo piIssue = ienFakeIssue.GetType().GetProperty(strPropertyName);
            if (piIssue != null) {
                return true;
            }
            return false;
        }

        public static List<GenericEN> GetIssuePropertiesForDisplay() {
            List<GenericEN> aPropTypes = new List<GenericEN>();
            // Enum.GetValues returns the members sorted by value. Each one is unboxed to int,
            // which requires the enum's underlying type to be int.
            Array arrPropList = Enum.GetValues(typeof(GeminiConstant.IssueAttribute));
            foreach (int propType in arrPropList) {
                // Filters out the created and revised date strings, the fixed-in-version order,
                // archived and released fields, and the separate hours and minutes logged. Each
                // remaining attribute adds one GenericEN.
                if (propType != (int)GeminiConstant.IssueAttribute.DateCreatedString && 
                    propType != (int)GeminiConstant.IssueAttribute.DateRevisedString && 
                    propType != (int)GeminiConstant.IssueAttribute.FixedInVersionOrder &&
                    propType != (int)GeminiConstant.IssueAttribute.FixedInVersionArchived &&
                    propType != (int)GeminiConstant.IssueAttribute.FixedInVersionReleased && 
                    propType != (int)GeminiConstant.IssueAttribute.HoursLogged && 
                    propType != (int)GeminiConstant.IssueAttribute.MinutesLogged) {
                    String strPropName = Enum.GetName(typeof(GeminiConstant.IssueAttribute), propType);
                    // The enum name is passed as both constructor arguments.
                    GenericEN propType2 = new GenericEN(strPropName, strPropName);
                    aPropTypes.Add(propType2);
                }
            }

            // Drops the last two entries in value order, whichever attributes those are after
            // filtering. At least two entries must remain by this point, or RemoveAt throws
            // ArgumentOutOfRangeException.
            aPropTypes.RemoveAt(aPropTypes.Count - 1);
            aPropTypes.RemoveAt(aPropTypes.Count - 1);
            
            return aPropTypes;
        }

        public static GeminiConstant.IssueAttribute GetIssueAttribute(string strEnumText) {
            // Case-insensitive parse. An unknown name throws ArgumentException, and a numeric
            // string parses to that value even if no member has it.
            return (GeminiConstant.IssueAttribute)Enum.Parse(typeof(GeminiConstant.IssueAttribute), strEnumText, true);
        }

        /// <summary>
        /// Builds one ChangeLogEN for each differing field, passing the label, the current value
        /// and the previous value in that order. Entries come out in the order of the checks below,
        /// and an empty list means no tracked field changed. Both issues must be non-null.
        /// </summary>
        public static ArrayList GetChangeLog(IssueEN ieCurrent, IssueEN iePrevious) {
            
            ArrayList alChangeLogEntries = new ArrayList();

            if (ieCurrent.IssueSummary != iePrevious.IssueSummary) {
                // The summary is compared in full, but both sides go through GetMaxString before
                // being logged.
                alChangeLogEntries.Add(new ChangeLogEN("Title", GetMaxString(ieCurrent.IssueSummary), GetMaxString(iePrevious.IssueSummary)));
            }
            // A component change is detected on the joined IDs but logged with the joined names,
            // so renaming a component while keeping its ID produces no entry.
            if (ieCurrent.ComponentID != iePrevious.ComponentID) {
                alChangeLogEntries.Add(new ChangeLogEN("Component", ieCurrent.ComponentName, iePrevious.ComponentName));
            }
            // The fixed-in version is detected and logged through its number string, not through
            // the FixedInVersion ID.
            if (ieCurrent.FixedInVersionNumber != iePrevious.FixedInVersionNumber) {
                alChangeLogEntries.Add(new ChangeLogEN("Fixed in Version", ieCurrent.FixedInVersionNumber, iePrevious.FixedInVersionNumber));
            }
            // These checks compare the description strings the caller filled in. An ID change
            // whose description was not refreshed produces no entry.
            if (ieCurrent.IssueTypeDesc != iePrevious.IssueTypeDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Type", ieCurrent.IssueTypeDesc, iePrevious.IssueTypeDesc));
            }
            if (ieCurrent.IssuePriorityDesc != iePrevious.IssuePriorityDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Priority", ieCurrent.IssuePriorityDesc, iePrevious.IssuePriorityDesc));
            }
            if (ieCurrent.IssueSeverityDesc != iePrevious.IssueSeverityDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Severity", ieCurrent.IssueSeverityDesc, iePrevious.IssueSeverityDesc));
            }
            if (ieCurrent.IssueStatusDesc != iePrevious.IssueStatusDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Status", ieCurrent.IssueStatusDesc, iePrevious.IssueStatusDesc));
            }
            if (ieCurrent.IssueResolutionDesc != iePrevious.IssueResolutionDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Resolution", ieCurrent.IssueResolutionDesc, iePrevious.IssueResolutionDesc));
            }
            if (ieCurrent.RiskLevelDesc != iePrevious.RiskLevelDesc) {
                alChangeLogEntries.Add(new ChangeLogEN("Risk Level", ieCurrent.RiskLevelDesc, iePrevious.RiskLevelDesc));
            }
            // A year of 1 is the default date the constructor leaves. The StartDate and DueDate
            // setters turn it into the short-date form of year 1, and these four steps blank such
            // strings on both issues, changing the objects that were passed in. They must run
            // before the string comparisons below, or an unset date would be logged as a real one.
            if (ieCurrent.DueDate.Year == 1) {
                ieCurrent.DueDateString = "";
            }
            if (iePrevious.DueDate.Year == 1) {
                iePrevious.DueDateString = "";
            }
            if (ieCurrent.StartDate.Year == 1) {
                ieCurrent.StartDateString = "";
            }
            if (iePrevious.StartDate.Year == 1) {
                iePrevious.StartDateString = "";
            }
            // Dates are compared through their short-date strings, so a change in the time of day
            // alone produces no entry.
            if (ieCurrent.DueDateString != iePrevious.DueDateString) {
                alChangeLogEntries.Add(new ChangeLogEN("Due Date", ieCurrent.DueDateString, iePrevious.DueDateString));
            }
            if (ieCurrent.StartDateString != iePrevious.StartDateString) {
                alChangeLogEntries.Add(new ChangeLogEN("Start Date", ieCurrent.StartDateString, iePrevious.StartDateString));
            }
            // The three estimate parts are logged separately, so changing 2h to 3h 30m adds both
            // an Estimate Hours entry and an Estimate Minutes entry.
            if (ieCurrent.EstimateDays != iePrevious.EstimateDays) {
                alChangeLogEntries.Add(new ChangeLogEN("Estimate Days", ieCurrent.EstimateDays.ToString(), iePrevious.EstimateDays.ToString()));
            }
            if (ieCurrent.EstimateHours != iePrevious.EstimateHours) {
                alChangeLogEntries.Add(new ChangeLogEN("Estimate Hours", ieCurrent.EstimateHours.ToString(), iePrevious.EstimateHours.ToString()));
            }
            if (ieCurrent.EstimateMinutes != iePrevious.EstimateMinutes) {
                alChangeLogEntries.Add(new ChangeLogEN("Estimate Minutes", ieCurrent.EstimateMinutes.ToString(), iePrevious.EstimateMinutes.ToString()));
            }
            // Visibility is read from the field and logged as its number. The member type is not
            // compared.
            if (ieCurrent.m_Visibility != iePrevious.m_Visibility) {
                alChangeLogEntries.Add(new ChangeLogEN("Visibility", ieCurrent.m_Visibility.ToString(), iePrevious.m_Visibility.ToString()));
            }
            // Detected on the sorted version IDs, logged with the version numbers.
            if (ieCurrent.AffectedVersionsID != iePrevious.AffectedVersionsID) {
                alChangeLogEntries.Add(new ChangeLogEN("Affected Versions", ieCurrent.AffectedVersionsNumber, iePrevious.AffectedVersionsNumber));
            }
            // Detected on the user IDs joined in stored list order, logged with full names.
            if (ieCurrent.IssueResourcesID != iePrevious.IssueResourcesID) {
                alChangeLogEntries.Add(new ChangeLogEN("Assigned Resources", ieCurrent.IssueResourcesFullName, iePrevious.IssueResourcesFullName));
            }
            // PercentageComplete is logged as a plain number without a percent sign.
            if (ieCurrent.PercentageComplete != iePrevious.PercentageComplete) {
                alChangeLogEntries.Add(new ChangeLogEN("Percentage Complete", ieCurrent.PercentageComplete.ToString(), iePrevious.PercentageComplete.ToString()));
            }
            return alChangeLogEntries;
        }

        /// <summary>Returns a description for the given Issue attribute.
        /// <para></para></summary>
        public static string GetPropertyLabel(string strPropName) {
            // Label lookup by property name, case-sensitive; unknown names return an empty string.
            // Some labels differ from the enum overload: IssueType maps to "Type" here but "Type
            // ID" there, the Desc names get a "Desc" suffix, and there are no cases for affected
            // versions, resources or DaysLeft.
            String strLabel = "";
            switch (strPropName) {
                case "IssueID" :
                    strLabel = "Issue ID";
                    break;
                case "IssueKey":
                    strLabel = "Issue";
                    break;
                case "ProjectID" :
                    strLabel = "Project ID";
                    break;
                case "ProjectCode":
                    strLabel = "Project";
                    break;
                case "ProjectName" :
                    strLabel = "Project Name";
                    break;
                case "Age" :
                    strLabel = "Age";
                    break;
                case "Progress" :
                    strLabel = "Progress";
                    break;
                case "TimeRemaining" :
                    strLabel = "Time Remaining";
                    break;
                case "ExcessTime" :
                    strLabel = "Excess Time";
                    break;
                case "IssueSummary" :
                    strLabel = "Summary";
                    break;
                case "IssueLongDesc" :
                    strLabel = "Description";
                    break;
                case "ReportedBy" :
                    strLabel = "Reporter";
                    break;
                case "ReportedByUsername" :
                    strLabel = "Reported By";
                    break;
                case "AssignedTo" :
                    strLabel = "Assignee";
                    break;
                case "AssignedToUsername" :
                    strLabel = "Assigned To";
                    break;
                case "IssueType" :
                    strLabel = "Type";
                    break;
                case "IssueTypeDesc" :
                    strLabel = "Type Desc";
                    break;
                case "IssuePriority" :
                    strLabel = "Priority";
                    break;
                case "IssueSeveritySequence" :
                    strLabel = "Severity Sequence";
                    break;
                case "IssueStatusSequence" :
                    strLabel = "Status Sequence";
                    break;
                case "IssuePrioritySequence" :
                    strLabel = "Priority Sequence";
                    break;
                case "IssuePriorityDesc" :
                    strLabel = "Priority Desc";
                    break;
                case "IssueSeverity" :
                    strLabel = "Severity";
                    break;
                case "IssueSeverityDesc" :
                    strLabel = "Severity Desc";
                    break;
                case "IssueStatus" :
                    strLabel = "Status";
                    break;
                case "IssueStatusDesc" :
                    strLabel = "Status Desc";
                    break;
                case "IssueResolution" :
                    strLabel = "Resolution";
                    break;
                case "IssueResolutionDesc" :
                    strLabel = "Resolution Desc";
                    break;
                case "RiskLevel" :
                    strLabel = "Risk Level";
                    break;
                case "RiskLevelDesc" :
                    strLabel = "Risk Level Desc";
                    break;
                case "Votes" :
                    strLabel = "Votes";
                    break;
                case "FixedInVersion" :
                    strLabel = "Fixed In Ver.";
                    break;
                case "FixedInVersionName" :
                    strLabel = "Fixed In Ver. Name";
                    break;
                case "FixedInVersionNumber" :
                    strLabel = "Fixed In Ver. No.";
                    break;
                case "FixedInVersionDesc" :
                    strLabel = "Fixed In Ver. Desc.";
                    break;
                case "ComponentID" :
                case "ComponentsID" :
                    strLabel = "Component ID";
                    break;
                case "ComponentName":
                case "ComponentsName" :
                    strLabel = "Component";
                    break;
                case "ComponentDesc" :
                case "ComponentsDesc" :
                    strLabel = "Component Desc.";
                    break;
                case "IsPrivate" :
                    strLabel = "Is Private";
                    break;
                case "PercentComplete" :
                    strLabel = "Percent Complete";
                    break;
                case "EstimateDays" :
                    strLabel = "Estimate Days";
                    break;
                case "EstimateHours" :
                    strLabel = "Estimate Hours";
                    break;
                case "EstimateMinutes" :
                    strLabel = "Estimate Minutes";
                    break;
                case "DaysLogged" :
                    strLabel = "Days Logged";
                    break;
                case "HoursLogged" :
                    strLabel = "Hours Logged";
                    break;
                case "MinutesLogged" :
                    strLabel = "Minutes Logged";
                    break;
                case "TotalLogged" :
                    strLabel = "Time Logged";
                    break;
                case "UserData1" :
                    strLabel = "User Data 1";
                    break;
                case "UserData2" :
                    strLabel = "User Data 2";
                    break;
                case "UserData3" :
                    strLabel = "User Data 3";
                    break;
                case "StartDate" :
                    strLabel = "Start Date";
                    break;
                case "DueDate" :
                    strLabel = "Due Date";
                    break;
                case "DateCreated" :
                    strLabel = "Created";
                    break;
                case "DateRevised" :
                    strLabel = "Revised";
                    break;
                case "ResolvedDate" :
                    strLabel = "Resolved";
                    break;
                case "ClosedDate" :
                    strLabel = "Closed";
                    break;
            }
            return strLabel;
        }

        private static int[] FormatTime(int iMinutesWorked) {
            // Splits a minute count into hours and leftover minutes, so 135 gives [2, 15]. Integer
            // division truncates toward zero, which would make both parts negative for a negative
            // count; the callers pass TimeRemaining and ExcessTime, which are never below 0.
            int[] iTimeFormatted = new int[2];        	
            int iHoursWorked;
            iHoursWorked = iMinutesWorked / 60;
            iMinutesWorked = iMinutesWorked - (iHoursWorked * 60);
            iTimeFormatted[0] = iHoursWorked;
            iTimeFormatted[1] = iMinutesWorked;
            return iTimeFormatted;
        }

        private static string EncodeHtml(string strText) {
            // Standard HTML encoding through WebUtility. Most text values in the HTML output pass
            // through here; the summary and description use GeminiHelper.ProcessText instead.
            return WebUtility.HtmlEncode(strText);
        }

    #endregion  Public Static Members


    #region Public Instance Members

        /// <summary> Searches issue summary, issue long description, and issue comments
        /// Returns true after searching returns true for each of the keywords
        /// </summary>
        public virtual bool HasKeyword(string[] astrKeywords) {
            // Returns false for null and for arrays with zero or one keyword. HasKeyword(string)
            // relies on this: a search term without '%' splits into a single element only after
            // its own direct checks have already failed.
            if (astrKeywords == null || astrKeywords.Length <= 1) {
                return false;
            }
            int iFoundKeywords = 0;
            // Each keyword is counted at most once, at the first place it is found: summary, then
            // description, then comments, then custom fields. The issue matches only when every
            // keyword was found. For example, ["DISK", "FULL"] against the summary "Disk is full"
            // finds 2 of 2 and returns true.
            foreach (string strKeyword in astrKeywords) {
                // Comparison is case-insensitive, using ToUpper with the current culture on both
                // sides.
                string strKeywordUpper = strKeyword.ToUpper();
                if (IssueSummary.ToUpper().IndexOf(strKeywordUpper) != -1) {
                    iFoundKeywords++;
                } else if (IssueLongDesc.ToUpper().IndexOf(strKeywordUpper) != -1) {
                    iFoundKeywords++;
                } else {
                    // Each access to IssueComments builds a fresh sorted copy, so this block sorts
                    // the comments twice for every keyword that reaches it.
                    if (IssueComments.Length > 0) {
                        // Remembers the count, so a hit in the comments can skip the custom-field
                        // search through continue.
                        int iPreviousKeywordsFound = iFoundKeywords;
                        foreach (IssueCommentEN ieComment in IssueComments) {
                            if (ieComment.Comment.ToUpper().IndexOf(strKeywordUpper) != -1) {
                                iFoundKeywords++;
                                break;
                            }
                        }
                        if (iPreviousKeywordsFound != iFoundKeywords) {
                            continue;
                        }
                    }
                    // Reached when there are no comments or none of them matched the keyword.
                    if (IssueCustomFieldData.Length > 0) {
                        foreach (CustomFieldDataEN ieCustomField in IssueCustomFieldData) {
                            if (ieCustomField.CustomFieldFormattedData.ToUpper().IndexOf(strKeywordUpper) != -1) {
                                iFoundKeywords++;
                                break;
                            }
                        }
                    }
                }
            }
            // Compares the number of keywords found with the number asked for. A keyword repeated
            // in the array is counted again on each occurrence.
            return iFoundKeywords == astrKeywords.Length;
        }

        /// <summary> Searches issue summary, issue long description, and issue comments
        /// Use this overload where issue number isn't checked as part of the search
        /// </summary>
        public virtual bool HasKeyword(string strKeyword) {
            
            // Uppercases once for all the checks below. A null keyword throws here.
            strKeyword = strKeyword.ToUpper();
            if (IssueSummary.ToUpper().IndexOf(strKeyword) != -1)
                return true;
            if (IssueLongDesc.ToUpper().IndexOf(strKeyword) != -1)
                return true;
            // Walks the stored comment list directly, which avoids the sorted copy that
            // IssueComments builds.
            if (m_Comments.Count > 0) {
                foreach (IssueCommentEN ieComment in m_Comments) {
                    if (ieComment.Comment.ToUpper().IndexOf(strKeyword) != -1) {
                        return true;
                    }
                }
            }
            // Custom fields are searched through their formatted data, so the match uses the
            // displayed text rather than any raw value.
            if (m_CustomFieldData.Count > 0) {
                foreach (CustomFieldDataEN ieCustomField in m_CustomFieldData) {
                    if (ieCustomField.CustomFieldFormattedData.ToUpper().IndexOf(strKeyword) != -1) {
                        return true;
                    }
                }
            }
            // Fallback for a multi-word search joined by '%'. For example, "DISK%FULL" that
            // matched nowhere as a whole is split into "DISK" and "FULL", and the array overload
            // then requires each part to appear somewhere. The parts are already uppercase at this
            // point.
            return HasKeyword(strKeyword.Split('%'));
        }


        /// <summary>
        /// Returns the first entry with the given ID in stored order. When none matches, a new
        /// empty CustomFieldDataEN is returned instead of null, so callers can read it without a
        /// null check.
        /// </summary>
        public virtual CustomFieldDataEN GetCustomFieldData(int iCustomFieldID) {
            foreach (CustomFieldDataEN customFeild in m_CustomFieldData) {
                if (customFeild.CustomFieldID == iCustomFieldID) {
                    return customFeild;
                }
            }
            return new CustomFieldDataEN();
        }



        /// <summary> Fetches a property from an Issue Entity
        /// </summary>
        public virtual object GetPropertyValue(GeminiConstant.IssueAttribute iaProperty) {
            // Resolves the attribute to the property of the same name through reflection on the
            // runtime type, so overrides in derived types are used. Attributes with no matching
            // property return null, and value types come back boxed.
            object strValue = null;
            String strPropName = GetPropertyName(iaProperty);
            PropertyInfo propertyInfo = GetType().GetProperty(strPropName);
            if (propertyInfo != null) {
                strValue = propertyInfo.GetGetMethod().Invoke(this, null);
            }
            return strValue;
        }


        /// <summary> Returns a formatted value of the given Issue attribute
        /// </summary>
        public virtual string GetFormattedPropertyValue(GeminiConstant.IssueAttribute iaProperty, GeminiConstant.OutputType otOutputType, string strFullURL) {
            // Builds the display text for one attribute in the requested output. HTML wraps IDs
            // and keys in links under strFullURL, encodes text, and renders priority, severity and
            // status as images. Excel and Windows return plain text, with ID attributes replaced
            // by their descriptions and dates formatted through FormatDateTime instead of
            // FormatDate. Attributes without a case, and other output types, give an empty string.
            String strValue = "";
            if (otOutputType == GeminiConstant.OutputType.HTML) {
                switch (iaProperty) {
                    case GeminiConstant.IssueAttribute.IssueID :
                        // Links are built by appending relative page paths to strFullURL, so
                        // strFullURL must end with the separator the page paths expect.
                        strValue = string.Format("<a href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\">{3}</a>", strFullURL, IssueID, ProjectID, IssueID);
                        break;
                    case GeminiConstant.IssueAttribute.IssueKey :
                        // An unrestricted issue gets a plain link. A restricted one gets a link
                        // titled Private, followed by a lock image whose path is built from
                        // strFullURL.
                        if (!HasRestrictedVisibility) {
                            strValue = string.Format("<a valign='middle' href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\">{3}</a> &nbsp;", strFullURL, IssueID, ProjectID, EncodeHtml(IssueKey));
                        } else {
                            string strImage = string.Format("<span valign='middle' class='background'><img id='imgprivate' align='top' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">", strFullURL + "images/Lock.png", "Private issue", "Private issue");
                            strValue = string.Format("<a href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\" title=\"Private\">{3}</a>&nbsp;</div>", strFullURL, IssueID, ProjectID, EncodeHtml(IssueKey)) + strImage;
                        }
                        break;
                    case GeminiConstant.IssueAttribute.ProjectID :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, ProjectID);
                        break;
                    case GeminiConstant.IssueAttribute.ProjectCode :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, EncodeHtml(ProjectCode));
                        break;
                    case GeminiConstant.IssueAttribute.ProjectName :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, EncodeHtml(ProjectName));
                        break;
                    case GeminiConstant.IssueAttribute.Age :
                        strValue = Age.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.PercentComplete :
                    case GeminiConstant.IssueAttribute.Progress :
                        int iProgress = Progress;
                        // The bar is 50 pixels wide and the fill is half the percentage in pixels,
                        // using integer division: 70% gives a 35-pixel fill and 45% gives 22.
                        strValue = string.Format("<div style='position: relative; border: 1px solid #e2e0e0; width:50px;'><div style='position: absolute; top: 0; left: 0; height: 100%; width:{0}px; background-color:#33cc33;'></div><div style='text-align: center; position: relative;width:50px;'>{1}%</div></div>", iProgress/2, iProgress);
                        break;
                    case GeminiConstant.IssueAttribute.TimeRemaining :
                        // Remaining minutes are split into hours and minutes, so 135 shows as "2h
                        // 15m".
                        int[] iTimeFormattedRemaining = FormatTime(TimeRemaining);
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", iTimeFormattedRemaining[0], iTimeFormattedRemaining[1]);
                        break;
                    case GeminiConstant.IssueAttribute.ExcessTime :
                        int[] iTimeFormattedExcess = FormatTime(ExcessTime);
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", iTimeFormattedExcess[0], iTimeFormattedExcess[1]);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSummary :
                        // The summary and the description go through GeminiHelper.ProcessText with
                        // the EnableHTMLPosts setting instead of EncodeHtml.
                        strValue = GeminiHelper.ProcessText(IssueSummary, GeminiHelper.ApplicationSettings.EnableHTMLPosts);
                        break;
                    case GeminiConstant.IssueAttribute.IssueLongDesc :
                        strValue = GeminiHelper.ProcessText(IssueLongDesc, GeminiHelper.ApplicationSettings.EnableHTMLPosts);
                        break;
                    case GeminiConstant.IssueAttribute.ReportedBy :
                        strValue = ReportedBy.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ReportedByUsername :
                        strValue = EncodeHtml(ReportedByUsername);
                        break;
                    case GeminiConstant.IssueAttribute.AssignedTo :
                        // AssignedTo is already the joined ID string, so ToString returns it
                        // unchanged.
                        strValue = AssignedTo.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.AssignedToUsername :
                        strValue = EncodeHtml(AssignedToUsername);
                        break;
                    case GeminiConstant.IssueAttribute.IssueType :
                        // The description is used as both the title and the alt text of the image.
                        strValue = string.Format("<img border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssueTypeImagePath)
                                                    , EncodeHtml(IssueTypeDesc)
                                                    , EncodeHtml(IssueTypeDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueTypeDesc :
                        strValue = EncodeHtml(IssueTypeDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriority :
                    case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                        strValue = string.Format("<img class='priority' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssuePriorityImagePath)
                                                    , EncodeHtml(IssuePriorityDesc)
                                                    , EncodeHtml(IssuePriorityDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                        strValue = EncodeHtml(IssuePriorityDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverity :
                    case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                        strValue = string.Format("<img class='severity' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssueSeverityImagePath)
                                                    , EncodeHtml(IssueSeverityDesc)
                                                    , EncodeHtml(IssueSeverityDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                        strValue = EncodeHtml(IssueSeverityDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatus :
                    case GeminiConstant.IssueAttribute.IssueStatusSequence :
                        // The status is the only image followed by its description as visible text
                        // after a non-breaking space.
                        strValue = string.Format("<img class='status' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">&nbsp;{3}"
                                                    , EncodeHtml(IssueStatusImagePath)
                                                    , EncodeHtml(IssueStatusDesc)
                                                    , EncodeHtml(IssueStatusDesc)
                                                    , EncodeHtml(IssueStatusDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatusDesc :
                        strValue = EncodeHtml(IssueStatusDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolution :
                        strValue = IssueResolution.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                        strValue = EncodeHtml(IssueResolutionDesc);
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevel :
                        strValue = RiskLevel.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevelDesc :
                        strValue = EncodeHtml(RiskLevelDesc);
                        break;
                    case GeminiConstant.IssueAttribute.Votes :
                        strValue = Votes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersion :
                        strValue = FixedInVersion.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionName :
                        strValue = EncodeHtml(FixedInVersionName);
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                        strValue = EncodeHtml(FixedInVersionNumber);
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                        strValue = EncodeHtml(FixedInVersionDesc);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        // The joined ID lists are inserted as they are, without EncodeHtml.
                        strValue = ComponentID;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        strValue = EncodeHtml(ComponentName);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        strValue = EncodeHtml(ComponentDesc);
                        break;
                    case GeminiConstant.IssueAttribute.EstimatedEffort :
                        // EstimatedEffort shows hours and minutes only; EstimateDays is not part
                        // of it.
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", EstimateHours, EstimateMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.EstimateDays :
                        strValue = EstimateDays.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateHours :
                        strValue = EstimateHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateMinutes :
                        strValue = EstimateMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.HoursLogged :
                        // Reading LoggedHours here can trigger the one-time time-entry
                        // calculation.
                        strValue = LoggedHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.MinutesLogged :
                        strValue = LoggedMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.TotalLogged :
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", LoggedHours, LoggedMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.UserData1 :
                        strValue = EncodeHtml(UserData1);
                        break;
                    case GeminiConstant.IssueAttribute.UserData2 :
                        strValue = EncodeHtml(UserData2);
                        break;
                    case GeminiConstant.IssueAttribute.UserData3 :
                        strValue = EncodeHtml(UserData3);
                        break;
                    case GeminiConstant.IssueAttribute.StartDate :
                        // HTML dates use GeminiHelper.FormatDate, while the Excel and Windows
                        // branches use FormatDateTime.
                        strValue = GeminiHelper.FormatDate(StartDate);
                        break;
                    case GeminiConstant.IssueAttribute.DueDate :
                        strValue = GeminiHelper.FormatDate(DueDate);
                        break;
                    case GeminiConstant.IssueAttribute.DateCreated :
                        strValue = GeminiHelper.FormatDate(DateCreated);
                        break;
                    case GeminiConstant.IssueAttribute.DateRevised :
                        strValue = GeminiHelper.FormatDate(DateRevised);
                        break;
                    case GeminiConstant.IssueAttribute.ResolvedDate :
                        strValue = GeminiHelper.FormatDate(ResolvedDate);
                        break;
                    case GeminiConstant.IssueAttribute.ClosedDate :
                        strValue = GeminiHelper.FormatDate(ClosedDate);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                        strValue = EncodeHtml(AffectedVersionsDesc);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        strValue = AffectedVersionsID;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        strValue = EncodeHtml(AffectedVersionsName);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        strValue = EncodeHtml(AffectedVersionsNumber);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        strValue = IssueResourcesID;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        strValue = EncodeHtml(IssueResourcesFullName);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        strValue = EncodeHtml(IssueResourcesUserName);
                        break;
                    case GeminiConstant.IssueAttribute.DaysLeft :
                        // DaysLeft is handled only in the HTML branch. Excel and Windows return an
                        // empty string for it.
                        strValue = DaysLeft;
                        break;
                }
            }

            // A separate if rather than else-if. After the HTML branch it cannot match, so only
            // one branch ever fills the value.
            if (otOutputType == GeminiConstant.OutputType.Excel) {
                switch (iaProperty) {
                    case GeminiConstant.IssueAttribute.IssueID :
                        strValue = IssueID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueKey :
                        strValue = IssueKey;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectID :
                        strValue = ProjectID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ProjectCode :
                        strValue = ProjectCode;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectName :
                        strValue = ProjectName;
                        break;
                    case GeminiConstant.IssueAttribute.Age :
                        strValue = Age.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.PercentComplete :
                    case GeminiConstant.IssueAttribute.Progress :
                            // Text output shows the percentage with a percent sign and no bar, for
                            // example "70%".
                            strValue = string.Format("{0}%", Progress);
                        break;
                    case GeminiConstant.IssueAttribute.TimeRemaining :
                        int[] iTimeFormattedRemaining = FormatTime(TimeRemaining);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedRemaining[0], iTimeFormattedRemaining[1]);
                        break;
                    case GeminiConstant.IssueAttribute.ExcessTime :
                        int[] iTimeFormattedExcess = FormatTime(ExcessTime);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedExcess[0], iTimeFormattedExcess[1]);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSummary :
                        strValue = IssueSummary;
                        break;
                    case GeminiConstant.IssueAttribute.IssueLongDesc :
                        strValue = IssueLongDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ReportedBy :
                        strValue = ReportedBy.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ReportedByUsername :
                        strValue = ReportedByUsername;
                        break;
                    case GeminiConstant.IssueAttribute.AssignedTo :
                        strValue = AssignedTo.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.AssignedToUsername :
                        strValue = AssignedToUsername;
                        break;
                    case GeminiConstant.IssueAttribute.IssueType :
                        // In text output, the type, priority, severity and status IDs and their
                        // sequence variants all return the description, so an export shows names
                        // rather than numbers.
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueTypeDesc :
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriority :
                    case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverity :
                    case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatus :
                    case GeminiConstant.IssueAttribute.IssueStatusSequence :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatusDesc :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolution :
                        strValue = IssueResolution.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                        strValue = IssueResolutionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevel :
                        strValue = RiskLevel.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevelDesc :
                        strValue = RiskLevelDesc;
                        break;
                    case GeminiConstant.IssueAttribute.Votes :
                        strValue = Votes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersion :
                        strValue = FixedInVersion.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionName :
                        strValue = FixedInVersionName;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                        strValue = FixedInVersionNumber;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                        strValue = FixedInVersionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        strValue = ComponentID;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        strValue = ComponentName;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        strValue = ComponentDesc;
                        break;
                    case GeminiConstant.IssueAttribute.EstimatedEffort :
                        strValue = string.Format("{0}h {1}m", EstimateHours, EstimateMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.EstimateDays :
                        strValue = EstimateDays.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateHours :
                        strValue = EstimateHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateMinutes :
                        strValue = EstimateMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.HoursLogged :
                        strValue = LoggedHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.MinutesLogged :
                        strValue = LoggedMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.TotalLogged :
                        strValue = string.Format("{0}h {1}m", LoggedHours, LoggedMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.UserData1 :
                        strValue = UserData1;
                        break;
                    case GeminiConstant.IssueAttribute.UserData2 :
                        strValue = UserData2;
                        break;
                    case GeminiConstant.IssueAttribute.UserData3 :
                        strValue = UserData3;
                        break;
                    case GeminiConstant.IssueAttribute.StartDate :
                        // Text output uses FormatDateTime, which keeps more of the value than the
                        // FormatDate used for HTML.
                        strValue = GeminiHelper.FormatDateTime(StartDate);
                        break;
                    case GeminiConstant.IssueAttribute.DueDate :
                        strValue = GeminiHelper.FormatDateTime(DueDate);
                        break;
                    case GeminiConstant.IssueAttribute.DateCreated :
                        strValue = GeminiHelper.FormatDateTime(DateCreated);
                        break;
                    case GeminiConstant.IssueAttribute.DateRevised :
                        strValue = GeminiHelper.FormatDateTime(DateRevised);
                        break;
                    case GeminiConstant.IssueAttribute.ResolvedDate :
                        strValue = GeminiHelper.FormatDateTime(ResolvedDate);
                        break;
                    case GeminiConstant.IssueAttribute.ClosedDate :
                        strValue = GeminiHelper.FormatDateTime(ClosedDate);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc:
                        strValue = AffectedVersionsDesc;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        strValue = AffectedVersionsID;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        strValue = AffectedVersionsName;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        strValue = AffectedVersionsNumber;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        strValue = IssueResourcesID;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        strValue = IssueResourcesFullName;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        strValue = IssueResourcesUserName;
                        break;
                }
            } else if (otOutputType == GeminiConstant.OutputType.Windows) {
                switch (iaProperty) {
                    case GeminiConstant.IssueAttribute.IssueID :
                        strValue = IssueID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueKey :
                        strValue = IssueKey;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectID :
                        strValue = ProjectID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ProjectCode :
                        strValue = ProjectCode;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectName :
                        strValue = ProjectName;
                        break;
                    case GeminiConstant.IssueAttribute.Age :
                        strValue = Age.ToString();
                        break;
                        case GeminiConstant.IssueAttribute.PercentComplete :
                            case GeminiConstant.IssueAttribute.Progress :
                        strValue = string.Format("{0}%", Progress);
                        break;
                    case GeminiConstant.IssueAttribute.TimeRemaining :
                        int[] iTimeFormattedRemaining = FormatTime(TimeRemaining);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedRemaining[0], iTimeFormattedRemaining[1]);
                        break;
                    case GeminiConstant.IssueAttribute.ExcessTime :
                        int[] iTimeFormattedExcess = FormatTime(ExcessTime);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedExcess[0], iTimeFormattedExcess[1]);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSummary :
                        strValue = IssueSummary;
                        break;
                    case GeminiConstant.IssueAttribute.IssueLongDesc :
                        strValue = IssueLongDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ReportedBy :
                        strValue = ReportedBy.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ReportedByUsername :
                        strValue = ReportedByUsername;
                        break;
                    case GeminiConstant.IssueAttribute.AssignedTo :
                        strValue = AssignedTo.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.AssignedToUsername :
                        strValue = AssignedToUsername;
                        break;
                    case GeminiConstant.IssueAttribute.IssueType :
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueTypeDesc :
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriority :
                    case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverity :
                    case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatus :
                    case GeminiConstant.IssueAttribute.IssueStatusSequence :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatusDesc :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolution :
                        strValue = IssueResolution.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                        strValue = IssueResolutionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevel :
                        strValue = RiskLevel.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevelDesc :
                        strValue = RiskLevelDesc;
                        break;
                    case GeminiConstant.IssueAttribute.Votes :
                        strValue = Votes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersion :
                        strValue = FixedInVersion.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionName :
                        strValue = FixedInVersionName;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                        strValue = FixedInVersionNumber;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                        strValue = FixedInVersionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        strValue = ComponentID;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        strValue = ComponentName;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        strValue = ComponentDesc;
                        break;
                    case GeminiConstant.IssueAttribute.EstimatedEffort :
                        strValue = string.Format("{0}h {1}m", EstimateHours, EstimateMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.EstimateDays :
                        strValue = EstimateDays.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateHours :
                        strValue = EstimateHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateMinutes :
                        strValue = EstimateMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.HoursLogged :
                        strValue = LoggedHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.MinutesLogged :
                        strValue = LoggedMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.TotalLogged :
                        strValue = string.Format("{0}h {1}m", LoggedHours, LoggedMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.UserData1 :
                        strValue = UserData1;
                        break;
                    case GeminiConstant.IssueAttribute.UserData2 :
                        strValue = UserData2;
                        break;
                    case GeminiConstant.IssueAttribute.UserData3 :
                        strValue = UserData3;
                        break;
                    case GeminiConstant.IssueAttribute.StartDate :
                        strValue = GeminiHelper.FormatDateTime(StartDate);
                        break;
                    case GeminiConstant.IssueAttribute.DueDate :
                        strValue = GeminiHelper.FormatDateTime(DueDate);
                        break;
                    case GeminiConstant.IssueAttribute.DateCreated :
                        strValue = GeminiHelper.FormatDateTime(DateCreated);
                        break;
                    case GeminiConstant.IssueAttribute.DateRevised :
                        strValue = GeminiHelper.FormatDateTime(DateRevised);
                        break;
                    case GeminiConstant.IssueAttribute.ResolvedDate :
                        strValue = GeminiHelper.FormatDateTime(ResolvedDate);
                        break;
                    case GeminiConstant.IssueAttribute.ClosedDate :
                        strValue = GeminiHelper.FormatDateTime(ClosedDate);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                        strValue = AffectedVersionsDesc;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        strValue = AffectedVersionsID;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        strValue = AffectedVersionsName;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        strValue = AffectedVersionsNumber;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        strValue = IssueResourcesID;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        strValue = IssueResourcesFullName;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        strValue = IssueResourcesUserName;
                        break;
                }
            }

            return strValue;
        }

        /// <summary> Returns a formatted value of the given Issue attribute
        /// and its corresponding css class.
        /// </summary> 
        public virtual string GetFormattedPropertyValue(GeminiConstant.IssueAttribute iaProperty, GeminiConstant.OutputType otOutputType, string strFullURL, out string editableClass) {
            
            // Produces the same HTML and Excel values as the three-argument overload and also sets
            // a CSS class in editableClass for the attributes the caller can edit; every other
            // attribute leaves it empty. This overload has no Windows branch, so Windows output
            // returns an empty string here.
            String strValue = "";
            editableClass = "";
            if (otOutputType == GeminiConstant.OutputType.HTML) {
                switch (iaProperty) {
                    case GeminiConstant.IssueAttribute.IssueID :
                        strValue = string.Format("<a href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\">{3}</a>", strFullURL, IssueID, ProjectID, IssueID);
                        break;
                    case GeminiConstant.IssueAttribute.IssueKey :
                        if (!HasRestrictedVisibility) {
                            strValue = string.Format("<a valign='middle' href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\">{3}</a> &nbsp;", strFullURL, IssueID, ProjectID, EncodeHtml(IssueKey));
                        } else {
                            string strImage = string.Format("<span valign='middle' class='background'><img id='imgprivate' align='top' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">", strFullURL + "images/Lock.png" , "Private issue", "Private issue");
                            strValue = string.Format("<a href=\"{0}issue/ViewIssue.aspx?id={1}&PROJID={2}\" title=\"Private\">{3}</a>&nbsp;</div>", strFullURL, IssueID, ProjectID, EncodeHtml(IssueKey)) + strImage;
                        }
                        break;
                    case GeminiConstant.IssueAttribute.ProjectID :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, ProjectID);
                        break;
                    case GeminiConstant.IssueAttribute.ProjectCode :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, EncodeHtml(ProjectCode));
                        break;
                    case GeminiConstant.IssueAttribute.ProjectName :
                        strValue = string.Format("<a href=\"{0}project/Project.aspx?PROJID={1}\">{2}</a>", strFullURL, ProjectID, EncodeHtml(ProjectName));
                        break;
                    case GeminiConstant.IssueAttribute.Age :
                        strValue = Age.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.PercentComplete :
                    case GeminiConstant.IssueAttribute.Progress :
                        int iProgress = Progress;
                        strValue = string.Format("<div style='position: relative; border: 1px solid #e2e0e0; width:50px;'><div style='position: absolute; top: 0; left: 0; height: 100%; width:{0}px; background-color:#33cc33;'></div><div style='text-align: center; position: relative;width:50px;'>{1}%</div></div>", iProgress/2, iProgress);
                        break;
                    case GeminiConstant.IssueAttribute.TimeRemaining :
                        int[] iTimeFormattedRemaining = FormatTime(TimeRemaining);
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", iTimeFormattedRemaining[0], iTimeFormattedRemaining[1]);
                        break;
                    case GeminiConstant.IssueAttribute.ExcessTime :
                        int[] iTimeFormattedExcess = FormatTime(ExcessTime);
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", iTimeFormattedExcess[0], iTimeFormattedExcess[1]);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSummary :
                        // Editable attributes set editableClass next to their value. The class
                        // names are returned exactly as written here.
                        editableClass = "summary";
                        strValue = GeminiHelper.ProcessText(IssueSummary, GeminiHelper.ApplicationSettings.EnableHTMLPosts);
                        break;
                    case GeminiConstant.IssueAttribute.IssueLongDesc :
                        strValue = GeminiHelper.ProcessText(IssueLongDesc, GeminiHelper.ApplicationSettings.EnableHTMLPosts);
                        break;
                    case GeminiConstant.IssueAttribute.ReportedBy :
                        strValue = ReportedBy.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ReportedByUsername :
                        strValue = EncodeHtml(ReportedByUsername);
                        break;
                    case GeminiConstant.IssueAttribute.AssignedTo :
                        strValue = AssignedTo.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.AssignedToUsername :
                        strValue = EncodeHtml(AssignedToUsername);
                        break;
                    case GeminiConstant.IssueAttribute.IssueType :
                        strValue = string.Format("<img border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssueTypeImagePath)
                                                    , EncodeHtml(IssueTypeDesc)
                                                    , EncodeHtml(IssueTypeDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueTypeDesc :
                        strValue = EncodeHtml(IssueTypeDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriority :
                    case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                        // Here the image classes are imgPriority and imgSeverity, and the status
                        // image has no class. The other overload uses the classes priority,
                        // severity and status.
                        strValue = string.Format("<img class='imgPriority' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssuePriorityImagePath)
                                                    , EncodeHtml(IssuePriorityDesc)
                                                    , EncodeHtml(IssuePriorityDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                        // For priority, severity, resolution and risk, the class goes on the Desc
                        // attribute, not on the ID attribute that renders an image.
                        editableClass = "priority";
                        strValue = EncodeHtml(IssuePriorityDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverity :
                    case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                        strValue = string.Format("<img class='imgSeverity' border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">"
                                                    , EncodeHtml(IssueSeverityImagePath)
                                                    , EncodeHtml(IssueSeverityDesc)
                                                    , EncodeHtml(IssueSeverityDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                        editableClass = "severity";
                        strValue = EncodeHtml(IssueSeverityDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatus :
                    case GeminiConstant.IssueAttribute.IssueStatusSequence :
                        // Both the status ID and its sequence variant get the status class, while
                        // the StatusDesc attribute gets none.
                        editableClass = "status";
                        strValue = string.Format("<img border=0 src=\"{0}\" title=\"{1}\" alt=\"{2}\">&nbsp;{3}"
                                                    ,  EncodeHtml(IssueStatusImagePath)
                                                    ,  EncodeHtml(IssueStatusDesc)
                                                    ,  EncodeHtml(IssueStatusDesc)
                                                    ,  EncodeHtml(IssueStatusDesc)
                                                    );
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatusDesc :
                        strValue = EncodeHtml(IssueStatusDesc);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolution :
                        strValue = IssueResolution.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                        editableClass = "resolution";
                        strValue = EncodeHtml(IssueResolutionDesc);
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevel :
                        strValue = RiskLevel.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevelDesc :
                        editableClass = "risk";
                        strValue = EncodeHtml(RiskLevelDesc);
                        break;
                    case GeminiConstant.IssueAttribute.Votes :
                        strValue = Votes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersion :
                        strValue = FixedInVersion.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionName :
                        // Fixed-in version name and number each get their own class; the
                        // description and the ID get none.
                        editableClass = "fixedinversionnam";
                        strValue = EncodeHtml(FixedInVersionName);
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                        editableClass = "fixedinversionnum";
                        strValue = EncodeHtml(FixedInVersionNumber);
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                        strValue = EncodeHtml(FixedInVersionDesc);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        strValue = ComponentID;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        // Only the name variants of components carry the component class; the ID
                        // and description variants return an empty class.
                        editableClass = "component";
                        strValue = EncodeHtml(ComponentName);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        strValue = EncodeHtml(ComponentDesc);
                        break;
                    case GeminiConstant.IssueAttribute.EstimatedEffort :
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", EstimateHours, EstimateMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.EstimateDays :
                        strValue = EstimateDays.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateHours :
                        // Only estimate hours and minutes are editable. EstimateDays and
                        // EstimatedEffort return no class.
                        editableClass = "hours";
                        strValue = EstimateHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateMinutes :
                        editableClass = "minutes";
                        strValue = EstimateMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.HoursLogged :
                        strValue = LoggedHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.MinutesLogged :
                        strValue = LoggedMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.TotalLogged :
                        strValue = string.Format("<div align='center'>{0}h {1}m</div>", LoggedHours, LoggedMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.UserData1 :
                        strValue = EncodeHtml(UserData1);
                        break;
                    case GeminiConstant.IssueAttribute.UserData2 :
                        strValue = EncodeHtml(UserData2);
                        break;
                    case GeminiConstant.IssueAttribute.UserData3 :
                        strValue = EncodeHtml(UserData3);
                        break;
                    case GeminiConstant.IssueAttribute.StartDate :
                        // The start and due dates are editable; the created, revised, resolved and
                        // closed dates are not.
                        editableClass = "startdate";
                        strValue = GeminiHelper.FormatDate(StartDate);
                        break;
                    case GeminiConstant.IssueAttribute.DueDate :
                        editableClass = "duedate";
                        strValue = GeminiHelper.FormatDate(DueDate);
                        break;
                    case GeminiConstant.IssueAttribute.DateCreated :
                        strValue = GeminiHelper.FormatDate(DateCreated);
                        break;
                    case GeminiConstant.IssueAttribute.DateRevised :
                        strValue = GeminiHelper.FormatDate(DateRevised);
                        break;
                    case GeminiConstant.IssueAttribute.ResolvedDate :
                        strValue = GeminiHelper.FormatDate(ResolvedDate);
                        break;
                    case GeminiConstant.IssueAttribute.ClosedDate :
                        strValue = GeminiHelper.FormatDate(ClosedDate);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                        strValue = EncodeHtml(AffectedVersionsDesc);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        strValue = AffectedVersionsID;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        // Affected versions and resources are editable through their name, number
                        // and username variants; their ID and description variants return no
                        // class.
                        editableClass = "affVersionsnam";
                        strValue = EncodeHtml(AffectedVersionsName);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        editableClass = "affVersionsnum";
                        strValue = EncodeHtml(AffectedVersionsNumber);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        strValue = IssueResourcesID;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        editableClass = "assResourcesfull";
                        strValue = EncodeHtml(IssueResourcesFullName);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        editableClass = "assResources";
                        strValue = EncodeHtml(IssueResourcesUserName);
                        break;
                    case GeminiConstant.IssueAttribute.DaysLeft :
                        strValue = DaysLeft;
                        break;
                }
            } else if (otOutputType == GeminiConstant.OutputType.Excel) {
                switch (iaProperty) {
                    case GeminiConstant.IssueAttribute.IssueID :
                        strValue = IssueID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueKey :
                        strValue = IssueKey;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectID :
                        strValue = ProjectID.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ProjectCode :
                        strValue = ProjectCode;
                        break;
                    case GeminiConstant.IssueAttribute.ProjectName :
                        strValue = ProjectName;
                        break;
                    case GeminiConstant.IssueAttribute.Age :
                        strValue = Age.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.PercentComplete :
                    case GeminiConstant.IssueAttribute.Progress :
                        strValue = string.Format("{0}%", Progress);
                        break;
                    case GeminiConstant.IssueAttribute.TimeRemaining :
                        int[] iTimeFormattedRemaining = FormatTime(TimeRemaining);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedRemaining[0], iTimeFormattedRemaining[1]);
                        break;
                    case GeminiConstant.IssueAttribute.ExcessTime :
                        int[] iTimeFormattedExcess = FormatTime(ExcessTime);
                        strValue = string.Format("{0}h {1}m", iTimeFormattedExcess[0], iTimeFormattedExcess[1]);
                        break;
                    case GeminiConstant.IssueAttribute.IssueSummary :
                        strValue = IssueSummary;
                        break;
                    case GeminiConstant.IssueAttribute.IssueLongDesc :
                        strValue = IssueLongDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ReportedBy :
                        strValue = ReportedBy.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.ReportedByUsername :
                        strValue = ReportedByUsername;
                        break;
                    case GeminiConstant.IssueAttribute.AssignedTo :
                        strValue = AssignedTo.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.AssignedToUsername :
                        strValue = AssignedToUsername;
                        break;
                    case GeminiConstant.IssueAttribute.IssueType :
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueTypeDesc :
                        strValue = IssueTypeDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriority :
                    case GeminiConstant.IssueAttribute.IssuePrioritySequence :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssuePriorityDesc :
                        strValue = IssuePriorityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverity :
                    case GeminiConstant.IssueAttribute.IssueSeveritySequence :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueSeverityDesc :
                        strValue = IssueSeverityDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatus :
                    case GeminiConstant.IssueAttribute.IssueStatusSequence :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueStatusDesc :
                        strValue = IssueStatusDesc;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolution :
                        strValue = IssueResolution.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.IssueResolutionDesc :
                        strValue = IssueResolutionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevel :
                        strValue = RiskLevel.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.RiskLevelDesc :
                        strValue = RiskLevelDesc;
                        break;
                    case GeminiConstant.IssueAttribute.Votes :
                        strValue = Votes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersion :
                        strValue = FixedInVersion.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionName :
                        strValue = FixedInVersionName;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionNumber :
                        strValue = FixedInVersionNumber;
                        break;
                    case GeminiConstant.IssueAttribute.FixedInVersionDesc :
                        strValue = FixedInVersionDesc;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        strValue = ComponentID;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        strValue = ComponentName;
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        strValue = ComponentDesc;
                        break;
                    case GeminiConstant.IssueAttribute.EstimatedEffort :
                        strValue = string.Format("{0}h {1}m", EstimateHours, EstimateMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.EstimateDays :
                        strValue = EstimateDays.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateHours :
                        strValue = EstimateHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.EstimateMinutes :
                        strValue = EstimateMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.HoursLogged :
                        strValue = LoggedHours.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.MinutesLogged :
                        strValue = LoggedMinutes.ToString();
                        break;
                    case GeminiConstant.IssueAttribute.TotalLogged :
                        strValue = string.Format("{0}h {1}m", LoggedHours, LoggedMinutes);
                        break;
                    case GeminiConstant.IssueAttribute.UserData1 :
                        strValue = UserData1;
                        break;
                    case GeminiConstant.IssueAttribute.UserData2 :
                        strValue = UserData2;
                        break;
                    case GeminiConstant.IssueAttribute.UserData3 :
                        strValue = UserData3;
                        break;
                    case GeminiConstant.IssueAttribute.StartDate :
                        strValue = GeminiHelper.FormatDateTime(StartDate);
                        break;
                    case GeminiConstant.IssueAttribute.DueDate :
                        strValue = GeminiHelper.FormatDateTime(DueDate);
                        break;
                    case GeminiConstant.IssueAttribute.DateCreated :
                        strValue = GeminiHelper.FormatDateTime(DateCreated);
                        break;
                    case GeminiConstant.IssueAttribute.DateRevised :
                        strValue = GeminiHelper.FormatDateTime(DateRevised);
                        break;
                    case GeminiConstant.IssueAttribute.ResolvedDate :
                        strValue = GeminiHelper.FormatDateTime(ResolvedDate);
                        break;
                    case GeminiConstant.IssueAttribute.ClosedDate :
                        strValue = GeminiHelper.FormatDateTime(ClosedDate);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                        strValue = AffectedVersionsDesc;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        strValue = AffectedVersionsID;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        strValue = AffectedVersionsName;
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        strValue = AffectedVersionsNumber;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        strValue = IssueResourcesID;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        strValue = IssueResourcesFullName;
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        strValue = IssueResourcesUserName;
                        break;
                }
            }
            return strValue;
        }

        /// <summary> formats the affected versions' property with the given concatenation
        /// </summary>
        public virtual string ConcatAffectedVersions(GeminiConstant.IssueAttribute iaProp, string strDelim) {
            // Appends the chosen field of each affected version followed by the delimiter, then
            // cuts off the final delimiter. For example, numbers 1.0 and 2.0 with ", " build "1.0,
            // 2.0, " and return "1.0, 2.0". No versions give an empty string.
            StringBuilder sbConcatVersions = new StringBuilder(100);
            // Uses the sorted copy, so the joined string has a fixed order for comparison.
            AffectedVersionEN[] affectedVersions = AffectedVersion;
            foreach (AffectedVersionEN avAffVersion in affectedVersions) {
                switch (iaProp) {
                    case GeminiConstant.IssueAttribute.AffectedVersionsDesc :
                        sbConcatVersions.Append(avAffVersion.Version.VersionDesc);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsID :
                        sbConcatVersions.Append(avAffVersion.Version.VersionID);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsName :
                        sbConcatVersions.Append(avAffVersion.Version.VersionName);
                        break;
                    case GeminiConstant.IssueAttribute.AffectedVersionsNumber :
                        sbConcatVersions.Append(avAffVersion.Version.VersionNumber);
                        break;
                }
                // The delimiter is appended even when the switch matched no case, so an attribute
                // outside the four handled here yields only delimiters.
                sbConcatVersions.Append(strDelim);
            }
            // The length check only guards the empty case. With at least one version the buffer
            // always ends with the delimiter, even when every appended value was empty.
            if (sbConcatVersions.Length > 0) {
                sbConcatVersions.Remove(sbConcatVersions.Length - strDelim.Length, strDelim.Length);
            }
            return sbConcatVersions.ToString();
        }


        /// <summary> formats the assigned resoures' property with the given concatenation
        /// </summary>
        public virtual string ConcatIssueResources(GeminiConstant.IssueAttribute iaProp, string strDelim) {
            // Same append-then-trim scheme, but over m_IssueResources in stored order, so the
            // result follows the order in which the resources were added or loaded.
            StringBuilder sbConcatResources = new StringBuilder(100);
            foreach (IssueResourceEN irResource in m_IssueResources) {
                switch (iaProp) {
                    case GeminiConstant.IssueAttribute.IssueResourcesFullName :
                        // Each resource's User must be set, or reading its fields throws.
                        sbConcatResources.Append(irResource.User.Fullname);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesUserName :
                        sbConcatResources.Append(irResource.User.UserName);
                        break;
                    case GeminiConstant.IssueAttribute.IssueResourcesID :
                        sbConcatResources.Append(irResource.User.UserID);
                        break;
                }
                sbConcatResources.Append(strDelim);
            }
            if (sbConcatResources.Length > 0) {
                sbConcatResources.Remove(sbConcatResources.Length - strDelim.Length, strDelim.Length);
            }
            return sbConcatResources.ToString();
        }

        /// <summary>
        /// Checks each resource's UserID in stored order and returns at the first match. An issue
        /// with no resources returns false.
        /// </summary>
        public bool IsAssignedTo(int userID) {
            foreach (IssueResourceEN resource in m_IssueResources) {
                if (resource.UserID == userID)
                {
                    return true;
                }
            }
            return false;
        }
        

        /// <summary> formats the components' property with the given concatenation
        /// </summary>
        public virtual string ConcatIssueComponents(GeminiConstant.IssueAttribute iaProp, string strDelim) {
            
            // Iterates the sorted Components copy; the singular and plural component attributes
            // select the same field.
            StringBuilder sbConcatComponents = new StringBuilder(100);
            foreach (IssueComponentEN icComponent in Components) {
                switch (iaProp) {
                    case GeminiConstant.IssueAttribute.ComponentName :
                    case GeminiConstant.IssueAttribute.ComponentsName :
                        sbConcatComponents.Append(icComponent.Component.ComponentName);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentDesc :
                    case GeminiConstant.IssueAttribute.ComponentsDesc :
                        sbConcatComponents.Append(icComponent.Component.ComponentDesc);
                        break;
                    case GeminiConstant.IssueAttribute.ComponentID :
                    case GeminiConstant.IssueAttribute.ComponentsID :
                        sbConcatComponents.Append(icComponent.Component.ComponentID);
                        break;
                }
                sbConcatComponents.Append(strDelim);
            }
            if (sbConcatComponents.Length > 0) {
                // Removes exactly the delimiter's length from the end, which relies on the last
                // thing appended in the loop being strDelim.
                sbConcatComponents.Remove(sbConcatComponents.Length - strDelim.Length, strDelim.Length);
            }
            return sbConcatComponents.ToString();
        }

        /// <summary>
        /// Sums hours and minutes over m_TimeEntries, hands both totals to
        /// IssueTimeEntryEN.GetTotalWorkedTime, and stores its two results as the logged hours and
        /// minutes. It runs once per instance: the flag makes later calls return at once, so time
        /// entries replaced after the first read are not counted.
        /// </summary>
        private void CalculateTimeLogged() {
            try {
                if (m_bHaveCalculatedTimeLogged) {
                    return;
                }

                // Resets before summing, so values written through the setters before the first
                // read are not added to the total.
                m_LoggedHours = 0; m_LoggedMinutes = 0;
                // calculate time worked
                foreach (IssueTimeEntryEN ieTimeEntry in m_TimeEntries) {
                    m_LoggedHours += ieTimeEntry.Hours;
                    m_LoggedMinutes += ieTimeEntry.Minutes;
                }

                // Element 0 of the result is taken as hours and element 1 as minutes.
                int[] iTimeWorked = IssueTimeEntryEN.GetTotalWorkedTime(m_LoggedHours, m_LoggedMinutes);
                m_LoggedHours = iTimeWorked[0];
                m_LoggedMinutes = iTimeWorked[1];

                // Set only after a full pass. An exception, swallowed by the empty catch, leaves
                // the flag false and the fields holding partial sums, so the next read tries
                // again.
                m_bHaveCalculatedTimeLogged = true;
            } catch { }
        }

        /// <summary>
        /// Compares the editable fields only. IssueID, ReportedBy, the long description, the joined
        /// description strings, the revised and created dates, and the child lists other than
        /// components, resources and affected versions are ignored. Those three are compared
        /// through their joined ID strings. A null argument or one that is not an IssueEN returns
        /// false.
        /// </summary>
        public override bool Equals(object objIssue) {
            IssueEN ieIssue = objIssue as IssueEN;

            if (ieIssue == null)
                return false;
            if (m_iProjID != ieIssue.m_iProjID)
                return false;
            // The component comparison goes through the joined ID strings, so two issues with the
            // same components in the same sorted order are equal here.
            if (ComponentID != ieIssue.ComponentID)
                return false;
            if (m_iFixedInVerID != ieIssue.m_iFixedInVerID)
                return false;
            if (m_strSummary != ieIssue.m_strSummary)
                return false;
            if (m_iIssueType != ieIssue.m_iIssueType)
                return false;
            if (m_iIssuePriority != ieIssue.m_iIssuePriority)
                return false;
            if (m_iIssueSeverity != ieIssue.m_iIssueSeverity)
                return false;
            if (m_iIssueStatus != ieIssue.m_iIssueStatus)
                return false;
            if (m_iIssueResolution != ieIssue.m_iIssueResolution)
                return false;
            if(!m_dtStartDate.Equals(ieIssue.m_dtStartDate))
                return false;
            if(!m_dtDueDate.Equals(ieIssue.m_dtDueDate))
                return false;
            if(!m_dtResolvedDate.Equals(ieIssue.m_dtResolvedDate))
                return false;
            if(!m_dtClosedDate.Equals(ieIssue.m_dtClosedDate))
                return false;
            if (m_iRiskLevel != ieIssue.m_iRiskLevel)
                return false;
            if (m_iVotes != ieIssue.m_iVotes)
                return false;
            if (m_strUserData1 != ieIssue.m_strUserData1)
                return false;
            if (m_strUserData2 != ieIssue.m_strUserData2)
                return false;
            if (m_strUserData3 != ieIssue.m_strUserData3)
                return false;
            if (m_iEstimateDays != ieIssue.m_iEstimateDays)
                return false;
            if (m_iEstimateHours != ieIssue.m_iEstimateHours)
                return false;
            if (m_iEstimateMinutes != ieIssue.m_iEstimateMinutes)
                return false;
            // Only the Visibility number is compared. The member type does not take part in
            // equality.
            if (Visibility != ieIssue.Visibility)
                return false;
            // Resource IDs are joined in stored order, so the same users in a different order make
            // the issues unequal.
            if (IssueResourcesID != ieIssue.IssueResourcesID)
                return false;
            if (AffectedVersionsID != ieIssue.AffectedVersionsID)
                return false;
            if (PercentageComplete != ieIssue.PercentageComplete)
                return false;
            return true;
        }
	
	    public override int GetHashCode() {
		    return base.GetHashCode();
	    }

    #endregion  Public Members

        // **************************************************
        /// <summary>
        /// Serialization Notification:
        ///    Begins the collection => ListsNH conversion process
        /// </summary>
        // **************************************************
        public void ConvertLists() {
            // Runs the same copy as the serialization callback with a Persistence context, for
            // callers that need the lists converted outside serialization.
            ConvertLists(new StreamingContext(StreamingContextStates.Persistence));
        }
        // **************************************************
        /// <summary>
        /// Serialization Notification:
        ///    Begins the collection => ListsNH conversion process
        /// </summary>
        /// <param name="context">The streaming context.</param>
        // **************************************************
        [OnSerializing]
        internal void ConvertLists(StreamingContext context) {
            // Marked OnSerializing, so formatters that honor serialization callbacks run it before
            // writing the object. Each collection is replaced by a fresh List or ArrayList copy,
            // which turns any array stored through an array setter into a resizable list. Null
            // collections stay null.
            if (m_Comments != null) {
                m_Comments = new List<IssueCommentEN>(m_Comments);
            }
            if (m_CustomFieldData != null) {
                m_CustomFieldData = new List<CustomFieldDataEN>(m_CustomFieldData);
            }
            if (m_TimeEntries != null) {
                m_TimeEntries = new List<IssueTimeEntryEN>(m_TimeEntries);
            }
            if (m_alIssueSourceControlFiles != null) {
                // Only the source-control ArrayList is copied here. History, links, attachments
                // and watchers keep their current instances.
                m_alIssueSourceControlFiles = new ArrayList(m_alIssueSourceControlFiles);
            }
            
            if (m_AffectedVersions != null) {
                m_AffectedVersions = new List<AffectedVersionEN>(m_AffectedVersions);
            }
            if (m_IssueResources != null) {
                m_IssueResources = new List<IssueResourceEN>(m_IssueResources);
            }
            if (m_Components != null) {
                // After this, adding through ComponentsNH, IssueCommentsNH and the other live
                // lists no longer fails on a fixed-size array.
                m_Components = new List<IssueComponentEN>(m_Components);
            }
        }

    }

}
