/*
 * Places one issue priority in an issue priority scheme by naming the scheme, the priority and an
 * Order value, all zero until set. IssuePriorityID is stored in the field m_PriorityID.
 */
using System;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(IssuePrioritySchemeItemEN))]
   public class IssuePrioritySchemeItemEN   :  BaseEN
    {
       private int m_IssuePrioritySchemeItemID;
       private int m_IssuePrioritySchemeID;
       private int m_PriorityID;
       private int m_Order;

       public IssuePrioritySchemeItemEN()
       {
           m_IssuePrioritySchemeItemID = 0;
           m_IssuePrioritySchemeID = 0;
           m_PriorityID = 0;
           m_Order = 0;
       }

       public int IssuePrioritySchemeItemID
       {
           get { return m_IssuePrioritySchemeItemID; }

           set { m_IssuePrioritySchemeItemID = value; }
       }

       public int IssuePrioritySchemeID
       {
           get { return m_IssuePrioritySchemeID; }

           set { m_IssuePrioritySchemeID = value; }
       }

       public int IssuePriorityID
       {
           get { return m_PriorityID; }

           set { m_PriorityID = value; }
       }

       /// <summary>
       /// Stored as given, with no range or uniqueness check, so two items may share an Order
       /// value.
       /// </summary>
       public int Order
       {
           get { return m_Order; }

           set { m_Order = value; }
       }


    }
}
