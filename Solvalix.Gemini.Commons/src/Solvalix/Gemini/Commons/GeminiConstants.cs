using System;

using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons
{    
    public sealed class GeminiConstant
    {
        /// <summary>
        /// User id that stands for an anonymous (not logged in) user; it matches
        /// UserLoginType.Anonymous, so changing one without the other splits the two meanings.
        /// </summary>
        public static int ANONYMOUS_USERID = -1;

        /// <summary>
        /// IGNORE - just a returned value to signify that an issue attribute
        /// was not updated
        /// </summary>
        public static string IGNORE = "-100";

        #region GLOBAL_ROLES
        /// <summary>
        /// Global role codes are single-character strings, so each code must stay unique across
        /// both global and issue role sets if they are ever compared together.
        /// </summary>
        public static string GLOBAL_ROLE_ADMIN = "G";
        public static string GLOBAL_USER_ADMIN = "6";
        public static string GLOBAL_SECURITY_ADMIN = "7";
        #endregion GLOBAL_ROLES 

        #region ISSUE_ROLES
        /// <summary>
        /// Issue role codes use punctuation characters so they cannot collide with the letter and
        /// digit codes used by global roles.
        /// </summary>
        public static string ISSUE_ROLE_REPORTER = "!";
        /// <summary>
        /// The pound sign is outside ASCII, so storing or comparing this code only works where the
        /// text encoding keeps it intact.
        /// </summary>
        public static string ISSUE_ROLE_ASSIGNEE = "£";
        public static string ISSUE_ROLE_PROJECT_LEAD = "$";
        public static string ISSUE_ROLE_COMPONENT_LEAD = "%";
        #endregion ISSUE_ROLES 

        #region BUILTIN_USER_SETTINGS
        // these constant refer to the setting names
        public static string SETTING_CREATE_ISSUE = "CREATE_ISSUE";
        /// <summary>
        /// These are setting names looked up as strings, so renaming a value breaks any stored
        /// setting saved under the old name.
        /// </summary>
        public static string SETTING_EDIT_ISSUE = "EDIT_ISSUE";
        public static string SETTING_MAX_ISSUES = "MAX_ISSUES";
        public static string SETTING_PROJECT_JUMP = "PROJ_JUMP";
        public static string SETTING_EMAIL_FORMAT = "EMAIL_FORMAT";
        public static string SETTING_RECEIVE_ALERTS = "RECEIVE_ALERTS";
        public static string SETTING_EMAIL_MYSELF = "EMAIL_MYSELF";
        #endregion

        #region APPLICATION_SETTINGS
        /// <summary>
        /// Member names are used as setting names through GetEnumString, so renaming a member
        /// changes the key it reads and writes.
        /// </summary>
        public enum ApplicationSetting
        {
            DatabaseConnectionString,
            EnableHTMLPosts,
            GlobalAssignResourceAtIssueCreation,
            ViewAllProjects,
            DebugMode,
            LayoutMode,
            AlwaysUseFullGeminiURL,
            FullGeminiURL,
            SSOKey,
            SSOPasswordType,
            IssueLinkQualifier,
            SessionRefresher,
            CharSetForExcel,
            ProjReposFileClick,
            PluginPath,
            IssueCommentType,
            IssueDescriptionType,
            NewUserResetPassword,
            ResetPasswordMessage,
            ResetPasswordSubject,
            AlwaysShowGeminiStats,
            AllowAnonymousUsers,
            ShowUserRegistrationLink,
            AutoAlertForIssueResource,
            AutoAlertForIssueCreator,
            UseAccessCodeForSourceControl,
            WebServicesAccessCode,
            TimeInWorkingDay,
            DateFormat,
            WelcomeMessage,
            WelcomeTitle,
            GeminiAdmins,
            RegistrationCode,
            OrganisationName,
            DefaultCultureName,
            LanguageFilePath,
            Theme,
            InstalledThemes,
            InstalledLanguages,
            SchedulerDebugMode,
            SMTPServer,
            SMTPServerPort,
            SMTPPOPBeforeSMTP,
            SMTPAuthenticationMode,
            SMTPAuthenticationUsername,
            SMTPAuthenticationPassword,            
            EmailAlertsPollInterval,
            EmailAlertsEnabled,
            SMTPEncodingType,
            SMTPFromEmailAddress,
            SMTPFromDisplayName,
            SMTPUseSSL,
            SMTPSSLMode,
            EmailAlertEngine,
            HelpDeskModeGroup,
            CaptchaEnabled,
            MultipleProjectsVisibilityScheme,
            EnabledEmailAlertTypes,
            ShowImages,
            BackupPath,
            DefaultNewUserGlobalGroups
        }        

        /// <summary>
        /// Determines if to user SSL while sending email message.
        /// </summary>
        public enum SMTPSSLMode
        {
            /// <summary>
            /// Automatically determined by the security interface.
            /// Could be either TLSv1, SSLv2, or SSLv3.
            /// System will use TLSv1 if the server supports it over SSLv2 or SSLv3
            /// </summary>
            Auto = 0,

            /// <summary>
            /// SSL v2 preffered.
            /// </summary>
            Ssl2,

            /// <summary>
            /// SSL v3 preffered.
            /// </summary>
            Ssl3,

            /// <summary>
            /// TLS v1 preffered
            /// </summary>
            Tls1,
        }


        /// <summary>
        /// The type of authentication mode to use when connecting to a POP Server
        /// </summary>
        public enum POPAuthenticationMode
        {
            /// <summary>
            /// Let GemMail automatically detect what authentication mode to use.
            /// This will be a combination of the other modes.
            /// </summary>
            AUTO,
            
            /// <summary>
            /// Use APOP authentication
            /// </summary>
            APOP,
            
            /// <summary>
            /// Use regular USER/PASS authentication
            /// </summary>
            REGULAR,
            
            /// <summary>
            /// Use no authentication.
            /// </summary>
            NONE
        }

        /// <summary>
        /// The type of authentication mode to use when connecting to a SMTP Server
        /// </summary>
        public enum SMTPAuthenticationMode
        {
            /// <summary>
            /// Don't use any authentication.
            /// </summary>
            None = 0,
            
            /// <summary>
            /// Let Gemini automatically decide what authentication mode to use.
            /// </summary>
            Auto = 1,
            
            /// <summary>
            /// Use NTLM authentication to connect to the SMTP server
            /// </summary>
            NTLM = 2
        }
        
        /// <summary>
        /// The text encoding to use when sending emails
        /// </summary>
        public enum SMTPEncodingType
        {
            /// <summary>
            /// Use the system encoding
            /// </summary>
            Default = 0,

            /// <summary>
            /// Use just plain ASCII.
            /// </summary>
            ASCII,

            /// <summary>
            /// Use Unicode Encoding.
            /// </summary>
            Unicode,

            /// <summary>
            /// Use 7-bit Unicode Transformation Format Encoding.
            /// </summary>
            UTF7,

            /// <summary>
            /// Use 8-bit Unicode Transformation Format Encoding.
            /// </summary>
            UTF8
        }

        /// <summary>
        /// The mail engine to use to process and send emails to recipients.
        /// </summary>
        public enum EmailAlertEngine
        {
            /// <summary>
            /// Emails are processed by the Gemini Scheduler Service
            /// </summary>
            SchedulerService = 0,

            /// <summary>
            /// Emails are processed by GemMail, accessed as a plugin
            /// </summary>
            MailPlugin = 1
        }

        /// <summary>
        /// Built in Report Ids
        /// </summary>
        public enum BuiltInReport
        {
            /// <summary>
            /// Report ids are fixed numbers rather than implicit positions, so reordering the
            /// members does not change which report an id refers to.
            /// </summary>
            IssueStatusandResolution = 1,
            IssuePriorityandType = 2,
            IssueComponent = 3,
            IssueAge = 4,
            ProjectTime = 5,
            IssueTimeDuration = 6
        }

        /// <summary>
        /// Built in Burndown Chart Ids
        /// </summary>
        public enum BuiltInBurnDownChart
        {
            /// <summary>
            /// Negative id marks the combined burndown chart, keeping it apart from any real chart
            /// id, which is positive.
            /// </summary>
            AllBDChart = -1
        }
        #endregion

        #region CONFIG_FILE_SETTINGS
        #endregion

        #region LINKS_OTHER_CONSTANTS
        // link directions
        public const string LINK_INBOUND  = "I";
        /// <summary>
        /// Link direction codes are single letters; only "I" and "O" are defined.
        /// </summary>
        public const string LINK_OUTBOUND = "O";
        #endregion LINKS_OTHER_CONSTANTS

        #region HTML
        public const string HtmlBreak = "<br/>";
        public const string HtmlSpace = "&nbsp;";
        public const string COMMA_DELIM = ",";
        #endregion HTML

        #region CUSTOM_FIELDS

        // custom field types
        public const string CUSTOM_FIELD_TYPE_TEXT  = "T";
        /// <summary>
        /// Custom field types are stored as one-letter codes; note that a check box uses "Y", not
        /// "C", which is taken by combo.
        /// </summary>
        public const string CUSTOM_FIELD_TYPE_COMBO = "C";
        public const string CUSTOM_FIELD_TYPE_LIST  = "L";
        public const string CUSTOM_FIELD_TYPE_CHECK = "Y";
        public const string CUSTOM_FIELD_TYPE_DATE  = "D";
        #endregion CUSTOM_FIELDS

        #region ISSUES

        #region FONT_SIZE

        /// <summary>
        /// Font sizes pair a short code with a display name; the code is the part that is stored,
        /// so it must stay unique.
        /// </summary>
        public static GenericEN FONTUNIT_LARGE  = new GenericEN("L", "Large");
        public static GenericEN FONTUNIT_LARGER = new GenericEN("LR", "Larger");
        public static GenericEN FONTUNIT_MEDIUM = new GenericEN("M", "Medium");
        public static GenericEN FONTUNIT_SMALL  = new GenericEN("S", "Small");
        public static GenericEN FONTUNIT_SMALLER= new GenericEN("SR", "Smaller");
        public static GenericEN FONTUNIT_XLARGE = new GenericEN("XL", "XLarge");
        public static GenericEN FONTUNIT_XSMALL = new GenericEN("XS", "XSmall");
        public static GenericEN FONTUNIT_XXLARGE = new GenericEN("XXL", "XXLarge");
        public static GenericEN FONTUNIT_XXSMALL = new GenericEN("XXS", "XXSmall");
        #endregion FONT_SIZE

        // default workflow id
        public const int DEFAULT_ISSUE_WORKFLOW_ID = 1;
        /// <summary>
        /// Sentinel position meaning "append at the end"; the odd negative value keeps it from
        /// clashing with a real index.
        /// </summary>
        public const int LAST_ITEM_IN_LIST = -717;
        /// <summary>
        /// Pre and post state values are 0 and 1 and tell the two ends of a workflow transition
        /// apart.
        /// </summary>
        public const int ISSUE_WORKFLOW_PRE_STATE_VALUE = 0;
        public const int ISSUE_WORKFLOW_POST_STATE_VALUE = 1;
        public const int ISSUE_WORKFLOW_ASSIGNED_STATUS_TYPE = 1;
        /// <summary>
        /// Visibility is 0 for public and 1 for private.
        /// </summary>
        public const int ISSUE_VISIBILITY_PUBLIC = 0;
        public const int ISSUE_VISIBILITY_PRIVATE = 1;
        #endregion ISSUES

        #region SECURITY

        #region GLOBAL
        /// <summary>
        /// Built-in global group ids are fixed so code can refer to them without a lookup; they
        /// must match the stored group rows.
        /// </summary>
        public const int GLOBAL_GROUP_EVERYONE = 1;
        public const int GLOBAL_GROUP_ADMINISTRATORS = 2;
        public const int GLOBAL_GROUP_AUTHENTICATED = 3;
        #endregion GLOBAL

        #region PROJECT_SECURITY
        #endregion PROJECT_SECURITY

        #endregion SECURITY

        #region DOWNLOAD
        /// <summary>
        /// Negative id meaning every project, kept apart from real project ids.
        /// </summary>
        public const int PROJ_ALL_PROJECTS = -2;
        #endregion DOWNLOAD

        #region REPOSITORY
        #endregion REPOSITORY

        #region IMPORT_EXPORT
        #endregion IMPORT_EXPORT

        #region REPORTS
        /// <summary>
        /// The output formats a report can be rendered to
        /// </summary>
        public enum OutputType
        {
            HTML = 1,
            Excel = 2,
            Windows = 3
        }
        #endregion REPORTS

        #region RSS
        /// <summary>
        /// The RSS channels available
        /// </summary>
        public enum RssChannel
        {
            Issues = 0,
            Roadmap = 1,
            Changelog = 2,
            Workload = 3
        }
        #endregion RSS

        #region ENUMERATIONS

        /// <summary>
        /// The different types of download options. These options
        /// will trigger different download behaviours on the browser side
        /// </summary>
        public enum DownloadOption
        {
            Download = 1,
            SaveOnServerThenDownload = 2,
            SaveOnServer = 3
        }

        /// <summary>
        /// The Report Types supported
        /// </summary>
        public enum ReportType
        {
            Adhoc = 1,
            Workload = 2,
            Builtin = 3,
            Other = 4
        }

        /// <summary>
        /// How much of an entity is loaded
        /// </summary>
        public enum EntityLoadPattern
        {
            Partial = 1,
            Full = 2
        }

        /// <summary>
        /// Values are powers of two so several events can be combined in one int and tested with
        /// HasCode.
        /// </summary>
        public enum IssueEventSource
        {
            CREATED = 1,
            UPDATED = 2,
            DELETED = 4,
            COMMENTED = 8,
            STATUS_CHANGE = 16,
            RESOLUTION_CHANGE = 32,
            PROGRESS_UPDATE = 64,
            ASSIGNED = 128,
            CLOSED = 256,
            RESOLVED = 512,
            WATCHER_ADDED = 1024
        }

        /// <summary>
        /// Each alert type matches the IssueEventSource bit of the same name, so a source value can
        /// be tested against an alert mask. All is the union of the eleven bits, which is 2047.
        /// </summary>
        public enum IssueAlertType
        {
            CREATED_ALERT = 1,
            UPDATED_ALERT = 2,
            DELETED_ALERT = 4,
            COMMENTED_ALERT = 8,
            STATUS_CHANGE_ALERT = 16,
            RESOLUTION_CHANGE_ALERT = 32,
            PROGRESS_UPDATE_ALERT = 64,
            ASSIGNED_ALERT = 128,
            CLOSED_ALERT = 256,
            RESOLVED_ALERT = 512,
            WATCHER_ALERT = 1024,
            /// <summary>
            /// Add any new alert bit here too, or All will not include it.
            /// </summary>
            All = CREATED_ALERT | UPDATED_ALERT | DELETED_ALERT | COMMENTED_ALERT | STATUS_CHANGE_ALERT | RESOLUTION_CHANGE_ALERT | PROGRESS_UPDATE_ALERT | ASSIGNED_ALERT | CLOSED_ALERT | RESOLVED_ALERT | WATCHER_ALERT
        }

        public enum ImagePathType
        {
            Normal = 1,
            Full,
            AutoExpand
        }
        #region IssueEntity

        /// <summary>
        /// An enum of Issue attributes.
        /// Used when setting a search condition where you can specify
        /// which Issue attribute to use as a search condition.
        /// </summary>
        public enum IssueAttribute
        {
            /// <summary>
            /// Starts at 1, so 0 is never a valid attribute; later members number on in order, so
            /// insert new ones only before CustomField or give them explicit values.
            /// </summary>
            Unknown = 0,
            IssueID = 1,
            IssueKey,
            ProjectID,
            ProjectCode,
            IssueSummary,
            IssueLongDesc,
            ReportedBy,
            ReportedByUsername,
            AssignedTo,
            AssignedToUsername,
            IssueType,
            IssueTypeDesc,
            IssuePriority,
            IssuePriorityDesc,
            IssueStatus,
            IssueStatusDesc,
            IssueResolution,
            IssueResolutionDesc,
            RiskLevel,
            RiskLevelDesc,
            FixedInVersion,
            FixedInVersionName,
            FixedInVersionNumber,
            FixedInVersionDesc,
            ComponentID,
            ComponentName,
            ComponentDesc,
            IsPrivate,
            PercentComplete,
            EstimateDays,
            EstimateHours,
            EstimateMinutes,
            DaysLogged,
            HoursLogged,
            MinutesLogged,
            UserData1,
            UserData2,
            UserData3,
            StartDate,
            DueDate,
            DateCreated,
            DateRevised,
            ResolvedDate,
            ClosedDate,
            Votes,
            IssuePrioritySequence,
            AffectedVersionsName,
            AffectedVersionsDesc,
            AffectedVersionsNumber,
            AffectedVersionsID,
            IssueResourcesUserName,
            IssueResourcesFullName,
            IssueResourcesID,
            ComponentsName,
            ComponentsDesc,
            ComponentsID,
            Visibility,
            EstimatedEffort,
            IssueSeverity,
            IssueSeverityDesc,
            IssueSeveritySequence,
            IssueStatusSequence,
            DaysLeft,
            ProjectName,
            Age,
            Progress,
            TimeRemaining,
            ExcessTime,
            Comments,
            Attachments,
            Watchers,
            Links,
            History,
            TotalLogged,
            DateCreatedString,
            DateRevisedString,
            FixedInVersionOrder,
            FixedInVersionArchived,
            FixedInVersionReleased,
            /// <summary>
            /// CustomField and CommentVisibility have fixed values apart from the running sequence,
            /// so adding members above them does not shift these two.
            /// </summary>
            CustomField = 99,
            CommentVisibility = 100
        }
        #endregion IssueEntity

        #region BackupRestore
        public enum BackupRestorePhysicalImagesType
        {
            IssueType = 1,
            IssuePriority = 2,
            IssueSeverity = 3,
            IssueStatus = 4
        }
        #endregion

        #region TimeRollup
        public enum TimeRollupType
        {
            Project = 1,
            Resource,
            Both
        }
        #endregion TimeRollup

        #region Security
        public enum SecurityMemberType
        {
            User = 1,
            GlobalGroup = 2,
            ProjectGroup = 3
        }

        /// <summary>
        /// Numbered from 1 in order, so reordering or inserting members changes the stored value of
        /// every permission after it; NoPermission is fixed at 999 apart from the sequence.
        /// </summary>
        public enum ProjectPermission
        {
            AdministerProject = 1,
            AdministerIssues,
            CreateIssue,
            EditIssue,
            DeleteIssue,
            DeleteOwnIssue,
            LinkIssue,
            MoveIssue,
            SetIssueVisibility,
            CloseIssue,
            ResolveIssue,
            LinkSourceControlFiles,
            AssignResource,
            Assignable,
            AssignVersion,
            ManageRepository,
            UpdateProgress,
            LogTime,
            ManageTime,
            SetWatchers,
            BatchEdit,
            CreateComment,
            EditComment,
            EditOwnComment,
            DeleteComment,
            DeleteOwnComment,
            ViewTime,
            ViewOwnIssuesOnly,
            ViewProject,
            ViewSourceControlFiles,
            ViewWatchersVoters,
            ViewRepository,
            MarkClosingComment,
            ViewSchedule,
            ManageSchedule,
            EditOwnIssue,
            Planner,
            NoPermission = 999
        }
        #endregion Security

        #endregion ENUMERATIONS

        #region SCHEDULER
        #endregion SCHEDULER

        #region FILE_UPLOAD

        #endregion FILE_UPLOAD

        #region USER_SETTINGS
        /// <summary>
        /// Different types of built in user settings
        /// </summary>
        public enum UserSetting
        {
            /// <summary>
            /// User setting ids are fixed explicit numbers from 0, so they stay stable when members
            /// are added.
            /// </summary>
            MaximumIssuesPerPage = 0,
            IssuesFont = 1,
            AfterIssueCreation = 2,
            AfterIssueEdit = 3,
            SwitchProjectPage = 4,
            EmailFormat = 5,
            ReceiveEmailAlerts = 6,
            EmailMyChanges = 7,
            Theme = 8,
            Language = 9,
            MyWorkSortProperty = 10,
            MyWorkSortDirection = 11
        }
        #endregion USER_SETTINGS

        #region USERS
        /// <summary>
        /// Matches ANONYMOUS_USERID (-1).
        /// </summary>
        public enum UserLoginType
        {
            // for anonymous user
            Anonymous = -1
        }
        #endregion USERS

        #region SORTING
        public enum SortDirection
        {
            /// <summary>
            /// None is 3 rather than 0, so a default-initialised value of 0 is not a defined
            /// direction.
            /// </summary>
            Ascending = 1,
            Descending = 2,
            None = 3
        }

        public enum DataRowMoveDirection
        {
            MoveUp = 1,
            MoveDown
        }
        #endregion SORTING

        #region SSO
        #endregion SSO

    }

    #region Email

    /// <summary>
    /// A data structure for storing an email alert.
    /// </summary>
    public struct EmailAlert
    {
        /// <summary>
        /// Value type: copies are independent, so changing a copy does not change the original
        /// alert.
        /// </summary>
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }
    }
    #endregion
}
