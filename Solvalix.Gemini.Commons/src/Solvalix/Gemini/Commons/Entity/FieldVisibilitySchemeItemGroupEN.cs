/*
 * Names one group that may see a field under a visibility scheme entry, identified by a member ID
 * and a member type. CanSeeField treats MemberID as a global group when MemberType is GlobalGroup,
 * and as a group of the given project when it is ProjectGroup.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(FieldVisibilitySchemeItemGroupEN))]
   public class FieldVisibilitySchemeItemGroupEN : BaseEN
    {
        private int m_SchemeItemGroupID;
        private int m_SchemeItemID;
        private int m_MemberID;
        private GeminiConstant.SecurityMemberType m_MemberType;

        public FieldVisibilitySchemeItemGroupEN()
        {
             m_SchemeItemGroupID= 0;
             m_SchemeItemID= 0;
             m_MemberID = 0;
             // A new entry counts as a global group until MemberType is set.
             m_MemberType = GeminiConstant.SecurityMemberType.GlobalGroup;
        }

        #region Properties
        public int SchemeItemGroupID
        {
            get { return m_SchemeItemGroupID; }
            set { m_SchemeItemGroupID = value; }
        }

        public int SchemeItemID
        {
            get { return m_SchemeItemID; }
            set { m_SchemeItemID = value; }
        }

        public int MemberID
        {
            get { return m_MemberID; }
            set { m_MemberID = value; }
        }

        public GeminiConstant.SecurityMemberType MemberType
        {
            get { return m_MemberType; }
            set { m_MemberType = value; }
        }

        #endregion
    }
}
