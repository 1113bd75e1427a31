/*
 * Links one user, as a resource, to one issue and holds a UserEN created in the constructor, so
 * User is non-null on a new instance. Entries sort by issue id and then user id, and static
 * helpers convert between arrays and lists.
 */
using System;

using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(IssueResourceEN))]
    public class IssueResourceEN : BaseEN, IComparable<IssueResourceEN>
    {
		#region Members
		private int m_iIssueResourceID = 0;
        private int m_iIssueID = 0;
        private int m_iUserID = 0;

        private UserEN m_ueUser;
		#endregion

		#region Constructors
		public IssueResourceEN()
		{
			m_ueUser = new UserEN();
		}
		#endregion

		#region Properties
        /// <summary>
        /// Identifies the link by IssueResourceID rather than by IssueID or UserID.
        /// </summary>
        public override int UniqueID
        {
            get { return IssueResourceID; }
        }
        public int IssueResourceID
        {
            get { return m_iIssueResourceID; }
            set 
            {
                m_iIssueResourceID = value;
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
        public int UserID 
		{
			get { return m_iUserID; } 
			set 
			{ 
				m_iUserID = value; 
			} 
		}

        public UserEN User
        {
            get { return m_ueUser; }
            set { m_ueUser = value; }
        }
		#endregion

        #region IComparable<IssueResourceEN> Members

        /// <summary>
        /// Compares IssueID first and uses UserID only on a tie. Example: (issue 4, user 9) sorts
        /// before (issue 5, user 1), and (issue 4, user 2) before (issue 4, user 9). The argument
        /// must not be null.
        /// </summary>
        public int CompareTo(IssueResourceEN other)
        {
            if (this.IssueID != other.IssueID)
            {
                int iIssueID = this.IssueID;

                return iIssueID.CompareTo(other.IssueID);
            }

            return this.UserID.CompareTo(other.UserID);
        }

        #endregion

        /// <summary>
        /// Sizes the list to the array's length before copying; a null array throws.
        /// </summary>
        public static List<IssueResourceEN> ToList(IssueResourceEN[] a)
        {
            int length = a.Length;

            List<IssueResourceEN> list = new List<IssueResourceEN>(length);

            foreach (IssueResourceEN ires in a)
            {
                list.Add(ires);
            }

            return list;
        }
		
		public static IssueResourceEN[] ToArray(List<IssueResourceEN> list)
		{
            // ArrayList.ToArray with typeof(IssueResourceEN) yields a typed array, so the cast
            // holds; a null list throws.
            return (IssueResourceEN[])new ArrayList(list).ToArray(typeof(IssueResourceEN));
		}
    }
}
