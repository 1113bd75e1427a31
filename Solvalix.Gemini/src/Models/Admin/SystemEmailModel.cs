/*
 * Holds the data for the admin email settings page: SMTP server and authentication, SSL, encoding,
 * alert options and OAuth details, with SelectList properties supplying the dropdowns. It has no
 * behaviour of its own. Message can be set only from within the same assembly.
 */
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemEmailModel : BaseAdminModel
    {
        public string SmtpServer { get; set; }
        public string SmtpPort { get; set; }
        public bool PopBeforeSend { get; set; }
        public SelectList AuthenticationMode { get; set; }
        public string AuthenticationUsername { get; set; }
        public string AuthenticationPassword { get; set; }
        public bool Ssl { get; set; }
        public SelectList SslProtocol { get; set; }
        public SelectList Encoding { get; set; }
        public bool AlertsEnabled { get; set; }
        public bool EmailCreator { get; set; }
        public bool EmailResource { get; set; }
        public SelectList Engine { get; set; }
        public string DisplayName { get; set; }
        public string From { get; set; }
        public string Interval { get; set; }

        public string OAuthProvider { get; set; }
        public string DiscoveryUrl { get; set; }
        public string Scopes { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantId { get; set; }
        public byte[] TokenStore { get; set; }

        /// <summary>
        /// Supplies the choices for the OAuth provider dropdown, whose selected value is held in
        /// OAuthProvider.
        /// </summary>
        public SelectList OAuthProviders { get; set; }

        public string Message { get; internal set; }
    }
}
