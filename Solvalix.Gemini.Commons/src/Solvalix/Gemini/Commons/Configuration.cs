/*
 * Defines the numbered vocabulary used across the program: the keys of the configuration store and
 * enums for several of their values (SMTP security, authentication, encoding, new-user passwords,
 * alert engine and alert types), plus enums for issue status and origin, alert templates, source
 * control, loading, counting, locks, assignment, membership and page kinds. A stored or cast
 * number keeps its meaning only while these member numbers stay unchanged. Many enums end with
 * alias members that reuse an earlier number, so Enum.Parse accepts either name and both give one
 * value, while ToString of that value may return either name.
 */
using Solvalix.Foundation.Commons.Enums;
using System;

namespace Solvalix.Gemini.Commons
{
    /// <summary>
    /// No member has an explicit value, so each key's number is its position from 0. Add new keys
    /// only at the end, because inserting one renumbers every key after it. Unknown is an ordinary
    /// key at its own position, not 0.
    /// </summary>
    public enum GeminiConfigurationOption
    {
        /// <summary>
        /// DefaultCulture is 0, so a field of this type left unset reads as DefaultCulture rather
        /// than Unknown, which is 82.
        /// </summary>
        DefaultCulture,
        DefaultTimeZoneId,
        AllowAnonymousAccess,
        EnableOpenId,
        EnableFacebookIntegration,
        FacebookAppId,
        WelcomeTitle,
        WelcomeMessage,
        GeminiAdmins,
        ResetPasswordSubject,
        ResetPasswordMessage,
        SMTPServer,
        SMTPServerPort,
        SMTPAuthenticationUsername,
        SMTPAuthenticationPassword,
        SMTPAuthenticationMode,
        SMTPPOPBeforeSMTP,
        SMTPUseSSL,
        SMTPSSLMode,
        SMTPEncodingType,
        SMTPFromEmailAddress,
        SMTPFromDisplayName,
        EmailAlertsEnabled,
        Debug,
        OrganisationName,
        RegistrationCode,
        Theme,
        DefaultCultureName,
        TimeInWorkingDay,
        IssueLinkQualifier,
        AutoAlertForIssueCreator,
        AutoAlertForIssueResource,
        ShowUserRegistrationLink,
        AlwaysShowGeminiStats,
        NewUserResetPassword,
        SSOPasswordType,
        SSOKey,
        InstalledLanguages,
        InstalledThemes,
        SchedulerDebugMode,
        EmailAlertsPollInterval,
        EmailAlertEngine,
        HelpDeskModeGroup,
        CaptchaEnabled,
        EnabledEmailAlertTypes,
        DefaultNewUserGlobalGroups,
        HelpDeskWelcomeMessage,
        HelpDeskWelcomeTitle,
        TestPlanVisibilityScreen,
        TestCaseVisibilityScreen,
        TestRunVisibilityScreen,
        TestFilterVisibilityScreen,
        SyncWithActiveDirectory,
        ActiveDirectoryConnectionString,
        ActiveDirectoryUserName,
        ActiveDirectoryPassword,
        ActiveDirectoryAddNewUsers,
        OnlyViewOwnBehviour,
        EnabledThirdParties,
        MediumTrust,
        CDN,
        IsWindowsAuthentication,
        SchedulerSettings,
        LicenseKeys,
        Plugins,
        Url,
        Firstlogin,
        Sandbox,
        SessionTimeOut,
        ForceNewPasswordInDays,
        PreventPasswordReuse,
        AccountLockoutThreshold,
        EnforcePasswordPolicy,
        MinimumLetters,
        NumberRequired,
        UppercaseRequired,
        LowercaseRequired,
        SymbolRequired,
        Logo,
        ActiveDirectoryDomain,
        ActiveDirectoryValidateEmail,
        ActiveDirectoryValidateLogon,
        Unknown,
        EnableGoogleIntegration,
        GoogleClientId,
        GoogleClientSecret,

        ADFSEnabled,
        ADFSFederationMetadata,
        ADFSLog,

        MaxItemsPerPage,

        EnableAuth0Integration,
        Auth0ClientId,
        Auth0ClientSecret,
        Auth0Domain,
        NoPortalWorkspaceMgmt,

        DefaultWorkspaceId,

        BreezeCloeTicketTemplate,

