/*
 * Exposes the program's application-scoped settings as read-only typed properties through one
 * shared instance. Each property reads its value by name from the settings base, which falls back
 * to the property's DefaultSettingValue when the config file gives none.
 */
using System.Configuration;

namespace SolvaLix.Gemini.SourceControl.TSVN.Properties
{
    /// <summary>
    /// The program's settings, read from the applicationSettings section of its config file
    /// (SolvaLix.Gemini.SourceControl.TSVN.exe.config beside the program).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that threads sharing Default can read settings
        /// concurrently without racing.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Address of the Gemini server whose API the hook calls
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8081")]
        public string GeminiURL
        {
            // The indexer key must match the property name exactly, or the read throws
            // SettingsPropertyNotFoundException.
            get { return (string)this["GeminiURL"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string GeminiUsername
        {
            get { return (string)this["GeminiUsername"]; }
        }

        /// <summary>
        /// When empty, the API key is sent instead
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string GeminiPassword
        {
            get { return (string)this["GeminiPassword"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string GeminiAPIKey
        {
            get { return (string)this["GeminiAPIKey"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseWindowsAuthentication
        {
            // The default text "False" is converted to the property's bool type before the indexer
            // returns it, so the cast only unboxes.
            get { return (bool)this["UseWindowsAuthentication"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool PerformPreCommitChecks
        {
            get { return (bool)this["PerformPreCommitChecks"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool RequireIssueID
        {
            get { return (bool)this["RequireIssueID"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool RequireComment
        {
            get { return (bool)this["RequireComment"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AddIssueComment
        {
            get { return (bool)this["AddIssueComment"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AddIssueSourceCodeFileLink
        {
            get { return (bool)this["AddIssueSourceCodeFileLink"]; }
        }
    }
}
