/*
 * Holds settings for one POP mailbox: server, port, authentication, SSL, credentials, and subject
 * filters named as regular expressions. It also holds the project, user, type, priority, severity,
 * visibility and other issue values tied to that mailbox. The constructor sets defaults for port,
 * server, authentication mode and the two submitter options. Every other field starts at its
 * type's default.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(MailboxEN))]
	[Serializable]
	public class MailboxEN : BaseEN
	{
		public MailboxEN() 
        {
            // 110 is the standard POP3 port without SSL. Setting POPUseSSL does not change it, so
            // an SSL mailbox needs its port set as well.
            POPServerPort = 110;
            POPServer = "127.0.0.1";
            POPAuthenticationMode = GeminiConstant.POPAuthenticationMode.AUTO;
            ReplyToSubmitter = IssueOriginatorReply.None;
            UseSenderAsSubmitter = false;
        }

        public string POPName { get; set; }
        public string POPServer { get; set; }
        public int POPServerPort { get; set; }
		public GeminiConstant.POPAuthenticationMode POPAuthenticationMode { get; set; }
		public bool POPUseSSL { get; set; }
		public string POPMailbox { get; set; }
        public string POPUserName { get; set; }
		public string POPPassword { get; set; }
		public bool POPDeleteMessages { get; set; }
		public string POPSubjectLikeRegExpression { get; set; }
		public string POPSubjectNotLikeRegExpression { get; set; }
		public int POPMailboxId { get; set; }
		public int ProjectId { get; set; }
		public int UserId { get; set; }
		public int IssueTypeId { get; set; }
		/// <summary>
		/// The component and resource IDs are strings, while the other issue IDs are integers.
		/// </summary>
		public string IssueComponentId { get; set; }
		public int IssuePriorityId { get; set; }
		public int IssueSeverityId { get; set; }		
		public int IssueRiskLevelId { get; set; }
		public int Visibility { get; set; }
		public GeminiConstant.SecurityMemberType VisibilityMemberType { get; set; }
        public bool POPDebugMode { get; set; }
        public IssueOriginatorReply ReplyToSubmitter { get; set; }
        public bool UseSenderAsSubmitter { get; set; }
        public string IssueResourceId { get; set; }
	}
}
