/*
 * Holds one entry of a field visibility scheme: which field it covers, whether that field is
 * custom, and the groups allowed to see it. FieldVisibilitySchemeEN.CanSeeField matches entries by
 * FieldID and IsCustomField and then checks the user against Groups.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(FieldVisibilitySchemeItemEN))]
    public class FieldVisibilitySchemeItemEN : BaseEN
    {
        private int m_SchemeItemID;
        private int m_SchemeID;
        private int m_FieldID;
        private bool m_IsCustomField;
        private IList<FieldVisibilitySchemeItemGroupEN> m_Groups;

        public FieldVisibilitySchemeItemEN()
        {
            m_SchemeItemID = 0;
            m_SchemeID= 0;
            // FieldID starts at 1, while every other ID starts at 0.
            m_FieldID = 1;
            m_IsCustomField = false;
            m_Groups = new List<FieldVisibilitySchemeItemGroupEN>();
        }

        #region Properties
        public int SchemeItemID
        {
            get { return m_SchemeItemID; }
            set { m_SchemeItemID = value; }
        }

        public int SchemeID
        {
            get { return m_SchemeID; }
            set { m_SchemeID = value; }
        }

        public int FieldID
        {
            get { return m_FieldID; }
            set { m_FieldID = value; }
        }

        public bool IsCustomField
        {
            get { return m_IsCustomField; }
            set { m_IsCustomField = value; }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual IList<FieldVisibilitySchemeItemGroupEN> Groups_Persist
        {
            get { return m_Groups; }
            set { m_Groups = value; }
        }
        /// <summary>
        /// Each read returns a new array, and each write copies the given array into a new list, so
        /// callers never hold the live list. Groups_Persist is the only path to it.
        /// </summary>
        public virtual FieldVisibilitySchemeItemGroupEN[] Groups
        {
            get {
                List<FieldVisibilitySchemeItemGroupEN> vl = new List<FieldVisibilitySchemeItemGroupEN>(this.m_Groups);
                return vl.ToArray();
            }
            set { m_Groups = new List<FieldVisibilitySchemeItemGroupEN>(value); }
        }
        #endregion
    }
}
