/*
 * Holds one issue comment as a serializable entity, with setters that normalise the text fields as
 * they are stored. Comment text is trimmed and passed through GeminiHelper.ReplaceSpurious, and
 * the user name is trimmed and length-limited. Visibility and its member type together decide
 * HasRestrictedVisibility. Static helpers copy comments between arrays, ArrayList and List, and
 * both comparison interfaces order comments by CommentID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;


using SolvaLix.Gemini.Commons;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(IssueCommentEN))]
    public class IssueCommentEN : BaseEN, IComparable, IComparer
    {
        private int		m_iCommentID;
        private int		m_iIssueID;
        private int		m_iUserID;
        private int		m_iProjectID;
        private string	m_strComment;
        private string	m_strUserName;
        private bool		m_bIsClosing;
        private FileEN    b_ofeAttachment;

        private int m_Visibility;
        private GeminiConstant.SecurityMemberType m_VisibilityMemberType;

        /// <summary>
        /// Maximum user name length, passed to GetStringWithMaxLength by the UserName setter.
        /// </summary>
        static readonly int m_siUserNameLength = 255;

        public IssueCommentEN()
        {
            m_iCommentID = 0;
            m_iIssueID = 0;
            m_iUserID = 0;
            m_iProjectID = 0;
            m_strComment = "";
            m_strUserName = "";
            m_bIsClosing = false;

            // Visibility 1 with GlobalGroup is the only unrestricted combination, so a new comment
            // starts unrestricted.
            m_Visibility = 1;
            m_VisibilityMemberType = GeminiConstant.SecurityMemberType.GlobalGroup;
        }

        /// <summary>
        /// Identity comes from CommentID, so it reads 0 until an ID is assigned.
        /// </summary>
        public override int UniqueID
        {
            get { return CommentID; }
        }

        public virtual int CommentID
        {
            get { return m_iCommentID; }
            set { m_iCommentID = value; }
        }

        public virtual int UserID
        {
            get { return m_iUserID; }
            set { m_iUserID = value; }
        }

        public virtual int IssueID
        {
            get { return m_iIssueID; }
            set { m_iIssueID = value; }
        }

        public virtual int ProjectID
        {
            get { return m_iProjectID; }
            set { m_iProjectID = value; }
        }

        public virtual string Comment
        {
            get { return m_strComment; }
            // Null is stored as an empty string, and surrounding whitespace is trimmed before
            // ReplaceSpurious sees the text.
            set { m_strComment = GeminiHelper.ReplaceSpurious(value == null ? "" : value.Trim()); }
        }

        public virtual string UserName
        {
            get { return m_strUserName; }
            // Null is stored as an empty string without the length call; any other value is
            // trimmed first and then limited to 255 through GetStringWithMaxLength.
            set { m_strUserName = (value == null ? "" : GetStringWithMaxLength(value.Trim(), IssueCommentEN.m_siUserNameLength)); }
        }

        public virtual bool IsClosing
        {
            get { return m_bIsClosing; }
            set { m_bIsClosing = value; }
        }

        /// <summary>
        /// The constructor does not set this field, so it stays null until assigned.
        /// </summary>
        public virtual FileEN Attachment
        {
            get { return b_ofeAttachment; }
            set { b_ofeAttachment = value; }
        }

        public virtual int Visibility
        {
            get { return m_Visibility; }
            set { m_Visibility = value; }
        }

        public virtual GeminiConstant.SecurityMemberType VisibilityMemberType
        {
            get { return m_VisibilityMemberType; }
            set { m_VisibilityMemberType = value; }
        }

        /// <summary>
        /// Unrestricted means visibility 1 for the global group; every other combination,
        /// including any visibility aimed at a single user, counts as restricted.
        /// </summary>
        public virtual bool HasRestrictedVisibility
        {
            get
            {
                if (m_Visibility == 1 && m_VisibilityMemberType == GeminiConstant.SecurityMemberType.GlobalGroup) {
                    return false;
                }
                return true;
            }
        }

        public static List<IssueCommentEN> ToList(IssueCommentEN[] a)
        {
            // The list is pre-sized to the array length; a null array throws on reading a.Length.
            List<IssueCommentEN> list = new List<IssueCommentEN>(a.Length);
            foreach (IssueCommentEN o in a) {
                list.Add(o);
            }
            return list;
        }

        public static List<IssueCommentEN> ToList(ArrayList a)
        {
            List<IssueCommentEN> list = new List<IssueCommentEN>(a.Count);
            // The foreach loop casts each element, so an element that is not an IssueCommentEN
            // throws InvalidCastException partway through the copy; null elements are added as
            // they are.
            foreach (IssueCommentEN o in a) {
                list.Add(o);
            }
            return list;
        }

        public static IssueCommentEN[] ToArray(List<IssueCommentEN> list)
        {
            // Copying through an ArrayList builds a typed array; a null list makes the ArrayList
            // constructor throw.
            ArrayList a = new ArrayList(list);
            return (IssueCommentEN[])a.ToArray(typeof(IssueCommentEN));
        }

        public virtual int Compare(object x, object y)
        {
            // If either argument is null the result is 1, whichever side it is. Otherwise comments
            // are ordered by CommentID, for example 3 against 7 gives a negative result.
            if (x != null && y != null)
            {
                IssueCommentEN xEN = (IssueCommentEN)x;
                IssueCommentEN yEN = (IssueCommentEN)y;

                return xEN.CommentID.CompareTo(yEN.CommentID);
            }
            else
                return 1;
        }

        public virtual int CompareTo(object obj)
        {
            // A null argument gives 1, so this instance sorts after null; a non-IssueCommentEN
            // argument throws InvalidCastException.
            if (obj != null)
            {
                IssueCommentEN o = (IssueCommentEN)obj;
                return this.CommentID.CompareTo(o.CommentID);
            }
            else
                return 1;
        }
    } // IssueCommentEN
} // SolvaLix.Gemini.Commons.Entity
