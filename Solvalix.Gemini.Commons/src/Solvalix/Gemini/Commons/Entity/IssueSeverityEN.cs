using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is an entity object that encapsulates the severity of an issue.
	/// Severitys are used to descibe how an issue impacts the system the issue refers to.
	/// Severities are in project modeld in Gemini, each project has a collection of possible severities
	/// for the issues values for that project.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(IssueSeverityEN))]
	public class IssueSeverityEN : BaseEN {
		/// <summary>
		/// Used to construct a severity.
		/// </summary>
		public IssueSeverityEN() {
			// Strings start as "" and the count starts at 0, repeating the field initializers.
			m_strDescription="";
			m_strImagePath="";
            m_IssueCount = 0;
		}

		#region Properties
		/// <summary>
		/// Gets/sets the severity ID.
		/// </summary>
		public int SeverityID {
			get { return m_iSeverityID; }
			set { m_iSeverityID=value; }
		}

		/// <summary>
		/// Gets/Sets the sort order.
		/// </summary>
		public int Order {
			get { return m_iOrder; }
			set { m_iOrder=value; }
		}

		/// <summary>
		/// Gets/Sets the description of the severity.
		/// </summary>
		public string Description {
			get { return m_strDescription; }
			// The description is capped at 100 characters, then passed through ReplaceSpurious.
			set { m_strDescription=GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDescriptionLength)); }
		}

		/// <summary>
		/// Gets/Sets the image path of the severity. This is the location of the icon used to represent
		/// when viewing.
		/// </summary>
		public string ImagePath {
			get { return m_strImagePath; }
			// The image path is capped at 100 characters and not trimmed.
			set { m_strImagePath=GetStringWithMaxLength(value, m_siImagePathLength); }
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public int ID {
			// This is a read-only alias of SeverityID.
			get { return m_iSeverityID; }
		}

        /// <summary>
        /// The count is only set by callers and is never derived inside this class.
        /// </summary>
        public int IssueCount {
            get { return m_IssueCount; }
            set { m_IssueCount = value; }
        }
		#endregion

		private int m_iSeverityID;
		private int m_iOrder;
		private string m_strDescription="";
		private string m_strImagePath="";
        private int m_IssueCount = 0;

		private static readonly int m_siDescriptionLength=100;
		private static readonly int m_siImagePathLength=100;
	} // end of class IssueSeverityEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
