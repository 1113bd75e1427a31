// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// TLS settings of the clients, turned into MailKit's.
using System;
using System.Security.Authentication;
using MailKit.Security;

namespace MailBee.Security
{
    /// <summary>
    /// The protocol versions a client may use; Auto leaves the choice to the system.
    /// </summary>
    [Flags]
    public enum SecurityProtocol
    {
        Auto = 0,
        Ssl2 = 1,
        Ssl3 = 2,
        Tls1 = 4,
        Tls11 = 8,
        Tls12 = 16,
        TlsAuto = Tls1 | Tls11 | Tls12
    }

    /// <summary>
    /// When TLS starts. Unset (Manual), the connection is plain unless the port is one that only
    /// speaks TLS (465, 993, 995).
    /// </summary>
    public enum SslStartupMode
    {
        Manual = 0,
        OnConnect,
        UseStartTlsIfSupported,
        UseStartTls
    }

    internal static class TlsSettings
    {
        internal static SecureSocketOptions ToSocketOptions(SslStartupMode mode, int port)
        {
            switch (mode)
            {
                case SslStartupMode.OnConnect:
                    return SecureSocketOptions.SslOnConnect;
                case SslStartupMode.UseStartTlsIfSupported:
                    return SecureSocketOptions.StartTlsWhenAvailable;
                case SslStartupMode.UseStartTls:
                    return SecureSocketOptions.StartTls;
                default:
                    return port == 465 || port == 993 || port == 995 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
            }
        }

        internal static SslProtocols ToSslProtocols(SecurityProtocol protocol)
        {
            var result = SslProtocols.None;
            if ((protocol & SecurityProtocol.Ssl2) != 0) result |= SslProtocols.Ssl2;
            if ((protocol & SecurityProtocol.Ssl3) != 0) result |= SslProtocols.Ssl3;
            if ((protocol & SecurityProtocol.Tls1) != 0) result |= SslProtocols.Tls;
            if ((protocol & SecurityProtocol.Tls11) != 0) result |= SslProtocols.Tls11;
            if ((protocol & SecurityProtocol.Tls12) != 0) result |= SslProtocols.Tls12;
            return result;
        }
    }
}
