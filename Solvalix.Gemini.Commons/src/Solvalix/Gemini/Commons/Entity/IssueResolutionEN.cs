using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is an entity object that encapsulates the resolution of an issue.
	/// Resolutions are used to descibe how an issue was addressed in the system.
	/// Resolution are in project modeld in Gemini, each project has a collection of possible resolutions
	/// for the issues values for that project.
	/// </summary>
	[XmlInclude(typeof(IssueResolutionEN))]
	[Serializable]
	public class IssueResolutionEN : BaseEN {
		/// <summary>
		/// Used to construct a resolution.
		/// </summary>
		public IssueResolutionEN() {
			// The description starts as "", and the ID, order and final flag keep their defaults
			// of 0 and false.
			m_strResolutionDesc="";
		}

		#region Properties
		/// <summary>
		/// Gets/sets the resolution ID.
		/// </summary>
		public int ResolutionID {
			get { return m_iResolutionID; }
			set { m_iResolutionID=value; }
		}

		/// <summary>
		/// Gets/Sets the sort order.
		/// </summary>
		public int Order {
			get { return m_iOrder; }
			set { m_iOrder=value; }
		}

		/// <summary>
		/// Gets/Sets the description of the resolutuion.
		/// </summary>
		public string Description {
			get { return m_strResolutionDesc; }
			// The description is capped at 100 characters before ReplaceSpurious runs.
			set { m_strResolutionDesc=GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siResolutionDescLength)); }
		}

		/// <summary>
		/// Gets/Sets the flag that says this resolution is the final confirmaed state for an issue.
		/// </summary>
		public bool IsFinal {
			// This flag lives on the resolution itself. It is separate from
			// IssueStatusEN.IsFinalState.
			get { return m_bIsFinal; }
			set { m_bIsFinal=value; }
		}

		#endregion
		private int m_iResolutionID;
		private int m_iOrder;
		private string m_strResolutionDesc="";
		private bool m_bIsFinal;

		private static readonly int m_siResolutionDescLength=100;
	} // end of class IssueResolutionEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
