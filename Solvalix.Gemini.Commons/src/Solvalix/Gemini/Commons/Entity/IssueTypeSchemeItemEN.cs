/*
 * Places one issue type in an issue type scheme by holding the scheme ID, the type ID and an Order
 * value, all zero until set. IssueTypeID is stored in m_TypeID.
 */
using System;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(IssueTypeSchemeItemEN))]
    public class IssueTypeSchemeItemEN : BaseEN
    {
        private int m_IssueTypeSchemeItemID;
        private int m_IssueTypeSchemeID;
        private int m_TypeID;
        private int m_Order;

        public IssueTypeSchemeItemEN()
        {
            m_IssueTypeSchemeItemID  = 0;
            m_IssueTypeSchemeID = 0;
            m_TypeID = 0;
            m_Order = 0;
        }

        #region Properties
        public int IssueTypeSchemeItemID
        {
            get { return m_IssueTypeSchemeItemID; }

            set { m_IssueTypeSchemeItemID = value; }
        }

        public int IssueTypeSchemeID
        {
            get { return m_IssueTypeSchemeID; }

            set { m_IssueTypeSchemeID = value; }
        }

        public int IssueTypeID
        {
            get { return m_TypeID; }

            set { m_TypeID = value; }
        }

        /// <summary>
        /// Kept as given, with no range or uniqueness check. This class never sorts by it, so two
        /// items may share a value.
        /// </summary>
        public int Order
        {
            get { return m_Order; }

            set { m_Order = value; }
        }
        #endregion
    }
}
