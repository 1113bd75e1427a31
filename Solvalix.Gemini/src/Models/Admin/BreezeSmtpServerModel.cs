/*
 * Defines view models for the SMTP server admin screens: one lists servers, the other pairs a
 * single server with its editor dropdowns.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Foundation.Commons.Extensions;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Models.Admin
{
    public class BreezeSmtpServerModel : BaseAdminModel
    {
        public List<EnquirySmtpServer> SmtpServers;
    }

    /// <summary>
    /// Holds one server plus the option lists for encoding, authentication, OAuth provider and SSL
    /// mode.
    /// </summary>
    public class BreezeSmtpServerEditModel : BaseAdminModel
    {
        public EnquirySmtpServer SmtpServer { get; set; }
        public SelectList EncodingTypes { get; set; }
        public SelectList AuthModes { get; set; }
        public SelectList OAuthProviders { get; set; }
        public SelectList SslModes { get; set; }
    }
}
