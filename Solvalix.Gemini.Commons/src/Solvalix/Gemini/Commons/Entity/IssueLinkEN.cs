using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This is a entitiy object that encapsulates a issue link, used to represent a link
	/// between two issues in the system (IssueID linked to OtherIssueID).
	/// </summary>
	[XmlInclude(typeof(IssueLinkEN))]
	[Serializable]
	public class IssueLinkEN : BaseEN {
		/// <summary>
		/// Used to construct a new issue link.
		/// </summary>
		public IssueLinkEN() {
			// All string fields start as "" so readers never see null on a new link. Setting a
			// property to null later can still store null, except for LinkDirection, which maps
			// null to "".
			m_strLinkDirection = "";
			m_strLinkTypeDesc = "";
			m_strLinkTypeName = "";
			m_strOtherIssueKey = "";
			m_strOtherIssueStatusDesc = "";
			m_strOtherIssueSummary = "";
			m_strOtherIssueTypeDesc = "";
		}

		#region Properties
		/// <summary>
		/// Gets/Sets the issue link ID.
		/// </summary>
		public int IssueLinkID {
			get { return m_iIssueLinkID; }
			set { m_iIssueLinkID=value; }
		}

		/// <summary>
		/// Gets/Sets the issue ID.
		/// </summary>
		public int IssueID {
			get { return m_iIssueID; }
			set { m_iIssueID=value; }
		}

		/// <summary>
		/// Gets/Sets the other issue ID (this is the other ID in the link).
		/// </summary>
		public int OtherIssueID {
			get { return m_iOtherIssueID; }
			set { m_iOtherIssueID=value; }
		}

		/// <summary>
		/// Gets/Sets the other issue key (this is the other ID in the link).
		/// </summary>
		public string OtherIssueKey
		{
			get { return m_strOtherIssueKey; }
			// This setter stores the value as given, with no trimming or ReplaceSpurious, unlike
			// the other text of the other issue.
			set { m_strOtherIssueKey = value; }
		}

		public string OtherIssueSummary {
			get { return m_strOtherIssueSummary; }
			// These setters do no null check or length limit of their own, so whatever
			// ReplaceSpurious returns for null is stored.
			set { m_strOtherIssueSummary=GeminiHelper.ReplaceSpurious(value); }
		}

		public string OtherIssueTypeDesc {
			get { return m_strOtherIssueTypeDesc; }
			set { m_strOtherIssueTypeDesc=GeminiHelper.ReplaceSpurious(value); }
		}

		public string OtherIssueStatusDesc {
			get { return m_strOtherIssueStatusDesc; }
			set { m_strOtherIssueStatusDesc=GeminiHelper.ReplaceSpurious(value); }
		}


		/// <summary>
		/// Gets/Sets the issue link type ID.
		/// </summary>
		public int LinkTypeID {
			get { return m_iLinkTypeID; }
			set { m_iLinkTypeID=value; }
		}

		/// <summary>
		/// Gets/Sets the issue link type name,
		/// </summary>
		public string LinkTypeName {
			get { return m_strLinkTypeName; }
			// The link type name is stored unchanged, while LinkDesc goes through ReplaceSpurious.
			set { m_strLinkTypeName=value; }
		}

		/// <summary>
		/// Gets/Sets the issue link desc (from the issue link type).
		/// </summary>
		public string LinkDesc {
			get { return m_strLinkTypeDesc; }
			set { m_strLinkTypeDesc=GeminiHelper.ReplaceSpurious(value); }
		}

		/// <summary>
		/// Gets/Sets the link direction.
		/// </summary>
		public string LinkDirection {
			get { return m_strLinkDirection; }
			// Null becomes "". Other text is trimmed and then capped at 10 characters, so "
			// forward  " is stored as "forward".
			set { m_strLinkDirection = (value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siLinkDirectionLength)); }
		}

		#endregion
		private int m_iIssueLinkID;
		private int m_iIssueID;
		private int m_iOtherIssueID;
		private string m_strOtherIssueSummary;
		private string m_strOtherIssueTypeDesc;
		private string m_strOtherIssueStatusDesc;
		private string m_strOtherIssueKey;

		private int m_iLinkTypeID;
		private string m_strLinkTypeName;
		private string m_strLinkTypeDesc;
		private string m_strLinkDirection;

		/// <summary>
		/// This is the highest length LinkDirection keeps after trimming.
		/// </summary>
		private static readonly int m_siLinkDirectionLength=10;
	} // end of class IssueLinkEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
