// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Sends one message through MailKit's SMTP client.
using System;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;

namespace MailBee.SmtpMail
{
    /// <summary>
    /// An SMTP session: the first server of SmtpServers, the message to send, and the session log.
    /// Connect opens the connection and signs in, Send sends Message, Disconnect ends the session.
    /// </summary>
    public class Smtp
    {
        private SmtpClient client;

        public Smtp()
        {
            SmtpServers = new SmtpServerCollection();
            Message = new MailMessage();
            Log = new Logger();
        }

        public SmtpServerCollection SmtpServers { get; private set; }

        public MailMessage Message { get; private set; }

        public Logger Log { get; private set; }

        public EmailAddress From
        {
            get { return Message.From; }
        }

        public EmailAddressCollection To
        {
            get { return Message.To; }
        }

        public EmailAddressCollection Cc
        {
            get { return Message.Cc; }
        }

        public EmailAddressCollection Bcc
        {
            get { return Message.Bcc; }
        }

        public string Subject
        {
            get { return Message.Subject; }
            set { Message.Subject = value; }
        }

        /// <summary>Charset of the message's text parts.</summary>
        public string Charset
        {
            get { return Message.Charset; }
            set { Message.Charset = value; }
        }

        public void AddAttachment(string filename)
        {
            Message.Attachments.Add(filename);
        }

        public void Connect()
        {
            if (SmtpServers.Count == 0)
                throw new InvalidOperationException("No SMTP server is set.");
            var server = SmtpServers[0];
            if (server.AuthPopBeforeSmtp)
                PopBeforeSmtp(server);

            client = new SmtpClient(Log.CreateProtocolLogger());
            if (server.Timeout > 0)
                client.Timeout = server.Timeout;
            client.SslProtocols = TlsSettings.ToSslProtocols(server.SslProtocol);
            client.Connect(server.Name, server.Port, TlsSettings.ToSocketOptions(server.SslMode, server.Port));
            try
            {
                SignIn.Login(client, server.AccountName, server.Password, server.AuthMethods, server.AuthOptions);
            }
            catch (Exception) when (server.IgnoreLoginFailure && client.IsConnected)
            {
                // The server may still take the message without a sign-in.
            }
        }

        public void Send()
        {
            if (client == null || !client.IsConnected)
                throw new InvalidOperationException("Connect to the SMTP server before sending.");
            client.Send(Message.ToMimeMessage());
        }

        public void Disconnect()
        {
            if (client != null && client.IsConnected)
                client.Disconnect(true);
        }

        private static void PopBeforeSmtp(SmtpServer server)
        {
            using (var pop = new Pop3Client())
            {
                pop.Connect(server.Name, 0, TlsSettings.ToSocketOptions(server.SslMode, 0));
                pop.Authenticate(server.AccountName ?? string.Empty, server.Password ?? string.Empty);
                pop.Disconnect(true);
            }
        }
    }
}
