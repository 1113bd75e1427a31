using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is an entity object that encapsulates the priority of an issue.
	/// Priorities are used to descibe the importance of an issue to address code defects or for
	/// enhancement requests.
	/// Priorities are in project modeld in Gemini, each project has a collection of possible priorities
	/// for the issues values for that project.
	/// </summary>
	[XmlInclude(typeof(IssuePriorityEN))]
	[Serializable]
	public class IssuePriorityEN : BaseEN {
		/// <summary>
		/// Used to construct a priority.
		/// </summary>
		public IssuePriorityEN() {
			m_strDescription="";
			m_strImagePath="";
            m_IssueCount = 0;
		}

		#region Properties
		/// <summary>
		/// Gets/sets the priority ID.
		/// </summary>
		public int PriorityID {
			get { return m_iPriorityID; }
			set { m_iPriorityID=value; }
		}

		/// <summary>
		/// Gets/Sets the sort order.
		/// </summary>
		public int Order {
			get { return m_iOrder; }
			set { m_iOrder=value; }
		}

		/// <summary>
		/// Gets/Sets the description of the priority.
		/// </summary>
		public string Description {
			get { return m_strDescription; }
			// The description is cut to 100 characters first and then passed through
			// ReplaceSpurious, so the stored text can end up a different length from the cut.
			set { m_strDescription=GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDescriptionLength)); }
		}

		/// <summary>
		/// Gets/Sets the image path of the priority. This is the location of the icon used to represent
		/// when viewing.
		/// </summary>
		public string ImagePath {
			get { return m_strImagePath; }
			// The image path is capped at 100 characters with no trimming or ReplaceSpurious.
			set { m_strImagePath=GetStringWithMaxLength(value, m_siImagePathLength); }
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public int ID {
			// This is a read-only alias of PriorityID, and both always return the same field.
			get { return m_iPriorityID; }
		}

        /// <summary>
        /// This property only holds a count that a caller sets; nothing in this class computes it.
        /// </summary>
        public int IssueCount {
            get { return m_IssueCount; }
            set { m_IssueCount = value; }
        }
		#endregion

		private int m_iPriorityID;
		private int m_iOrder;
		/// <summary>
		/// The field initializers and the constructor both set these to "", so the values match
		/// whichever runs.
		/// </summary>
		private string m_strDescription="";
		private string m_strImagePath="";
        private int m_IssueCount = 0;

		private static readonly int m_siDescriptionLength=100;
		private static readonly int m_siImagePathLength=100;
	} // end of class IssuePriorityEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
