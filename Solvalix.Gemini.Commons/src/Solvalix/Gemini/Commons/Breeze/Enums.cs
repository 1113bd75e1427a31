/*
 * Enumerations for mail, Exchange and enquiry settings; several members are aliases that share
 * another member's value, so either spelling parses to the same value, and some enums rely on
 * implicit numbering.
 */
namespace Solvalix.Gemini.Commons.Breeze
{
    public enum EnquirySource
    {
        Unknown = 0,
        Email = 1,
        Website = 2,
        Phone = 3,
        Sms = 4,
        /// <summary>
        /// Alias of Sms; both names parse to 4.
        /// </summary>
        SMS = Sms
    }

    /// <summary>
    /// Members without initializers are numbered from 0 in declaration order, so Exchange2013_SP1
    /// is 8 and Exchange2019 is 9; inserting a member shifts every later value.
    /// </summary>
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2016,
        Office365,
        Office365_OAuth,
        Exchange2013_SP1,
        Exchange2019,
        Microsoft365,
        Exchange2007SP1 = Exchange2007_SP1,
        Exchange2010SP1 = Exchange2010_SP1,
        Exchange2010SP2 = Exchange2010_SP2,
        Exchange2013SP1 = Exchange2013_SP1,
        EXCHANGE_2013_SP1 = Exchange2013_SP1
    }

    public enum IncomingAuthenticationMode
    {
        AUTO = 1,
        APOP = 2,
        REGULAR = 3,
        NONE = 4,
        OAUTH2 = 5,
        NTLM = 6,
        /// <summary>
        /// The aliases from here on reuse the values above; for example, Encrypted equals APOP,
        /// which is 2.
        /// </summary>
        Auto = AUTO,
        Encrypted = APOP,
        OAuth = OAUTH2,
        OAuth2 = OAUTH2,
        Plain = REGULAR,
        Standard = REGULAR
    }

    /// <summary>
    /// Implicit values follow this alphabetical order, so High is 0 and Normal is 5.
    /// </summary>
    public enum MailPriority
    {
        High,
        Highest,
        Low,
        Lowest,
        None,
        Normal,
    }

    public enum MailboxMode
    {
        POP3 = 1,
        IMAP = 2,
        Exchange = 3,
        None = 0,
        ImapFolders = 4,
        Pop3OrImapEmails = 5,
        Report = 6,
        POP = POP3
    }

    public enum SmtpAuthenticationMode
    {
        None = 1,
        Auto = 2,
        NTLM = 3,
        OAuth2 = 4,
        Basic = 5,
        Login = 6,
        M365 = 7,
        TwoFactor = 8,
        Ntlm = NTLM,
        OAuth = OAuth2
    }

    public enum SmtpEncodingType
    {
        Default = 1,
        ASCII = 2,
        Unicode = 3,
        UTF7 = 4,
        UTF8 = 5,
        Base64 = 6,
        UnicodeUTF8 = 7
    }

    public enum SmtpSslMode
    {
        Auto = 1,
        /// <summary>
        /// Implicit values continue from Auto: Ssl2 is 2, up to TlsAuto at 7.
        /// </summary>
        Ssl2,
        Ssl3,
        Tls1,
        Tls11,
        Tls12,
        TlsAuto,
        all = 8,
        Ssl = 9,
        auto = Auto,
        ssl2 = Ssl2,
        ssl3 = Ssl3,
        tls10 = Tls1,
        tls11 = Tls11,
        tls12 = Tls12
    }
}
