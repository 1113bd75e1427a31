/*
 * Records that a custom field is used in a project by linking a custom field ID and a project ID
 * under the record's own usage ID, all starting at 0. Two static helpers convert between arrays
 * and lists of these records for callers that need one shape or the other.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;


namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(CustomFieldUsageEN))]
    public class CustomFieldUsageEN : BaseEN
    {
        private int m_iCustomFieldUsageID;
        private int m_iCustomFieldID;
        private int m_iProjectID;

        public CustomFieldUsageEN()
        {
            m_iCustomFieldUsageID = 0;
            m_iCustomFieldID = 0;
            m_iProjectID = 0;
        }

        #region Properties
        public int CustomFieldID
        {
            get { return m_iCustomFieldID; }
            set { m_iCustomFieldID = value; }
        }

        public int CustomFieldUsageID
        {
            get { return m_iCustomFieldUsageID; }
            set { m_iCustomFieldUsageID = value; }
        }
        public int ProjectID
        {
            get { return m_iProjectID; }
            set { m_iProjectID = value; }
        }

        #endregion

        /// <summary>
        /// Copies the array's elements, in order, into a new list sized to the array length. The
        /// elements are the same objects, not copies. A null array throws when Length is read.
        /// </summary>
        public static List<CustomFieldUsageEN> ToList(CustomFieldUsageEN[] items)
        {
            List<CustomFieldUsageEN> list = new List<CustomFieldUsageEN>(items.Length);
            foreach(CustomFieldUsageEN item in items)
            {
                list.Add(item);
            }
            return list;
        }

        public static CustomFieldUsageEN[] ToArray(List<CustomFieldUsageEN> list)
        {
            return (CustomFieldUsageEN[])new System.Collections.ArrayList(list).ToArray(typeof(CustomFieldUsageEN));
        }
    }
}
