using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Permissions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// One column in a user's issue list, ordered by Sequence.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(UserIssuesView))]
    public class UserIssuesView : BaseEntity
    {        
        public int UserId { get; set; }

        public int? ProjectId { get; set; }

        public ItemAttributeVisibility? Attribute { get; set; }

        public string CustomFieldId { get; set; }

        public string AppId { get; set; }

        public string ControlId { get; set; }

        public int Sequence { get; set; }

        public ProjectTemplatePageType ViewType { get; set; }

        /// <summary>
        /// Not stored: while the grid edits a view, a column the user took out, a column the system
        /// put in rather than the user, and a column kept in the saved view.
        /// </summary>
        public bool Removed { get; set; }

        public bool Forced { get; set; }

        public bool Saved { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        /// <summary>
        /// A widget needs both AppId and ControlId; either one alone does not count.
        /// </summary>
        public bool IsWidget
        {
            get { return AppId.HasValue() && ControlId.HasValue(); }
        }

        /// <summary>
        /// True when a custom field id is present; this does not exclude Attribute also being set.
        /// </summary>
        public bool IsCustomField
        {
            get { return CustomFieldId.HasValue(); }
        }
    }
}
