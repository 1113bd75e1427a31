/*
 * Links one component to one issue and holds a ComponentEN created in the constructor, so
 * Component is non-null on a new instance. Entries sort by issue id and then by component name,
 * and static helpers convert between arrays and lists of this type.
 */
using System;

using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(IssueComponentEN))]
    public class IssueComponentEN : BaseEN, IComparable<IssueComponentEN>
    {
        #region Members
        private int m_iIssueComponentID = 0;
        private int m_iIssueID = 0;
        private int m_iComponentID = 0;

        private ComponentEN m_ceComponent;
        #endregion

        #region Constructors
        public IssueComponentEN()
        {
            m_ceComponent = new ComponentEN();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Overrides the base identifier with IssueComponentID, so the link's own id identifies it,
        /// not IssueID or ComponentID.
        /// </summary>
        public override int UniqueID
        {
            get { return IssueComponentID; }
        }
        public int IssueComponentID
        {
            get { return m_iIssueComponentID; }
            set
            {
                m_iIssueComponentID = value;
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
        public int ComponentID
        {
            get { return m_iComponentID; }
            set
            {
                m_iComponentID = value;
            }
        }

        public ComponentEN Component
        {
            get { return m_ceComponent; }
            set { m_ceComponent = value; }
        }
        #endregion

        #region IComparable<IssueComponentEN> Members

        /// <summary>
        /// Compares IssueID first; only on equal IssueID does it compare Component.ComponentName
        /// with string.CompareTo, which is culture-sensitive. Example: issue 3 sorts before issue 5
        /// whatever the names. The call throws if other, either Component, or this entry's
        /// ComponentName is null when the names are reached.
        /// </summary>
        public int CompareTo(IssueComponentEN other)
        {
            if (this.IssueID != other.IssueID)
            {
                return this.IssueID.CompareTo(other.IssueID);
            }

            return this.Component.ComponentName.CompareTo(other.Component.ComponentName);
        }

        #endregion

        /// <summary>
        /// Copies the array into a list sized to its length up front; a null array throws when
        /// Length is read.
        /// </summary>
        public static List<IssueComponentEN> ToList(IssueComponentEN[] a)
        {
            int length = a.Length;

            List<IssueComponentEN> list = new List<IssueComponentEN>(length);

            foreach (IssueComponentEN ice in a)
            {
                list.Add(ice);
            }

            return list;
        }

        public static IssueComponentEN[] ToArray(List<IssueComponentEN> list)
        {
            // ArrayList.ToArray(Type) builds an array whose element type is IssueComponentEN,
            // which makes the cast valid; a null list throws when the ArrayList is built.
            return (IssueComponentEN[])new ArrayList(list).ToArray(typeof(IssueComponentEN));
        }
    }
}
