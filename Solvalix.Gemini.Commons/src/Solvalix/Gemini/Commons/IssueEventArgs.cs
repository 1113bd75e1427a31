/*
 * Event data for issue changes, adding several members to the base user, project and time: the
 * current and previous issue, a comment, a change log list, the event source and a target user.
 * Every constructor starts with an empty change log and an empty target user, so both exist until
 * they are replaced.
 */
using System.Collections;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons {
	public class IssueEventArgs : GeminiEventArgs {
		private IssueEN			m_ieIssue;
		private IssueEN			m_iePreviousIssue;
		private IssueCommentEN	m_iceComment;
		private ArrayList		m_alChangeLog;
		private GeminiConstant.IssueEventSource m_iesEventSource;
		private UserEN			m_ueTargetUser;

		/// <summary>
		/// All reference members get fresh empty objects, and EventSource stays at the enum's
		/// default value.
		/// </summary>
		public IssueEventArgs() {
			m_ieIssue			= new IssueEN();
			m_iePreviousIssue	= new IssueEN();
			m_iceComment		= new IssueCommentEN();
			m_alChangeLog			= new ArrayList();
			m_ueTargetUser = new UserEN();
		}

		/// <summary>
		/// The issue objects are stored as passed, so null stays null, and the comment is a fresh
		/// empty one. The base constructor has already created an empty Project, which stays unless
		/// it is set.
		/// </summary>
		public IssueEventArgs (UserEN ueUser, IssueEN ieData, IssueEN iePreviousIssue, GeminiConstant.IssueEventSource iesEventSource) {
			User				= ueUser;
			m_ieIssue			= ieData;
			m_iePreviousIssue	= iePreviousIssue;
			m_iceComment		= new IssueCommentEN();			
			m_alChangeLog			= new ArrayList();
			m_iesEventSource	= iesEventSource;
			m_ueTargetUser = new UserEN();
		}

		public IssueEventArgs(UserEN ueUser, IssueEN ieData, IssueEN iePreviousIssue, IssueCommentEN iceComment, GeminiConstant.IssueEventSource iesEventSource) {
			User				= ueUser;
			m_ieIssue			= ieData;
			m_iePreviousIssue	= iePreviousIssue;
			m_iceComment		= iceComment;			
			m_alChangeLog			= new ArrayList();
			m_iesEventSource	= iesEventSource;
			m_ueTargetUser = new UserEN();
		}

		public IssueEN Issue {
			get { return m_ieIssue; }
			set { m_ieIssue			= value; }
		}

		public IssueEN PreviousIssue {
			get { return m_iePreviousIssue; }
			set { m_iePreviousIssue	= value; }
		}

		public IssueCommentEN Comment {
			get { return m_iceComment; }
			set{ m_iceComment = value; }
		}

		public ArrayList ChangeLog {
			get { return m_alChangeLog; }
			set{ m_alChangeLog = value; }
		}

		public GeminiConstant.IssueEventSource EventSource {
			get { return m_iesEventSource;}
			set { m_iesEventSource = value;}
		}

		public UserEN TargetUser {
			get { return m_ueTargetUser;}
			set { m_ueTargetUser = value;}
		}
	}
}
