/*
 * Holds one project component with a name, description, read-only flag, lead user and an optional
 * parent for nesting. The name and description setters trim their input and cap its length, and
 * read-only status is also exposed as a Y/N string. ComponentLevel is a working value left out of
 * XML and JSON.
 */
using System;

using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable()]
	[System.Xml.Serialization.XmlInclude(typeof(ComponentEN))]
	public class ComponentEN : BaseEN
	{
        #region Private
        private int m_iProjID;
        private int m_iCompID;
        private string m_strCompName;
        private static readonly int m_siCompDescLength = 255;
        private static readonly int m_siCompNameLength = 100;
        private string m_strCompDesc;
        private bool m_bCompReadOnly;
        private int m_ComponentLeadID;
        private UserEN m_ComponentLeadUser;
        private int? m_iParentComponentID;
        #endregion

        #region Constructors

        public ComponentEN()
        {
            m_iProjID = 0;
			m_iCompID = 0;
            m_strCompName = "";
			m_strCompDesc = "";
            m_bCompReadOnly = false;
            // A new component starts with the anonymous user ID as its lead, which
            // ComponentLeadName treats as having no lead.
            m_ComponentLeadID = GeminiConstant.ANONYMOUS_USERID;
            m_ComponentLeadUser = new UserEN();
            // A null parent means a top-level component, and IsChild depends on that.
            m_iParentComponentID = null;
		}

        #endregion

        #region Public

        public int ProjectID
        {
            get { return m_iProjID; }
            set { m_iProjID = value; }
        }

        public int ComponentID
        {
            get { return m_iCompID; }
            set { m_iCompID = value; }
        }

        public string ComponentName
        {
            get { return m_strCompName; }
            // Null becomes an empty string; otherwise the value is trimmed before the
            // 100-character limit is applied, so surrounding spaces do not count against it.
            set { m_strCompName = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siCompNameLength); }
        }

        public string ComponentDesc
        {
            get { return m_strCompDesc; }
            // Null becomes an empty string, then the value is trimmed and cut to 255 before
            // ReplaceSpurious runs, so that call sees the shortened text.
            set { m_strCompDesc = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siCompDescLength)); }
        }


        public bool ComponentReadOnly
        {
            get { return m_bCompReadOnly; }
            set { m_bCompReadOnly = value; }
        }

        public string ComponentReadOnlyS
        {
            get { if (!m_bCompReadOnly) { return "N"; } else { return "Y"; } }
            // Only exactly "Y" sets the flag; "y", "N", null or any other text clears it.
            set { m_bCompReadOnly = (value == "Y") ? true : false; }
        }

        public int UserID
        {
            get { return m_ComponentLeadID; }
            set { m_ComponentLeadID = value; }
        }

        public UserEN ComponentLead 
        {
            get { return m_ComponentLeadUser; }
            set { m_ComponentLeadUser = value; }
        }

        public string ComponentLeadName
        {
            get
            {
                // Returns the lead user's Fullname only when UserID is not the anonymous ID, and
                // ComponentLead must be non-null in that case. The name comes from ComponentLead,
                // not from a lookup by UserID.
                if (UserID != GeminiConstant.ANONYMOUS_USERID)
                {
                    return m_ComponentLeadUser.Fullname;
                }
                else
                {
                    return "";
                }
            }
        }

        public int? ParentComponentID
        {
            get { return m_iParentComponentID; }
            set { m_iParentComponentID = value; }
        }
        public bool IsChild
        {
            // True for any parent value, including 0, because only null counts as having no
            // parent.
            get { return m_iParentComponentID != null; }
        }

        public int ComponentOrder
        {
            get;
            set;
        }

        /// <summary>
        ///  Non Persist Property
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int ComponentLevel
        {
            get;
            set;
        }

        #endregion
	}
}
