// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// The settings of one SMTP server.
using System.Collections.Generic;
using MailBee.Security;

namespace MailBee.SmtpMail
{
    public class SmtpServer
    {
        public SmtpServer()
        {
        }

        /// <summary>
        /// A server that signs in with the given account and methods; with an OAuth method the
        /// password is an XOAUTH2 key (see OAuth2.GetXOAuthKeyStatic).
        /// </summary>
        public SmtpServer(string name, string accountName, string password, AuthenticationMethods authMethods)
        {
            Name = name;
            AccountName = accountName;
            Password = password;
            AuthMethods = authMethods;
        }

        /// <summary>Host name or address.</summary>
        public string Name { get; set; }

        /// <summary>0 takes the protocol's default (25, or 465 with SSL on connect).</summary>
        public int Port { get; set; }

        public string AccountName { get; set; }

        public string Password { get; set; }

        /// <summary>None (the default) sends without signing in.</summary>
        public AuthenticationMethods AuthMethods { get; set; }

        public AuthenticationOptions AuthOptions { get; set; }

        /// <summary>
        /// Sign in to the POP3 server of the same host (port 110, or 995 with SSL on connect) before
        /// sending.
        /// </summary>
        public bool AuthPopBeforeSmtp { get; set; }

        /// <summary>When signing in fails, send without it instead of failing.</summary>
        public bool IgnoreLoginFailure { get; set; }

        /// <summary>In milliseconds; 0 keeps MailKit's default.</summary>
        public int Timeout { get; set; }

        public SslStartupMode SslMode { get; set; }

        public SecurityProtocol SslProtocol { get; set; }
    }

    public class SmtpServerCollection : List<SmtpServer>
    {
    }
}
