/*
 * Models one link between an issue and a version, with its own ID and an optional loaded VersionEN
 * attached. An instance reports AffectedVersionID as its UniqueID, sorts by issue and then by link
 * ID, and the class offers static helpers to convert between arrays and lists.
 */
using System;
using System.Collections.Generic;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(AffectedVersionEN))]
    public class AffectedVersionEN : BaseEN, IComparable<AffectedVersionEN>
    {
        #region Private
        private int m_iAffectedVersionID;

        private int m_iIssueID;

        private int m_iVersionID;

        private VersionEN m_veVersion;

        #endregion
        public AffectedVersionEN()
        {
            // Creating an empty VersionEN here means Version is non-null on a new instance until a
            // caller assigns null.
            m_veVersion = new VersionEN();
        }

        public override int UniqueID
        {
            get
            {
                return AffectedVersionID;
            }
        }

        /// <summary>
        /// Affected Version ID is the lie row between same Issue ID and Version ID,
        /// </summary>
        public int AffectedVersionID
        {
            get { return m_iAffectedVersionID; }
            set { m_iAffectedVersionID = value; }
        }

        public int IssueID
        {
            get { return m_iIssueID; }
            set { m_iIssueID = value; }
        }

        public int VersionID
        {
            get { return m_iVersionID; }
            set { m_iVersionID = value; }
        }

        public VersionEN Version
        {
            get { return m_veVersion; }
            set { m_veVersion = value; }
        }
        #region IComparable Members

        /// <summary>
        /// Orders by IssueID first and uses AffectedVersionID only to break a tie, so (issue 4,
        /// link 9) sorts before (issue 7, link 1); other must not be null.
        /// </summary>
        public int CompareTo(AffectedVersionEN other)
        {
            if (IssueID != other.IssueID)
            {
                return IssueID.CompareTo(other.IssueID);
            }
            else
            {
                return AffectedVersionID.CompareTo(other.AffectedVersionID);
            }
            
        }


        public static List<AffectedVersionEN> ToList(AffectedVersionEN[] a)
        {
            // Copies the array into a new list sized to match, keeping element order; a must not
            // be null.
            List<AffectedVersionEN> retList = new List<AffectedVersionEN>(a.Length);
            foreach (AffectedVersionEN item in a)
            {
                retList.Add(item);
            }
            return retList;
        }
        public static AffectedVersionEN[] ToArray(List<AffectedVersionEN> list)
        {
            // ArrayList.ToArray with the element type produces a typed AffectedVersionEN[] rather
            // than object[].
            return (AffectedVersionEN[])(new System.Collections.ArrayList(list)).ToArray(typeof(AffectedVersionEN));
        }
        #endregion
    }
}
