/*
 * Carries one severity: its ID, sort order, description, image path and an issue count.
 * Description and ImagePath pass through GetStringWithMaxLength, inherited from BaseEN, with a
 * limit of 100. Description also passes through GeminiHelper.ReplaceSpurious. The other setters
 * store values as given.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueSeverityEN))]
	[Serializable]
	public class IssueSeverityEN : BaseEN
	{
		private static readonly int m_siDescriptionLength = 100;
		private static readonly int m_siImagePathLength = 100;
		
		private Int32 m_ID = 0; 
		private Int32 m_iOrder = 0; 

		private String m_strDescription = "";
		private String m_strImagePath = "";

	    private Int32 m_IssueCount = 0;

		public IssueSeverityEN()
		{
			m_strDescription = "";
			m_strImagePath = "";
			m_IssueCount = 0;
			
		}

		public Int32 SeverityID
		{
			get{return m_ID;}
			set{m_ID=value;}
		}
		 
		public Int32 Order
		{
			get{return m_iOrder;}
			set{m_iOrder=value;}
		}

		public String Description
		{
			get{ return m_strDescription;}
			// The length limit is applied first, so the text ReplaceSpurious returns is not
			// limited again.
			set{ m_strDescription = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDescriptionLength));}
		}

		public String ImagePath
		{
			get{ return m_strImagePath;}
			set{ m_strImagePath = GetStringWithMaxLength(value, m_siImagePathLength);}
		}
		 
		/// <summary>
		/// A read-only view of the same field as SeverityID, so setting SeverityID changes both.
		/// </summary>
		public Int32 ID
		{
			get{ return m_ID;}
		}

		public Int32 IssueCount
		{
			get{ return m_IssueCount;}
			set{ m_IssueCount = value;}
		}
	}
}
