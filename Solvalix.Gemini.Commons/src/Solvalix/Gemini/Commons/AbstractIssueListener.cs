/*
 * Gives issue, user and project-resource listeners a base in which every handler is an empty
 * virtual method. A subclass overrides only the events it reacts to, and every other event is a
 * no-op. Description is the class's only state. It starts as the class name and can be replaced by
 * a subclass or a caller.
 */
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons {
	public abstract class AbstractIssueListener : IIssueListener, IUserListener, IProjectResourceListener, IGeminiListener {
		string m_strDesc;
		protected AbstractIssueListener() {
			// Default label returned by Description until a caller or subclass assigns another
			// one.
			m_strDesc = "AbstractIssueListener";
		}

		public virtual string Description {
			get { return m_strDesc; }
			set { m_strDesc = value; }
		}

		#region IIssueListener Members
		public virtual void IssueCreated(IssueEventArgs args) {
		}

		public virtual void IssueUpdated(IssueEventArgs args) {
		}

		public virtual void IssueDeleted(IssueEventArgs args) {
		}

		public virtual void IssueStatusChange(IssueEventArgs args) {
		}

		public virtual void IssueResolutionChange(IssueEventArgs args) {
		}

		public virtual void IssueCommented(IssueEventArgs args) {
		}

		public virtual void IssueProgressUpdate(IssueEventArgs args) {
		}

		public virtual void IssueAssigned(IssueEventArgs args) {
		}

		public virtual void IssueClosed(IssueEventArgs args) {
		}

		public virtual void IssueResolved(IssueEventArgs args) {
		}

		public virtual void IssueWatcherAdded(IssueEventArgs args) {
		}
		#endregion
		#region IUserListener Members

		public virtual void UserCreated(UserEventArgs args) {
		}

		public virtual void UserDeleted(UserEventArgs args) {
		}
		#endregion
		#region IProjectResourceListener Members
		public virtual void ProjectResourceAdded(ProjectResourceEventArgs args) {
		}

		public virtual void ProjectResourceRemoved(ProjectResourceEventArgs args) {
		}
		#endregion
	}
}
