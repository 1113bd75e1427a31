/*
 * Links one user to one global group by id and carries the group's name, which passes through
 * GeminiHelper.ReplaceSpurious when set; all ids start at 0 and the name at "".
 */
using System;

using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(GlobalGroupMembershipEN))]
	public class GlobalGroupMembershipEN : BaseEN
	{
		#region Members

        private int m_GlobalGroupMembershipID;
		private int m_GlobalGroupID;
		private int m_UserID;
        private String m_GlobalGroupName;

		#endregion

		#region Object Constructors
		public GlobalGroupMembershipEN()
		{
			//Default values to be set here
			m_GlobalGroupID = 0;
			m_UserID = 0;
            m_GlobalGroupMembershipID = 0;

            m_GlobalGroupName = "";
		}
		#endregion

		#region Properties
		/// <summary>
		/// A stored 0 stands for no group: the getter returns null for 0, and the setter stores 0
		/// for null. Example: setting 7 reads back 7, while setting either null or 0 reads back
		/// null.
		/// </summary>
		public int? GlobalGroupID
		{
			get
			{
				if (m_GlobalGroupID == 0)
				{
					return null;
				}
				else
				{
					return m_GlobalGroupID;
				}
			}
			set
			{
				if (value != null)
				{
					m_GlobalGroupID = value.Value;
				}
				else
				{
					m_GlobalGroupID = 0;
				}
			}
		}

		public int UserID
		{
			get { return m_UserID; }
			set { m_UserID = value; }
		}

		public int GlobalGroupMembershipID
		{
			get { return m_GlobalGroupMembershipID; }
			set { m_GlobalGroupMembershipID = value; }
		}

        public String GlobalGroupName
        {
            get { return m_GlobalGroupName; }
            set { m_GlobalGroupName = GeminiHelper.ReplaceSpurious(value); }
        }
		#endregion

	}
}
