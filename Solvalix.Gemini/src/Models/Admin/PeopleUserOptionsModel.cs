/*
 * Carries the user and account settings shown on the people options admin page. These cover
 * registration and anonymous access, password reset email text, portal welcome text, password
 * policy rules, session and lockout limits, and external sign-in keys.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
	public class PeopleUserOptionsModel : BaseAdminModel
	{
		public bool AllowRegistrations { get; set; }

		public bool AllowAnonymousAccess { get; set; }

		public bool AllowOpenId { get; set; }

		public string ResetPasswordEmailSubjectLine { get; set; }

		public string ResetPasswordEmailMessage { get; set; }

		/// <summary>
		/// The three select-list properties hold ready-made drop-down items for the view, not the
		/// chosen values.
		/// </summary>
		public IEnumerable<SelectListItem> NewUserPasswordOptions { get; set; }

		public IEnumerable<SelectListItem> DefaultUserGroups { get; set; }

		public IEnumerable<SelectListItem> PortalUserGroup { get; set; }

		public string PortalWelcomeTitle { get; set; }

		public string PortalWelcomeMessage { get; set; }

        public bool EnableFacebookIntegration { get; set; }

        public string FacebookAppId { get; set; }

        public int ForceNewPasswordInDays { get; set; }

        /// <summary>
        /// When SessionTimeOutComesFromWebConfig is true, the timeout comes from the web
        /// configuration rather than from this value.
        /// </summary>
        public int SessionTimeOut { get; set; }

        public bool SessionTimeOutComesFromWebConfig { get; set; }

        public bool PreventPasswordReuse { get; set; }

        public int AccountLockoutThreshold { get; set; }

        /// <summary>
        /// MinimumLetters and the Required flags below describe the rules that go with
        /// EnforcePasswordPolicy.
        /// </summary>
        public bool EnforcePasswordPolicy { get; set; }

        public int MinimumLetters { get; set; }

        public bool NumberRequired { get; set; }

        public bool UppercaseRequired { get; set; }

        public bool LowercaseRequired { get; set; }

        public bool SymbolRequired { get; set; }

        public bool EnableGoogleIntegration { get; set; }

        public string GoogleClientId { get; set; }

        public string GoogleClientSecret { get; set; }

        public bool EnableAuth0Integration { get; set; }

        public string Auth0ClientId { get; set; }

        public string Auth0ClientSecretId { get; set; }

        public string Auth0Domain { get; set; }

        public bool NoPortalWorkspaceMgmt { get; set; }

        public bool Enable2FA { get; set; }
	}
}
