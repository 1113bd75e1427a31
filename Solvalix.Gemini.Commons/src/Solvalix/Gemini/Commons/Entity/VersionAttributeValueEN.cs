/*
 * Holds one attribute value attached to a version of a project. The attribute name is
 * length-limited when assigned, and the value is passed through ReplaceSpurious.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(VersionAttributeValueEN))]
	public class VersionAttributeValueEN: BaseEN {
		private int m_iVersionAttributeID;
		private int m_iAttributeID;
		private int m_iProjID;
		private int m_iVerID;
		private string m_strAttributeName;
		private string m_strAttributeValue;

		// Lengths
		private static readonly int m_siAttributeNameLength = 100;

		public VersionAttributeValueEN() {
			m_strAttributeName = "";
			m_strAttributeValue = "";		
		}
		/// <summary>
		/// Exposes this record's own id, which is separate from AttributeID, the id of the
		/// attribute itself.
		/// </summary>
		public int AttributeValueID 
		{
			get { return m_iVersionAttributeID; }
			set { m_iVersionAttributeID = value; }
		}

		public int ProjectID 
		{
			get { return m_iProjID; }
			set { m_iProjID = value; }
		}

		public int VersionID 
		{
			get { return m_iVerID; }
			set { m_iVerID = value; }
		}

		public int AttributeID 
		{
			get { return m_iAttributeID; }
			set { m_iAttributeID = value; }
		}

		public string AttributeName 
		{
			get { return m_strAttributeName; }
			set { m_strAttributeName = GetStringWithMaxLength(value, m_siAttributeNameLength); }
		}

		public string AttributeValue 
		{
			get { return m_strAttributeValue; }
			// Unlike AttributeName, this value gets no length limit, only ReplaceSpurious.
			set { m_strAttributeValue = GeminiHelper.ReplaceSpurious(value); }
		}
	}
}
