/*
 * Describes a user-defined field: its screen text, type code, validation limits and where its
 * lookup values come from. The constant sets map the shared type codes to the names that screens
 * and filters use. The computed IsList, IsCombo and IsStaticLookup properties derive a display
 * style from Type, CanMultiSelect and LookupStaticData. The default constructor sets every string
 * to empty and LookupData to an empty list, while the copy constructor copies field by field. Only
 * a Name with a value makes the entity valid for create or edit.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(CustomField))]
    public class CustomField : BaseEntity
    {
        /// <summary>
        /// Issue, Item and Items are aliases with the same value as Issues, so a field set with any
        /// of them compares equal to Issues. A field whose UsedIn is never set holds All, the first
        /// member.
        /// </summary>
        public enum UsedInType { All, Issues, Tests, IssuesAndTests, Project, Issue = Issues, Item = Issues, Items = Issues }

        /// <summary>
        /// The type codes of Constants (CUSTOM_FIELD_TYPE_*) under the names the screens use. The
        /// two multi-select names stand for the component (M) and version (V) lookups, so the
        /// lookup cases cover every lookup code (C, L, U, M, V); multi-select itself is the
        /// CanMultiSelect flag.
        /// </summary>
        public const string TYPE_SINGLELINE = Constants.CUSTOM_FIELD_TYPE_TEXT;
        public const string TYPE_MULTILINE = Constants.CUSTOM_FIELD_TYPE_RICHTEXT;
        public const string TYPE_DROPDWON = Constants.CUSTOM_FIELD_TYPE_COMBO;
        public const string TYPE_LISTBOX = Constants.CUSTOM_FIELD_TYPE_LIST;
        public const string TYPE_CHECKBOX = Constants.CUSTOM_FIELD_TYPE_CHECK;
        public const string TYPE_DATE = Constants.CUSTOM_FIELD_TYPE_DATE;
        public const string TYPE_ATTACHMENT = Constants.CUSTOM_FIELD_TYPE_ATTACHMENT;
        public const string TYPE_NUMERIC = Constants.CUSTOM_FIELD_TYPE_NUMERIC;
        public const string TYPE_USER = Constants.CUSTOM_FIELD_TYPE_USER;
        public const string TYPE_MULTI_SELECT = Constants.CUSTOM_FIELD_TYPE_COMPONENT;
        public const string TYPE_USER_MULTI_SELECT = Constants.CUSTOM_FIELD_TYPE_VERSION;

        /// <summary>
        /// Type codes under the names the item filters use. Attachment fields, which hold a link to
        /// their file, filter as text (Link).
        /// </summary>
        public static class CustomFieldType
        {
            public const string Text = Constants.CUSTOM_FIELD_TYPE_TEXT;
            public const string TextArea = Constants.CUSTOM_FIELD_TYPE_RICHTEXT;
            public const string Link = Constants.CUSTOM_FIELD_TYPE_ATTACHMENT;
            public const string Multichoice = Constants.CUSTOM_FIELD_TYPE_COMBO;
            public const string List = Constants.CUSTOM_FIELD_TYPE_LIST;
            public const string User = Constants.CUSTOM_FIELD_TYPE_USER;
            public const string Version = Constants.CUSTOM_FIELD_TYPE_VERSION;
            public const string Component = Constants.CUSTOM_FIELD_TYPE_COMPONENT;
            public const string Date = Constants.CUSTOM_FIELD_TYPE_DATE;
            public const string Numeric = Constants.CUSTOM_FIELD_TYPE_NUMERIC;
            public const string CheckBox = Constants.CUSTOM_FIELD_TYPE_CHECK;
        }

        /// <summary>
        /// A smaller set naming only the numeric, date and attachment codes, the same values as
        /// TYPE_NUMERIC, TYPE_DATE and TYPE_ATTACHMENT above.
        /// </summary>
        public static class Types
        {
            public const string Numeric = Constants.CUSTOM_FIELD_TYPE_NUMERIC;
            public const string Date = Constants.CUSTOM_FIELD_TYPE_DATE;
            public const string Attachment = Constants.CUSTOM_FIELD_TYPE_ATTACHMENT;
        }

        /// <summary>
        /// Starts every string at empty and LookupData at an empty list, so callers can test or
        /// append without null checks. CascadingParentField, MaxValue and MinValue start null, and
        /// MaxLen and TemplateId start at 0.
        /// </summary>
        public CustomField()
        {
            Name = string.Empty;
            ScreenLabel = string.Empty;
            ScreenDescription = string.Empty;
            ScreenTooltip = string.Empty;
            RegularExpression = string.Empty;
            Type = string.Empty;
            LookupName = string.Empty;
            CascadingParentField = null;
            CascadingLookupValueField = string.Empty;
            LookupValueField = string.Empty;
            LookupTextField = string.Empty;
            LookupSortField = string.Empty;
            ExistingData = string.Empty;
            ExistingDataFormatted = string.Empty;
            LookupData = new List<CustomFieldLookupData>();
            LookupStaticData = string.Empty;
            ListLimiter = string.Empty;
        }

        /// <summary>
        /// Copies every property declared here except UsedIn, which the copy leaves at All.
        /// LookupData becomes a new list holding the same entry objects. Adding or removing entries
        /// on the copy leaves the source list alone, but editing an entry changes both. A source
        /// with a null LookupData makes the List constructor throw.
        /// </summary>
        public CustomField(CustomField source) {
            Id = source.Id;
            Name = source.Name;
            ScreenLabel = source.ScreenLabel;
            ScreenDescription = source.ScreenDescription;
            ScreenTooltip = source.ScreenTooltip;
            RegularExpression = source.RegularExpression;
            Type = source.Type;
            LookupName = source.LookupName;
            CascadingParentField = source.CascadingParentField;
            CascadingLookupValueField = source.CascadingLookupValueField;
            LookupValueField = source.LookupValueField;
            LookupTextField = source.LookupTextField;
            LookupSortField = source.LookupSortField;
            ExistingData = source.ExistingData;
            ExistingDataFormatted = source.ExistingDataFormatted;            
            LookupData = new List<CustomFieldLookupData>(source.LookupData);
            LookupStaticData = source.LookupStaticData;
            ListLimiter = source.ListLimiter;
            UseStaticData = source.UseStaticData;
            MaxLen = source.MaxLen;
            MaxValue = source.MaxValue;
            MinValue = source.MinValue;
            ProjectIdFilter = source.ProjectIdFilter;
            RegularExpression = source.RegularExpression;
            ShowInAttributes = source.ShowInAttributes;
            TemplateId = source.TemplateId;
            CanFilter = source.CanFilter;
            CanMultiSelect = source.CanMultiSelect;
            AllowNoSelection = source.AllowNoSelection;
            AutoComplete = source.AutoComplete;
        }

        public UsedInType UsedIn { get; set; }

        public string Name { get; set; }
        public string ScreenLabel { get; set; }
        public string ScreenDescription { get; set; }
        public string ScreenTooltip { get; set; }
        public int MaxLen { get; set; }
        public bool CanMultiSelect { get; set; }
        public bool CanFilter { get; set; }
        public string RegularExpression { get; set; }
        public string Type { get; set; }
        public string LookupName { get; set; }
        public int? CascadingParentField { get; set; }
        public string CascadingLookupValueField { get; set; }
        public string LookupValueField { get; set; }        
        public string LookupTextField { get; set; }
        public string LookupSortField { get; set; }
        public List<CustomFieldLookupData> LookupData { get; set; }
        public string ExistingData { get; set; }
        public string ExistingDataFormatted { get; set; }
        public bool UseStaticData { get; set; }
        public int TemplateId { get; set; }
        public bool ProjectIdFilter { get; set; }
        public bool ShowInAttributes { get; set; }
        public string LookupStaticData { get; set; }
        public double? MaxValue { get; set; }
        public double? MinValue { get; set; }
        public string ListLimiter { get; set; }
        public bool AllowNoSelection { get; set; }
        public bool AutoComplete { get; set; }

        /// <summary>
        /// Computed from Type and CanMultiSelect and kept out of XML. Type L is always a list,
        /// while M, V and U are a list only when CanMultiSelect is set. For example, Type U with
        /// CanMultiSelect true gives true here and false in IsCombo.
        /// </summary>
        [XmlIgnore]
        public bool IsList { get { return Type == "L" || ((Type == "M" || Type == "V" || Type == "U") && CanMultiSelect); } }

        /// <summary>
        /// Mirrors IsList for the lookup codes: C is always a combo, and M, V or U is one only when
        /// CanMultiSelect is not set. For any Type at most one of IsList and IsCombo is true, and
        /// any other code, such as an empty Type, makes both false.
        /// </summary>
        [XmlIgnore]
        public bool IsCombo { get { return Type == "C" || ((Type == "M" || Type == "V" || Type == "U") && !CanMultiSelect); } }

        /// <summary>
        /// Decided by LookupStaticData having a value, not by the UseStaticData flag, so the two
        /// can disagree.
        /// </summary>
        [XmlIgnore]
        public bool IsStaticLookup { get { return LookupStaticData.HasValue(); } }

        /// <summary>
        /// Create and edit apply the same rule: a Name with a value is the only requirement, and
        /// lookup settings and limits are not checked.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return Name.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return Name.HasValue();
        }
    }
}
