/*
 * Holds the application-wide settings as one entity: welcome text, sign-in providers, password
 * policy, SMTP mail delivery, Active Directory and ADFS, help desk, paging limits, plugins and SQL
 * Server facts. The constructor seeds a default for most members, mostly empty strings and false
 * flags, with a few non-empty defaults. The class also implements IOAuthSettings through explicit
 * interface properties. These read and write the public SmtpOAuth properties and
 * SMTPAuthenticationPassword, so a change made through either view is seen through the other.
 * DefaultCulture and DefaultCultureName share one stored value.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Commons
{
    public class GeminiConfiguration : BaseEntity, IOAuthSettings
    {
        public string WelcomeTitle { get; set; }

        public string WelcomeMessage { get; set; }

        public bool AllowAnonymousAccess { get; set; }

        public bool IsWindowsAuthentication { get; set; }

        public bool EnableOpenId { get; set; }

        public bool EnableFacebookIntegration { get; set; }

        public string FacebookAppId { get; set; }

        public int SessionTimeOut { get; set; }

        public int ForceNewPasswordInDays { get; set; }

        public bool PreventPasswordReuse { get; set; }

        public int AccountLockoutThreshold { get; set; }

        public bool EnableGoogleIntegration { get; set; }

        public string GoogleClientId { get; set; }

        public string GoogleClientSecret { get; set; }

        public bool EnableAuth0Integration { get; set; }

        public string Auth0ClientId { get; set; }

        public string Auth0ClientSecret { get; set; }

        public string Auth0Domain { get; set; }

        public bool EnforcePasswordPolicy { get; set; }

        public int MinimumLetters { get; set; }

        public bool NumberRequired { get; set; }

        public bool UppercaseRequired { get; set; }

        public bool LowercaseRequired { get; set; }

        public bool SymbolRequired { get; set; }

        public string ResetPasswordMessage { get; set; }

        public string ResetPasswordSubject { get; set; }

        public bool EmailAlertsEnabled { get; set; }

        /// <summary>
        /// The SMTP settings are all kept as text, including the port and the SSL flags; nothing in
        /// this class parses or checks them.
        /// </summary>
        public string SMTPServer { get; set; }

        public string SMTPServerPort { get; set; }

        public string SMTPAuthenticationUsername { get; set; }

        public string SMTPAuthenticationPassword { get; set; }

        public string SMTPAuthenticationMode { get; set; }

        public string SMTPPOPBeforeSMTP { get; set; }

        public string SMTPUseSSL { get; set; }

        public string SMTPSSLMode { get; set; }

        public string SMTPEncodingType { get; set; }

        public string SMTPFromEmailAddress { get; set; }

        public string SMTPFromDisplayName { get; set; }

        /// <summary>
        /// Has no storage of its own and reads and writes DefaultCultureName, so the two names
        /// always return the same string.
        /// </summary>
        public string DefaultCulture { get { return DefaultCultureName; } set { DefaultCultureName = value;} }

        /// <summary>
        /// Despite the Id in its name, it holds a TimeZoneInfo object rather than an identifier
        /// string; the constructor sets it to the local time zone of the process.
        /// </summary>
        public TimeZoneInfo DefaultTimeZoneId { get; set; }

        public string GeminiAdmins { get; set; }

        public string CDN { get; set; }

        public bool Debug { get; set; }

        public string OrganisationName { get; set; }

        public string RegistrationCode { get; set; }

        public string Theme { get; set; }

        public string DefaultCultureName { get; set; }

        public string TimeInWorkingDay { get; set; }

        public string IssueLinkQualifier { get; set; }

        public bool AutoAlertForIssueCreator { get; set; }

        public bool AutoAlertForIssueResource { get; set; }

        public bool ShowUserRegistrationLink { get; set; }

        public bool AlwaysShowGeminiStats { get; set; }

        public GeminiConfigurationOptionNewUserResetPassword NewUserResetPassword { get; set; }

        public string SSOPasswordType { get; set; }

        public string SSOKey { get; set; }

        public string InstalledLanguages { get; set; }

        public string InstalledThemes { get; set; }

        public bool SchedulerDebugMode { get; set; }

        public string EmailAlertsPollInterval { get; set; }

        public string EmailAlertEngine { get; set; }

        // Helpdesk options
        public int HelpDeskModeGroup { get; set; }

        public bool CaptchaEnabled { get; set; }

        // email notification options
        public int EnabledEmailAlertTypes { get; set; }

        // Default new users to be placed within these groups
        public string DefaultNewUserGlobalGroups { get; set; }

        // Help desk portal welcome page
        public string HelpDeskWelcomeMessage { get; set; }

        public string HelpDeskWelcomeTitle { get; set; }

        // visibility settings used per screen
        public int TestPlanVisibilityScreen { get; set; }

        public int TestCaseVisibilityScreen { get; set; }

        public int TestRunVisibilityScreen { get; set; }

        public int TestFilterVisibilityScreen { get; set; }

        public bool SyncWithActiveDirectory { get; set; }

        public string ActiveDirectoryConnectionString { get; set; }

        public string ActiveDirectoryUserName { get; set; }

        public string ActiveDirectoryPassword { get; set; }

        public bool ActiveDirectoryAddNewUsers { get; set; }

        public string ActiveDirectoryDomain { get; set; }

        public bool ActiveDirectoryValidateEmail { get; set; }

        public bool ActiveDirectoryValidateLogon { get; set; }

        public string OnlyViewOwnBehviour { get; set; }

        public string EnabledThirdParties { get; set; }

        public string SchedulerSettings { get; set; }

        public bool IsHosted { get; set; }

        public int FilterLimit { get; set; }

        public int MaxItemsPerPage { get; set; }

        public bool MediumTrust { get; set; }

        public string LicenseKeys { get; set; }

        public string ApiKey { get; set; }

        public string Url { get; set; }

        public bool OverrideUrl { get; set; }

        public Dictionary<string, bool> Plugins { get; set; }

        public bool Firstlogin { get; set; }

        public bool Sandbox { get; set; }

        public bool NoInlineEdit { get; set; }

        public string Logo { get; set; }

        public string DBVersion { get; set; }

        public string ActiveDirectoryMapping { get; set; }

        public bool FullTextSearch { get; set; }

        public bool ADFSEnabled { get; set; }

        public bool ADFSEnabledByAdmin { get; set; }

        public string ADFSFederationMetadata { get; set; }

        public bool ADFSLog { get; set; }

        public bool NoPortalWorkspaceMgmt { get; set; }

        public int MaxFileUploadSizeBytes { get; set; }

        public int? DefaultWorkspaceId { get; set; }

        public bool StopScheduleReportsOnStartup { get; set; }

        public int AjaxPollInterval { get; set; }

        public bool CSRF { get; set; }

        public string IconTheme { get; set; }

        /// <summary>
        /// Explicit implementation means these members are reachable only through an IOAuthSettings
        /// reference, and each one forwards to a public property of this class instead of holding
        /// its own value.
        /// </summary>
        string IOAuthSettings.ClientId { get { return SmtpOAuthClientId; } set { SmtpOAuthClientId = value; } }

        string IOAuthSettings.ClientSecret { get { return SmtpOAuthClientSecret; } set { SmtpOAuthClientSecret = value; } }

        string IOAuthSettings.DiscoveryUrl { get { return SmtpOAuthDiscoveryUrl; } set { SmtpOAuthDiscoveryUrl = value; } }

        string IOAuthSettings.OAuthProvider { get { return SmtpOAuthProvider; } set { SmtpOAuthProvider = value; } }

        /// <summary>
        /// Unlike the other interface members, Password maps to SMTPAuthenticationPassword rather
        /// than an SmtpOAuth property, so setting it through IOAuthSettings changes the password
        /// used for SMTP authentication.
        /// </summary>
        string IOAuthSettings.Password { get { return SMTPAuthenticationPassword; } set { SMTPAuthenticationPassword = value; } }

        string IOAuthSettings.Scopes { get { return SmtpOAuthScopes; } set { SmtpOAuthScopes = value; } }

        string IOAuthSettings.TenantId { get { return SmtpOAuthTenantId; } set { SmtpOAuthTenantId = value; } }

        /// <summary>
        /// Maps to SmtpTokenStore, which the constructor does not assign, so it is null on a new
        /// instance until set.
        /// </summary>
        byte[] IOAuthSettings.TokenStore { get { return SmtpTokenStore; } set { SmtpTokenStore = value; } }

        /// <summary>
        /// None of the SmtpOAuth properties are assigned in the constructor, so they start as null
        /// rather than as empty strings like the other SMTP settings.
        /// </summary>
        public string SmtpOAuthTenantId { get; set; }

        public string SmtpOAuthClientId { get; set; }

        public string SmtpOAuthClientSecret { get; set; }

        public string SmtpOAuthDiscoveryUrl { get; set; }

        public string SmtpOAuthScopes { get; set; }

        public string SmtpOAuthProvider { get; set; }

        public byte[] SmtpTokenStore { get; set; }

        public bool Enable2FA { get; set; }

        // general SQL server properties
        public int SqlProductVersion { get; set; }

        public string SqlEdition { get; set; }

        public bool TemporarlSupported { get; set; }

        /// <summary>
        /// Setters run in the order written, and later ones can override earlier ones through the
        /// shared culture storage; the trace is on the DefaultCultureName line below.
        /// </summary>
        public GeminiConfiguration()
        {
            // Writes "en-US" into DefaultCultureName through the DefaultCulture setter.
            DefaultCulture = "en-US";

            DefaultTimeZoneId = TimeZoneInfo.Local;

            GeminiAdmins = string.Empty;

            CDN = string.Empty;

            FacebookAppId = string.Empty;

            WelcomeTitle = string.Empty;

            WelcomeMessage = string.Empty;

            ResetPasswordSubject = string.Empty;

            ResetPasswordMessage = string.Empty;

            SMTPServer = string.Empty;

            SMTPServerPort = string.Empty;

            SMTPAuthenticationUsername = string.Empty;

            SMTPAuthenticationPassword = string.Empty;

            SMTPAuthenticationMode = string.Empty;

            SMTPPOPBeforeSMTP = string.Empty;

            SMTPUseSSL = string.Empty;

            SMTPSSLMode = string.Empty;

            SMTPEncodingType = string.Empty;

            SMTPFromEmailAddress = string.Empty;

            SMTPFromDisplayName = string.Empty;

            IsWindowsAuthentication = false;

            EnableFacebookIntegration = false;

            EnableOpenId = false;

            Debug = false;

            OrganisationName = string.Empty;

            RegistrationCode = string.Empty;

            Theme = string.Empty;

            // This runs after the DefaultCulture assignment above and writes the same storage, so
            // a new instance ends with an empty string in both DefaultCulture and
            // DefaultCultureName, not "en-US".
            DefaultCultureName = string.Empty;

            TimeInWorkingDay = string.Empty;

            IssueLinkQualifier = string.Empty;

            AutoAlertForIssueCreator = false;

            AutoAlertForIssueResource = false;

            ShowUserRegistrationLink = false;

            AlwaysShowGeminiStats = false;

            // New users are not pushed to reset their password unless this option is changed from
            // Never.
            NewUserResetPassword = GeminiConfigurationOptionNewUserResetPassword.Never;

            SSOPasswordType = string.Empty;

            SSOKey = string.Empty;

            InstalledLanguages = string.Empty;

            InstalledThemes = string.Empty;

            SchedulerDebugMode = false;

            EmailAlertsPollInterval = string.Empty;

            EmailAlertEngine = string.Empty;

            HelpDeskModeGroup = 0;

            CaptchaEnabled = false;

            EnabledEmailAlertTypes = 0;

            DefaultNewUserGlobalGroups = string.Empty;

            HelpDeskWelcomeMessage = string.Empty;

            HelpDeskWelcomeTitle = string.Empty;

            TestPlanVisibilityScreen = 0;

            TestCaseVisibilityScreen = 0;

            TestRunVisibilityScreen = 0;

            TestFilterVisibilityScreen = 0;

            SyncWithActiveDirectory = false;

            ActiveDirectoryConnectionString = string.Empty;

            ActiveDirectoryUserName = string.Empty;

            ActiveDirectoryPassword = string.Empty;

            ActiveDirectoryAddNewUsers = false;

            ActiveDirectoryDomain = string.Empty;

            // These two Active Directory checks start enabled, unlike every other Active Directory
            // flag here, so they are already on when synchronisation is later switched on.
            ActiveDirectoryValidateEmail = true;

            ActiveDirectoryValidateLogon = true;

            ActiveDirectoryMapping = string.Empty;

            OnlyViewOwnBehviour = string.Empty;

            EnabledThirdParties = string.Empty;

            SchedulerSettings = string.Empty;

            IsHosted = false;

            // FilterLimit starts at 10 and MaxItemsPerPage, further down, at 100; these are the
            // only non-zero numeric defaults apart from MinimumLetters.
            FilterLimit = 10;

            LicenseKeys = string.Empty;

            ApiKey = string.Empty;

            Url = string.Empty;

            OverrideUrl = false;

            // An empty dictionary rather than null, so lookups and additions work on a fresh
            // instance.
            Plugins = new Dictionary<string, bool>();

            // Firstlogin is one of the few flags that start true.
            Firstlogin = true;

            Sandbox = false;

            NoInlineEdit = false;

            SessionTimeOut = 0;

            PreventPasswordReuse = false;

            AccountLockoutThreshold = 0;

            ForceNewPasswordInDays = 0;

            // Password Strength
            EnforcePasswordPolicy = false;
            // The minimum length starts at 6 even though EnforcePasswordPolicy starts false, so
            // the value is already in place when the policy is turned on.
            MinimumLetters = 6;
            NumberRequired = false;
            UppercaseRequired = false;
            LowercaseRequired = false;
            SymbolRequired = false;
            Logo = string.Empty;
            EnableGoogleIntegration = false;
            GoogleClientId = string.Empty;
            GoogleClientSecret = string.Empty;

            FullTextSearch = false;

            ADFSEnabled = false;

            ADFSEnabledByAdmin = false;

            ADFSFederationMetadata = string.Empty;

            ADFSLog = false;

            MaxItemsPerPage = 100;

            EnableAuth0Integration = false;

            Auth0ClientId = string.Empty;

            Auth0ClientSecret = string.Empty;

            Auth0Domain = string.Empty;

            NoPortalWorkspaceMgmt = false;

            Enable2FA = false;

            // IconTheme is one of the few string settings given a non-empty default.
            IconTheme = "fad";
        }

        /// <summary>
        /// Both checks return true unconditionally, so any configuration passes create and edit
        /// validation.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
