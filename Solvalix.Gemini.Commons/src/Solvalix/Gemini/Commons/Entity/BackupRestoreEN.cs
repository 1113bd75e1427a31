/*
 * Holds one complete backup or restore payload: source details, product information and one list
 * per kind of entity, plus run options and zip processing settings. The constructor gives every
 * list an empty instance and every string an empty value, so callers can add items straight away.
 * Members marked XmlIgnore and JsonIgnore stay out of the serialized data. After XML
 * deserialization through the default constructor, those members hold the same defaults.
 * ConvertLists runs as a serialization callback, and its public overload lets callers run it
 * directly before other kinds of serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Runtime.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [System.Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(BackupRestoreEN))]
    public class BackupRestoreEN
    {
        /// <summary>
        /// Primary
        /// </summary>
        private String m_SourceURL;
        /// <summary>
        /// Set by the constructor to the current local time cut to whole seconds, and serialized
        /// with the backup.
        /// </summary>
        private DateTime m_BackupDate;

        /// <summary>
        /// Code Table
        /// </summary>
        private ProductInformation m_ProductInformation;

        /// <summary>
        /// Project
        /// </summary>
        private List<ProjectEN> m_Projects;
        /// <summary>
        /// Each entity list is held as a live instance: getters return it without copying and
        /// setters replace it, so a setter can store null or a derived list type.
        /// </summary>
        private List<ProjectLabelEN> m_ProjectLabels;
        private List<ProjectGroupEN> m_ProjectGroups;
        private List<ProjectAttributeEN> m_ProjectAttributes;
        private List<ProjectVersionAttributeEN> m_ProjectVersionAttributes;
        private List<DocumentEN> m_ProjectDocumnets;
        /// <summary>
        /// Holds DataView objects, and its property is excluded from XML and JSON, so this list
        /// does not travel with a serialized backup.
        /// </summary>
        private List<DataView> m_ProjectRepositoryFolders;
        private List<ProjectDefaultValueEN> m_ProjectDefaultValue;
        private List<ProjectWatcherEN> m_ProjectWatchers;


        /// <summary>
        /// Version
        /// </summary>
        private List<VersionEN> m_Versions;
        private List<VersionAttributeValueEN> m_VersionAttributesValue;
        private List<MilestoneEN> m_MileStones;

        /// <summary>
        /// Component
        /// </summary>
        private List<ComponentEN> m_Components;

        /// <summary>
        /// CustomField
        /// </summary>
        private List<CustomFieldEN> m_CustomFields;

        /// <summary>
        /// Issue
        /// </summary>
        private List<IssueEN> m_Issues;
        private List<IssuesFilterEN> m_IssuesFilter;
        private List<IssueLinkTypeEN> m_IssueLinkTypes;
        private List<IssueSeverityEN> m_IssueSeverities;
        private List<IssueSeveritySchemeEN> m_IssueSeveritySchemes;
        private List<IssueSeveritySchemeItemEN> m_IssueSeveritySchemeItems;
        private List<IssueStatusEN> m_IssueStatuses;
        private List<IssuePriorityEN> m_IssuePriorities;
        private List<IssuePrioritySchemeEN> m_IssuePrioritiySchemes;
        private List<IssueTypeEN> m_IssueTypes;
        private List<IssueTypeSchemeEN> m_IssueTypeSchemes;
        private List<IssueTimeTypeEN> m_IssueTimeType;
        private List<IssueResolutionEN> m_IssueResolutions;
        private List<IssueRiskEN> m_IssueRisks;
        private List<IssueWorkflowEN> m_IssueWorkFlows;

        /// <summary>
        /// Security
        /// </summary>
        private List<GlobalGroupEN> m_GlobalGroups;
        private List<GlobalSecuritySchemeEN> m_GlobalSecuritySchemes;
        private List<FieldVisibilitySchemeEN> m_FieldVisibilitySchemes;

        /// <summary>
        /// User
        /// </summary>
        private List<UserEN> m_Users;

        //User Settings

        private List<AppointmentEN> m_Appointments;
        private List<MailboxEN> m_Mailboxes;
        
        /// <summary>
        /// Report
        /// </summary>
        private List<ProjectReportEN> m_ProjectReport;
        private List<ReportsVisibilityEN> m_ReportsVisibilities;
        private List<SavedReportEN> m_SavedReports;
        private List<BackupRestorePhysicalImagesEN> m_PhysicalImages;

        /// <summary>
        /// Typed as IList&lt;int&gt; so the setter can keep an int[] as it is, while the getter
        /// turns it into a sorted copy.
        /// </summary>
        private IList<int> m_Selected_ProjectsID;
        /// <summary>
        /// This flag, m_IncludeLinks, m_IsProjectCodeExistUseRandom and m_IsOverWriteExisting all
        /// start false and are left out of XML and JSON output.
        /// </summary>
        private bool m_IncludeClosedIssues;
        private bool m_IncludeLinks;

        /*
         * 
         * Technical Properties for Backup & Restore Processing. 
         * 
         * 
         */

        private string m_ZipFileName;
        /// <summary>
        /// These zip and readme settings, with m_ZipFileName above, are processing values. Each
        /// string starts empty, and none of them is written to XML or JSON.
        /// </summary>
        private string m_ZipFilePath;
        private string m_ZipPassword;
        private GeminiConstant.DownloadOption m_ZipFileDownloadOption;
        private string m_XmlFileName;
        private string m_ReadmeFileName;
        private string m_ReadmeContents;
        private string m_ZipFileComment;
        private bool m_IsProjectCodeExistUseRandom;
        private bool m_IsOverWriteExisting;
        /// <summary>
        /// Starts as an empty list and, like the other technical settings, is not serialized.
        /// </summary>
        private List<string> m_RestoredProjectNameList;

        #region Primary
        //URL of Source Gemini Server
        public virtual string SourceURL
        {
            // Starts as an empty string and is serialized with the backup; the constructor does
            // not fill it in.
            get { return m_SourceURL; }
            set { m_SourceURL = value; }
        }
        //Backup Date
        public virtual DateTime BackupDate
        {
            get { return m_BackupDate; }
            set { m_BackupDate = value; }
        }

        /// <summary>
        /// Code Table
        /// </summary>
        public virtual ProductInformation ProductInformation
        {
            get { return m_ProductInformation; }
            set { m_ProductInformation = value; }
        }

        /// <summary>
        /// Project
        /// </summary>
        public virtual List<ProjectEN> Projects
        {
            // Returns the stored list itself, so items a caller adds or removes change this backup
            // directly.
            get { return m_Projects; }
            set { m_Projects = value; }
        }
        public virtual List<ProjectLabelEN> ProjectLabels
        {
            get { return m_ProjectLabels; }
            set { m_ProjectLabels = value; }
        }
        public virtual List<ProjectGroupEN> ProjectGroups
        {
            get { return m_ProjectGroups; }
            set { m_ProjectGroups = value; }
        }
        public virtual List<ProjectAttributeEN> ProjectAttributes
        {
            get { return m_ProjectAttributes; }
            set { m_ProjectAttributes = value; }
        }
        public virtual List<ProjectVersionAttributeEN> ProjectVersionAttributes
        {
            get { return m_ProjectVersionAttributes; }
            set { m_ProjectVersionAttributes = value; }
        }
        public virtual List<DocumentEN> ProjectDocuments
        {
            // XML and JSON output use the property name ProjectDocuments, while [Serializable]
            // binary formatting uses field names such as m_ProjectDocumnets, so renaming either
            // one changes a different format.
            get { return m_ProjectDocumnets; }
            set { m_ProjectDocumnets = value; }
        }
        public virtual List<ProjectWatcherEN> ProjectWatchers
        {
            get { return m_ProjectWatchers; }
            set { m_ProjectWatchers = value; }
        }

        /// <summary>
        /// Excluded from XML and JSON, so a deserialized backup comes back with the constructor's
        /// empty list here.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual List<DataView> ProjectRepositoryFolders
        {
            get { return m_ProjectRepositoryFolders; }
            set { m_ProjectRepositoryFolders = value; }
        }

        /// <summary>
        /// Version
        /// </summary>
        public virtual List<VersionEN> Versions
        {
            // One of the seven lists that ConvertLists rebuilds before serialization; like the
            // other lists without ignore attributes, it is written to XML and JSON.
            get { return m_Versions; }
            set { m_Versions = value; }
        }
        public virtual List<VersionAttributeValueEN> VersionAttributesValue
        {
            get { return m_VersionAttributesValue; }
            set { m_VersionAttributesValue = value; }
        }
        public virtual List<MilestoneEN> MileStones
        {
            get { return m_MileStones; }
            set { m_MileStones = value; }
        }
        public virtual List<ProjectDefaultValueEN> ProjectDefaultValue
        {
            get { return m_ProjectDefaultValue; }
            set { m_ProjectDefaultValue = value; }
        }

        /// <summary>
        /// Component
        /// </summary>
        public virtual List<ComponentEN> Components
        {
            get { return m_Components; }
            set { m_Components = value; }
        }

        /// <summary>
        /// CustomField
        /// </summary>
        public virtual List<CustomFieldEN> CustomFields
        {
            get { return m_CustomFields; }
            set { m_CustomFields = value; }
        }

        /// <summary>
        /// Issue
        /// </summary>
        public virtual List<IssueEN> Issues
        {
            get { return m_Issues; }
            set { m_Issues = value; }
        }
        public virtual List<IssuesFilterEN> IssuesFilter
        {
            get { return m_IssuesFilter; }
            set { m_IssuesFilter = value; }
        }
        public virtual List<IssueLinkTypeEN> IssueLinkTypes
        {
            get { return m_IssueLinkTypes; }
            set { m_IssueLinkTypes = value; }
        }
        public virtual List<IssueSeverityEN> IssueSeverities
        {
            get { return m_IssueSeverities; }
            set { m_IssueSeverities = value; }
        }
        public virtual List<IssueSeveritySchemeEN> IssueSeveritySchemes
        {
            get { return m_IssueSeveritySchemes; }
            set { m_IssueSeveritySchemes = value; }
        }
        public virtual List<IssueSeveritySchemeItemEN> IssueSeveritySchemeItems
        {
            get { return m_IssueSeveritySchemeItems; }
            set { m_IssueSeveritySchemeItems = value; }
        }
        public virtual List<IssueStatusEN> IssueStatuses
        {
            get { return m_IssueStatuses; }
            set { m_IssueStatuses = value; }
        }
        public virtual List<IssuePriorityEN> IssuePriorities
        {
            get { return m_IssuePriorities; }
            set { m_IssuePriorities = value; }
        }
        /// <summary>
        /// The property keeps the spelling IssuePrioritiySchemes, and changing it changes the
        /// element name in XML and JSON output.
        /// </summary>
        public virtual List<IssuePrioritySchemeEN> IssuePrioritiySchemes
        {
            get { return m_IssuePrioritiySchemes; }
            set { m_IssuePrioritiySchemes = value; }
        }
        public virtual List<IssueTypeEN> IssueTypes
        {
            get { return m_IssueTypes; }
            set { m_IssueTypes = value; }
        }
        public virtual List<IssueTypeSchemeEN> IssueTypeSchemes
        {
            get { return m_IssueTypeSchemes; }
            set { m_IssueTypeSchemes = value; }
        }
        /// <summary>
        /// Exposed as IssueTimeTypes over the field m_IssueTimeType, so serialized XML and JSON use
        /// the plural property name.
        /// </summary>
        public virtual List<IssueTimeTypeEN> IssueTimeTypes
        {
            get { return m_IssueTimeType; }
            set { m_IssueTimeType = value; }
        }
        public virtual List<IssueResolutionEN> IssueResolutions
        {
            get { return m_IssueResolutions; }
            set { m_IssueResolutions = value; }
        }
        public virtual List<IssueRiskEN> IssueRisks
        {
            get { return m_IssueRisks; }
            set { m_IssueRisks = value; }
        }
        public virtual List<IssueWorkflowEN> IssueWorkFlows
        {
            get { return m_IssueWorkFlows; }
            set { m_IssueWorkFlows = value; }
        }

        /// <summary>
        /// Security
        /// </summary>
        public virtual List<GlobalGroupEN> GlobalGroups
        {
            get { return m_GlobalGroups; }
            set { m_GlobalGroups = value; }
        }
        public virtual List<GlobalSecuritySchemeEN> GlobalSecuritySchemes
        {
            get { return m_GlobalSecuritySchemes; }
            set { m_GlobalSecuritySchemes = value; }
        }
        public virtual List<FieldVisibilitySchemeEN> FieldVisibilitySchemes
        {
            get { return m_FieldVisibilitySchemes; }
            set { m_FieldVisibilitySchemes = value; }
        }

        /// <summary>
        /// User
        /// </summary>
        public virtual List<UserEN> Users
        {
            get { return m_Users; }
            set { m_Users = value; }
        }

        //User Setting
        public virtual List<AppointmentEN> Appointments
        {
            get { return m_Appointments; }
            set { m_Appointments = value; }
        }
        public virtual List<MailboxEN> Mailboxes
        {
            get { return m_Mailboxes; }
            set { m_Mailboxes = value; }
        }
        
        /// <summary>
        /// Report
        /// </summary>
        public virtual List<ProjectReportEN> ProjectReports
        {
            get { return m_ProjectReport; }
            set { m_ProjectReport = value; }
        }
        public virtual List<ReportsVisibilityEN> ReportsVisibilities
        {
            get { return m_ReportsVisibilities; }
            set { m_ReportsVisibilities = value; }
        }
        public virtual List<SavedReportEN> SavedReports
        {
            get { return m_SavedReports; }
            set { m_SavedReports = value; }
        }
        /// <summary>
        /// Image records travel inside the serialized backup, and each one carries its own bytes in
        /// FileData.
        /// </summary>
        public virtual List<BackupRestorePhysicalImagesEN> PhysicalImages
        {
            get { return m_PhysicalImages; }
            set { m_PhysicalImages = value; }
        }

        /// <summary>
        /// Kept out of serialized output. The getter needs m_Selected_ProjectsID to be non-null,
        /// which the constructor provides with an empty list.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual int[] SelectedProjectsID
        {
            get
            {
                // Copies before sorting, so the stored collection keeps its order: a stored {5, 2,
                // 9} is returned as {2, 5, 9} but still reads {5, 2, 9} internally. Each get
                // allocates a fresh array, so writes to the returned array are not kept.
                List<int> selectedProjects = new List<int>(m_Selected_ProjectsID);
                selectedProjects.Sort();
                return selectedProjects.ToArray();
            }
            // The array itself is stored, not a copy, so later changes the caller makes to that
            // array show up in the next get.
            set { m_Selected_ProjectsID = value; }
        }
        
        /// <summary>
        /// This flag and the three that follow are never written to XML or JSON and default to
        /// false, so a deserialized instance has them false until a caller sets them.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual bool IncludeClosedIssues
        {
            get { return m_IncludeClosedIssues; }
            set { m_IncludeClosedIssues = value; }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual bool IncludeLinks
        {
            get { return m_IncludeLinks; }
            set { m_IncludeLinks = value; }
        }


        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual bool IsProjectCodeExistUseRandom
        {
            get { return m_IsProjectCodeExistUseRandom; }
            set { m_IsProjectCodeExistUseRandom = value; }
        }

        /// <summary>
        /// Indicates if the system is to overwrite any existing project that has the same name
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual bool Overwrite
        {
            get { return m_IsOverWriteExisting; }
            set { m_IsOverWriteExisting = value; }
        }
        #endregion

        #region ZipFileName
        /// <summary>
        /// ZipFileName through ZipFileComment are processing settings excluded from XML and JSON;
        /// each string-typed one starts as an empty string.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String ZipFileName
        {
            get { return m_ZipFileName; }
            set { m_ZipFileName = value; }
        }
        #endregion

        #region ZipFilePath
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String ZipFilePath
        {
            get { return m_ZipFilePath; }
            set { m_ZipFilePath = value; }
        }
        #endregion

        #region ZipPassword
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String ZipPassword
        {
            get { return m_ZipPassword; }
            set { m_ZipPassword = value; }
        }
        #endregion

        #region ZipFileDownloadOption
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual GeminiConstant.DownloadOption ZipFileDownloadOption
        {
            // Starts as DownloadOption.Download, and because the member is ignored, any
            // XML-deserialized instance returns to that value.
            get { return m_ZipFileDownloadOption; }
            set { m_ZipFileDownloadOption = value; }
        }
        #endregion

        #region XmlFileName
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String XmlFileName
        {
            get { return m_XmlFileName; }
            set { m_XmlFileName = value; }
        }
        #endregion

        #region ReadmeFileName
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String ReadmeFileName
        {
            get { return m_ReadmeFileName; }
            set { m_ReadmeFileName = value; }
        }
        #endregion

        #region ReadmeContents
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual String ReadmeContents
        {
            get { return m_ReadmeContents; }
            set { m_ReadmeContents = value; }
        }
        #endregion

        /// <summary>
        ///  Zip comment, that appears in status bar after zip file name.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual string ZipFileComment
        {
            get { return m_ZipFileComment; }
            set { m_ZipFileComment = value; }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual List<string> RestoredProjectNameList
        {
            // The getter returns the live list, so additions made through it are kept on this
            // instance.
            get { return m_RestoredProjectNameList; }
            set { m_RestoredProjectNameList = value; }
        }

        public BackupRestoreEN()
        {
            //General 
            m_SourceURL = string.Empty;
            // Reads the clock once so every component comes from the same instant; separate
            // DateTime.Now calls could straddle a second or day boundary.
            DateTime now = DateTime.Now;
            // Rebuilding from parts drops fractions of a second, so 10:15:30.789 becomes 10:15:30,
            // and the local kind is kept.
            m_BackupDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Local);
            // ProductInformation starts as a fresh instance rather than null.
            m_ProductInformation = new ProductInformation();

            // An empty list keeps SelectedProjectsID readable before any selection is set.
            m_Selected_ProjectsID = new List<int>();
            m_IncludeClosedIssues = false;
            m_IncludeLinks = false;
            m_IsProjectCodeExistUseRandom = false;
            m_IsOverWriteExisting = false;
            
            //Technical Settings for Back Up and Restore
            m_ZipFileName = string.Empty;
            m_ZipFilePath = string.Empty;
            m_XmlFileName = string.Empty;
            m_ReadmeFileName = string.Empty;
            m_ReadmeContents = string.Empty;
            m_ZipFileComment = string.Empty;
            m_ZipFileDownloadOption = GeminiConstant.DownloadOption.Download;
            m_ZipPassword = string.Empty;
            m_RestoredProjectNameList = new List<string>();

            //Project
            m_Projects = new List<ProjectEN>();
            m_ProjectLabels = new List<ProjectLabelEN>();
            m_ProjectGroups = new List<ProjectGroupEN>();
            m_ProjectAttributes = new List<ProjectAttributeEN>();
            m_ProjectVersionAttributes = new List<ProjectVersionAttributeEN>();
            m_ProjectDocumnets = new List<DocumentEN>();
            // Although never serialized, this list is still created, so code that reads
            // ProjectRepositoryFolders before setting it finds an empty list.
            m_ProjectRepositoryFolders = new List<DataView>();
            m_ProjectDefaultValue = new List<ProjectDefaultValueEN>();
            m_ProjectWatchers = new List<ProjectWatcherEN>();

            //Version
            m_Versions = new List<VersionEN>();
            m_VersionAttributesValue = new List<VersionAttributeValueEN>();
            m_MileStones = new List<MilestoneEN>();

            //Component
            m_Components = new List<ComponentEN>();

            //CustomField
            m_CustomFields = new List<CustomFieldEN>();

            //Issue
            m_Issues = new List<IssueEN>();
            m_IssuesFilter = new List<IssuesFilterEN>();
            m_IssueLinkTypes = new List<IssueLinkTypeEN>();
            m_IssueSeverities = new List<IssueSeverityEN>();
            m_IssueSeveritySchemes = new List<IssueSeveritySchemeEN>();
            m_IssueSeveritySchemeItems = new List<IssueSeveritySchemeItemEN>();
            m_IssueStatuses = new List<IssueStatusEN>();
            m_IssuePriorities = new List<IssuePriorityEN>();
            m_IssuePrioritiySchemes = new List<IssuePrioritySchemeEN>();
            m_IssueTypes = new List<IssueTypeEN>();
            m_IssueTypeSchemes = new List<IssueTypeSchemeEN>();
            m_IssueTimeType = new List<IssueTimeTypeEN>();
            m_IssueResolutions = new List<IssueResolutionEN>();
            m_IssueRisks = new List<IssueRiskEN>();
            m_IssueWorkFlows = new List<IssueWorkflowEN>();

            //Security
            m_GlobalGroups = new List<GlobalGroupEN>();
            m_GlobalSecuritySchemes = new List<GlobalSecuritySchemeEN>();
            m_FieldVisibilitySchemes = new List<FieldVisibilitySchemeEN>();

            //User
            m_Users = new List<UserEN>();

            //User Setting
            m_Appointments = new List<AppointmentEN>();
            m_Mailboxes = new List<MailboxEN>();
            
            //Report
            m_ProjectReport = new List<ProjectReportEN>();
            m_ReportsVisibilities = new List<ReportsVisibilityEN>();
            m_SavedReports = new List<SavedReportEN>();
            // After this line every entity list, including the ignored ones, is non-null on a
            // newly constructed instance.
            m_PhysicalImages = new List<BackupRestorePhysicalImagesEN>();
        }

        public void ConvertLists()
        {
            // Runs the same conversion outside a serialization callback, passing a Persistence
            // context that the conversion never reads.
            ConvertLists(new StreamingContext(StreamingContextStates.Persistence));
        }
        /// <summary>
        ///  Convert list to generic list from Observable List
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        internal void ConvertLists(StreamingContext context)
        {
            // Replaces seven of the lists with new List<T> instances holding the same items in the
            // same order, so each field holds exactly List<T> even if a derived list type was
            // assigned. Null fields are skipped and stay null, and the other lists are not
            // touched. [OnSerializing] makes binary and data contract serializers call this before
            // they write the object.
            if (m_Components != null)
            {
                // The copy is shallow: the old and new lists share the same ComponentEN objects.
                m_Components = new List<ComponentEN>(m_Components);
            }
            if (m_CustomFields != null)
            {
                m_CustomFields = new List<CustomFieldEN>(m_CustomFields);
            }
            if (m_Versions != null)
            {
                m_Versions = new List<VersionEN>(m_Versions);
            }
            if (m_Issues != null)
            {
                m_Issues = new List<IssueEN>(m_Issues);
            }
            if (m_ProjectAttributes != null)
            {
                m_ProjectAttributes = new List<ProjectAttributeEN>(m_ProjectAttributes);
            }
            if (m_ProjectVersionAttributes != null)
            {
                m_ProjectVersionAttributes = new List<ProjectVersionAttributeEN>(m_ProjectVersionAttributes);
            }
            if (m_VersionAttributesValue != null)
            {
                m_VersionAttributesValue = new List<VersionAttributeValueEN>(m_VersionAttributesValue);
            }
        }
    }
}
