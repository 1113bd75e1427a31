/*
 * Holds one entry of a global security scheme: the scheme it belongs to, the member it applies to
 * as an id plus a member type, and the permission given. It only stores values. A new entry starts
 * with every id at 0, the permission at NoPermission and the member type at User, so an entry
 * never filled in carries NoPermission rather than the enum's zero value by chance.
 */
using System;

using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(GlobalSecuritySchemeRoleEN))]
	public class GlobalSecuritySchemeRoleEN : BaseEN
	{
		#region Members

		private int m_SchemeRoleID;
		private int m_SchemeID;

		private GeminiConstant.ProjectPermission m_SchemeRole;

		private int m_MemberID;
		private GeminiConstant.SecurityMemberType m_MemberType;

		#endregion

		#region Object Constructors
		public GlobalSecuritySchemeRoleEN()
		{
			//Default values to be set here
			m_SchemeRoleID = 0;
			m_SchemeID = 0;

			m_SchemeRole = GeminiConstant.ProjectPermission.NoPermission;

			m_MemberID = 0;
            m_MemberType = GeminiConstant.SecurityMemberType.User;
		}
		#endregion

		#region Properties
		public int SchemeRoleID
		{
			get { return m_SchemeRoleID; }
			set { m_SchemeRoleID = value; }
		}

		public int SchemeID
		{
			get { return m_SchemeID; }
			set
			{
				m_SchemeID = value;
			}
		}
		
		public int MemberID
		{
			get { return m_MemberID; }
			set
			{
				m_MemberID = value;
			}
		}

        public GeminiConstant.SecurityMemberType MemberType
        {
            get { return m_MemberType; }
            set
            {
                m_MemberType = value;
            }
        }

		public GeminiConstant.ProjectPermission SchemeRole
		{
			
			get { return m_SchemeRole; }
			set { m_SchemeRole = value; }
		}
		#endregion

	}
}
