/*
 * Decides whether a user may see an issue field under a named visibility scheme. The scheme holds
 * items, each naming a field and whether it is custom, and each item lists global or project
 * groups. CanSeeField walks these and grants sight on the first group the user belongs to. A
 * scheme whose ID is 0 lets everyone see every field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable()]
    [XmlInclude(typeof(FieldVisibilitySchemeEN))]
    public class FieldVisibilitySchemeEN : BaseEN
    {
        private int m_SchemeID;
        private string m_SchemeName;
        private string m_SchemeDescription;

        /// <summary>
        /// Live item list. SchemeItems hands out copies of it, while
        /// FieldVisibilitySchemeItems_Persist exposes it directly to subclasses and is hidden from
        /// XML and JSON serializers.
        /// </summary>
        private IList<FieldVisibilitySchemeItemEN> m_SchemeItems;

        public FieldVisibilitySchemeEN()
        {
            m_SchemeID = 0;
            m_SchemeName = "";
            m_SchemeDescription = "";
            m_SchemeItems = new List<FieldVisibilitySchemeItemEN>();
        }

        #region Properties
        public int SchemeID
        {
            get { return m_SchemeID; }
            set { m_SchemeID = value; }
        }

        public string SchemeName
        {
            get { return m_SchemeName; }
            set { m_SchemeName = value; }
        }

        public string SchemeDescription
        {
            get { return m_SchemeDescription; }
            set { m_SchemeDescription = GeminiHelper.ReplaceSpurious(value); }
        }

        [XmlIgnore]
        [JsonIgnore]
        protected virtual IList<FieldVisibilitySchemeItemEN> FieldVisibilitySchemeItems_Persist
        {
            get { return m_SchemeItems; }
            set { m_SchemeItems = value; }
        }

        /// <summary>
        /// The getter builds a new array on each call, so editing that array leaves the scheme
        /// unchanged. The setter copies the given array into a new list, so later edits to the
        /// caller's array are not seen either.
        /// </summary>
        public virtual FieldVisibilitySchemeItemEN[] SchemeItems
        {
            get {
                List<FieldVisibilitySchemeItemEN> vl = new List<FieldVisibilitySchemeItemEN>(this.m_SchemeItems);
                return vl.ToArray();
            }
            set { m_SchemeItems = new List<FieldVisibilitySchemeItemEN>(value); }
        }
        #endregion

        #region Helper

        public bool CanSeeField(int projectID, UserEN user, int field, bool customField)
        {
            //if setting to none then allow all
            if (SchemeID == 0) return true;

            foreach (FieldVisibilitySchemeItemEN schemeItem in SchemeItems)
            {
                // Both the field ID and the custom flag must match, which keeps standard field 5
                // and custom field 5 apart. Example: an item for standard field 5 lists project
                // group 7, and the user is in group 7 of project 2, so CanSeeField(2, user, 5,
                // false) returns true.
                if (schemeItem.FieldID == field && schemeItem.IsCustomField == customField)
                {
                    foreach (FieldVisibilitySchemeItemGroupEN group in schemeItem.Groups)
                    {
                        // Member types other than these two are skipped. If no item or group
                        // matches, the loops end and false is returned.
                        switch (group.MemberType)
                        {
                            case GeminiConstant.SecurityMemberType.GlobalGroup:
                                if (user.IsInGlobalGroup(group.MemberID))
                                {
                                    return true;
                                }
                                break;
                            case GeminiConstant.SecurityMemberType.ProjectGroup:
                                if (user.IsInProjectGroup(group.MemberID, projectID))
                                {
                                    return true;
                                }
                                break;

                        }

                    }
                }
            }

            return false;
        }

        public bool CanSeeField(int projectID, UserEN user, GeminiConstant.IssueAttribute field)
        {
            //if setting to none then allow all
            if (SchemeID == 0) return true;

           return CanSeeField(projectID, user, (int) field, false);
        }

      

        #endregion

    }
}
