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
        Enable2FA
    }

    /// <summary>
    /// Uses the same numbers as Breeze SmtpSslMode, so a value keeps its meaning when cast between
    /// the two enums.
    /// </summary>
    public enum GeminiConfigurationOptionSslProtocol
    {
        Auto = 1,
        Ssl2,
        Ssl3,
        Tls1,
        Tls11,
        Tls12,
        TlsAuto
    }

    /// <summary>
    /// Uses the same numbers as Breeze SmtpAuthenticationMode (None = 1 to OAuth2 = 4).
    /// </summary>
    public enum GeminiConfigurationOptionSslAuthenticationMode
    {
        None = 1,
        Auto = 2,
        NTLM = 3,
        OAuth2 = 4
    }

    /// <summary>
    /// ASCII is 1 and Default is 2 here, but Breeze SmtpEncodingType has Default = 1 and ASCII = 2.
    /// Converting between the two by number swaps these members, so map them by name.
    /// </summary>
    public enum GeminiConfigurationOptionEncodingType
    {
        ASCII = 1,
        Default,
        Unicode,
        UTF7,
        UTF8,
    }

    public enum GeminiConfigurationOptionNewUserResetPassword
    {
        Always = 1,
        Never,
        WhenUnallocated,
    }

    public enum GeminiConfigurationOptionAlertEngine
    {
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
        InProgress = 4
    }

    public enum IssueOriginatorType
    {
        Gemini,
        Email,
        Url,
        TestRun,
        Repeat,
        Api,
        Breeze
    }

    public enum IssueOriginatorReply
    {
        None,
        Acknowledge,
        Notify,
        Breeze
    }

    public enum AreaType
    {
        Issue = 1,
        Test
    }

    public enum AlertTemplateType
    {
        Created = 1,
        Watchers,
        Resourced,
        AppNavAlerts,
        Breeze,
        BreezeReply,
        Generic,
        Updated,
        PasswordReset
    }

    public enum SourceControlProvider
    {
        TFS2010 = 1,
        TFS2012,
        GitHub,
        Git,
        SVN,
        Mercurial,
        Bitbucket
    }
    
    public enum LoadPattern
    {
        Partial = 1,
        Full = 2
    }

    /// <summary>
    /// Issues is 0, so it is the value of an unset field.
    /// </summary>
    public enum CountTypes
    {
        Issues = 0,
        Time = 1,
        Points = 2
    }

    public enum LockEntityTypes
    {
        Generic,
        ReportGeneration
    }

    public enum AssignmentMode
    {
        Single = 0,
        Multiple = 1
    }

    public enum MemberType
    {
        User = 1,
        GlobalGroup = 2,
        ProjectGroup = 3
    }

    /// <summary>
    /// Values are explicit and mostly run 0 to 21. Marketing is set apart at 99, so new kinds can
    /// take 22 onward without clashing with it.
    /// </summary>
    public enum ProjectTemplatePageType
    {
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
        Marketing = 99
    }
}
