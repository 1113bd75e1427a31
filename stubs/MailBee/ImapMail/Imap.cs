// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Reads an IMAP folder through MailKit's IMAP client.
using System;
using System.Collections.Generic;
using System.Linq;
using MailBee.Mime;
using MailBee.Security;
using MailKit;
using MailKit.Net.Imap;

namespace MailBee.ImapMail
{
    /// <summary>
    /// An IMAP session on one selected folder. Messages are named by UID (indexIsUid true) or by
    /// their number in the folder, from 1. Deleted messages are expunged when the session ends.
    /// </summary>
    public class Imap
    {
        private ImapClient client;
        private IMailFolder folder;
        private bool expunge;

        public Imap()
        {
            Log = new Logger();
        }

        public Logger Log { get; private set; }

        public SslStartupMode SslMode { get; set; }

        public SecurityProtocol SslProtocol { get; set; }

        public bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        /// <summary>Port 0 takes the protocol's default (143, or 993 with SSL on connect).</summary>
        public void Connect(string serverName)
        {
            Connect(serverName, 0);
        }

        public void Connect(string serverName, int port)
        {
            if (client == null)
                client = new ImapClient(Log.CreateProtocolLogger());
            client.SslProtocols = TlsSettings.ToSslProtocols(SslProtocol);
            client.Connect(serverName, port, TlsSettings.ToSocketOptions(SslMode, port));
        }

        public void Login(string accountName, string password)
        {
            Login(accountName, password, AuthenticationMethods.Auto);
        }

        public void Login(string accountName, string password, AuthenticationMethods authMethods)
        {
            Login(accountName, password, authMethods, AuthenticationOptions.None, null);
        }

        /// <summary>The fifth argument is accepted and not used.</summary>
        public void Login(string accountName, string password, AuthenticationMethods authMethods, AuthenticationOptions authOptions, object extra)
        {
            SignIn.Login(client, accountName, password, authMethods, authOptions);
        }

        /// <summary>Opens a folder for reading and writing; no name opens the inbox.</summary>
        public void SelectFolder(string folderName)
        {
            folder = string.IsNullOrEmpty(folderName) ? client.Inbox : client.GetFolder(folderName);
            folder.Open(FolderAccess.ReadWrite);
        }

        /// <summary>
        /// Runs an IMAP SEARCH query ("UNSEEN") on the folder and returns the matching UIDs as a
        /// UidCollection. Only the search by UID is here.
        /// </summary>
        public object Search(bool returnUids, string query, string charset)
        {
            if (!returnUids)
                throw new NotSupportedException("Only a search that returns UIDs is available.");
            if (!string.IsNullOrEmpty(charset))
                query = "CHARSET " + charset + " " + query;
            var result = new UidCollection();
            result.AddRange(((ImapFolder)folder).Search(query).UniqueIds.Select(u => (long)u.Id));
            return result;
        }

        public MailMessage DownloadEntireMessage(long index, bool indexIsUid)
        {
            // The server may add other messages' updates to the answer: the one asked for is picked out
            var summary = Fetch(index.ToString(), indexIsUid, MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate)
                .First(s => indexIsUid ? s.UniqueId.Id == (uint)index : s.Index == (int)index - 1);
            var message = MailMessage.FromMimeMessage(folder.GetMessage(summary.UniqueId));
            Describe(message, summary);
            return message;
        }

        /// <summary>The headers of the messages of a set such as "1:*" or "5,7:9".</summary>
        public MailMessageCollection DownloadMessageHeaders(string messageIndexSet, bool indexIsUid)
        {
            var result = new MailMessageCollection();
            foreach (var summary in Fetch(messageIndexSet, indexIsUid, MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate | MessageSummaryItems.Headers))
            {
                var message = MailMessage.FromHeaders(summary.Headers);
                Describe(message, summary);
                result.Add(message);
            }
            return result;
        }

        public void SetMessageFlags(string messageIndexSet, bool indexIsUid, SystemMessageFlags flags, MessageFlagAction action)
        {
            var messageFlags = MessageFlags.None;
            if ((flags & SystemMessageFlags.Seen) != 0)
                messageFlags |= MessageFlags.Seen;
            folder.Store(Uids(messageIndexSet, indexIsUid), new StoreFlagsRequest(StoreAction.Add, messageFlags) { Silent = true });
        }

        public void DeleteMessages(string messageIndexSet, bool indexIsUid)
        {
            folder.Store(Uids(messageIndexSet, indexIsUid), new StoreFlagsRequest(StoreAction.Add, MessageFlags.Deleted) { Silent = true });
            expunge = true;
        }

        /// <summary>Every folder of the account, by its full name ("INBOX", "Archive/2020").</summary>
        public List<string> DownloadFolders()
        {
            var folders = new List<string>();
            foreach (var personal in client.PersonalNamespaces)
            {
                foreach (var found in client.GetFolders(personal, false))
                    folders.Add(found.FullName);
            }
            return folders;
        }

        public void Disconnect()
        {
            if (!IsConnected)
                return;
            if (folder != null && folder.IsOpen)
                folder.Close(expunge);
            client.Disconnect(true);
        }

        private static void Describe(MailMessage message, IMessageSummary summary)
        {
            message.UidOnServer = (long)summary.UniqueId.Id;
            if (summary.InternalDate.HasValue)
                message.DateReceived = summary.InternalDate.Value.UtcDateTime;
        }

        private IList<IMessageSummary> Fetch(string messageIndexSet, bool indexIsUid, MessageSummaryItems items)
        {
            if (indexIsUid)
                return folder.Fetch(Uids(messageIndexSet, true), items);
            return folder.Fetch(Indexes(messageIndexSet), items);
        }

        private IList<UniqueId> Uids(string messageIndexSet, bool indexIsUid)
        {
            if (!indexIsUid)
                return Fetch(messageIndexSet, false, MessageSummaryItems.UniqueId).Select(s => s.UniqueId).ToList();
            UniqueIdSet uids;
            if (!UniqueIdSet.TryParse(messageIndexSet, out uids))
                throw new ArgumentException("Not a UID set: " + messageIndexSet, "messageIndexSet");
            return uids;
        }

        /// <summary>
        /// Turns a set of message numbers ("1:*", "2,4:6") into MailKit's 0-based indexes; numbers
        /// past the end of the folder are left out, so "1:*" of an empty folder is empty.
        /// </summary>
        private IList<int> Indexes(string messageIndexSet)
        {
            var indexes = new List<int>();
            foreach (var range in messageIndexSet.Split(','))
            {
                var ends = range.Split(':');
                var first = Number(ends[0]);
                var last = Number(ends[ends.Length - 1]);
                for (var n = Math.Max(1, Math.Min(first, last)); n <= Math.Min(folder.Count, Math.Max(first, last)); n++)
                    indexes.Add(n - 1);
            }
            return indexes;
        }

        private int Number(string text)
        {
            return text.Trim() == "*" ? folder.Count : int.Parse(text.Trim());
        }
    }
}
