/*
 * Pulls new mail from one configured mailbox over IMAP, POP3 or Exchange Web Services and turns
 * each message into an Enquiry record plus a MailboxMessage entry holding its server id. Process
 * picks the protocol path from the mailbox mode, gets back a MailBee MailMessageCollection of
 * unseen messages, puts it in oldest-first order, applies the black and white lists, then builds
 * the enquiry JSON and attachments. Exchange items are first converted into MailBee messages, with
 * a more tolerant converter used when the normal one throws. The protocol connections, the fetched
 * Exchange items and the message-id-to-server-uid pairs stay in instance fields after Process
 * returns. UpdateMailboxEmails needs those fields to mark or delete the handled messages, so
 * callers run Process, then UpdateMailboxEmails, then CloseConnection, which clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Commons.Breeze;
using MailBee.Mime;
using System.Text.RegularExpressions;
using Solvalix.Foundation.Commons.Extensions;
using System.Text;
using Solvalix.Foundation.Utility.Helpers;
using System.Net;
using MailBee.Pop3Mail;
using System.Security.Cryptography.X509Certificates;
using MailBee.ImapMail;
using Solvalix.Gemini.Commons.Entity;
using Microsoft.Exchange.WebServices.Data;
using EmailAddress = MailBee.Mime.EmailAddress;
using ExchangeVersion = Solvalix.Gemini.Commons.Breeze.ExchangeVersion;
using MailPriority = Solvalix.Gemini.Commons.Breeze.MailPriority;
using Solvalix.Gemini.Extensibility.Apps;

namespace Solvalix.Gemini.Business.Breeze
{
    /// <summary>
    /// Instance fields carry state from one Process call to the following UpdateMailboxEmails and
    /// CloseConnection calls, so each instance serves one mailbox pickup at a time; a second
    /// Process call replaces the reference list and connections of the first.
    /// </summary>
    public class EnquiryMailboxProcessor : IEnquiryMailboxProcessor
    {
        /// <summary>
        /// Receives the POP3 UIDs or the IMAP UID set string downloaded during the current Process
        /// call; Process creates it only for the IMAP and POP3 paths.
        /// </summary>
        List<string> _imapAndPopMessages;
        /// <summary>
        /// Pairs each enquiry's RawId (the MIME Message-ID) with the server-side id stored in
        /// MailboxMessage.UId; UpdateMailboxEmails looks messages up here by Message-ID to find the
        /// uid to flag or delete.
        /// </summary>
        List<Pair<string, string>> _messageReference;
        /// <summary>
        /// Exchange items fetched by ProcessExchange, kept so UpdateMailboxEmails can call Delete
        /// or Update on the same bound objects without searching again.
        /// </summary>
        List<EmailMessage> _exchangeMessages;
        /// <summary>
        /// The POP3 and IMAP sessions stay open after Process so UpdateMailboxEmails can act on the
        /// same connection, and CloseConnection disconnects and nulls them.
        /// </summary>
        Pop3 _pop3Connection;
        Imap _imapConnection;
        /// <summary>
        /// Passed to the OAuth token manager whenever an OAuth login is needed for IMAP, POP3 or
        /// Exchange.
        /// </summary>
        readonly string baseUrl;
        /// <summary>
        /// May be null; the OAuth token callbacks check it before persisting the mailbox's
        /// refreshed token store.
        /// </summary>
        private readonly IEnquiryMailboxRepository _enquiryMailboxRepository;

        //For safety Exchange and O365 use the same path at the time

        public EnquiryMailboxProcessor(string baseUrl, IEnquiryMailboxRepository enquiryMailboxRepository)
        {
            this.baseUrl = baseUrl;
            _enquiryMailboxRepository = enquiryMailboxRepository;
        }

        /// <summary>
        /// Returns the enquiries and matching MailboxMessage rows built from messages whose ids are
        /// not in the seen-id set passed in. Any exception stops the loop, is written into
        /// messageLog, and the lists built so far are still returned, but in that case
        /// mailbox.LastMessageDate is left unchanged. The set must hold POP3 UIDs, IMAP UIDs as
        /// decimal strings, or Exchange Message-IDs with or without angle brackets, matching the
        /// mode.
        /// </summary>
        public Pair<List<Enquiry>, List<MailboxMessage>> Process(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog)
        {
            // The protocol methods replace messageLog with their session's memory log, and the
            // catch below appends exception text to whatever is there at that point.
            messageLog = "";

            var enquiries = new List<Enquiry>();
            var mailboxMessages = new List<MailboxMessage>();

            try
            {
                MailMessageCollection mmc = new MailMessageCollection();
                // Rebuilt on every call, so GetMessageReferences only reflects the most recent
                // pickup.
                _messageReference = new List<Pair<string, string>>();
				
                switch (mailbox.Mode)
                {
                    case MailboxMode.IMAP:
                        _imapAndPopMessages = new List<string>();
                        mmc = ProcessImap(mailbox, messages, ref messageLog); 
                        break;
                    case MailboxMode.Exchange:
                        // Both branches end in ProcessExchange, because ProcessO365 only delegates
                        // to it; an unknown version throws, which the catch below turns into a log
                        // entry and two empty lists.
                        switch (mailbox.ExchangeVersion)
                        {
                            case ExchangeVersion.Exchange2007SP1:
                            case ExchangeVersion.Exchange2010:
                            case ExchangeVersion.Exchange2010SP1:
                            case ExchangeVersion.Exchange2010SP2:
                            case ExchangeVersion.Exchange2013:
                            case ExchangeVersion.Exchange2013SP1:
                                  mmc = ProcessExchange(mailbox, messages, ref messageLog);
                                break;
                            case ExchangeVersion.Office365:
                                  mmc = ProcessO365(mailbox, messages, ref messageLog);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    default:
                        // Every mode other than IMAP and Exchange, including POP, is fetched as
                        // POP3.
                        _imapAndPopMessages = new List<string>();
                        mmc = ProcessPop3(mailbox, messages, ref messageLog);
                        break;
                }
                				
               
                // Puts the collection in oldest-first order by comparing only the first and last
                // message, with no full sort. A received date on or before 1999-01-01 counts as
                // missing and the Date header is used instead. Example: first received 10:00, last
                // received 09:00 gives mailEnd < mailStart, so the collection is reversed. With
                // zero or one message nothing is compared.
                if(mmc.Count > 1)
                {
                  DateTime mailStart = mmc[0].DateReceived.ToUniversalTime();
                  if (mailStart <= new DateTime(1999, 1, 1).ToUniversalTime())
                  {
                     mailStart = mmc[0].Date.ToUniversalTime();
                  }

                  DateTime mailEnd = mmc[mmc.Count - 1].DateReceived.ToUniversalTime();
                  if (mailEnd <= new DateTime(1999, 1, 1).ToUniversalTime())
                  {
                     mailEnd = mmc[mmc.Count - 1].Date.ToUniversalTime();
                  }

                  if (mailEnd < mailStart)
                  {
                     mmc.Reverse();
                  }
                }

                // Starts from the stored value and is overwritten by each accepted message, so
                // after the loop it holds the date of the last message processed in this order.
                DateTime? lastMailDate = mailbox.LastMessageDate;
				
                foreach (MailMessage mm in mmc)
                {
                    if (!string.IsNullOrEmpty(mailbox.BlackList))
                    {
                        // The sender address is tested as a substring of the whole lower-cased
                        // list text, not against its separate entries, so full addresses are
                        // handled here while domain entries are handled by the split loop below.
                        if (mailbox.BlackList.ToLower().Trim().Contains(mm.From.Email.ToLower().Trim(), StringComparison.InvariantCultureIgnoreCase)) continue;

                        try
                        {
                            // Any exception from domain parsing or matching is swallowed, so the
                            // message is then only filtered by the address substring test above.
                            var senderDomain = mm.From.GetDomain();

                            if (senderDomain.HasValue())
                            {
                                if (!senderDomain.StartsWith("@")) { senderDomain = '@' + senderDomain; }

                                bool emailDomainIsInBlackList = false;

                                // Entries may be separated by semicolons, commas or any single
                                // whitespace character; runs such as "; " yield empty entries,
                                // which are skipped.
                                foreach (var blackListEntry in Regex.Split(mailbox.BlackList, ";|,|\\s"))
                                {
                                    if (blackListEntry.IsEmpty())
                                        continue;

                                    var blackListDomain = blackListEntry;

                                    if (!blackListDomain.StartsWith("@"))
                                    {
                                        //We have a plain string 
                                        if (blackListEntry.Contains('@'))
                                            continue; //Ignore email address

                                        blackListDomain = '@' + blackListDomain;
                                    }

                                    if (blackListDomain.Equals(senderDomain, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        emailDomainIsInBlackList = true;
                                        break;
                                    }
                                }

                                // A domain hit skips the message entirely: it produces no enquiry,
                                // no MailboxMessage and no reference, so it stays unmarked on the
                                // server.
                                if (emailDomainIsInBlackList) continue;
                            }
                        }
                        catch
                        {
                            //Not important enough to stop the email pickup.
                        }
                    }

                    if (!string.IsNullOrEmpty(mailbox.WhiteList))
                    {
                        // Same substring test as the blacklist, with the list left as typed and
                        // the comparison ignoring case.
                        var isFromMatch = mailbox.WhiteList.Contains(mm.From.Email.Trim(), StringComparison.InvariantCultureIgnoreCase);
                        var isFromDomainMatch = false;

                        try
                        {
                            var senderDomain = mm.From.GetDomain();
                            if (senderDomain.HasValue())
                            {
                                if (!senderDomain.StartsWith("@")) { senderDomain = '@' + senderDomain; }

                                foreach (var wl in Regex.Split(mailbox.WhiteList, ";|,|\\s"))
                                {
                                    if (wl.IsEmpty())
                                        continue;

                                    var whiteListDomain = wl;

                                    if (!whiteListDomain.StartsWith("@"))
                                    {
                                        //We have a plain string 
                                        if (wl.Contains('@'))
                                            continue; //Ignore email address

                                        whiteListDomain = '@' + whiteListDomain;
                                    }

                                    if (whiteListDomain.Equals(senderDomain, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        isFromDomainMatch = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //Not important enough to stop the email pickup.
                        }

                        // The message is kept when either the address or the domain matches; if
                        // domain parsing threw, only the address match can let it through.
                        if (!isFromMatch && !isFromDomainMatch) continue;

                    }

                    // QueueId 0 is stored as no queue. Received falls back to the Date header when
                    // DateReceived still holds the DateTime default of 1/1/0001.
                    Enquiry enquiry = new Enquiry
                    {
                        Source = EnquirySource.Email,
                        QueueId = mailbox.QueueId == 0 ? null : (int?)mailbox.QueueId,
                        Received = (mm.DateReceived != new DateTime(1, 1, 1)) ? mm.DateReceived.ToUniversalTime() : mm.Date.ToUniversalTime(),
                        RawId = mm.MessageID
                    };

                    // if we can't serialize / dehydrate then we save minimal stuff

                    try
                    {
                        //This trims the body, but Gemini needs it so keep it
                        string emailMainBody = null;
                        // Takes a copy of the plain body before serialising and puts it back if
                        // the body comes out empty afterwards, because the text is needed again
                        // below to build the HTML body.
                        if (mm.BodyPlainText.HasValue()) emailMainBody = mm.BodyPlainText;
 
                        enquiry.RawData = mm.ToJson();

                        if (emailMainBody.HasValue() && mm.BodyPlainText.IsEmpty()) mm.BodyPlainText = emailMainBody;  
                    }
                    catch (Exception)
                    {
                        // Fallback used when ToJson throws: nulls are omitted, dates are written
                        // in ISO form, and only errors whose text mentions both "size" and
                        // "MailMessage" are marked handled. Any other error still throws, reaches
                        // the outer catch and ends the pickup.
                        var serializer = new Newtonsoft.Json.JsonSerializer();
                        serializer.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
                        serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                        serializer.Error += (sender, args) =>
                        {
                            if (args.ErrorContext.Error.ToString().Contains("size", StringComparison.InvariantCultureIgnoreCase) &&
                                args.ErrorContext.Error.ToString().Contains("MailMessage", StringComparison.InvariantCultureIgnoreCase))
                            {
                                args.ErrorContext.Handled = true;
                            }     
                        };

                        using (var writer = new System.IO.StringWriter())
                        {
                            serializer.Serialize(writer, mm);
                            enquiry.RawData = writer.ToString();
                        }
                    }

                    enquiry.Acknowledged = null;
                    enquiry.AlertTemplateId = mailbox.AlertTemplateId;
                    enquiry.CanContact = true;
                    enquiry.ProjectId = mailbox.ProjectId;
                    // Senders on the mailbox's no-reply list get CanContact false.
                    enquiry.CanContact = !mailbox.IsInNoReplyList(mm.From.Email);

                    var emailData = new EmailEnquiryData();

                    // Addresses are joined with ";" and the trailing separator is trimmed.
                    // Example: two Bcc recipients give "a@x;b@y".
                    var bccEmails = new StringBuilder();
                    foreach (EmailAddress email in mm.Bcc)
                    {
                        bccEmails.Append(email.Email);
                        bccEmails.Append(";");
                    }
                    emailData.BccEmail = bccEmails.ToString().TrimEnd(';');

                    var ccEmails = new StringBuilder();
                    foreach (EmailAddress cc in mm.Cc)
                    {
                        ccEmails.Append(cc.Email);
                        ccEmails.Append(";");
                    }
                    emailData.CcEmail = ccEmails.ToString().TrimEnd(';');

                    var toEmails = new StringBuilder();
                    var toNames = new StringBuilder();
                    // Only recipients with a display name add to the name list, so names and
                    // addresses need not line up by position.
                    foreach (EmailAddress to in mm.To)
                    {
                        toEmails.Append(to.Email);
                        toEmails.Append(";");

                        if(to.DisplayName.HasValue())
                        {
                            toNames.Append(to.DisplayName);
                            toNames.Append(';');
                        }
                    }
                    emailData.ToEmail = toEmails.ToString().TrimEnd(';');
                    // Not trimmed, so it keeps its trailing separator. Example: two named
                    // recipients give "Ann;Bob;".
                    emailData.ToDisplayName = toNames.ToString();

                    // Convert the bodytext from plain ASCII text to valid HTML.
                    if (mm.IsBodyAvail("text/html", false))
                    {
                        // The HTML part is stored unchanged whenever the message has one, even if
                        // a plain part also exists.
                        string html = mm.BodyHtmlText;
                        emailData.Body = html;
                    }
                    else
                    {
                        // The plain text is HTML-encoded first, then each encoded CR/LF pair
                        // "&#13;&#10;" becomes a <br/> before the text is converted to HTML.
                        emailData.Body = HtmlHelper.ConvertTextToHtml(HtmlHelper.HtmlEncode(mm.BodyPlainText).Replace(@"&#13;&#10;", @"<br/>"));
                    }

                    // Maps the MailBee priority to the local enum by name, ignoring case; a name
                    // with no local match makes Enum.Parse throw, which ends the pickup through
                    // the outer catch.
                    emailData.EmailPriority = (MailPriority)Enum.Parse(typeof(MailPriority), mm.Priority.ToString(), true);
                    emailData.FromEmail = mm.From.Email;
                    emailData.FromName = mm.From.DisplayName;
                    // Sent is taken from DateSent with no fallback, unlike Received.
                    emailData.Sent = mm.DateSent.ToUniversalTime();
                    emailData.SubjectLine = mm.Subject;

                    // Reads the full attachment bytes into the enquiry data unless the mailbox is
                    // set to ignore attachments.
                    if (!mailbox.IgnoreAttachments && mm.HasAttachments)
                    {
                        emailData.Attachments = new List<EmailAttachment>();

                        foreach (MailBee.Mime.Attachment attachment in mm.Attachments)
                        {
                            var emailAttachment = new EmailAttachment();
                            
                            emailAttachment.ContentID = attachment.ContentID;
                            emailAttachment.ContentType = attachment.ContentType;
                            emailAttachment.Data = attachment.GetData();
                            // An attachment counts as embedded if MailBee flags it inline or its
                            // Content-ID occurs anywhere in the already built body, which is how
                            // cid references in HTML are detected. Body must be set before this
                            // loop.
                            emailAttachment.Embedded = attachment.IsInline || (!string.IsNullOrEmpty(attachment.ContentID) && emailData.Body.IndexOf(attachment.ContentID) > -1);
                            emailAttachment.FileName = attachment.Filename;

                            emailData.Attachments.Add(emailAttachment);
                        }
                    }

                    enquiry.EnquiryData = emailData.ToJson();

                    enquiries.Add(enquiry);

                    // Uses the same DateReceived-or-Date rule as Received above.
                    lastMailDate = (mm.DateReceived != new DateTime(1, 1, 1)) ? mm.DateReceived.ToUniversalTime() : mm.Date.ToUniversalTime();

                    var processedMessage = new MailboxMessage();

                    // Exchange messages are identified later by Message-ID; IMAP and POP3 use the
                    // server uid, and "0" when MailBee has none.
                    if (mailbox.Mode == MailboxMode.Exchange && !mm.MessageID.IsEmpty())
                    {
                        processedMessage.UId = mm.MessageID;
                    }
                    else
                    {
                        processedMessage.UId = mm.UidOnServer == null ? "0" : mm.UidOnServer.ToString();
                    }

                    processedMessage.MailboxId = mailbox.Id;

                    mailboxMessages.Add(processedMessage);

                    // Key is the Message-ID (RawId) and Value is the UId, which is the pair
                    // UpdateMailboxEmails searches by key.
                    _messageReference.Add(new Pair<string, string>() { Key = enquiry.RawId, Value = processedMessage.UId });
                }

                // Only reached when the whole loop finished without throwing, so a failed run
                // leaves the stored date as it was.
                if (!ReferenceEquals(lastMailDate, null))
                {
                    mailbox.LastMessageDate = lastMailDate;
                }
            }
            catch (Exception ex)
            {
                // Appends the message and stack trace, then the inner exception's, after any
                // protocol log already in messageLog.
                messageLog = string.Format("{0}{1}{2}{3}{4}", messageLog, Environment.NewLine, ex.Message, Environment.NewLine, ex.StackTrace);
                if (!ReferenceEquals(ex.InnerException, null))
                {
                    messageLog = string.Format("{0}{1}{2}{3}{4}", messageLog, Environment.NewLine, ex.InnerException.Message, Environment.NewLine, ex.InnerException.StackTrace);
                }
            }

            // Always returns both lists, possibly empty or partial, and never throws to the
            // caller.
            return new Pair<List<Enquiry>, List<MailboxMessage>>(enquiries, mailboxMessages);
        }

        /// <summary>
        /// Opens a POP3 session into _pop3Connection, which stays open, lists all UIDs, and
        /// downloads every message whose UID is not in the seen set. The returned collection is in
        /// server UID order; Process handles date ordering.
        /// </summary>
        private MailMessageCollection ProcessPop3(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog)
        {
            DateTime? lastMailDate = mailbox.LastMessageDate;

            // The connection must stay assigned to the field because UpdateMailboxEmails deletes
            // through it later.
            _pop3Connection = GetPop3();
            Connect(ref _pop3Connection, mailbox);
            string[] uids = _pop3Connection.GetMessageUids();
            MailMessageCollection mmc = new MailMessageCollection();

            if (!ReferenceEquals(lastMailDate, null))
            {
                if (mmc.Count > 1)
                {
                    DateTime mailStart = mmc[0].DateReceived;
                    if (mailStart <= new DateTime(1999, 1, 1))
                    {
                        mailStart = mmc[0].Date;
                    }

                    DateTime mailEnd = mmc[mmc.Count - 1].DateReceived;
                    if (mailEnd <= new DateTime(1999, 1, 1))
                    {
                        mailEnd = mmc[mmc.Count - 1].Date;
                    }

                    if (mailEnd < mailStart)
                    {
                        mmc.Reverse();
                    }
                }

            }
            else
            {
                //Hack for first time mailbox picks up
                lastMailDate = new DateTime(1999, 1, 1);
            }

            // UIDs not yet in the seen set, downloaded in listing order below.
            List<string> uidsToGet = new List<string>();

            // Stays -1 when the server lists no UIDs, which skips the download loop; otherwise it
            // only records the first message's index.
            int last_message_index = -1;
            foreach (string uid in uids)
            {
                if (last_message_index == -1)
                {
                    last_message_index = _pop3Connection.GetMessageIndexFromUid(uid);
                }

                //If we can't see this message
                if (!messages.Contains(uid))
                {
                    // Only unseen UIDs are queued for download.
                    uidsToGet.Add(uid);
                    continue;
                }
            }

            {
                MailMessageCollection mailMessages = new MailMessageCollection();
                if (last_message_index > -1)
                {
                    foreach (string uid in uidsToGet)
                    {
                        // POP3 downloads by message index, so each UID is mapped back to its
                        // current index on this connection before downloading.
                        int index = _pop3Connection.GetMessageIndexFromUid(uid);
                        var mm = _pop3Connection.DownloadEntireMessage(index);

                        mailMessages.Add(mm);
                    }
                }

                if (mailMessages.Count > 0)
                {
                    try
                    {
                        // Records the downloaded UIDs only when at least one message came back;
                        // any failure while adding is swallowed.
                        _imapAndPopMessages.AddRange(uidsToGet.ToList());
                    } catch{}
                }

                // Replaces rather than appends to the caller's log, using the protocol log GetPop3
                // set up to be kept in memory.
                messageLog = _pop3Connection.Log.GetMemoryLog();
                return mailMessages;
            }
        }

        /// <summary>
        /// Opens an IMAP session into _imapConnection, selects the configured folder and downloads
        /// every message whose UID is not in the seen set. The connection is left open for
        /// UpdateMailboxEmails.
        /// </summary>
        private MailMessageCollection ProcessImap(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog)
        {
            DateTime? lastMailDate = mailbox.LastMessageDate;

            _imapConnection = GetImap();
            Connect(ref _imapConnection, mailbox);
            // SelectFolder must come before any search or download, since those commands act on
            // the selected folder.
            _imapConnection.SelectFolder(mailbox.ImapFolder);

            string minDateString = ImapUtils.GetImapDateTimeString(new DateTime(1999, 1, 1).ToUniversalTime());
            string maxDateString = lastMailDate.ToString() != string.Empty ? ImapUtils.GetImapDateTimeString(lastMailDate.Value) : minDateString;

            UidCollection newMessages = new UidCollection();
            string lastUid = "";

            MailMessageCollection newMails = new MailMessageCollection();
                       
            UidCollection uids;
            if (mailbox.OnlyProcessUnread)
            {
                // With OnlyProcessUnread, asks the server for UNSEEN messages and requests UIDs
                // rather than sequence numbers (first argument true), so the result is cast to a
                // UidCollection.
                uids = (UidCollection)_imapConnection.Search(true, "UNSEEN", null);
                foreach (long uid in uids.Cast<long>())
                {
                    if (messages.Contains(uid.ToString()))
                    {
                        continue;
                    }

                    MailMessage mm = _imapConnection.DownloadEntireMessage(uid, true);
                    newMessages.Add(uid);
                    newMails.Add(mm);
                }
            }
            else
            {
                // Otherwise fetches headers for all messages by sequence range "1:*" and reads
                // each header's UidOnServer to decide what to download, so whole messages are only
                // fetched for new UIDs.
                var allMailHeaders = _imapConnection.DownloadMessageHeaders("1:*", false);
                if (allMailHeaders.Count > 0)
                {
                    foreach (MailMessage uidHeader in allMailHeaders)
                    {
                        // IMAP UIDs are compared with the seen set as their decimal string form.
                        if (messages.Contains(uidHeader.UidOnServer.ToString()))
                        {
                            continue;
                        }

                        // Downloads by UID (second argument true), matching the UIDs just
                        // compared.
                        MailMessage mm = _imapConnection.DownloadEntireMessage((long)uidHeader.UidOnServer, true);
                        newMessages.Add((long)uidHeader.UidOnServer);
                        newMails.Add(mm);
                    }
                }
            }

            // The collected UIDs are stored as the collection's string form, and only when
            // something was downloaded.
            lastUid = newMessages.ToString();

            if (!lastUid.IsEmpty())
            {
                _imapAndPopMessages.Add(lastUid);
            }

            // Replaces the caller's log with this IMAP session's memory log.
            messageLog = _imapConnection.Log.GetMemoryLog();
            return newMails;
        }

        /// <summary>
        /// Binds an Exchange Web Services client to the mailbox's Inbox, pages through it 50 items
        /// at a time and converts each item not yet seen into a MailBee message. Per-item failures
        /// are logged into messageLog and retried with ConvertSafe instead of stopping the pickup.
        /// </summary>
        private MailMessageCollection ProcessExchange(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog)
        {
            DateTime? lastMailDate = mailbox.LastMessageDate;

            // Reset on every call; UpdateMailboxEmails can only act on items fetched by the latest
            // call.
            _exchangeMessages = new List<EmailMessage>();
            if (ReferenceEquals(lastMailDate, null)) lastMailDate = new DateTime(1999, 1, 1);

            ExchangeService service = null;

            // The Office365 setting uses the service's default schema version with an OAuth token;
            // every other version is mapped to its EWS version and logs in with decrypted
            // username, password and domain.
            if (mailbox.ExchangeVersion == ExchangeVersion.Office365)
            {
                service = new ExchangeService();
                AuthenticateExchangeOauth(mailbox, service);
            }
            else
            {
                var exchangeVersion = ExchangeVersionConvertor.ConvertToEWS(mailbox.ExchangeVersion);
                service = new ExchangeService(exchangeVersion);

                var password = Gemini.Commons.System.SecretsHelper.Decrypt(mailbox.Password, Gemini.Commons.System.SecretsHelper.EncryptionKey);
                service.Credentials = new WebCredentials(mailbox.Username, password, mailbox.Domain);
            }

            // Normalises the server value to a full EWS endpoint. Example: "host" becomes
            // "host/ews/exchange.asmx", "host/" becomes "host/ews/exchange.asmx", and a value
            // already ending in ews/exchange.asmx (any case) is used unchanged.
            if (!string.IsNullOrEmpty(mailbox.Server))
            {
                if (mailbox.Server.ToLower().EndsWith("ews/exchange.asmx"))
                {
                    service.Url = new Uri(mailbox.Server);
                }
                else if (mailbox.Server.EndsWith("/"))
                {
                    service.Url = new Uri(mailbox.Server + "ews/exchange.asmx");
                }
                else
                {
                    service.Url = new Uri(mailbox.Server + "/ews/exchange.asmx");
                }
            }

            // With no server configured, the endpoint is found by autodiscover from the mailbox
            // email address.
            if (service.Url == null)
            {
                service.AutodiscoverUrl(mailbox.EmailAddress);
            }

            MailMessageCollection mmc = new MailMessageCollection();

            // Naming the mailbox in the FolderId targets that address's Inbox, which may differ
            // from the mailbox the credentials belong to.
            Mailbox mailBoxKey = new Mailbox(mailbox.EmailAddress);
            FolderId folderId = new FolderId(WellKnownFolderName.Inbox, mailBoxKey);

            // Pages of 50 items; the offset grows by 50 after each page. Example: 120 matching
            // items are read at offsets 0, 50 and 100, and MoreAvailable is false after the third
            // page.
            var view = new ItemView(50);
            // An AND collection holding one condition, IsRead equals false; it is only used when
            // OnlyProcessUnread is set.
            var filter = new Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection(LogicalOperator.And, 
                new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false));

            FindItemsResults<Item> findResults;
            do
            {

                if (mailbox.OnlyProcessUnread)
                {
                    findResults = service.FindItems(folderId, filter, view);
                }
                else
                {
                    findResults = service.FindItems(folderId, view);
                }

                var counter = 0;

                foreach (EmailMessage email in findResults)
                {
                  //Only process emails we haven't seen before
                  if (messages.Contains(email.InternetMessageId) || messages.Contains($"<{email.InternetMessageId}>")) continue;
                        
                  try
                  {
                    // Counts items passed to Convert on this page only, since it restarts at zero
                    // for each page.
                    counter++;
                    var tcnv = Convert(email, counter);

                    if (tcnv != null)
                    {
                        mmc.Add(tcnv);
                    }
                    // Kept even when Convert returned null, so it can still be marked or deleted
                    // later.
                    _exchangeMessages.Add(email);
                  }
                  catch (Exception ex)
                  {
                        // The failure is logged first, then ConvertSafe rebuilds the message with
                        // placeholders; if that also throws, the item is skipped silently.
                        messageLog = string.Format("{0}{1}{2}{3}{4}", messageLog, Environment.NewLine, ex.Message, Environment.NewLine, ex.StackTrace);
                        if (!ReferenceEquals(ex.InnerException, null))
                        {
                            messageLog = string.Format("{0}{1}{2}{3}{4}", messageLog, Environment.NewLine, ex.InnerException.Message, Environment.NewLine, ex.InnerException.StackTrace);
                        }
                        try
                        {
                            string log;
                            var tcnv = ConvertSafe(email, out log);
                            if (log.HasValue()) { messageLog = messageLog + log; }
                            if (tcnv != null)
                            {
                                mmc.Add(tcnv);
                                // Only added when the safe conversion produced a message, and only
                                // once, because the first attempt may already have added it.
                                if (!_exchangeMessages.Contains(email)) _exchangeMessages.Add(email);
                            }
                        }
                        catch
                        {
                        }
                  }
                }
                // The offset is moved even when every item on the page was skipped, so paging
                // always moves forward.
                view.Offset += 50;

            } while (findResults.MoreAvailable);

            return mmc;
        }

        /// <summary>
        /// Office365 mailboxes share the Exchange path, where the version setting selects OAuth
        /// login.
        /// </summary>
        private MailMessageCollection ProcessO365(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog)
        {
            return ProcessExchange(mailbox, messages, ref messageLog);
        }

        /// <summary>
        /// Returns the live list from the latest Process call, or null after CloseConnection or
        /// before any Process call.
        /// </summary>
        public List<Pair<string, string>> GetMessageReferences()
        {
            return _messageReference;
        }

        /// <summary>
        /// Takes the Message-IDs (enquiry RawIds) the caller has finished with and marks or deletes
        /// the matching server messages through the connection and items Process left behind. It
        /// must run before CloseConnection.
        /// </summary>
        public void UpdateMailboxEmails(EnquiryMailbox mailbox, List<string> messageIds)
        {
            // An empty list returns at once, so no connection is touched.
            if (messageIds.Count == 0)
            {
                return;
            }

            if (mailbox.Mode == MailboxMode.IMAP)
            {
                foreach (string messageId in messageIds)
                {
                    try
                    {
                        // Looks up the server uid saved for this Message-ID; an id not picked up
                        // in the latest Process call has no pair and is skipped.
                        var messageReference = _messageReference.Find(s => s.Key == messageId);

                        if (messageReference != null)
                        {
                            // The reference value is a UID string, so the flag is set in UID mode
                            // (true); failures for one message are ignored so the rest are still
                            // handled.
                            _imapConnection.SetMessageFlags(messageReference.Value, true, SystemMessageFlags.Seen, MessageFlagAction.Add);
                            
                            if (mailbox.DeleteMessages)
                            {
                                // Deleting only when configured; otherwise the message stays,
                                // marked Seen.
                                _imapConnection.DeleteMessages(messageReference.Value, true);
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            else if (mailbox.Mode == MailboxMode.POP)
            {
                foreach (string messageId in messageIds)
                {
                    try
                    {
                        var messageReference = _messageReference.Find(s => s.Key == messageId);
                        // POP3 has no read flag here, so without DeleteMessages nothing happens on
                        // the server.
                        if (messageReference != null && mailbox.DeleteMessages)
                        {
                            // The stored UID is mapped back to its current index, and exactly one
                            // message is deleted from that index.
                            _pop3Connection.DeleteMessages(_pop3Connection.GetMessageIndexFromUid(messageReference.Value), 1);
                        }
                    }
                    catch
                    { }
                }	
            }
            else if (mailbox.Mode == MailboxMode.Exchange)
            {
                foreach (string messageId in messageIds)
                {
                    // Matches the Message-ID exactly, or as the bracketed form "<id>" of the
                    // item's id. Unlike the other branches, exceptions here are not caught and
                    // reach the caller.
                    var emailMessage = _exchangeMessages.Find(s => s.InternetMessageId == messageId || (messageId.StartsWith("<") && messageId.EndsWith(">") && messageId == string.Format("<{0}>", s.InternetMessageId)));

                    if (emailMessage != null)
                    {
                        if (mailbox.DeleteMessages)
                        {
                            // Soft delete on DeleteMessages; otherwise the item is marked read and
                            // saved with automatic conflict resolution.
                            emailMessage.Delete(DeleteMode.SoftDelete);
                        }
                        else
                        {
                            emailMessage.IsRead = true;
                            emailMessage.Update(ConflictResolutionMode.AutoResolve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects the POP3 or IMAP session for the mailbox's mode and then clears all
        /// per-pickup state. When that session is already disconnected, the method returns before
        /// the fields are reset. Exchange mode has no session to close and only clears the fields.
        /// </summary>
        public void CloseConnection(EnquiryMailbox mailbox)
        {
            switch (mailbox.Mode)
            {
                case MailboxMode.POP:
                    if (!_pop3Connection.IsConnected)
                    {
                        return;
                    }
                    _pop3Connection.Disconnect();
                    break;
                case MailboxMode.IMAP:
                    if (!_imapConnection.IsConnected)
                    {
                        return;
                    }
                    _imapConnection.Disconnect();
                    break;
            }

            _imapConnection = null;
            _pop3Connection = null;
            _messageReference = null;
            _imapAndPopMessages = null;
            _exchangeMessages = null;
        }

        /// <summary>
        /// Checks Exchange settings by building the same kind of client as ProcessExchange and
        /// binding the mailbox's Inbox. It returns true with a fixed message, or false with the
        /// exception text, and throws no exceptions of its own.
        /// </summary>
        public bool TestExchange(EnquiryMailbox mailbox, out string message)
        {
            if (mailbox.Mode != MailboxMode.Exchange)
            {
                message = "Not an exchange mailbox.";
                return false;
            }

            try
            {
                var isOAuth = false;
                if (mailbox.ExchangeVersion == ExchangeVersion.Office365)
                    isOAuth = true;

                // Unlike ProcessExchange, the EWS version mapping is applied for every version,
                // including Office365, before the credentials are chosen.
                var exchangeVersion = ExchangeVersionConvertor.ConvertToEWS(mailbox.ExchangeVersion);

                ExchangeService service = new ExchangeService(exchangeVersion);

                if (isOAuth)
                {
                    AuthenticateExchangeOauth(mailbox, service);
                }
                else
                {
                    var password = Gemini.Commons.System.SecretsHelper.Decrypt(mailbox.Password, Gemini.Commons.System.SecretsHelper.EncryptionKey);
                    service.Credentials = new WebCredentials(mailbox.Username, password, mailbox.Domain);
                }

                if (!string.IsNullOrEmpty(mailbox.Server))
                {
                    if (mailbox.Server.ToLower().EndsWith("ews/exchange.asmx"))
                    {
                        service.Url = new Uri(mailbox.Server);
                    }
                    else if (mailbox.Server.EndsWith("/"))
                    {
                        service.Url = new Uri(mailbox.Server + "ews/exchange.asmx");
                    }
                    else
                    {
                        service.Url = new Uri(mailbox.Server + "/ews/exchange.asmx");
                    }
                }

                if (service.Url == null)
                {
                    service.AutodiscoverUrl(mailbox.EmailAddress);
                }

                Mailbox mailBoxKey = new Mailbox(mailbox.EmailAddress);
                FolderId folderId = new FolderId(WellKnownFolderName.Inbox, mailBoxKey);
                // Binding the Inbox is the actual test: it fails on bad credentials, a wrong
                // endpoint or no access to the named mailbox.
                Folder.Bind(service, folderId);
            }
            catch (Exception ex)
            {
                // When an inner exception exists, both messages are joined with " / " so the
                // underlying cause is visible.
                if (ex.InnerException != null)
                {
                    message = ex.Message + " / " + ex.InnerException.Message;
                    return false;
                }

                message = ex.Message;
                return false;
            }

            message = "Exchange Connected OK";
            return true;
        }

        /// <summary>
        /// Gets an access token without user interaction for the mailbox's stored OAuth data and
        /// sets it as the client's credentials.
        /// </summary>
        private void AuthenticateExchangeOauth(EnquiryMailbox mailbox, ExchangeService service)
        {
            var scopes = mailbox.Scopes.Split('|');
            var tokenProvider = new Solvalix.Gemini.Mailer.OAuth.OAuthTokenManager(baseUrl);
            // The callback persists the mailbox through the repository when the token manager
            // reports a token store change, which keeps refreshed tokens for later runs; with no
            // repository nothing is saved.
            var tokenAcquisition = tokenProvider.Create(mailbox, (tokenStore) =>
            {
                if (_enquiryMailboxRepository != null)
                    _enquiryMailboxRepository.UpdateTokenStore(mailbox);
            });

            var exchangeAccessToken = tokenAcquisition.AquireTokenSilently();
            service.Credentials = new OAuthCredentials(exchangeAccessToken);
        }

        /// <summary>
        /// Copies an Exchange item into a MailBee MailMessage so Process can treat every protocol
        /// the same way. Any failure throws to the caller, which then tries ConvertSafe.
        /// </summary>
        private MailMessage Convert(EmailMessage email, int Counter)
        {
            MailMessage kemail = new MailMessage();
            // Load fetches the item's full property set from the server; the search results alone
            // do not carry everything read below.
            email.Load();

            // Only one of BodyHtmlText or BodyPlainText is set, depending on the EWS body type.
            if(email.Body.BodyType == BodyType.HTML)
            {
                kemail.BodyHtmlText = email.Body.Text;
            }

            if(email.Body.BodyType == BodyType.Text)
            {
                kemail.BodyPlainText = email.Body.Text;
            }

            kemail.From = new MailBee.Mime.EmailAddress(email.From.Address, email.From.Name);

            // Recipients without an address are left out rather than causing an error.
            foreach (Microsoft.Exchange.WebServices.Data.EmailAddress address in email.ToRecipients)
            {
                if (address.Address != null)
                {
                    kemail.To.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                }
            }

            foreach (Microsoft.Exchange.WebServices.Data.EmailAddress address in email.CcRecipients)
            {
                if (address.Address != null)
                {
                    kemail.Cc.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                }
            }

            foreach (Microsoft.Exchange.WebServices.Data.EmailAddress address in email.BccRecipients)
            {
                if (address.Address != null)
                {
                    kemail.Bcc.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                }
            }


            // File attachments are loaded and added with their bytes, name, content id and type.
            // Item attachments, such as attached emails, are loaded as MIME content and added as a
            // file with ".eml" added to the name.
            if (email.HasAttachments || email.Attachments.Count > 0)
            {
                foreach (Microsoft.Exchange.WebServices.Data.Attachment a in email.Attachments)
                {
                    if (a is FileAttachment)
                    {
                        var file = a as FileAttachment;
                        file.Load();
                        var options = NewAttachmentOptions.None;
                        try
                        {
                            // If reading IsInline throws, having a Content-ID is taken as the sign
                            // that the file is inline.
                            if (file.IsInline) { options = NewAttachmentOptions.Inline; }
                        }
                        catch { if (file.ContentId.HasValue()) { options = NewAttachmentOptions.Inline; } }

                        kemail.Attachments.Add(file.Content, file.Name != null ? file.Name : "", file.ContentId, file.ContentType, new HeaderCollection(), options, MailTransferEncoding.Base64);
                    }
                    else if (a is Microsoft.Exchange.WebServices.Data.ItemAttachment)
                    {
                        var itemAttach = a as ItemAttachment;
                        itemAttach.Load(new Microsoft.Exchange.WebServices.Data.PropertySet(ItemSchema.MimeContent));
                        MimeContent item = itemAttach.Item.MimeContent;
                        kemail.Attachments.Add(item.Content, itemAttach.Name != null ? itemAttach.Name + ".eml" : "", itemAttach.ContentId, itemAttach.ContentType, new HeaderCollection(), NewAttachmentOptions.None, MailTransferEncoding.Base64);
                    }
                }
            }

            kemail.DateSent = email.DateTimeSent;
            kemail.Date = email.DateTimeReceived;
            // Copies the raw internet headers except any header whose value is "multipart/signed";
            // when the item has no headers at all, a single marker header is added instead.
            if (email.InternetMessageHeaders != null)
            {
                foreach (InternetMessageHeader hdr in email.InternetMessageHeaders)
                {

                    if (!hdr.Value.Equals("multipart/signed", StringComparison.InvariantCultureIgnoreCase))
                    {
                        kemail.Headers.Add(hdr.Name, hdr.Value, true);
                    }
                }
            }
            else
            {
                kemail.Headers.Add("no-headers", "headers null", false);
            }

            kemail.Subject = email.Subject;
            // The Message-ID becomes the enquiry RawId and, for Exchange, the MailboxMessage UId,
            // so it ties the later mark-or-delete step to this item.
            kemail.MessageID = email.InternetMessageId;
            return kemail;
        }

        /// <summary>
        /// Tolerant copy used after Convert fails: each missing sender, recipient list, recipient,
        /// subject or id is replaced by a placeholder or left out, and a line about it goes into
        /// the debug text. The debug text is appended to the body and returned through log. Returns
        /// null with the log if anything still throws.
        /// </summary>
        private MailMessage ConvertSafe(EmailMessage email, out string log)
        {
            StringBuilder debug = new StringBuilder();
            try {

                MailMessage kemail = new MailMessage();

                try
                {
                    // A failed Load is only recorded, so conversion goes on with whatever
                    // properties the item already has.
                    email.Load(); 
                }
                catch (Exception ex)
                {
                    debug.AppendLine("LOAD ERROR - " + ex.Message);
                }

                // Each null is replaced by a distinct placeholder address and name, so the
                // enquiry's from and to fields show which value was missing.
                if (email.From == null)
                {
                    kemail.From = new MailBee.Mime.EmailAddress("from@isnull.com", "NULL FROM");
                    debug.AppendLine("NULL FROM");
                }
                else if(email.From.Address == null)
                {
                    kemail.From = new MailBee.Mime.EmailAddress("fromaddress@isnull.com", "NULL FROM ADDRESS");
                    debug.AppendLine("NULL FROM ADDRESS");
                }
                else
                {
                    kemail.From = new MailBee.Mime.EmailAddress(email.From.Address, email.From.Name);
                }


                if (email.ToRecipients == null)
                {
                    kemail.To.Add(new MailBee.Mime.EmailAddress("to@isnull.com", "NULL TO"));
                    debug.AppendLine("NULL TO");
                }
                else
                {
                    foreach (var address in email.ToRecipients)
                    {
                        if(address == null)
                        {
                            kemail.To.Add(new MailBee.Mime.EmailAddress("toaddress@isnull.com", "NULL TO ADDRESS"));
                            debug.AppendLine("NULL TO ADDRESS");
                        } 
                        else if(address.Address == null)
                        {
                            kemail.To.Add(new MailBee.Mime.EmailAddress("toaddress2@isnull.com", "NULL TO ADDRESS2"));
                            debug.AppendLine("NULL TO ADDRESS2");
                        }
                        else
                        {
                            kemail.To.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                        }
                    }
                }

                if (email.CcRecipients == null)
                {
                    kemail.Cc.Add(new MailBee.Mime.EmailAddress("cc@isnull.com", "NULL CC"));
                    debug.AppendLine("NULL CC");
                }
                else
                {
                    foreach (var address in email.CcRecipients)
                    {
                        if (address == null)
                        {
                            kemail.Cc.Add(new MailBee.Mime.EmailAddress("ccaddress@isnull.com", "NULL CC ADDRESS"));
                            debug.AppendLine("NULL CC ADDRESS");
                        }
                        else if (address.Address == null)
                        {
                            kemail.Cc.Add(new MailBee.Mime.EmailAddress("ccaddress2@isnull.com", "NULL CC ADDRESS2"));
                            debug.AppendLine("NULL CC ADDRESS2");
                        }
                        else
                        {
                            kemail.Cc.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                        }
                    }
                }

                if (email.BccRecipients == null)
                {
                    kemail.Bcc.Add(new MailBee.Mime.EmailAddress("bcc@isnull.com", "NULL BCC"));
                    debug.AppendLine("NULL BCC");
                }
                else
                {
                    foreach (var address in email.BccRecipients)
                    {
                        if (address == null)
                        {
                            kemail.Bcc.Add(new MailBee.Mime.EmailAddress("bccaddress@isnull.com", "NULL BCC ADDRESS"));
                            debug.AppendLine("NULL BCC ADDRESS");
                        }
                        else if (address.Address == null)
                        {
                            kemail.Bcc.Add(new MailBee.Mime.EmailAddress("bccaddress2@isnull.com", "NULL BCC ADDRESS2"));
                            debug.AppendLine("NULL BCC ADDRESS2");
                        }
                        else
                        {
                            kemail.Bcc.Add(new MailBee.Mime.EmailAddress(address.Address, address.Name));
                        }
                    }
                }

                // Only file attachments are copied here; item attachments are left out, and a
                // failure on one attachment is logged without dropping the rest.
                if (email.Attachments == null)
                {
                    debug.AppendLine("NULL ATTACHMENTS");
                }
                else if (email.HasAttachments || email.Attachments.Count > 0)
                {
                    foreach (var attachment in email.Attachments)
                    {
                        try
                        {
                            if (attachment is FileAttachment)
                            {
                                var file = attachment as FileAttachment;

                                file.Load();
                                var options = NewAttachmentOptions.None;
                                try
                                {
                                    if (file.IsInline) { options = NewAttachmentOptions.Inline; }
                                }
                                catch { if (file.ContentId.HasValue()) { options = NewAttachmentOptions.Inline; } }

                                if (file.Content == null) { debug.AppendLine("ITEM ATTACHMENT CONTENT IS NULL"); }
                                if (file.Name == null) { debug.AppendLine("ITEM ATTACHMENT NAME IS NULL"); } 
                                if (file.ContentId == null) { debug.AppendLine("ITEM ATTACHMENT CONTENT ID IS NULL"); }
                                if (file.ContentType == null) { debug.AppendLine("ITEM ATTACHMENT CONTENT TYPE IS NULL"); }
                                
                                kemail.Attachments.Add(file.Content, file.Name != null ? file.Name : "", file.ContentId, file.ContentType, new HeaderCollection(), options, MailTransferEncoding.Base64);
                            }
                        }
                        catch(Exception ex)
                        {
                            debug.AppendLine("ATTACHENTS ERRR - " + ex.Message);
                        }
                    }
                }

                kemail.DateSent = email.DateTimeSent;
                kemail.Date = email.DateTimeReceived;

                // No null check here: if the headers collection is null the loop throws, and the
                // outer catch returns null with the debug text so far.
                foreach (var hdr in email.InternetMessageHeaders)
                {
                    kemail.Headers.Add(hdr.Name, hdr.Value, true);
                }

                // A null subject gets a fixed text so the enquiry always has a subject.
                kemail.Subject = email.Subject ?? "Subject is null";

                if (email.InternetMessageId == null) { debug.AppendLine("Message ID is null"); }
                else
                {
                    kemail.MessageID = email.InternetMessageId;
                }

                // The debug notes collected so far are added to whichever body is set, so a reader
                // of the enquiry can see what was missing; notes added after this point appear
                // only in the returned log.
                if (email.Body == null)
                {
                    kemail.BodyPlainText = @"Gemini Exchange Breeze Error - Email Body is NULL" + "\n" + debug.ToString();
                }
                else
                {
                    if (email.Body.BodyType == BodyType.HTML)
                    {
                        if (email.Body.Text == null) { kemail.BodyHtmlText = @"Gemini Exchange Breeze Error - Email Body Text is NULL<br/>" + debug.ToString(); }
                        else
                        {
                            kemail.BodyHtmlText = email.Body.Text + "\n" + debug.ToString();
                        }
                    }

                    if (email.Body.BodyType == BodyType.Text)
                    {
                        if (email.Body.Text == null) { kemail.BodyPlainText = @"Gemini Exchange Breeze Error - Email Body Text is NULL" + "\n" + debug.ToString(); }
                        else
                        {
                            kemail.BodyPlainText = email.Body.Text + "\n" + debug.ToString();
                        }
                    }
                }

                // Adds the Message-ID and its length to the log only, after the body was built.
                debug.AppendLine("MessageID = " + kemail.MessageID);

                if (kemail.MessageID.HasValue())
                {
                        debug.Append(" Length = " + kemail.MessageID.Length);
                }

                log = debug.ToString();

                return kemail;
            }
            catch(Exception ex)
            {
                // On an unexpected failure the message is added to the debug text, log gets that
                // text, and null tells the caller to skip the item.
                debug.AppendLine(ex.Message);
            }

            log = debug.ToString();

            return null;
        }

        /// <summary>
        /// Creates a POP3 client with an in-memory protocol log without timestamps, cleared so
        /// GetMemoryLog later returns only this session.
        /// </summary>
        public Pop3 GetPop3()
        {
            // The library licence key is global, so it is set again before each client is created.
            MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
            Pop3 pop = new Pop3();
            pop.Log.MemoryLog = true;
            pop.Log.Format = MailBee.LogFormatOptions.NoDate;
            pop.Log.Clear();
            return pop;
        }

        /// <summary>
        /// Same setup as GetPop3 for an IMAP client, whose memory log ProcessImap returns as
        /// messageLog.
        /// </summary>
        public Imap GetImap()
        {
            MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
            Imap imap = new Imap();
            imap.Log.MemoryLog = true;
            imap.Log.Format = MailBee.LogFormatOptions.NoDate;
            imap.Log.Clear();
            return imap;
        }

        /// <summary>
        /// Maps the stored SSL mode text to MailBee's protocol value; any unknown text or null
        /// falls back to Auto.
        /// </summary>
        private MailBee.Security.SecurityProtocol GetProtocol(string protocol)
        {
            switch(protocol)
            {
                case "Auto":
                    return MailBee.Security.SecurityProtocol.Auto;

                case "Ssl2":
                    return MailBee.Security.SecurityProtocol.Ssl2;

                case "Ssl3":
                    return MailBee.Security.SecurityProtocol.Ssl3;

                case "Tls1":
                    return MailBee.Security.SecurityProtocol.Tls1;

                case "Tls11":
                    return MailBee.Security.SecurityProtocol.Tls11;

                case "Tls12":
                    return MailBee.Security.SecurityProtocol.Tls12;

                case "TlsAuto":
                    return MailBee.Security.SecurityProtocol.TlsAuto;

                default:
                 return MailBee.Security.SecurityProtocol.Auto;

                
            }
        }

        /// <summary>
        /// Connects and logs in the IMAP client, trying fallback ports and a second login attempt
        /// before giving up. Whatever is thrown at the end is the first failure seen, either the
        /// original connect error or the original login error.
        /// </summary>
        public void Connect(ref Imap imap, EnquiryMailbox mailbox)
        {
            bool fail_loopback = false;
            System.Exception firstException = null;

            // SSL is negotiated at connect time unless a TLS protocol is selected on a port other
            // than 993.
            if (mailbox.UseSsl)
            {
                imap.SslMode = MailBee.Security.SslStartupMode.OnConnect;
                imap.SslProtocol = GetProtocol(mailbox.SslMode);

                if(imap.SslProtocol == MailBee.Security.SecurityProtocol.Tls1 ||
                   imap.SslProtocol == MailBee.Security.SecurityProtocol.Tls11 ||
                   imap.SslProtocol == MailBee.Security.SecurityProtocol.Tls12 ||
                   imap.SslProtocol == MailBee.Security.SecurityProtocol.TlsAuto)
                {
                    // Port 993 speaks TLS from the start; elsewhere STARTTLS is required.
                    imap.SslMode = mailbox.ServerPort == 993 ? MailBee.Security.SslStartupMode.OnConnect : MailBee.Security.SslStartupMode.UseStartTls;
                }  
            }

            // A port of zero or less lets MailBee use its default port for the SSL mode chosen
            // above.
            if (mailbox.ServerPort > 0)
            {
                try
                {
                    imap.Connect(mailbox.Server, mailbox.ServerPort);
                }
                catch (System.Exception ex)
                {
                    firstException = ex;
                    fail_loopback = true;
                }
            }
            else
            {
                try
                {
                    imap.Connect(mailbox.Server);
                }
                catch (System.Exception ex)
                {
                    firstException = ex;
                    fail_loopback = true;
                }
            }

            // After a failed connect, ports 143 and then 587 are tried with the same SSL settings.
            // If both fail, the first connect error is rethrown rather than the fallback errors.
            if (fail_loopback)
            {
                try
                {
                    imap.Connect(mailbox.Server, 143);
                }
                catch
                {
                    bool loopback_exception = false;
                    try
                    {
                        imap.Connect(mailbox.Server, 587);
                    }
                    catch
                    {
                        loopback_exception = true;
                    }
                    if (loopback_exception)
                    {
                        if (firstException != null)
                        {
                            throw firstException;
                        }
                        throw;
                    }
                }
            }

            // Decrypted before every login, including OAuth2, which then does not use it.
            var password = Gemini.Commons.System.SecretsHelper.Decrypt(mailbox.Password, Gemini.Commons.System.SecretsHelper.EncryptionKey);

            try
            {
                switch (mailbox.AuthenticationMode)
                {
                    case IncomingAuthenticationMode.Auto:
                        imap.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto);
                        break;
                    case IncomingAuthenticationMode.Plain:
                        imap.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Apop);
                        break;
                    case IncomingAuthenticationMode.NTLM:
                        imap.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Regular);
                        break;
                    case IncomingAuthenticationMode.Encrypted:
                        imap.Login(mailbox.Username, password);
                        break;
                    // OAuth2 builds an XOAUTH2 key for the mailbox address and logs in with SASL
                    // XOAUTH2; a refreshed token store is saved through the repository callback.
                    case IncomingAuthenticationMode.OAuth2:
                        var tokenProvider = new Solvalix.Gemini.Mailer.OAuth.OAuthTokenManager(baseUrl);
                            var tokenAcquisition = tokenProvider.Create(mailbox, (tokenStore) =>
                            {
                                if (_enquiryMailboxRepository != null)
                                    _enquiryMailboxRepository.UpdateTokenStore(mailbox);
                            });

                        var xoauthKey = tokenAcquisition.AquireXOAuthKey(mailbox.EmailAddress);
                            imap.Login(null, xoauthKey, MailBee.AuthenticationMethods.SaslXOAuth2, MailBee.AuthenticationOptions.None, null);
                        break;
                    default:
                        imap.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto);
                        break;
                }
            }
            catch(Exception ex)
            {
                 // On any login failure a second attempt is made: Auto with CRAM-MD5 allowed for
                 // password modes. If that attempt also fails, the rethrow below raises the
                 // original login exception.
                 bool loopback_exception = false;
                 try
                 {
                     if (mailbox.AuthenticationMode == IncomingAuthenticationMode.OAuth2)
                     {
                            // For OAuth2 the stored token store is cleared, so the next run has to
                            // acquire tokens afresh. The exception thrown here is caught just
                            // below, so the original login error is what reaches the caller.
                            mailbox.TokenStore = null;
                         throw new Exception("OAuth Failure, please try again. (" + ex.Message + ")", ex);
                     }

                     imap.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto, MailBee.AuthenticationOptions.AllowCramMd5, null);

                 }
                 catch
                 {
                    loopback_exception = true;
                 }
                if (loopback_exception)
                {
                      throw;
                  }
            }
        }

        /// <summary>
        /// POP3 version of the IMAP Connect: connect with fallback ports, then log in with one
        /// retry. The first connect error or the original login error is what gets thrown when
        /// everything fails.
        /// </summary>
        public void Connect(ref Pop3 pop, EnquiryMailbox mailbox)
        {
            bool fail_loopback = false;
            System.Exception firstException = null;
			
			// For POP3 the SSL protocol is always Auto at connect time; the stored SslMode text is
			// not used here.
			if (mailbox.UseSsl)
            {
                pop.SslMode = MailBee.Security.SslStartupMode.OnConnect;
				pop.SslProtocol = MailBee.Security.SecurityProtocol.Auto;
            }

            // A port of zero or less lets MailBee use its default POP3 port.
            if (mailbox.ServerPort > 0)
            {
                try
                {
                    pop.Connect(mailbox.Server, mailbox.ServerPort);
                }
                catch (System.Exception ex)
                {
                    firstException = ex;
                    fail_loopback = true;
                }
            }
            else
            {
                try
                {
                    pop.Connect(mailbox.Server);
                }
                catch (System.Exception ex)
                {
                    firstException = ex;
                    fail_loopback = true;
                }
            }

            // After a failed connect, ports 110 and then 995 are tried; if both fail the first
            // connect error is rethrown.
            if (fail_loopback)
            {
                try
                {
                    pop.Connect(mailbox.Server, 110, true);
                }
                catch
                {
                    bool loopback_exception = false;
                    try
                    {
                        pop.Connect(mailbox.Server, 995, true);
                    }
                    catch
                    {
                        loopback_exception = true;
                    }
                    if (loopback_exception)
                    {
                        if (firstException != null)
                        {
                            throw firstException;
                        }
                        throw;
                    }
                }
            }

            var password = Gemini.Commons.System.SecretsHelper.Decrypt(mailbox.Password, Gemini.Commons.System.SecretsHelper.EncryptionKey);


            try
            {
                switch (mailbox.AuthenticationMode)
                {
                    case IncomingAuthenticationMode.Auto:
                        pop.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto);
                        break;
                    case IncomingAuthenticationMode.Plain:
                        pop.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Apop);
                        break;
                    case IncomingAuthenticationMode.NTLM:
                        pop.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Regular);
                        break;
                    case IncomingAuthenticationMode.Encrypted:
                        pop.Login(mailbox.Username, password);
                        break;
                    // Same XOAUTH2 login as the IMAP path, with refreshed tokens saved through the
                    // repository callback.
                    case IncomingAuthenticationMode.OAuth2:
                        var tokenProvider = new Solvalix.Gemini.Mailer.OAuth.OAuthTokenManager(baseUrl);
                        var tokenAcquisition = tokenProvider.Create(mailbox, (tokenStore) =>
                        {
                            if (_enquiryMailboxRepository != null)
                                _enquiryMailboxRepository.UpdateTokenStore(mailbox);
                        });

                        var xoauthKey = tokenAcquisition.AquireXOAuthKey(mailbox.EmailAddress);
                        pop.Login(null, xoauthKey, MailBee.AuthenticationMethods.SaslXOAuth2, MailBee.AuthenticationOptions.None, null);
                        break;
                    default:
                        pop.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto);
                        break;
                }
            }
            catch
            {
                // Every failed login, OAuth2 included, gets one more attempt with Auto and
                // CRAM-MD5 allowed. The token store is not cleared here, and if the retry fails
                // the original login exception is rethrown.
                bool loopback_exception = false;
                try
                {
                    pop.Login(mailbox.Username, password, MailBee.AuthenticationMethods.Auto, MailBee.AuthenticationOptions.AllowCramMd5, null);

                }
                catch
                {
                    loopback_exception = true;
                }
                if (loopback_exception)
                {
                    throw;
                }
            }
        }
    }
}