        SMTPOAuthProvider,
        SMTPOAuthTenantId,
        SMTPOAuthClientId,
        SMTPOAuthClientSecret,
        SMTPOAuthScopes,
        SMTPOAuthTokenStore,
        Enable2FA,
        ADFSEnabledByAdmin,
        GeminiApiKey,
        /// <summary>
        /// JobControl is the last implicitly numbered key, at 106. A new key belongs right after
        /// it. Placed after the alias block, it would continue from WorkingHours, which equals
        /// TimeInWorkingDay (28), and take 29, the number of IssueLinkQualifier.
        /// </summary>
        JobControl,
        /// <summary>
        /// Each alias below takes its target's number instead of adding a key. For example,
        /// EmailServer is the same key as SMTPServer (11). ActiveDirectoryUsername and
        /// DefaultWorkspaceID differ from their targets only in letter case, so even a
        /// case-sensitive parse accepts both spellings.
        /// </summary>
        ActiveDirectoryAutomaticallyAddUsers = ActiveDirectoryAddNewUsers,
        ActiveDirectorySync = SyncWithActiveDirectory,
        ActiveDirectoryUsername = ActiveDirectoryUserName,
        AdminEmail = GeminiAdmins,
        Culture = DefaultCultureName,
        DefaultWorkspaceID = DefaultWorkspaceId,
        EmailAddress = SMTPFromEmailAddress,
        EmailPassword = SMTPAuthenticationPassword,
        EmailSenderName = SMTPFromDisplayName,
        EmailServer = SMTPServer,
        EmailServerPort = SMTPServerPort,
        EmailUsername = SMTPAuthenticationUsername,
        Licenses = LicenseKeys,
        SetupNotFirstLogin = Firstlogin,
        SMTPAuthMode = SMTPAuthenticationMode,
        SmtpOAuthClientId = SMTPOAuthClientId,
        SmtpOAuthClientSecret = SMTPOAuthClientSecret,
        SmtpOAuthProvider = SMTPOAuthProvider,
        SmtpOAuthScopes = SMTPOAuthScopes,
        SmtpOAuthTenantId = SMTPOAuthTenantId,
        SmtpTokenStore = SMTPOAuthTokenStore,
        TimeZone = DefaultTimeZoneId,
        WorkingHours = TimeInWorkingDay
    }

    /// <summary>
    /// Uses the same numbers as Breeze SmtpSslMode, so a value keeps its meaning when cast between
    /// the two enums.
    /// </summary>
    public enum GeminiConfigurationOptionSslProtocol
    {
        /// <summary>
        /// No member is 0, so default(GeminiConfigurationOptionSslProtocol) has no name and
        /// ToString prints 0. Ssl2 through TlsAuto count on from Auto as 2 to 7, and Tls is pinned
        /// at 8.
        /// </summary>
        Auto = 1,
        Ssl2,
        Ssl3,
        Tls1,
        Tls11,
        Tls12,
        TlsAuto,
        Tls = 8,
        /// <summary>
        /// AutoTls and TLSAUTO are both 7 and TLS1 is 4, so these spellings parse to the same
        /// values as TlsAuto and Tls1.
        /// </summary>
        AutoTls = TlsAuto,
        TLS1 = Tls1,
        TLSAUTO = TlsAuto
    }

    /// <summary>
    /// Uses the same numbers as Breeze SmtpAuthenticationMode (None = 1 to OAuth2 = 4).
    /// </summary>
    public enum GeminiConfigurationOptionSslAuthenticationMode
    {
        /// <summary>
        /// Values are explicit, so members can be reordered without renumbering. 0 has no name, so
        /// an unset field matches none of them, None included.
        /// </summary>
        None = 1,
        Auto = 2,
        NTLM = 3,
        OAuth2 = 4,
        ActiveDirectory = 5,
        M365 = 6,
        POP = 7,
        SSL = 8
    }

    /// <summary>
    /// ASCII is 1 and Default is 2 here, but Breeze SmtpEncodingType has Default = 1 and ASCII = 2.
    /// Converting between the two by number swaps these members, so map them by name.
    /// </summary>
    public enum GeminiConfigurationOptionEncodingType
    {
        /// <summary>
        /// Default here is an ordinary member with value 2, not the enum's default value.
        /// default(GeminiConfigurationOptionEncodingType) is 0, which has no name. Unicode, UTF7
        /// and UTF8 follow as 3, 4 and 5.
        /// </summary>
        ASCII = 1,
        Default,
        Unicode,
        UTF7,
        UTF8,
    }

    public enum GeminiConfigurationOptionNewUserResetPassword
    {
        /// <summary>
        /// Always is 1 and the rest count on as 2 to 5, so UserResetsAfterFirstLogin is 5. 0 has no
        /// name.
        /// </summary>
        Always = 1,
        Never,
        WhenUnallocated,
        Blank,
        UserResetsAfterFirstLogin
    }

    public enum GeminiConfigurationOptionAlertEngine
    {
        /// <summary>
        /// SchedulerService is 1 and MailPlugin is 2, so an unset value of 0 names neither engine.
        /// </summary>
        SchedulerService = 1,
        MailPlugin
    }
    
