// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Reads a POP3 mailbox through MailKit's POP3 client.
using System.Collections.Generic;
using System.Linq;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Net.Pop3;

namespace MailBee.Pop3Mail
{
    /// <summary>
    /// A POP3 session. Messages are numbered from 1 in the server's order; deletions take effect
    /// when the session ends with Disconnect.
    /// </summary>
    public class Pop3
    {
        private Pop3Client client;
        private IList<string> uids;

        public Pop3()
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

        /// <summary>Port 0 takes the protocol's default (110, or 995 with SSL on connect).</summary>
        public void Connect(string serverName)
        {
            Connect(serverName, 0);
        }

        public void Connect(string serverName, int port)
        {
            if (client == null)
                client = new Pop3Client(Log.CreateProtocolLogger());
            client.SslProtocols = TlsSettings.ToSslProtocols(SslProtocol);
            client.Connect(serverName, port, TlsSettings.ToSocketOptions(SslMode, port));
        }

        /// <summary>The third argument is accepted and not used.</summary>
        public void Connect(string serverName, int port, bool flag)
        {
            Connect(serverName, port);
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

        public string[] GetMessageUids()
        {
            uids = client.GetMessageUids();
            return uids.ToArray();
        }

        /// <summary>The number of the message with that UID, or -1 when the mailbox has none.</summary>
        public int GetMessageIndexFromUid(string uid)
        {
            if (uids == null)
                uids = client.GetMessageUids();
            var index = uids.IndexOf(uid);
            return index < 0 ? -1 : index + 1;
        }

        public MailMessage DownloadEntireMessage(int index)
        {
            var message = MailMessage.FromMimeMessage(client.GetMessage(index - 1));
            if (uids != null && index - 1 < uids.Count)
                message.UidOnServer = uids[index - 1];
            return message;
        }

        /// <summary>Marks count messages from number startIndex on for deletion.</summary>
        public void DeleteMessages(int startIndex, int count)
        {
            client.DeleteMessages(startIndex - 1, count);
        }

        public void Disconnect()
        {
            if (IsConnected)
                client.Disconnect(true);
        }
    }
}
