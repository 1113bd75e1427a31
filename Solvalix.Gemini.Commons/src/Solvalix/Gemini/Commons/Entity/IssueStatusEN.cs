using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is an entity object that encapsulates the status of an issue.
	/// Statuss are used to descibe how an issue was addressed in the system.
	/// Status are in project modeld in Gemini, each project has a collection of possible statuss
	/// for the issues values for that project.
	/// </summary>
	[XmlInclude(typeof(IssueStatusEN))]
	[Serializable]
	public class IssueStatusEN : BaseEN {
		public enum IssueStatusType {
			None = 0,
			Assigned = 1,

		}
		/// <summary>
		/// Used to construct a status.
		/// </summary>
		public IssueStatusEN() {
			// New statuses start as StatusType None, not final, with all strings set to "".
			m_StatusID=0;
			m_Description="";
			m_ImagePath="";
			m_Comment="";
			m_IsFinal=false;
			m_StatusType = IssueStatusType.None;
		}

		#region Properties
		/// <summary>
		/// Gets/sets the status ID.
		/// </summary>
		public int StatusID {
			get { return m_StatusID; }
			set { m_StatusID=value; }
		}

		/// <summary>
		/// Gets/Sets the description of the state.
		/// </summary>
		public string Description {
			get { return m_Description; }
			// The description and comment go through ReplaceSpurious with no length limit or null
			// mapping.
			set { m_Description=GeminiHelper.ReplaceSpurious(value); }
		}

		/// <summary>
		/// Gets/Sets the image path (relative) pointing to the GIF of the icon to display to users.
		/// </summary>
		public string ImagePath {
			get { return m_ImagePath; }
			// The image path is stored unchanged, with no cap, unlike the priority, risk and
			// severity classes.
			set { m_ImagePath=value; }
		}

		/// <summary>
		/// Gets/Sets the comment of the state.
		/// </summary>
		public string Comment {
			get { return m_Comment; }
			set { m_Comment=GeminiHelper.ReplaceSpurious(value); }
		}

		/// <summary>
		/// Gets/Sets the condition that says this is the final state of an issue.
		/// Once an issue enters this state it may no longer continue in the workflow.
		/// If the user wishs to change back the issues' final state they may use the
		/// re-open function.
		/// </summary>
		public bool IsFinalState {
			get { return m_IsFinal; }
			// IsFinalState is a plain flag here, and the workflow rules in its summary are not
			// enforced by this class.
			set { m_IsFinal=value; }
		}
		/// <summary>
		/// Gets/Sets the type of the state.
		/// </summary>
		public IssueStatusType StatusType {
			get { return m_StatusType; }
			set { m_StatusType=value; }
		}

        /// <summary>
        /// Order is an auto-property and is not set in the constructor, so it defaults to 0.
        /// </summary>
        public int Order {
            get;
            set;
        }

		#endregion

		private int m_StatusID;
		private string m_Description;
		private string m_ImagePath;
		private string m_Comment;
		private bool m_IsFinal;
		private IssueStatusType m_StatusType;
	} // end of class IssueStatusEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