    /// <summary>
    /// Each type is a distinct power of two, so types can be combined bitwise. All is 2047, the sum
    /// 1 + 2 + … + 1024 (2^11 - 1). Adding a new type at 2048 needs All raised to 4095. The enum
    /// has no [Flags] attribute, so ToString prints a number for a combination that is not a named
    /// member.
    /// </summary>
    public enum GeminiConfigurationOptionAlertType
    {
        Created = 1,
        Updated = 2,
        Deleted = 4,
        Commented = 8,
        Status = 16,
        Resolution = 32,
        Progress = 64,
        Assigned = 128,
        Closed = 256,
        Resolved = 512,
        Watcher = 1024,
        /// <summary>
        /// Types combine by bitwise or: Created | Assigned is 129, and (129 &amp; (int)Assigned) !=
        /// 0 tests for one type. Because All covers every bit, value &amp; All equals value for any
        /// combination of named types.
        /// </summary>
        All = 2047,
    }
        
    /// <summary>
    /// None is 0, so it cannot be tested with HasFlag. Use equality with None instead.
    /// </summary>
    [Flags]
    public enum IssueStatusType
    {
        None = 0,
        Final = 1,
        Resourced = 2,
        InProgress = 4,
        /// <summary>
        /// Closed is the same bit as Final, and Open is the same zero as None. So Final |
        /// InProgress (5) gives true for HasFlag(Closed), and only a value of exactly 0 is Open.
        /// </summary>
        Closed = Final,
        Open = None
    }

    public enum IssueOriginatorType
    {
        /// <summary>
        /// Members count from 0, so an unset field reads as Gemini. EmailClient is 1 like Email and
        /// PublicApi is 5 like Api, so either name parses to the same origin.
        /// </summary>
        Gemini,
        Email,
        Url,
        TestRun,
        Repeat,
        Api,
        Breeze,
        App,
        Enquiry,
        Facebook,
        Incident,
        Plan,
        Unknown,
        User,
        EmailClient = Email,
        PublicApi = Api
    }

    public enum IssueOriginatorReply
    {
        /// <summary>
        /// None is 0 and is the value of an unset field. The others follow as 1 to 4.
        /// </summary>
        None,
        Acknowledge,
        Notify,
        Breeze,
        AutoReplying
    }

    public enum AreaType
    {
        /// <summary>
        /// Issue is 1 and Test is 2, so 0 names no area.
        /// </summary>
        Issue = 1,
        Test
    }

    public enum AlertTemplateType
    {
        /// <summary>
        /// Created to ItemCard run from 1 to 11. The aliases after them add no templates:
        /// RuleAction and RuleEmail are both Generic (7), and Watches and FollowerNotification are
        /// both Watchers (2).
        /// </summary>
        Created = 1,
        Watchers,
        Resourced,
        AppNavAlerts,
        Breeze,
        BreezeReply,
        Generic,
        Updated,
        PasswordReset,
        SummaryThread,
        ItemCard,
        EmailAcknowledgement = Breeze,
        EmailReply = BreezeReply,
        FollowerNotification = Watchers,
        IssueCreated = Created,
        IssueResource = Resourced,
        Nav = AppNavAlerts,
        ResetPassword = PasswordReset,
        RuleAction = Generic,
        RuleEmail = Generic,
        Watches = Watchers,
        WhenCreated = Created,
        WhenResourced = Resourced,
        WhenUpdated = Updated
    }

    public enum SourceControlProvider
    {
        /// <summary>
        /// TFS2010 is 1 and the rest count on to Bitbucket at 7, with stash pinned at 8. bitbucket
        /// is Bitbucket written in lower case, so both spellings parse to 7.
        /// </summary>
        TFS2010 = 1,
        TFS2012,
        GitHub,
        Git,
        SVN,
        Mercurial,
        Bitbucket,
        stash = 8,
        bitbucket = Bitbucket
    }
    
    public enum LoadPattern
    {
        /// <summary>
        /// Members are declared out of numeric order, but all values are explicit, so line order
        /// does not change them. None is 0 and so is the value of an unset field.
        /// </summary>
        Partial = 1,
        Full = 2,
        None = 0,
        Upload = 3
    }

    /// <summary>
    /// Issues is 0, so it is the value of an unset field.
    /// </summary>
    public enum CountTypes
    {
        Issues = 0,
        Time = 1,
        Points = 2,
        /// <summary>
        /// Count, Issue and IssueCount are Issues (0), and Hours and TimeTracking are Time (1).
        /// Points has no alias.
        /// </summary>
        Count = Issues,
        Hours = Time,
        Issue = Issues,
        IssueCount = Issues,
        TimeTracking = Time
    }

