/*
 * Groups a set of issue types under a named scheme and records which projects the scheme applies
 * to. Each item pairs an issue type ID with an order value. The items are kept in a private list
 * that serializers see only as the IssueTypeSchemeItems array, while the project list is exposed
 * as the live list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(IssueTypeSchemeEN))]
    public class IssueTypeSchemeEN : BaseEN
    {
        private int m_IssueTypeSchemeID;
        private string m_SchemeName;
        private string m_SchemeDesc;
        private IList<IssueTypeSchemeItemEN> m_IssueTypeSchemeItemEN;
        private List<ProjectEN> m_ProjectsAffected;

        public IssueTypeSchemeEN()
        {
            m_IssueTypeSchemeID = 0;
            m_SchemeName = "";
            m_SchemeDesc = "";
            m_IssueTypeSchemeItemEN = new List<IssueTypeSchemeItemEN>();
            m_ProjectsAffected = new List<ProjectEN>();
        }

        #region Properties
        
        public int IssueTypeSchemeID
        {
            get { return m_IssueTypeSchemeID; }
            set { m_IssueTypeSchemeID = value; }
        }

        public string SchemeName
        {
            get { return m_SchemeName; }
            // The name and the description pass through GeminiHelper.ReplaceSpurious before they
            // are stored.
            set { m_SchemeName = GeminiHelper.ReplaceSpurious(value); }
        }

        public string SchemeDescription
        {
            get { return m_SchemeDesc; }
            set { m_SchemeDesc = GeminiHelper.ReplaceSpurious(value); }
        }


        [XmlIgnore]
        [JsonIgnore]
        protected virtual IList<IssueTypeSchemeItemEN> IssueTypeSchemeItemsNH
        {
            get { return m_IssueTypeSchemeItemEN; }
            set { m_IssueTypeSchemeItemEN = value; }
        }
        /// <summary>
        /// Reads return a new array copy. Writes store the given array itself as the backing list,
        /// not a copy of it.
        /// </summary>
        public virtual IssueTypeSchemeItemEN[] IssueTypeSchemeItems
        {
            get {
                List<IssueTypeSchemeItemEN> nl = new List<IssueTypeSchemeItemEN>(this.m_IssueTypeSchemeItemEN);
                return nl.ToArray();
            }
            set { m_IssueTypeSchemeItemEN = value; }
        }
        
        /// <summary>
        /// Live list, so adding or removing projects through it changes this scheme.
        /// </summary>
        public virtual List<ProjectEN> ApplicableProjects
        {
            get { return m_ProjectsAffected; }
            set { m_ProjectsAffected = value; }
        }
        #endregion
    }
}
