/*
 * Event data naming the user added to or removed from a project as Resource, kept separate from
 * the base User.
 */
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons
{
	public class ProjectResourceEventArgs : GeminiEventArgs {
		private UserEN m_preResource;
		public ProjectResourceEventArgs(UserEN preData) {
			m_preResource	= preData;
		}

		public UserEN Resource {
			get { return m_preResource; }
			set { m_preResource	= value; }
		}
	}
}
