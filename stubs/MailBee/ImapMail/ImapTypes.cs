// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// The small IMAP types: UID lists, flags, dates.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MailBee.ImapMail
{
    /// <summary>
    /// A list of message UIDs; ToString gives them as an IMAP set ("3,5,8").
    /// </summary>
    public class UidCollection : List<long>
    {
        public override string ToString()
        {
            return string.Join(",", this);
        }
    }

    [Flags]
    public enum SystemMessageFlags
    {
        Seen = 1
    }

    public enum MessageFlagAction
    {
        Add
    }

    public static class ImapUtils
    {
        /// <summary>
        /// A date in IMAP date-time form ("01-Jan-1999 00:00:00 +0000").
        /// </summary>
        public static string GetImapDateTimeString(DateTime date)
        {
            var offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            return date.ToString("dd-MMM-yyyy HH:mm:ss ", CultureInfo.InvariantCulture) +
                (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString("hhmm", CultureInfo.InvariantCulture);
        }
    }
}
