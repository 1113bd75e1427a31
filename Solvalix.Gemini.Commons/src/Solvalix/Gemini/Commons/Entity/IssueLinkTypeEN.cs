using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity {
	/// <summary>
	/// This class encapsulates a issue link type entity object.
	/// Issue links are named and contains a short discription. The name of the issue link is expected to
	/// be the relationship between the issues.
	/// </summary>
	[XmlInclude(typeof(IssueLinkTypeEN))]
	[Serializable]
	public class IssueLinkTypeEN : BaseEN {
		/// <summary>
		/// Used to construct a link type.
		/// </summary>
		public IssueLinkTypeEN() {
			// Both strings start as "" so a new link type never holds null until a setter assigns
			// it.
			m_strLinkTypeDesc="";
			m_strLinkTypeName="";
		}

		#region Properties

		/// <summary>
		/// Gets/Sets the link type.
		/// </summary>
		public int LinkTypeID {
			get { return m_iIssueLinkTypeID; }
			set { m_iIssueLinkTypeID=value; }
		}


		/// <summary>
		/// Gets/Sets the link type name.
		/// </summary>
		public string LinkTypeName {
			get { return m_strLinkTypeName; }
			// The name is capped at 255 characters but not trimmed. Null goes straight to
			// GetStringWithMaxLength.
			set { m_strLinkTypeName=GetStringWithMaxLength(value, m_siLinkTypeNameLength); }
		}

		/// <summary>
		/// Gets/Sets the link type description.
		/// </summary>
		public string LinkTypeDesc {
			get { return m_strLinkTypeDesc; }
			// The length cap is applied before ReplaceSpurious, so the stored description can
			// differ in length from 255 if ReplaceSpurious changes the text.
			set { m_strLinkTypeDesc=GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siLinkTypeDescLength)); }
		}

		#endregion
		private int m_iIssueLinkTypeID;
		private string m_strLinkTypeName;
		private string m_strLinkTypeDesc;

		private static readonly int m_siLinkTypeNameLength=255;
		private static readonly int m_siLinkTypeDescLength=255;
	} // end of class IssueLinkTypeEN.
} // end of namesapce SolvaLix.Gemini.Commons.Entity
