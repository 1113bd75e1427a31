/*
 * Holds an outgoing SMTP server's settings: address and port, login, encoding, SSL and
 * authentication modes, and a PopBeforeSmtp flag. It also carries the same OAuth fields and token
 * store as EnquiryMailbox.
 */
using Solvalix.Foundation.Commons.Entity;
using System;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class EnquirySmtpServer : Foundation.Commons.Entity.BaseEntity, System.IOAuthSettings
    {
        public EnquirySmtpServer() { }

        /// <summary>
        /// Sets only Name. Every other member keeps its type default: null strings and token store,
        /// port zero, false flags and zero-valued enums.
        /// </summary>
        public EnquirySmtpServer(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string Server { get; set; }

        public int ServerPort { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public SmtpEncodingType EncodingType { get; set; }

        public bool UseSsl { get; set; }

        public SmtpSslMode SslMode { get; set; }

        public SmtpAuthenticationMode AuthMode { get; set; }

        public bool PopBeforeSmtp { get; set; }


        public string OAuthProvider { get; set; }

        public string DiscoveryUrl { get; set; }

        public string Scopes { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string TenantId { get; set; }

        public byte[] TokenStore { get; set; }

        public override bool IsValidForCreate() => throw new NotImplementedException();

        public override bool IsValidForEdit() => throw new NotImplementedException();
    }
}
