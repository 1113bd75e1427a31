// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Signing in, shared by the SMTP, POP3 and IMAP clients.
using MailKit;
using MailKit.Security;

namespace MailBee
{
    internal static class SignIn
    {
        /// <summary>
        /// Signs a connected MailKit client in. Auto and Apop take what the server offers (MailKit
        /// tries APOP itself where a POP3 server offers it); Regular skips SASL for the protocol's own
        /// user/password command; the OAuth members take an XOAUTH2 key as the password; SaslGssApi
        /// signs in as the process identity (NTLM with the default network credentials).
        /// </summary>
        internal static void Login(MailService client, string accountName, string password, AuthenticationMethods methods, AuthenticationOptions options)
        {
            switch (methods)
            {
                case AuthenticationMethods.None:
                    return;
                case AuthenticationMethods.SaslOAuth2:
                case AuthenticationMethods.SaslXOAuth2:
                    string user, token;
                    OAuth2.ParseXOAuthKey(password, out user, out token);
                    client.Authenticate(new SaslMechanismOAuth2(user, token));
                    return;
                case AuthenticationMethods.SaslGssApi:
                    client.Authenticate(new SaslMechanismNtlm());
                    return;
                case AuthenticationMethods.Regular:
                    client.AuthenticationMechanisms.Clear();
                    break;
            }
            if ((options & AuthenticationOptions.AllowCramMd5) == 0)
                client.AuthenticationMechanisms.Remove("CRAM-MD5");
            client.Authenticate(accountName ?? string.Empty, password ?? string.Empty);
        }
    }
}
