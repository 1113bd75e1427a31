using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is an entity object that encapsulates the risk of an issue.
	/// Risks are used to descibe the importance of an issue, based on the impact it will have being left unresolved.
	/// Risks are in project modeld in Gemini, each project has a collection of possible risks for the issues
	/// raised in that project.
	/// </summary>
	[XmlInclude(typeof(IssueRiskEN))]
	[Serializable]
	public class IssueRiskEN : BaseEN {
		/// <summary>
		/// Default constructor for the IssueRiskEN class.
		/// </summary>
		public IssueRiskEN() {
			// Only the two strings get defaults here. RowID, RiskID and Order stay at 0.
			m_strDescription="";
			m_strImagePath="";
		}

		#region Properties
		/// <summary>
		/// Gets/sets the project row ID.
		/// </summary>
		public int RowID {
			// RowID is stored separately from RiskID. The ID property returns RiskID, not RowID.
			get { return m_iRowID; }
			set { m_iRowID=value; }
		}

		/// <summary>
		/// Gets/sets the risk ID.
		/// </summary>
		public int RiskID {
			get { return m_iRiskID; }
			set { m_iRiskID=value; }
		}

		/// <summary>
		/// Gets/Sets the sort order.
		/// </summary>
		public int Order {
			get { return m_iOrder; }
			set { m_iOrder=value; }
		}

		/// <summary>
		/// Gets/Sets the description of the risk.
		/// </summary>
		public string Description {
			get { return m_strDescription; }
			// The description is capped at 100 characters and then passed through ReplaceSpurious.
			set { m_strDescription=GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDescriptionLength)); }
		}

		/// <summary>
		/// Gets/Sets the image path of the risk. This is the location of the icon used to represent
		/// when viewing.
		/// </summary>
		public string ImagePath {
			get { return m_strImagePath; }
			// The image path is capped at 100 characters, with no trimming or ReplaceSpurious.
			set { m_strImagePath=GetStringWithMaxLength(value, m_siImagePathLength); }
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public int ID {
			// This is a read-only alias of RiskID.
			get { return m_iRiskID; }
		}
		#endregion

		private int m_iRowID;
		private int m_iRiskID;
		private int m_iOrder;
		/// <summary>
		/// Unlike the priority and severity classes, these fields have no initializer, so only the
		/// constructor sets them to "".
		/// </summary>
		private string m_strDescription;
		private string m_strImagePath;

		private static readonly int m_siDescriptionLength=100;
		private static readonly int m_siImagePathLength=100;
	} // end of class IssueRiskEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
