/*
 * Base event data holding the acting user, the project and a timestamp. All three get non-null
 * defaults at construction.
 */
using System;
using SolvaLix.Gemini.Commons.Entity;


namespace SolvaLix.Gemini.Commons {
	public class GeminiEventArgs : EventArgs {
		private UserEN m_ueUser;
		private ProjectEN m_peProject;
		private DateTime m_dtDateOfEvent;

		public GeminiEventArgs() {
			m_ueUser = new UserEN();
			m_peProject = new ProjectEN();
			// Records the local time at construction, which stays unless a caller resets
			// DateOfEvent.
			m_dtDateOfEvent = DateTime.Now;
		}

		public UserEN User {
			get { return m_ueUser; }
			set { m_ueUser = value; }
		}

		public ProjectEN Project {
			get { return m_peProject; }
			set { m_peProject = value; }
		}

		public DateTime DateOfEvent {
			get { return m_dtDateOfEvent; }
			set { m_dtDateOfEvent = value; }
		}
	}
}
