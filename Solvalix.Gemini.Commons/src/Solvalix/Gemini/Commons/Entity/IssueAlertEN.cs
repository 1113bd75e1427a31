/*
 * Carries one issue alert record: user, project, issue and alert ids, a short service comment and
 * an optional byte payload, starting at 0, "" and null respectively.
 */
using System;

using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(IssueAlertEN))]
	public class IssueAlertEN : BaseEN
	{
		#region Members
        /// <summary>
        /// Shared limit of 50, handed to GetStringWithMaxLength by the ServiceComment setter.
        /// </summary>
        private static readonly int m_siServiceCommentLength = 50;

		private int m_iAlertID = 0;
		private int m_iUserID = 0;
		private int m_iProjID = 0;
		private int m_iIssueID = 0;
		private string m_strServiceComment = "";

		private byte[] m_abAlertData = null;
		#endregion

		#region Constructors
		public IssueAlertEN()
		{
		}
		#endregion

		#region Properties
        public int UserID 
		{
			get { return m_iUserID; } 
			set
            {
                m_iUserID = value;
			} 
		}

        public int AlertID
        {
            get { return m_iAlertID; }
            set
            {
                m_iAlertID = value;
            }
        }

        public int ProjectID
        {
            get { return m_iProjID; }
            set
            {
                m_iProjID = value;
            }
        }

        public int IssueID
        {
            get { return m_iIssueID; }
            set
            {
                m_iIssueID = value;
            }
        }

        public string ServiceComment
        {
            get { return m_strServiceComment; }
            // Null is stored as "", so the getter never returns null. Other text is trimmed first
            // and then passed with the limit, so surrounding spaces never count toward it.
            // Example: "  sent  " is stored as "sent".
            set { m_strServiceComment = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siServiceCommentLength); }
        }

        public byte[] AlertData
        {
            get { return m_abAlertData; }
            set { m_abAlertData = value; }
        }
		#endregion
	}
}
