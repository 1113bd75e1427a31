// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Only the members the project's code calls are here.
using System;
using System.Text;

namespace MailBee
{
    /// <summary>
    /// Library-wide settings. The licence key that callers set is kept and not checked: the stand-in
    /// is not the licensed library.
    /// </summary>
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>
    /// SASL XOAUTH2 keys: the user name and the bearer token in one base64 string, which the callers
    /// pass where a password goes.
    /// </summary>
    public static class OAuth2
    {
        public static string GetXOAuthKeyStatic(string userEmail, string accessToken)
        {
            var text = "user=" + userEmail + "\u0001auth=Bearer " + accessToken + "\u0001\u0001";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Splits a key made by GetXOAuthKeyStatic back into its user name and token.
        /// </summary>
        internal static void ParseXOAuthKey(string key, out string userEmail, out string accessToken)
        {
            userEmail = null;
            accessToken = null;
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(key ?? string.Empty));
            foreach (var part in text.Split('\u0001'))
            {
                if (part.StartsWith("user=", StringComparison.Ordinal))
                    userEmail = part.Substring(5);
                else if (part.StartsWith("auth=Bearer ", StringComparison.Ordinal))
                    accessToken = part.Substring(12);
            }
            if (userEmail == null || accessToken == null)
                throw new ArgumentException("Not an XOAUTH2 key.", "key");
        }
    }

    /// <summary>
    /// How a client signs in. Auto lets the server's offer decide; Regular is the plain user/password
    /// command of the protocol; the Sasl* members take the token or the process identity.
    /// </summary>
    public enum AuthenticationMethods
    {
        None = 0,
        Auto,
        Regular,
        Apop,
        SaslOAuth2,
        SaslXOAuth2,
        SaslGssApi
    }

    [Flags]
    public enum AuthenticationOptions
    {
        None = 0,
        AllowCleartextPasswords = 1,
        AllowCramMd5 = 2
    }

    [Flags]
    public enum LogFormatOptions
    {
        /// <summary>Lines carry no timestamp.</summary>
        NoDate = 1,
        /// <summary>Verbose session log (the stand-in always writes every command and reply).</summary>
        ServerLevelVerbose = 2
    }
}
