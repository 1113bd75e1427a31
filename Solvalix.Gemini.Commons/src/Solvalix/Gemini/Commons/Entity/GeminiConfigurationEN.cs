/*
 * Holds the application-wide settings as one serializable object: timeouts, authentication flags,
 * URL handling, text shown to users, e-mail and SMTP options, alert switches, and two nested
 * settings objects. Nearly every property is a plain get/set over a field, so values are stored
 * without checks. Only a few have logic: FullGeminiURL picks between two URL fields by a flag,
 * HomePage is built from FullGeminiURL, and the message and title setters pass the value through
 * GeminiHelper.ReplaceSpurious before storing it. The constructor makes EngineSettings and Tuning
 * non-null and DefaultNewUserGlobalGroups empty; string fields with no initializer start as null.
 */
using System;

using SolvaLix.Gemini.Commons;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Marked [Serializable] for runtime serialization, with [XmlInclude] naming this same type for
	/// the XmlSerializer; XML serialization writes only public read/write properties, so the
	/// read-only HomePage is left out.
	/// </summary>
	[Serializable]
    [XmlInclude(typeof(GeminiConfigurationEN))]
    public class GeminiConfigurationEN : BaseEN
    {
        #region Members
        /// <summary>
        /// The three timeouts are plain ints; this class enforces no unit or range on them.
        /// </summary>
        protected int m_iUserTimeoutValue = 0;
        protected int m_iAnonymousUserTimeoutValue = 0;
        protected int m_iAuthenticationTimeoutValue = 0;
        /// <summary>
        /// The Windows and Forms authentication flags are independent fields, and nothing here
        /// stops both from being true or both false.
        /// </summary>
        protected bool m_bIsWindowsAuthenticationMode = false;
        protected bool m_bIsFormsAuthenticationMode = false;
        protected bool m_bEnableHTMLPosts = false;
        protected bool m_bGlobalAssignResourceAtIssueCreation = false;
        protected bool m_bViewAllProjects = false;
        protected bool m_bDebugMode = false;
        protected string m_strLayoutMode;
        /// <summary>
        /// Read first by the FullGeminiURL getter; when true, the stored full URL wins over the
        /// derived one.
        /// </summary>
        protected bool m_bAlwaysUseFullGeminiURL = false;
        /// <summary>
        /// Written by the FullGeminiURL setter, and read back only while m_bAlwaysUseFullGeminiURL
        /// is false.
        /// </summary>
        protected string m_strDerrivedFullGeminiURL;
        /// <summary>
        /// Backing field for FullGeminiURLStrong; the FullGeminiURL setter never writes here.
        /// </summary>
        protected string m_strFullGeminiURL;
		protected string m_strSSOKey;
		protected string m_strSSOPasswordType;
		protected string m_strIssueLinkQualifier;
        protected int m_iSessionRefresher;
        protected string m_strCharSetForExcel;
        protected string m_strProjReposFileClick;
        protected string m_strPluginPath;
        protected string m_strIssueCommentType;
        protected string m_strIssueDescriptionType;
        protected string m_strNewUserResetPassword;
        protected string m_strResetPasswordMessage;
        protected string m_strResetPasswordSubject;
        protected bool m_bAlwaysShowGeminiStats = false;
        protected bool m_bAllowAnonymousUsers = false;
        protected bool m_bShowUserRegistrationLink = false;
        protected bool m_bAutoAlertForIssueResource = false;
        protected bool m_bAutoAlertForIssueCreator = false;
        protected string m_strTimeInWorkingDay;
        protected string m_strDateFormat;
        protected string m_strWelcomeMessage;
        protected string m_strWelcomeTitle;
        protected string m_strGeminiAdmins;
        protected string m_strRegistrationCode;
        protected string m_strOrganisationName;
        protected string m_strDefaultCultureName;
        protected string m_strLanguageFilePath;
        protected string m_strTheme;
        protected string m_strInstalledThemes;
        protected string m_strInstalledLanguages;

        private bool m_bSchedulerDebugMode = false;

        private String m_strSMTPServer;

        private GeminiConstant.SMTPAuthenticationMode m_strSMTPAuthenticationMode;

        private String m_strSMTPAuthenticationUID;
        private String m_strSMTPAuthenticationPWD;

        private bool m_bSMTPPOPBeforeSMTP = false;

        private int m_strSMTPServerPort;

        private int m_iEmailAlertsPollInterval = 0;

        private bool m_bEmailAlertsEnabled = false;

        private GeminiConstant.SMTPEncodingType m_strSMTPEncoding;

        private String m_strSMTPFromEmailAddress;

        private String m_strSMTPFromDisplayName;

        private bool m_bSMTPUseSSL = false;

        private GeminiConstant.SMTPSSLMode m_strSMTPSSLMode;

		private GeminiConstant.EmailAlertEngine m_EmailAlertEngine;

		private int m_HelpDeskModeGroup = 0;
		private bool m_CaptchaEnabled;
        private long m_EnabledEmailAlertTypes = 0;
        private bool m_ShowImages = false;

        /// <summary>
        /// Created eagerly so MultipleProjectsVisibilityScheme is non-null on a fresh object,
        /// though its setter can still replace it with null.
        /// </summary>
        private FieldVisibilitySchemeEN m_fvseMultipleProjectsVisibilityScheme = new FieldVisibilitySchemeEN();
		#endregion

		#region Enums
		#endregion

		#region Constructors
		/// <summary>
		/// Only three members get values here; every other field keeps its initializer or the type
		/// default (0, false, null, or the enum's zero value).
		/// </summary>
		public GeminiConfigurationEN()
        {
			// Empty rather than null, so a new object returns a string here, unlike BackupPath,
			// which stays null until assigned.
			DefaultNewUserGlobalGroups = "";
			// The nested objects are created here so EngineSettings and Tuning can be dereferenced
			// straight after construction; their setters accept null.
			EngineSettings = new GeminiEngineSettings();
			Tuning = new TuningEN();
		}
        #endregion

		#region Properties
		public int UserTimeoutValue
		{
			get { return m_iUserTimeoutValue; }
            set { m_iUserTimeoutValue = value; }
		}

		public int AnonymousUserTimeoutValue
		{
			get { return m_iAnonymousUserTimeoutValue; }
            set { m_iAnonymousUserTimeoutValue = value; }
		}

		public int AuthenticationTimeoutValue
		{
			get { return m_iAuthenticationTimeoutValue; }
            set { m_iAuthenticationTimeoutValue = value; }
		}

		public bool IsWindowsAuthenticationMode
		{
			get { return m_bIsWindowsAuthenticationMode; }
			set { m_bIsWindowsAuthenticationMode = value; }
		}
        public bool IsFormsAuthenticationMode
        {
            get { return m_bIsFormsAuthenticationMode; }
            set { m_bIsFormsAuthenticationMode = value; }
        }

		public bool EnableHTMLPosts
		{
			get { return m_bEnableHTMLPosts; }
			set { m_bEnableHTMLPosts = value; }
		}

		public bool GlobalAssignResourceAtIssueCreation
		{
			get { return m_bGlobalAssignResourceAtIssueCreation; }
			set { m_bGlobalAssignResourceAtIssueCreation = value; }
		}

		public bool ViewAllProjects
		{
			get { return m_bViewAllProjects; }
			set { m_bViewAllProjects = value; }
		}

		public bool DebugMode
		{
			get { return m_bDebugMode; }
			set { m_bDebugMode = value; }
		}
		public string LayoutMode
		{
			get { return m_strLayoutMode; }
			set { m_strLayoutMode = value; }
		}
        public bool AlwaysUseFullGeminiURL
        {
            get { return m_bAlwaysUseFullGeminiURL; }
            set { m_bAlwaysUseFullGeminiURL = value; }
		}

        /// <summary>
        /// Resolves the URL through a fallback chain. If AlwaysUseFullGeminiURL is set, it returns
        /// FullGeminiURLStrong as is, even when that is null. Otherwise it returns the derived
        /// value, or "~/" when that is null or empty. Example: with the flag false and nothing
        /// derived, the result is "~/", which HomePage turns into "~/Default.aspx".
        /// </summary>
        public string FullGeminiURL
        {
			get
			{
                if (m_bAlwaysUseFullGeminiURL)
                {
                    return FullGeminiURLStrong;
                }

                if (string.IsNullOrEmpty(m_strDerrivedFullGeminiURL))
                {
                    // Application-relative root, so this branch never yields null or empty.
                    return "~/";
                }

				return m_strDerrivedFullGeminiURL;
			}
            // Stores only the derived value, so while AlwaysUseFullGeminiURL is true, a write here
            // does not change what the getter returns.
            set 
			{
                m_strDerrivedFullGeminiURL = value;
			}
        }

        /// <summary>
        /// Returns the stored full URL unaltered, with no "~/" fallback, so it can be null when
        /// FullGeminiURL would not be.
        /// </summary>
        public string FullGeminiURLStrong
        {
            get { return m_strFullGeminiURL; }
            set { m_strFullGeminiURL = value; }
		}

		public string SSOKey
		{
			get { return m_strSSOKey; }
			set { m_strSSOKey = value; }
		}
		public string SSOPasswordType
		{
			get { return m_strSSOPasswordType; }
			set { m_strSSOPasswordType = value; }
		}

		public string IssueLinkQualifier
		{
			get { return m_strIssueLinkQualifier; }
			set { m_strIssueLinkQualifier = value; }
		}

        public int SessionRefresher
        {
            get { return m_iSessionRefresher; }
            set { m_iSessionRefresher = value; }
        }

        public string CharSetForExcel
        {
            get { return m_strCharSetForExcel; }
            set { m_strCharSetForExcel = value; }
        }

        public string ProjReposFileClick
        {
            get { return m_strProjReposFileClick; }
            set { m_strProjReposFileClick = value; }
        }

        public string PluginPath
        {
            get { return m_strPluginPath; }
            set { m_strPluginPath = value; }
        }

        public string IssueCommentType
        {
            get { return m_strIssueCommentType; }
            set { m_strIssueCommentType = value; }
        }

        public string IssueDescriptionType
        {
            get { return m_strIssueDescriptionType; }
            set { m_strIssueDescriptionType = value; }
        }

		public string NewUserResetPassword
		{
			get { return m_strNewUserResetPassword; }
			set { m_strNewUserResetPassword = value; }
		}
        /// <summary>
        /// Because the setter rewrites the value through GeminiHelper.ReplaceSpurious, reading it
        /// back may not match what was assigned; the same holds for the subject, welcome message
        /// and welcome title.
        /// </summary>
        public string ResetPasswordMessage
        {
            get { return m_strResetPasswordMessage; }
            set { m_strResetPasswordMessage = GeminiHelper.ReplaceSpurious(value); }
        }
        public string ResetPasswordSubject
        {
            get { return m_strResetPasswordSubject; }
            set { m_strResetPasswordSubject = GeminiHelper.ReplaceSpurious(value); }
        }

        public bool AlwaysShowGeminiStats
        {
            get { return m_bAlwaysShowGeminiStats; }
            set { m_bAlwaysShowGeminiStats = value; }
        }

        public bool AllowAnonymousUsers
        {
            get { return m_bAllowAnonymousUsers; }
            set { m_bAllowAnonymousUsers = value; }
        }

        public bool ShowUserRegistrationLink
        {
            get { return m_bShowUserRegistrationLink; }
            set { m_bShowUserRegistrationLink = value; }
        }

        public bool AutoAlertForIssueResource
        {
            get { return m_bAutoAlertForIssueResource; }
            set { m_bAutoAlertForIssueResource = value; }
        }

        public bool AutoAlertForIssueCreator
        {
            get { return m_bAutoAlertForIssueCreator; }
            set { m_bAutoAlertForIssueCreator = value; }
        }

        public string TimeInWorkingDay
        {
            get { return m_strTimeInWorkingDay; }
            set { m_strTimeInWorkingDay = value; }
        }

        public string DateFormat
        {
            get { return m_strDateFormat; }
            set { m_strDateFormat = value; }
        }

        public string WelcomeMessage
        {
            get { return m_strWelcomeMessage; }
            set { m_strWelcomeMessage = GeminiHelper.ReplaceSpurious(value); }
        }
        public string WelcomeTitle
        {
            get { return m_strWelcomeTitle; }
            set { m_strWelcomeTitle = GeminiHelper.ReplaceSpurious(value); }
        }

        public string GeminiAdmins
        {
            get { return m_strGeminiAdmins; }
            set { m_strGeminiAdmins = value; }
        }

        public String RegistrationCode
        {
            get { return m_strRegistrationCode; }
            set { m_strRegistrationCode = value; }
        }

        public String OrganisationName
        {
            get { return m_strOrganisationName; }
            set { m_strOrganisationName = value; }
        }

        public String DefaultCultureName
        {
            get { return m_strDefaultCultureName; }
            set { m_strDefaultCultureName = value; }
        }

        public String LanguageFilePath
        {
            get { return m_strLanguageFilePath; }
            set { m_strLanguageFilePath = value; }
        }

        /// <summary>
        /// Computed on each read from FullGeminiURL with no separator added, so the base must end
        /// in "/" to form a proper path. If the flag is on and FullGeminiURLStrong is null,
        /// string.Format renders it as empty and the result is just "Default.aspx".
        /// </summary>
        public String HomePage
        {
            get { return string.Format("{0}Default.aspx", this.FullGeminiURL); }
        }

        public String Theme
        {
            get { return m_strTheme; }
            set { m_strTheme = value; }
        }

        public String InstalledThemes
        {
            get { return m_strInstalledThemes; }
            set { m_strInstalledThemes = value; }
        }

        public string InstalledLanguages
        {
            get { return m_strInstalledLanguages; }
            set { m_strInstalledLanguages = value; }
        }

        /// <summary>
        /// Auto-property with no default, so it is null until assigned.
        /// </summary>
        public String BackupPath
        {
            get;
            set;
        }

        public bool SchedulerDebugMode
        {
            get { return m_bSchedulerDebugMode; }
            set { m_bSchedulerDebugMode = value; }
        }

        public String SMTPServer
        {
            get { return m_strSMTPServer; }
            set { m_strSMTPServer = value; }
        }

        /// <summary>
        /// Plain int with no range check; 0 until set.
        /// </summary>
        public int SMTPServerPort
        {
            get { return m_strSMTPServerPort; }
            set { m_strSMTPServerPort = value; }
        }

        public bool SMTPPOPBeforeSMTP
        {
            get { return m_bSMTPPOPBeforeSMTP; }
            set { m_bSMTPPOPBeforeSMTP = value; }
        }

        public GeminiConstant.SMTPAuthenticationMode SMTPAuthenticationMode
        {
            get { return m_strSMTPAuthenticationMode; }
            set { m_strSMTPAuthenticationMode = value; }
        }

        public String SMTPAuthenticationUsername
        {
            get { return m_strSMTPAuthenticationUID; }
            set { m_strSMTPAuthenticationUID = value; }
        }

        public String SMTPAuthenticationPassword
        {
            get { return m_strSMTPAuthenticationPWD; }
            set { m_strSMTPAuthenticationPWD = value; }
        }

        /// <summary>
        /// No unit or minimum is enforced here; 0 is the starting value.
        /// </summary>
        public int EmailAlertsPollInterval
        {
            get { return m_iEmailAlertsPollInterval; }
            set { m_iEmailAlertsPollInterval = value; }
        }

        public bool EmailAlertsEnabled
        {
            get { return m_bEmailAlertsEnabled; }
            set { m_bEmailAlertsEnabled = value; }
        }

        public GeminiConstant.SMTPEncodingType SMTPEncodingType
        {
            get { return m_strSMTPEncoding; }
            set { m_strSMTPEncoding = value; }
        }

        public String SMTPFromEmailAddress
        {
            get { return m_strSMTPFromEmailAddress; }
            set { m_strSMTPFromEmailAddress = value; }
        }

        public String SMTPFromDisplayName
        {
            get { return m_strSMTPFromDisplayName; }
            set { m_strSMTPFromDisplayName = value; }
        }

        public bool SMTPUseSSL
        {
            get { return m_bSMTPUseSSL; }
            set { m_bSMTPUseSSL = value; }
        }

        public GeminiConstant.SMTPSSLMode SMTPSSLMode
        {
            get { return m_strSMTPSSLMode; }
            set { m_strSMTPSSLMode = value; }
        }

		public GeminiConstant.EmailAlertEngine EmailAlertEngine
		{
			get { return m_EmailAlertEngine; }
			set { m_EmailAlertEngine = value; }
		}

		public FieldVisibilitySchemeEN MultipleProjectsVisibilityScheme
        {
            get { return m_fvseMultipleProjectsVisibilityScheme; }
            set { m_fvseMultipleProjectsVisibilityScheme = value; }
        }

        public string DefaultNewUserGlobalGroups
        {
            get;
            set;
        }

        public int HelpDeskModeGroup
        {
            get { return m_HelpDeskModeGroup; }
            set { m_HelpDeskModeGroup = value; }
        }

        public bool CaptchaEnabled
        {
            get { return m_CaptchaEnabled; }
            set { m_CaptchaEnabled = value; }
        }
        
        /// <summary>
        /// A long passed through unchanged; it starts at 0.
        /// </summary>
        public long EnabledEmailAlertTypes
        {
            get { return m_EnabledEmailAlertTypes; }
            set { m_EnabledEmailAlertTypes = value; }
        }

        public bool ShowImages
        {
            get { return m_ShowImages; }
            set { m_ShowImages = value; }
        }

		/// <summary>
		/// The setter replaces the whole object, so code that cached the previous instance keeps
		/// seeing its old values.
		/// </summary>
		public GeminiEngineSettings EngineSettings
		{
			get;
			set;
		}

		public TuningEN Tuning
		{
			get;
			set;
		}

		#endregion
	}


    /// <summary>
    /// Serializable holder reached through GeminiConfigurationEN.EngineSettings; its four
    /// auto-properties have no defaults, so IsHosted starts false and the three strings start null.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(GeminiEngineSettings))]
    public class GeminiEngineSettings
	{
		public bool IsHosted
		{
			get;
			set;
		}

		public string JavascriptCache
		{
			get;
			set;
		}
		public string JavascriptType
		{
			get;
			set;
		}
		public string JavascriptVersion
		{
			get;
			set;
		}
	}

}
