/*
 * Carries a severity scheme: its ID, name, description, ordered items and the projects it applies
 * to. The items live in one IList field exposed two ways. A protected virtual IList property,
 * hidden from JSON and XML serialization, gives direct access to it. A public array property is
 * the one those serializers see. The name and description go through GeminiHelper.ReplaceSpurious
 * on set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(IssueSeveritySchemeEN))]
    [Serializable]
    public class IssueSeveritySchemeEN : BaseEN
    {
        private Int32 m_SchemeID;
        private String m_SchemeName;
        private String m_SchemeDesc;

        private IList<IssueSeveritySchemeItemEN> m_Items;
        private List<ProjectEN> m_ProjectsAffected;

        public IssueSeveritySchemeEN()
        {
            m_SchemeID = 0;
            m_SchemeName = "";
            m_SchemeDesc = "";
            m_Items = new List<IssueSeveritySchemeItemEN>();
            m_ProjectsAffected = new List<ProjectEN>();
        }

        public Int32 IssueSeveritySchemeID
        {
            get { return m_SchemeID; }
            set { m_SchemeID = value; }
        }

        public String SchemeName
        {
            get { return m_SchemeName; }
            set { m_SchemeName = GeminiHelper.ReplaceSpurious(value); }
        }

        public String SchemeDescription
        {
            get { return m_SchemeDesc; }
            set { m_SchemeDesc = GeminiHelper.ReplaceSpurious(value); }
        }

        [JsonIgnore]
        [XmlIgnore]
        protected virtual IList<IssueSeveritySchemeItemEN> IssueSeveritySchemeItemsNH
        {
            get { return m_Items; }
            set { m_Items = value; }
        }

        public virtual IssueSeveritySchemeItemEN[] IssueSeveritySchemeItems
        {
            get
            {
                // Builds a new array on each read, so replacing a slot in the returned array
                // leaves m_Items unchanged, though the item objects are shared. If m_Items is
                // null, this throws ArgumentNullException.
                var l = new List<IssueSeveritySchemeItemEN>(m_Items);
                return l.ToArray();
            }
            set
            {
                // Stores the array itself as the IList, which is fixed-size, so adding through
                // IssueSeveritySchemeItemsNH afterwards throws NotSupportedException.
                m_Items = value;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy as the items property does.
        /// </summary>
        public virtual List<ProjectEN> ApplicableProjects
        {
            get { return m_ProjectsAffected; }
            set { m_ProjectsAffected = value; }
        }
    }
}