    public enum LockEntityTypes
    {
        /// <summary>
        /// Generic is 0, ReportGeneration 1 and Card 2, so an unset value means Generic.
        /// </summary>
        Generic,
        ReportGeneration,
        Card
    }

    public enum AssignmentMode
    {
        /// <summary>
        /// Single is 0, so an unset field means Single.
        /// </summary>
        Single = 0,
        Multiple = 1,
        Component = 2,
        Private = 3,
        Resource = 4,
        Smart = 5
    }

    public enum MemberType
    {
        /// <summary>
        /// 0 has no name. Group is GlobalGroup (2) and Project is ProjectGroup (3), so Project is
        /// the project group value, not a separate kind.
        /// </summary>
        User = 1,
        GlobalGroup = 2,
        ProjectGroup = 3,
        Group = GlobalGroup,
        Project = ProjectGroup
    }

    /// <summary>
    /// Values are explicit and mostly run 0 to 21. Marketing is set apart at 99, so new kinds can
    /// take 22 onward without clashing with it.
    /// </summary>
    public enum ProjectTemplatePageType
    {
        /// <summary>
        /// Custom is 0, so an unset field means Custom, while None is a separate kind at 10.
        /// </summary>
        Custom = 0,
        Items = 1,
        Planner = 2,
        Roadmap = 3,
        Changelog = 4,
        Burndown = 5,
        Testing = 6,
        Reports = 7,
        Documents = 8,
        Activity = 9,
        None = 10,
        Item = 11,
        ActivityOverdue = 12,
        ActivityDueToday = 13,
        ActivityDueTomorrow = 14,
        ActivityOpenedRecently = 15,
        ActivityClosedRecently = 16,
        MyWork = 17,
        MyWatched = 18,
        Timeline = 19,
        Calendar = 20,
        AllProjectsHome = 21,
        /// <summary>
        /// Marketing's 99 does not shift the members after it, because each of them has an explicit
        /// value.
        /// </summary>
        Marketing = 99,
        ActivityTimeline = 22,
        All = 23,
        AllProjects = 24,
        Attachments = 25,
        Board = 26,
        BulkEdit = 27,
        CardsEdit = 28,
        Comments = 29,
        Component = 30,
        Contacts = 31,
        Control = 32,
        CustomProjectPage = 33,
        Dashboard = 34,
        Defects = 35,
        EditItem = 36,
        Execution = 37,
        Favourites = 38,
        Feedback = 39,
        Form = 40,
        Grid = 41,
        Groups = 42,
        History = 43,
        Home = 44,
        Issue = 45,
        IssueDelete = 46,
        IssueDetail = 47,
        IssueEdit = 48,
        IssueGrid = 49,
        ItemDetails = 51,
        ItemPage = 52,
        ItemsNew = 53,
        Kanban = 54,
        Link = 55,
        List = 56,
        Metrics = 57,
        Progress = 58,
        ProjectActivity = 59,
        ProjectActivityClosed = 60,
        ProjectActivityOpened = 61,
        ProjectActivityOverdue = 62,
        ProjectActivityToday = 63,
        ProjectActivityTomorrow = 64,
        ProjectCentral = 65,
        ProjectDashboard = 66,
        ProjectList = 67,
        Projects = 68,
        ProjectViewIssue = 69,
        RelatedIssues = 70,
        Report = 71,
        Requirements = 72,
        Resources = 73,
        Schedule = 74,
        Search = 75,
        Strategy = 76,
        Summary = 77,
        Tasks = 78,
        Test = 79,
        TestCases = 80,
        TimelineTimeTracking = 81,
        TimeTracking = 82,
        Versions = 83,
        ViewItem = 84,
        Wiki = 85,
        Workload = 86,
        Worklog = 87,
        Workspace = 88,
        /// <summary>
        /// WorkspaceHelp, at 89, is the highest number below Marketing. 50 is the only number from
        /// 0 to 89 that no member uses.
        /// </summary>
        WorkspaceHelp = 89,
        /// <summary>
        /// These aliases reuse earlier numbers. Issues and IssueList are Items (1), not Issue (45),
        /// and ChangeLog and RoadMap differ from Changelog and Roadmap only in letter case.
        /// </summary>
        ChangeLog = Changelog,
        ClosedRecently = ActivityClosedRecently,
        Docs = Documents,
        DueToday = ActivityDueToday,
        DueTomorrow = ActivityDueTomorrow,
        IssueList = Items,
        Issues = Items,
        OpenedRecently = ActivityOpenedRecently,
        Overdue = ActivityOverdue,
        RoadMap = Roadmap,
        Tests = Testing
    }
}
