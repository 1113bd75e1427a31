/*
 * Declares application-wide configuration as typed, read-only properties plus two operations,
 * Reload and UpdateSetting, so callers can depend on this abstraction rather than on a concrete
 * settings store. Timeouts, ports and intervals are Int32 values, feature switches are Boolean,
 * and paths, messages and addresses are strings. The mail and field-visibility choices use
 * dedicated types from GeminiConstant and FieldVisibilitySchemeEN instead of raw text. No property
 * has a setter, so Reload and UpdateSetting are the only members here that can change anything.
 */
using System;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons
{
    /// <summary>
    /// Defines an abstraction for application settings
    /// </summary>
    public interface IApplicationSettings
    {
        void Reload();
        /// <summary>
        /// Each setting is addressed by its name and given its new value as a string, whatever type
        /// its property exposes.
        /// </summary>
        void UpdateSetting(String settingName, String newValue);
        Int32 UserTimeoutValue { get; }
        Int32 AnonymousUserTimeoutValue { get;}
        Int32 AuthenticationTimeoutValue { get; }
        /// <summary>
        /// These are two independent flags, and nothing in the interface stops both, or neither,
        /// from being true.
        /// </summary>
        Boolean IsWindowsAuthenticationMode { get; }
        Boolean IsFormsAuthenticationMode { get; }
        Boolean EnableHTMLPosts { get; }
        Boolean GlobalAssignResourceAtIssueCreation { get; }
        Boolean ViewAllProjects { get; }
        Boolean DebugMode { get; }
        String LayoutMode { get; }
        Boolean AlwaysUseFullGeminiURL { get; }
        String FullGeminiURL { get; }
        String FullGeminiURLStrong { get; }
        String SSOKey { get; }
        String SSOPasswordType { get; }
        String IssueLinkQualifier { get; }
        Int32 SessionRefresher { get; }
        String CharSetForExcel { get; }
        String ProjReposFileClick { get; }
        String DictionaryFolder { get; }
        String PluginPath { get; }
        String IssueCommentType { get; }
        String IssueDescriptionType { get; }
        String NewUserResetPassword { get; }
        String ResetPasswordMessage { get; }
        String ResetPasswordSubject { get; }
        Boolean AlwaysShowGeminiStats  { get; }
        Boolean AllowAnonymousUsers { get; }
        Boolean ShowUserRegistrationLink { get; }
        Boolean AutoAlertForIssueResource { get; }
        Boolean AutoAlertForIssueCreator { get; }
        Boolean UseAccessCodeForSourceControl { get; }
        String WebServicesAccessCode { get; }
        /// <summary>
        /// TimeInWorkingDay is a string, not a number, so callers must parse it themselves.
        /// </summary>
        String TimeInWorkingDay { get; }
        String DateFormat { get; }
        String WelcomeMessage { get; }
        String WelcomeTitle { get; }
        String GeminiAdmins { get; }
        String RegistrationCode { get; }
        String OrganisationName { get; }
        String LanguageFilePath { get; }
        String DefaultCultureName { get; }
        String HomePage { get; }
        String Theme { get; }
        String InstalledThemes { get; }
        String InstalledLanguages { get; }
        Int32 HelpDeskModeGroup { get; }
        Boolean CaptchaEnabled { get; }
        FieldVisibilitySchemeEN MultipleProjectsVisibilityScheme { get; }
        Boolean SchedulerDebugMode { get;}
        String SMTPServer { get;}
        Int32 SMTPServerPort { get;}
        Boolean SMTPPOPBeforeSMTP { get;}
        /// <summary>
        /// The SMTP and alert settings below type their authentication mode, encoding, SSL mode and
        /// engine with GeminiConstant members rather than strings.
        /// </summary>
        GeminiConstant.SMTPAuthenticationMode SMTPAuthenticationMode { get;}
        String SMTPAuthenticationUsername { get;}
        String SMTPAuthenticationPassword { get;}
        Int32 EmailAlertsPollInterval { get;}
        Boolean EmailAlertsEnabled { get;}
        GeminiConstant.SMTPEncodingType SMTPEncodingType { get;}
        String SMTPFromEmailAddress { get;}
        String SMTPFromDisplayName { get;}
        Boolean SMTPUseSSL { get;}
        GeminiConstant.SMTPSSLMode SMTPSSLMode { get;}
        GeminiConstant.EmailAlertEngine EmailAlertEngine { get;}

    }
}
