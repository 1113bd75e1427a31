/*
 * Groups a set of issue priorities under a named scheme and records which projects the scheme
 * applies to. Each item ties a priority ID to an order value. The items sit in a private list that
 * serializers see only as the IssuePrioritySchemeItems array, while ApplicableProjects is handed
 * out as the live list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(IssuePrioritySchemeEN))]
    public class IssuePrioritySchemeEN : BaseEN
    {
        private int m_IssuePrioritySchemeID;
        private string m_SchemeName;
        private string m_SchemeDesc;
        private IList<IssuePrioritySchemeItemEN> m_IssuePrioritySchemeItemEN;
        private List<ProjectEN> m_ProjectsAffected;

        public IssuePrioritySchemeEN()
        {
            m_IssuePrioritySchemeID = 0;
            m_SchemeName = "";
            m_SchemeDesc = "";
            m_IssuePrioritySchemeItemEN = new List<IssuePrioritySchemeItemEN>();
            m_ProjectsAffected = new List<ProjectEN>();
        }

        #region Properties
        
        public int IssuePrioritySchemeID
        {
            get { return m_IssuePrioritySchemeID; }
            set { m_IssuePrioritySchemeID = value; }
        }

        public string SchemeName
        {
            get { return m_SchemeName; }
            // The name and the description both pass through GeminiHelper.ReplaceSpurious before
            // they are stored.
            set { m_SchemeName = GeminiHelper.ReplaceSpurious(value); }
        }

        public string SchemeDescription
        {
            get { return m_SchemeDesc; }
            set { m_SchemeDesc = GeminiHelper.ReplaceSpurious(value); }
        }


        [XmlIgnore]
        [JsonIgnore]
        protected virtual IList<IssuePrioritySchemeItemEN> IssuePrioritySchemeItemsNH
        {
            get { return m_IssuePrioritySchemeItemEN; }
            set { m_IssuePrioritySchemeItemEN = value; }
        }
        /// <summary>
        /// The getter returns a fresh array copy. The setter stores the given array itself as the
        /// backing list, so later edits to that array show up in the next read.
        /// </summary>
        public virtual IssuePrioritySchemeItemEN[] IssuePrioritySchemeItems
        {
            get {
                List<IssuePrioritySchemeItemEN> nl = new List<IssuePrioritySchemeItemEN>(this.m_IssuePrioritySchemeItemEN);
                return nl.ToArray();
            }
            set { m_IssuePrioritySchemeItemEN = value; }
        }
        
        /// <summary>
        /// Returns the live list, not a copy, so callers who add or remove projects change this
        /// scheme directly.
        /// </summary>
        public virtual List<ProjectEN> ApplicableProjects
        {
            get { return m_ProjectsAffected; }
            set { m_ProjectsAffected = value; }
        }
        #endregion
    }
}
