/*
 * Describes one incoming mailbox tied to a queue: server and login settings, OAuth fields,
 * processing flags, sender filter lists and subject match expressions. The no-reply list is stored
 * as one string. GetNoReplyList parses it on demand, and IsInNoReplyList uses the result to test
 * an address. Options is held as an object, and OptionsRaw carries it as JSON text. Both
 * constructors set the same defaults: auto authentication, sender as submitter, empty filter lists
 * and empty options.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class EnquiryMailbox : BaseEntity, System.IOAuthSettings
    {
        public int QueueId { get; set; }

        public string QueueName { get; set; }

        public string Name { get; set; }

        public string Server { get; set; }

        public int ServerPort { get; set; }

        public string Domain { get; set; }

        public ExchangeVersion ExchangeVersion { get; set; }

        public string EmailAddress { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public IncomingAuthenticationMode AuthenticationMode { get; set; }

        public string OAuthProvider { get; set; }

        public string DiscoveryUrl { get; set; }

        public string Scopes { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string TenantId { get; set; }

        public byte[] TokenStore { get; set; }


        public bool UseSsl { get; set; }

        public string SslMode { get; set; }

        public bool DeleteMessages { get; set; }

        public bool OnlyProcessUnread { get; set; }

        public bool DebugMode { get; set; }

        public int UserId { get; set; }

        public bool UseSenderAsSubmitter { get; set; }

        public MailboxMode Mode { get; set; }

        public string ImapFolder { get; set; }

        public string BlackList { get; set; }

        public string WhiteList { get; set; }

        public string NoReplyList { get; set; }

        public bool IsInNoReplyList(string email)
        {
            var list = GetNoReplyList();
            email = email.ToLower().Trim();

            foreach (var l in list)
            {
                if (email.Contains(l))
                {
                    return true;
                }
            }

            return false;
        }

        public List<string> GetNoReplyList()
        {
            List<string> items = new List<string>();

            // Nothing stored gives an empty list, not null.
            if (NoReplyList.IsEmpty())
            {
                return items;
            }

            // Lowercasing here lines up with the lowercased address in IsInNoReplyList. CRLF, CR,
            // LF and tab all become ';', so "a@x\r\nb@y;c@z" yields "a@x", "b@y" and "c@z".
            string source = NoReplyList.ToLower();
            source = source.Replace("\r\n", ";");
            source = source.Replace("\r", ";");
            source = source.Replace("\n", ";");
            source = source.Replace("\t", ";");

            // RemoveEmptyEntries drops the blanks left by doubled separators. Entries are not
            // trimmed, so spaces around an entry stay part of the substring that must match.
            items = new List<string>(source.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            items.RemoveAll((l) => { return l.IsEmpty(); });

            return items;
        }

        public string LastMessageId { get; set; }

        public DateTime? LastMessageDate { get; set; }

        public int? AlertTemplateId { get; set; }

        public int? SmtpServerId { get; set; }

        public bool StripSignature { get; set; }

        public bool IgnoreAttachments { get; set; }

        public string SubjectLikeExpressions { get; set; }

        /// <summary>
        /// Neither constructor creates the MatchExpression lists, so each stays null until
        /// assigned.
        /// </summary>
        public List<MatchExpression> SubjectLikeMatchExpressions { get; set; }

        public string SubjectNotLikeExpressions { get; set; }

        public List<MatchExpression> SubjectNotLikeMatchExpressions { get; set; }

        public string ReplaceExpressions { get; set; }

        public List<MatchExpression> ReplaceMatchExpressions { get; set; }

        public string TruncateExpressions { get; set; }

        public List<MatchExpression> TruncateMatchExpressions { get; set; }

        public int? ProjectId { get; set; }

        public int? IssueTypeId { get; set; }

        /// <summary>
        /// The getter turns Options into JSON. The setter replaces Options only when the text has a
        /// value, so null or empty input keeps the existing options.
        /// </summary>
        protected string OptionsRaw
        {
            get
            {
                return Options.ToJson();
            }
            set
            {
                if (value.HasValue())
                {
                    Options = value.FromJson<EnquiryMailboxOptions>();
                }
            }
        }
        public EnquiryMailboxOptions Options { get; set; }
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        public EnquiryMailbox()
        {
            DebugMode = false;
            DeleteMessages = false;
            UseSenderAsSubmitter = true;
            AuthenticationMode = IncomingAuthenticationMode.AUTO;
            StripSignature = false;
            IgnoreAttachments = false;
            NoReplyList = "";
            BlackList = "";
            WhiteList = string.Empty;
            Options = new EnquiryMailboxOptions();
        }

        /// <summary>
        /// Sets the same defaults as the parameterless constructor, plus Name. Any change to the
        /// defaults has to be made in both constructors.
        /// </summary>
        public EnquiryMailbox(string MailboxName)
        {
            Name = MailboxName;
            DebugMode = false;
            DeleteMessages = false;
            UseSenderAsSubmitter = true;
            AuthenticationMode = IncomingAuthenticationMode.AUTO;
            StripSignature = false;
            IgnoreAttachments = false;
            NoReplyList = "";
            BlackList = "";
            WhiteList = string.Empty;
            Options = new EnquiryMailboxOptions();
        }
    }

    /// <summary>
    /// The three members marked JsonIgnore and IgnoreDataMember are skipped by Newtonsoft.Json and
    /// data-contract serialization, so AddNewUsers is the only member those serializers write.
    /// </summary>
    public class EnquiryMailboxOptions
    {
        public bool AddNewUsers { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool UserAdded { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public string NewUserName { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public string NewUserPassword { get; set; }
    }
}
