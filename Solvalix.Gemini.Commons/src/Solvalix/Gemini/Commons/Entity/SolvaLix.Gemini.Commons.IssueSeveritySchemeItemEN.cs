/*
 * Links one severity to one severity scheme at a position. It holds its own ID, the scheme ID, the
 * severity ID and an order number, all integers that start at 0 and are stored as set. It is the
 * element type of IssueSeveritySchemeEN's item list, and nothing here checks the scheme ID against
 * the owning scheme.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueSeveritySchemeItemEN))]
    [Serializable]
    public class IssueSeveritySchemeItemEN : BaseEN
    {
        private Int32 m_SchemeItemID;
        private Int32 m_SchemeID;
        private Int32 m_SeverityID;
        private Int32 m_Order;                

        public IssueSeveritySchemeItemEN()
        {
            m_SchemeItemID = 0;
            m_SchemeID = 0;
            m_SeverityID = 0;
            m_Order = 0;            
        }

        public Int32 IssueSeveritySchemeItemID
        {
            get { return m_SchemeItemID; }
            set { m_SchemeItemID = value; }
        }
       
        public Int32 IssueSeveritySchemeID
        {
            get { return m_SchemeID; }
            set { m_SchemeID = value; }
        }

        public Int32 IssueSeverityID
        {
            get { return m_SeverityID; }
            set { m_SeverityID = value; }
        }
       
        public Int32 Order
        {
            get { return m_Order; }
            set { m_Order = value; }
        }
      }
}
