/*
 * Builds a configured MailBee Smtp client from either the global Gemini configuration or an SMTP
 * server record. When the auth mode is M365, GetSmtp first creates an OAuth token provider and
 * keeps it in a field; BuildMailerSmtp then uses that provider to get an XOAUTH2 key and sets up a
 * SASL OAuth2 server. Every other mode goes through GetSmtpServer, which maps the stored SSL
 * protocol and authentication mode onto MailBee settings. Logging goes to memory so that callers
 * can read it after sending.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Mailer.OAuth;
using Solvalix.Gemini.Mailer.OAuth.TokenProviders;
using MailBee;
using MailBee.Mime;
using MailBee.Security;
using MailBee.SmtpMail;
using System;
using System.Security.Authentication.ExtendedProtection;

namespace Solvalix.Gemini.Mailer
{
    public class ServerManager
    {
        private OAuthTokenManager _tokenManager;
        /// <summary>
        /// Set by GetSmtp only in M365 mode and read by BuildMailerSmtp in that same mode, so
        /// GetSmtp has to run first on the same instance.
        /// </summary>
        private ITokenProvider _provider;

        public Smtp GetSmtp(GeminiConfiguration configuration, Action<byte[]> persister)
        {
            var smtpDetails = new SmtpServerDetails(configuration);
            // The configuration stores its auth mode as a string, so it is compared with the enum
            // name "M365".
            if (configuration.SMTPAuthenticationMode == GeminiConfigurationOptionSslAuthenticationMode.M365.ToString())
            {
                _tokenManager = new OAuthTokenManager(configuration.Url); // Use to create OAuthManager for your OAuthProvider
                _provider = _tokenManager.Create(configuration, persister);
            }
            // Logging follows SchedulerDebugMode here, which is what EmailHelper.SendVerbose
            // relies on; the other overload always logs.
            return BuildMailerSmtp(smtpDetails, null, configuration.SchedulerDebugMode);
        }

        public Smtp GetSmtp(EnquirySmtpServer breezeSmtp, GeminiConfiguration configuration, Action<byte[]> persister)
        {
            var smtpDetails = new SmtpServerDetails(breezeSmtp);
            if (breezeSmtp.AuthMode == SmtpAuthenticationMode.M365)
            {
                _tokenManager = new OAuthTokenManager(configuration.Url); // Use to create OAuthManager for your OAuthProvider
                _provider = _tokenManager.Create(breezeSmtp, persister);
            }
            return BuildMailerSmtp(smtpDetails, breezeSmtp);
        }


        /// <summary>
        /// Clears the log so it only covers this session, then adds exactly one server to the
        /// mailer. The oAuthSettings argument is not read here, because the provider comes from the
        /// _provider field.
        /// </summary>
        private Smtp BuildMailerSmtp(SmtpServerDetails smtpDetails, IOAuthSettings oAuthSettings, bool logEnabled = true)
        {
            MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
            var mailer = new Smtp();

            mailer.Log.Enabled = logEnabled;
            mailer.Log.MemoryLog = true;
            mailer.Log.Format = LogFormatOptions.ServerLevelVerbose;
            mailer.Log.Clear();
            if (smtpDetails.AuthenticationMode == SmtpAuthenticationMode.M365)
            {
                // Fails if no token is cached; for Google, a token is refreshed when it is near
                // expiry.
                var xOAuthKey = _provider.AquireXOAuthKey(smtpDetails.AccountName); // Provide email account to AquireXOAuthKey
                // With OAuth the account is passed as null and the key stands in as the password;
                // the SSL settings from GetSmtpServer are not applied: TLS starts on connect on port
                // 465 and by STARTTLS elsewhere.
                var server = new SmtpServer(smtpDetails.Server, null, xOAuthKey, AuthenticationMethods.SaslOAuth2);
                server.Port = smtpDetails.Port;
                // For example, port 465 opens TLS straight away, while 587 or 25 upgrade the
                // connection with STARTTLS.
                server.SslMode = server.Port == 465 ? SslStartupMode.OnConnect : SslStartupMode.UseStartTls;
                mailer.SmtpServers.Add(server);
            }
            else
            {
                var server = GetSmtpServer(smtpDetails);
                mailer.SmtpServers.Add(server);
            }
            return mailer;
        }

        /// <summary>
        /// Builds a server with the stored name, credentials and port and a 300000 ms timeout. SSL
        /// settings are applied only when UseSSL is true. Without SSL, SslMode keeps MailBee's
        /// default.
        /// </summary>
        private SmtpServer GetSmtpServer(SmtpServerDetails smtpDetails)
        {
            var smtpServerConfig = new SmtpServer();
            smtpServerConfig.Name = smtpDetails.Server;

            smtpServerConfig.AccountName = smtpDetails.AccountName;
            smtpServerConfig.Password = smtpDetails.Password;
            smtpServerConfig.Port = smtpDetails.Port;
            smtpServerConfig.AuthPopBeforeSmtp = smtpDetails.AuthPopBeforeSmtp;
            smtpServerConfig.Timeout = 300000; //5 mins 

            if (smtpDetails.UseSSL == true)
            {
                // Direct SSL on connect is the default; the TLS choices below require STARTTLS,
                // except on port 465, which speaks TLS from the start.
                smtpServerConfig.SslMode = SslStartupMode.OnConnect;
                // For example, tls12 on port 587 uses STARTTLS, while tls12 on 465 stays on
                // connect; auto, ssl2 and ssl3 always stay on connect.
                var tlsMode = smtpDetails.Port == 465 ? SslStartupMode.OnConnect : SslStartupMode.UseStartTls;
                switch(smtpDetails.SslProtocol)
                {
                    case SmtpSslMode.auto:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Auto;
                        break;
                    case SmtpSslMode.ssl2:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Ssl2;
                        break;
                    case SmtpSslMode.ssl3:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Ssl3;
                        break;
                    case SmtpSslMode.tls10:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Tls1;
                        smtpServerConfig.SslMode = tlsMode;
                        break;
                    case SmtpSslMode.tls11:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Tls11;
                        smtpServerConfig.SslMode = tlsMode;
                        break;
                    case SmtpSslMode.tls12:
                        smtpServerConfig.SslProtocol = SecurityProtocol.Tls12;
                        smtpServerConfig.SslMode = tlsMode;
                        break;
                    case SmtpSslMode.all:
                        // Allows any of TLS 1.0, 1.1 or 1.2 to be negotiated.
                        smtpServerConfig.SslProtocol = SecurityProtocol.Tls1 | SecurityProtocol.Tls11 | SecurityProtocol.Tls12;
                        smtpServerConfig.SslMode = tlsMode;
                        break;
                }
            }

           
            // Lets credentials be sent over a connection that is not encrypted.
            smtpServerConfig.AuthOptions = AuthenticationOptions.AllowCleartextPasswords;
            smtpServerConfig.IgnoreLoginFailure = true;// must be changed to true //9971

            switch (smtpDetails.AuthenticationMode)
            {
                case SmtpAuthenticationMode.None:
                    smtpServerConfig.AuthMethods = AuthenticationMethods.None;
                    break;
                case SmtpAuthenticationMode.Basic:
                    smtpServerConfig.AuthMethods = AuthenticationMethods.Auto;
                    break;
                case SmtpAuthenticationMode.TwoFactor:
                    smtpServerConfig.AuthMethods = AuthenticationMethods.SaslGssApi;
                    // GSSAPI authenticates without the stored user name and password, so both are
                    // cleared.
                    smtpServerConfig.AccountName = null;
                    smtpServerConfig.Password = null;
                    break;
                // BuildMailerSmtp never sends M365 details here, so AuthMethods keeps its default
                // if this case is ever reached.
                case SmtpAuthenticationMode.M365:
                    //This is handled in the main method not here
                    break;
                default:
                    smtpServerConfig.AuthMethods = AuthenticationMethods.None;
                    break;
            }
            return smtpServerConfig;
        }
    }
}
