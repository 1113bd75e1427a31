/*
 * Turns the stored settings rows into one GeminiConfiguration, then fills it further from
 * web.config and the hosting environment. Get reads every row through the repository and maps each
 * SettingId onto one property in a single switch, converting the text to bool, int, enum, JSON or
 * a time zone as that property needs. It then sets the web.config-only flags, the upload limit
 * from httpRuntime, the authentication mode, the database version details and the session timeout.
 * These later steps replace any stored value for the same property. SaveOAuthToken writes the one
 * setting that Get reads back as a byte array, and GetCurrentTrustLevel supplies the MediumTrust
 * flag.
 */
namespace Solvalix.Gemini.Business
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.Configuration;
    using System.Xml;
    using Solvalix.Foundation.Business;
    using Solvalix.Foundation.Commons.Extensions;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Commons.System;

    /// <summary>
    /// Builds one GeminiConfiguration from the stored settings rows, then lays web.config
    /// appSettings and ASP.NET sections over them, so web.config wins wherever both set a value.
    /// </summary>
    public class ConfigurationManager : BaseBusiness<ConfigurationItem, IConfigurationRepository, UserContext>, IConfiguration
    {
        /// <summary>
        /// Hands the repository and user context to BaseBusiness. The Repository property read in
        /// Get and the Update call in SaveOAuthToken both come from that base.
        /// </summary>
        public ConfigurationManager(IConfigurationRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        /// <summary>
        /// Each call reads every settings row again and builds a fresh object; nothing is cached
        /// here.
        /// </summary>
        public GeminiConfiguration Get()
        {
            // An empty result is not an error. Every property then keeps the value
            // GeminiConfiguration gives it by default, and only the web.config steps after the
            // loop change anything.
            var items = Repository.FindAll();

            // Any property that no row matches keeps the default this constructor gives it.
            // MaxItemsPerPage depends on that default, because it is passed as the ToInt fallback
            // further down.
            var configuration = new GeminiConfiguration();

            // Rows are applied in the order FindAll returns them. If two rows carry the same
            // SettingId, the later one overwrites the earlier.
            foreach (var item in items)
            {
                // A SettingId that does not parse falls back to GeminiApiKey, which has no case
                // below, so unknown rows are skipped rather than failing the load.
                switch (item.SettingId.ToEnum(GeminiConfigurationOption.GeminiApiKey))
                {
                    case GeminiConfigurationOption.DefaultCulture:
                        // Text settings like this one are copied exactly as stored, with no
                        // trimming and no checks.
                        configuration.DefaultCulture = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.AllowAnonymousAccess:
                        // The stored value is always text, and ToBool turns it into the flag. The
                        // property gets whatever ToBool returns for that text.
                        configuration.AllowAnonymousAccess = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.EnableOpenId:
                        configuration.EnableOpenId = item.SettingValue.ToBool();
                        break;
                    // Each enable flag and its matching id and secret are separate rows. A flag
                    // can therefore be on while its ids are empty, because this method never
                    // checks them together.
                    case GeminiConfigurationOption.EnableFacebookIntegration:
                        configuration.EnableFacebookIntegration = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.EnableGoogleIntegration:
                        configuration.EnableGoogleIntegration = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.FacebookAppId:
                        configuration.FacebookAppId = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.GoogleClientId:
                        configuration.GoogleClientId = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.GoogleClientSecret:
                        // The Google secret is copied as stored. Only the SMTP and Active
                        // Directory passwords go through a decrypt attempt.
                        configuration.GoogleClientSecret = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.ADFSEnabled:
                        // Effective ADFS needs both the stored admin switch and the web.config
                        // "gemini.adfsenabled" flag; ADFSEnabledByAdmin keeps the stored value
                        // alone so the admin screen can show it even when web.config turns ADFS
                        // off.
                        configuration.ADFSEnabled = item.SettingValue.ToBool() && System.Configuration.ConfigurationManager.AppSettings["gemini.adfsenabled"].ToBool();
                        configuration.ADFSEnabledByAdmin = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.ADFSFederationMetadata:
                        configuration.ADFSFederationMetadata = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.ADFSLog:
                        configuration.ADFSLog = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.WelcomeTitle:
						configuration.WelcomeTitle = item.SettingValue;
                        break;
					case GeminiConfigurationOption.WelcomeMessage:
						configuration.WelcomeMessage = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.EmailAlertsEnabled:
                        configuration.EmailAlertsEnabled = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.GeminiAdmins:
                        // The admin list is kept as one raw string. Nothing here splits it into
                        // separate entries.
                        configuration.GeminiAdmins = item.SettingValue;
                        break;
					case GeminiConfigurationOption.ResetPasswordSubject:
						configuration.ResetPasswordSubject = item.SettingValue;
                        break;
					case GeminiConfigurationOption.ResetPasswordMessage:
						configuration.ResetPasswordMessage = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPServer:
						configuration.SMTPServer = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPServerPort:
						// The port stays text. Unlike the numeric settings further down, it is
						// never converted, so an invalid port goes unnoticed while loading.
						configuration.SMTPServerPort = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPAuthenticationUsername:
						configuration.SMTPAuthenticationUsername = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPAuthenticationPassword:
                        // Stored values may be plain text from before encryption, so a failed
                        // decrypt falls back to the raw value instead of blocking mail settings.
                        try // might be an encrypted config value
                        {
                            // The same SecretsHelper key is used to decrypt the Active Directory
                            // password below.
                            configuration.SMTPAuthenticationPassword = SecretsHelper.Decrypt(item.SettingValue, SecretsHelper.EncryptionKey);
                        }
                        catch
                        {
                            // The bare catch takes any exception from Decrypt, not only a format
                            // error. So a wrong key also leaves the stored text in place as the
                            // password.
                            configuration.SMTPAuthenticationPassword = item.SettingValue;
                        }
						
						break;
					case GeminiConfigurationOption.SMTPAuthenticationMode:
						configuration.SMTPAuthenticationMode = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SMTPPOPBeforeSMTP:
						configuration.SMTPPOPBeforeSMTP = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPUseSSL:
						// The SSL, encoding and POP-before-SMTP options are passed on as unparsed
						// text. Nothing here checks them against a fixed set of values.
						configuration.SMTPUseSSL = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPSSLMode:
						configuration.SMTPSSLMode = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPEncodingType:
						configuration.SMTPEncodingType = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPFromEmailAddress:
						configuration.SMTPFromEmailAddress = item.SettingValue;
                        break;
					case GeminiConfigurationOption.SMTPFromDisplayName:
						configuration.SMTPFromDisplayName = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.OrganisationName:
                        configuration.OrganisationName = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.RegistrationCode:
                        configuration.RegistrationCode = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.Theme:
                        configuration.Theme = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.DefaultCultureName:
                        configuration.DefaultCultureName = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.TimeInWorkingDay:
                        // The working-day length is kept as text, not converted to a number or
                        // time span.
                        configuration.TimeInWorkingDay = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.AutoAlertForIssueCreator:
                        configuration.AutoAlertForIssueCreator = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.AutoAlertForIssueResource:
                        configuration.AutoAlertForIssueResource = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.ShowUserRegistrationLink:
                        configuration.ShowUserRegistrationLink = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.AlwaysShowGeminiStats:
                        configuration.AlwaysShowGeminiStats = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.NewUserResetPassword:
                        // An unparseable value falls back to UserResetsAfterFirstLogin.
                        configuration.NewUserResetPassword = item.SettingValue.ToEnum(GeminiConfigurationOptionNewUserResetPassword.UserResetsAfterFirstLogin);
                        break;
                    case GeminiConfigurationOption.SSOPasswordType:
                        configuration.SSOPasswordType = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SSOKey:
                        configuration.SSOKey = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.InstalledLanguages:
                        // The installed languages and themes are each kept as one stored string
                        // and not split here.
                        configuration.InstalledLanguages = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.InstalledThemes:
                        configuration.InstalledThemes = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SchedulerDebugMode:
                        configuration.SchedulerDebugMode = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.EmailAlertsPollInterval:
                        // The poll interval is kept as text. The AjaxPollInterval appSetting, set
                        // after the loop, is converted with ToInt instead.
                        configuration.EmailAlertsPollInterval = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.EmailAlertEngine:
                        configuration.EmailAlertEngine = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.HelpDeskModeGroup:
                        // Numeric settings like this one call ToInt with no fallback argument.
                        // Unreadable text therefore gives ToInt's own default, not the property's
                        // earlier value, unlike MaxItemsPerPage below.
                        configuration.HelpDeskModeGroup = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.CaptchaEnabled:
                        configuration.CaptchaEnabled = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.EnabledEmailAlertTypes:
                        configuration.EnabledEmailAlertTypes = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.DefaultNewUserGlobalGroups:
                        configuration.DefaultNewUserGlobalGroups = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.HelpDeskWelcomeMessage:
                        configuration.HelpDeskWelcomeMessage = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.HelpDeskWelcomeTitle:
                        configuration.HelpDeskWelcomeTitle = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.TestPlanVisibilityScreen:
                        // The four test visibility screen settings each become a separate integer.
                        // Nothing here checks them against each other.
                        configuration.TestPlanVisibilityScreen = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.TestCaseVisibilityScreen:
                        configuration.TestCaseVisibilityScreen = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.TestRunVisibilityScreen:
                        configuration.TestRunVisibilityScreen = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.TestFilterVisibilityScreen:
                        configuration.TestFilterVisibilityScreen = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.SyncWithActiveDirectory:
                        configuration.SyncWithActiveDirectory = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryConnectionString:
                        // The connection string, user name and domain are copied as stored. Only
                        // the Active Directory password below gets a decrypt attempt.
                        configuration.ActiveDirectoryConnectionString = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryUserName:
                        configuration.ActiveDirectoryUserName = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryPassword:
                        // Same fallback as the SMTP password: a failed decrypt keeps the raw
                        // stored value.
                        try {
                            // might be an encrypted config value
                            configuration.ActiveDirectoryPassword = SecretsHelper.Decrypt(item.SettingValue, SecretsHelper.EncryptionKey);
                        }
                        catch
                        {
                            configuration.ActiveDirectoryPassword = item.SettingValue;
                        }  
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryAddNewUsers:
                        configuration.ActiveDirectoryAddNewUsers = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryDomain:
                        configuration.ActiveDirectoryDomain = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryValidateEmail:
                        configuration.ActiveDirectoryValidateEmail = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.ActiveDirectoryValidateLogon:
                        configuration.ActiveDirectoryValidateLogon = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.OnlyViewOwnBehviour:
                        // The value for OnlyViewOwnBehviour is kept as raw text.
                        configuration.OnlyViewOwnBehviour = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.EnabledThirdParties:
                        configuration.EnabledThirdParties = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SchedulerSettings:
                        configuration.SchedulerSettings = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.LicenseKeys:
                        // The license keys are stored as one string and copied unchanged. Nothing
                        // here parses or validates them.
                        configuration.LicenseKeys = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.Plugins:
                        // Empty or malformed JSON leaves Plugins at its default so a bad row
                        // cannot stop configuration loading.
                        if (item.SettingValue.HasValue())
                        {
                            try
                            {
                                // The JSON maps each plugin key to an on/off flag. A successful
                                // parse replaces the whole dictionary rather than merging into the
                                // default.
                                configuration.Plugins = item.SettingValue.FromJson<Dictionary<string, bool>>();
                            }
                            catch { }
                        }
                        break;
                    case GeminiConfigurationOption.DefaultTimeZoneId:
                        // An unknown time zone id leaves DefaultTimeZoneId at its default instead
                        // of throwing.
                        try { configuration.DefaultTimeZoneId = TimeZoneInfo.FindSystemTimeZoneById(item.SettingValue); } catch { }
                        break;
                    case GeminiConfigurationOption.Debug:
                        configuration.Debug = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.Url:
                        // This stored Url can later be replaced by the gemini.url appSetting,
                        // which also sets OverrideUrl.
                        configuration.Url = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.Firstlogin:
                        configuration.Firstlogin = item.SettingValue.ToBool();
                        break;                    
                    case GeminiConfigurationOption.SessionTimeOut:
                        // This value can be replaced at the end of Get by a non-empty
                        // gemini.sessiontimeout appSetting.
                        configuration.SessionTimeOut = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.ForceNewPasswordInDays:
                        configuration.ForceNewPasswordInDays = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.PreventPasswordReuse:
                        configuration.PreventPasswordReuse = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.AccountLockoutThreshold:
                        configuration.AccountLockoutThreshold = item.SettingValue.ToInt();
                        break;
                    // The password policy rows load independently of one another.
                    // EnforcePasswordPolicy does not gate the minimum letters or the required
                    // character classes here, so they are filled even when enforcement is off.
                    case GeminiConfigurationOption.EnforcePasswordPolicy:
                        configuration.EnforcePasswordPolicy = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.MinimumLetters:
                        configuration.MinimumLetters = item.SettingValue.ToInt();
                        break;
                    case GeminiConfigurationOption.NumberRequired:
                        configuration.NumberRequired = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.UppercaseRequired:
                        configuration.UppercaseRequired = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.LowercaseRequired:
                        configuration.LowercaseRequired = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.SymbolRequired:
                        configuration.SymbolRequired = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.Logo :
                        configuration.Logo = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.MaxItemsPerPage:
                        // The current value is passed as the fallback, so a non-numeric setting
                        // keeps the class default.
                        configuration.MaxItemsPerPage = item.SettingValue.ToInt(configuration.MaxItemsPerPage);
                        break;
                    case GeminiConfigurationOption.EnableAuth0Integration:
                        configuration.EnableAuth0Integration = item.SettingValue.ToBool();
                        break;
                    case GeminiConfigurationOption.Auth0ClientId:
                        configuration.Auth0ClientId = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.Auth0ClientSecret:
                        // The Auth0 secret, like the Google one, is kept as stored text with no
                        // decrypt attempt.
                        configuration.Auth0ClientSecret = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.Auth0Domain:
                        configuration.Auth0Domain = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.NoPortalWorkspaceMgmt:
                        configuration.NoPortalWorkspaceMgmt = item.SettingValue.ToBool(); 
                        break;
                    case GeminiConfigurationOption.DefaultWorkspaceId:
                        // Zero, negative or unparseable ids are ignored and the default workspace
                        // stays unset.
                        if (item.SettingValue.ToInt() > 0)
                        {
                            configuration.DefaultWorkspaceId = item.SettingValue.ToInt();
                        }
                        break;
                    case GeminiConfigurationOption.SmtpOAuthTenantId:
                        configuration.SmtpOAuthTenantId = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SmtpOAuthProvider:
                        configuration.SmtpOAuthProvider = item.SettingValue; 
                        break;
                    case GeminiConfigurationOption.SmtpOAuthClientId:
                        configuration.SmtpOAuthClientId = item.SettingValue;
                        break;
                    case GeminiConfigurationOption.SmtpOAuthClientSecret:
                        // Both the try and the catch assign the stored text unchanged, so this
                        // secret is kept exactly as stored.
                        try
                        {
                            configuration.SmtpOAuthClientSecret = item.SettingValue;
                        }
                        catch
                        {
                            configuration.SmtpOAuthClientSecret = item.SettingValue;
                        }
                        break;
                    case GeminiConfigurationOption.SmtpOAuthScopes:
                        configuration.SmtpOAuthScopes = item.SettingValue; 
                        break;
                    case GeminiConfigurationOption.SmtpTokenStore:
                        // The token is stored as JSON of a byte array, matching what
                        // SaveOAuthToken writes.
                        if (item.SettingValue != null)
                        {
                            // Only a null value is skipped. Any non-null text, even an empty
                            // string, is handed to FromJson.
                            configuration.SmtpTokenStore = item.SettingValue.FromJson<byte[]>(); 
                        }
                        break;
                    case GeminiConfigurationOption.Enable2FA:
                        configuration.Enable2FA = item.SettingValue.ToBool(); 
                        break;
                }
            }

            // the cdn url is set in web.config so always set it
            configuration.CDN = System.Configuration.ConfigurationManager.AppSettings["solvalix.cdn"];
            // GetCurrentTrustLevel returns the highest level whose demand succeeds, so anything
            // below High counts as medium trust.
            configuration.MediumTrust = GetCurrentTrustLevel() < AspNetHostingPermissionLevel.High;
            configuration.IssueLinkQualifier = "GEM:";
            configuration.IsHosted = false;
            // Overwrites the "GEM:" set just above; if the appSetting is absent the qualifier ends
            // up null.
            configuration.IssueLinkQualifier = System.Configuration.ConfigurationManager.AppSettings["gemini.linkqualifier"];
            // Likewise replaces the false set above with the web.config flag.
            configuration.IsHosted = System.Configuration.ConfigurationManager.AppSettings["gemini.ishosted"].ToBool();
            // The API key comes only from web.config, never from a stored row. The authentication
            // fallback further down can clear it again.
            configuration.ApiKey = System.Configuration.ConfigurationManager.AppSettings["gemini.apikey"];
            // These flags exist only in web.config. A missing key passes null to ToBool.
            configuration.Sandbox = System.Configuration.ConfigurationManager.AppSettings["gemini.sandbox"].ToBool();
            configuration.NoInlineEdit = System.Configuration.ConfigurationManager.AppSettings["gemini.noinlineedit"].ToBool();
            configuration.FullTextSearch = System.Configuration.ConfigurationManager.AppSettings["gemini.fulltextsearch"].ToBool();
            configuration.StopScheduleReportsOnStartup = System.Configuration.ConfigurationManager.AppSettings["gemini.stopschedulereportsonstartup"].ToBool();
            // The poll interval comes only from web.config, converted with ToInt.
            configuration.AjaxPollInterval = System.Configuration.ConfigurationManager.AppSettings["gemini.ajaxpollinterval"].ToInt();
            configuration.CSRF = System.Configuration.ConfigurationManager.AppSettings["gemini.csrf"].ToBool();
            // 40 MB default when httpRuntime gives no usable limit.
            configuration.MaxFileUploadSizeBytes = 40 * 1024 * 1024;
            // The "as" cast gives null when the section is missing or of another type. The null
            // check then keeps the 40 MB default.
            var httpRuntimeSection = System.Configuration.ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
            // A zero or negative limit also keeps the 40 MB default.
            if (httpRuntimeSection != null && httpRuntimeSection.MaxRequestLength > 0)
            {
                // maxRequestLength is in kilobytes, so 4096 becomes 4,194,304 bytes.
                configuration.MaxFileUploadSizeBytes = httpRuntimeSection.MaxRequestLength * 1024;
            }

            // A null or empty appSetting leaves the stored Url in place.
            var externalUrl = System.Configuration.ConfigurationManager.AppSettings["gemini.url"];

            // Only an absolute http or https address overrides the stored Url; any other value is
            // ignored.
            if(externalUrl.HasValue())
            {
                if (externalUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) ||
                    externalUrl.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!externalUrl.EndsWith("/"))
                    {
                        externalUrl = externalUrl + '/';
                    }

                    configuration.Url = externalUrl;
                    // OverrideUrl records that the address came from web.config and not from the
                    // stored row.
                    configuration.OverrideUrl = true;
                }
            }

            // Reading the authentication section can throw under partial trust, so the fallback
            // parses Web.config directly.
            try
            {
                // A missing or differently typed section counts as not Windows authentication.
                var section = System.Configuration.ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
                configuration.IsWindowsAuthentication = section != null && section.Mode == AuthenticationMode.Windows;
            }
            catch // only plausible exception is running under medium trust 
            {
                var doc = new XmlDocument();
                // MapPath goes through HttpContext.Current, which ASP.NET sets only while it is
                // handling a request.
                doc.Load(HttpContext.Current.Server.MapPath("~/Web.config"));
                // The XPath selects the mode attribute. Trim and ToLower let both " Windows " and
                // "WINDOWS" match.
                var node = doc.SelectSingleNode("/configuration/system.web/authentication/@mode");
                configuration.IsWindowsAuthentication = node != null && node.Value.Trim().ToLower() == "windows";
                // The API key is cleared whenever this fallback path is taken.
                configuration.ApiKey = string.Empty;
            }

            // Database details are best effort; if any call fails, the values assigned before it
            // are kept and the rest stay at their defaults.
            try
            {
				// The version and edition must be read before TemporarlSupported is derived from
				// them. Keep these calls in this order.
				configuration.DBVersion = Repository.GetDBVersion();
				configuration.SqlProductVersion = Repository.GetSqlProductVersion();
                // A null edition becomes empty, so the Contains check never runs on null. For
                // example, version 12 with "SQL Azure" gives true, version 13 with "Standard
                // Edition" gives true, and version 12 with "Standard Edition" gives false.
                configuration.SqlEdition = Repository.GetSqlEdition() ?? string.Empty;
                // Temporal support is assumed for SQL Server major version 13 or later, or any
                // edition naming Azure.
                configuration.TemporarlSupported = configuration.SqlProductVersion >= 13 || configuration.SqlEdition.Contains("Azure", StringComparison.InvariantCultureIgnoreCase);
            }
            catch { }

            // A non-empty web.config session timeout replaces the stored setting; this runs last
            // so it wins.
            var sessionTimeout = System.Configuration.ConfigurationManager.AppSettings["gemini.sessiontimeout"];
            // HasValue only rules out a missing or empty key. A present but non-numeric value
            // still replaces the stored timeout with whatever ToInt returns.
            if (sessionTimeout.HasValue())
            {
                configuration.SessionTimeOut = sessionTimeout.ToInt();
            }


            // The caller gets a new object on every call. This class never writes changes made to
            // it back to the store.
            return configuration;
        }

        /// <summary>
        /// Stores the token as JSON under the SmtpTokenStore id so Get can read it back as a byte
        /// array.
        /// </summary>
        public void SaveOAuthToken(byte[] tokenData)
        {
            // Only SettingId and SettingValue are filled in. The setting id is the enum name as
            // text, matching how Get parses SettingId back with ToEnum.
            var item = new ConfigurationItem
            {
                SettingId = GeminiConfigurationOption.SmtpTokenStore.ToString(),
                SettingValue = tokenData.ToJson()
            }; 

            // Nothing is cached, so the next Get call reads this token back from the store.
            Update(item);
        }

        #region Private methods

        /// <summary>
        /// Levels are tried from highest to lowest; the first one whose Demand does not throw is
        /// the current trust level.
        /// </summary>
        AspNetHostingPermissionLevel GetCurrentTrustLevel()
        {
            // The levels run from most to least permissive. Reordering them would let a lower
            // level match first. For example, Minimal would succeed under full trust, and Get
            // would then set MediumTrust to true.
            foreach (AspNetHostingPermissionLevel trustLevel in
                    new[] {
                AspNetHostingPermissionLevel.Unrestricted,
                AspNetHostingPermissionLevel.High,
                AspNetHostingPermissionLevel.Medium,
                AspNetHostingPermissionLevel.Low,
                AspNetHostingPermissionLevel.Minimal
            })
            {
                try
                {
                    // Demand throws SecurityException when the running code lacks the level. Under
                    // Medium trust, Unrestricted and High both throw, so Medium is the first level
                    // returned.
                    new AspNetHostingPermission(trustLevel).Demand();
                }
                catch (System.Security.SecurityException)
                {
                    // Only SecurityException is caught. Any other exception from Demand leaves
                    // this method and Get.
                    continue;
                }

                return trustLevel;
            }

            // Reached only when even Minimal is denied.
            return AspNetHostingPermissionLevel.None;
        }

        #endregion
    }
}
