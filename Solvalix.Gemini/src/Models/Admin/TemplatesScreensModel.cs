/*
 * Holds the data behind the screen-fields admin page and the records posted back from it. Each
 * screen has Create, Edit and View containers, and each container splits its field options into
 * Attributes and Content lists. Options sort by the field's Sequence, then by its Label.
 * PersistedFields decodes the posted field ids, whose "create-", "edit-" or "view-" prefix says
 * which screen a field belongs to.
 */
using Solvalix.Gemini.Commons.Meta;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    using Foundation.Commons.Extensions;

    public class ScreenFieldContainerModel
    {
        public List<ScreenFieldOptionsModel> Attributes { get; set; }

        public List<ScreenFieldOptionsModel> Content { get; set; }

        public ScreenFieldContainerModel()
        {
            // Both lists start empty, so callers can add to them without null checks.
            Attributes = new List<ScreenFieldOptionsModel>();

            Content = new List<ScreenFieldOptionsModel>();
        }
    }

    public class ScreenFieldOptionsModel : System.Collections.IComparer, IComparable<ScreenFieldOptionsModel>, IComparable
    {
        public bool Checked { get; set; }

        public ScreenField Field { get; set; }

        public string AppName { get; set; }

        #region Sorting

        public int Compare(object x, object y)
        {
            return Compare(x as ScreenFieldOptionsModel, y as ScreenFieldOptionsModel);
        }

        public int Compare(ScreenFieldOptionsModel x, ScreenFieldOptionsModel y)
        {
            // A null x sorts after y, and a null y sorts after a non-null x.
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            // Example: sequences 2 and 5 give a negative result, so the first field comes ahead.
            // Only equal sequences reach the label comparison.
            var sequenceCompare = x.Field.Sequence.CompareTo(y.Field.Sequence);

            if (sequenceCompare != 0)
            {
                return sequenceCompare;
            }

            // If sequence numbers are the same value, fall back on alphabetically sorting by title.
            if (x.Field.Label == null)
            {
                return y.Field.Label == null ? 0 : 1;
            }

            if (y.Field.Label == null)
            {
                return -1;
            }

            return x.Field.Label.CompareTo(y.Field.Label);
        }

        public int CompareTo(object obj)
        {
            // An object that isn't a ScreenFieldOptionsModel becomes null, so this instance sorts
            // ahead of it.
            return CompareTo(obj as ScreenFieldOptionsModel);
        }

        public int CompareTo(ScreenFieldOptionsModel other)
        {
            return Compare(this, other);
        }

        #endregion
    }

    public class TemplatesScreensModel : BaseAdminModel
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public SelectList ReferenceScreens { get; set; }

        public ScreenFieldContainerModel Create { get; set; }

        public ScreenFieldContainerModel Edit { get; set; }

        public ScreenFieldContainerModel View { get; set; }

        public MultiSelectList GlobalGroups { get; set; }

        public MultiSelectList ProjectGroups { get; set; }

        public TemplatesScreensModel() : base()
        {
            // All three screens start with empty containers, so views can render them before any
            // fields are added.
            this.Create = new ScreenFieldContainerModel();
            this.Edit = new ScreenFieldContainerModel();
            this.View = new ScreenFieldContainerModel();
        }
    }

    public class PersistedFields
    {
        public string Id { get; set; }
        public string GlobalGroups { get; set; }
        public string ProjectGroups { get; set; }
        public string Type { get; set; }
        public bool Required { get; set; }

        public string ActualId
        {
            get
            {
                if (IsCreate)
                {
                    // "create-" is seven characters, while "edit-" and "view-" are five; for
                    // example, "create-42" and "view-42" both give "42". An Id shorter than the
                    // stripped length makes Substring throw.
                    return Id.Substring(7);
                }

                return Id.Substring(5);
            }
        }

        public ScreenField.FieldType ActualType
        {
            get
            {
                // The Type text is converted to a ScreenField.FieldType through ToEnum, passing
                // the enum's default value.
                return Type.ToEnum(default(ScreenField.FieldType));
            }
        }

        public bool IsCreate
        {
            get
            {
                // The prefix checks are case-sensitive, so "Create-" matches none of the three.
                return Id.StartsWith("create-", StringComparison.InvariantCulture);
            }
        }

        public bool IsEdit
        {
            get
            {
                return Id.StartsWith("edit-", StringComparison.InvariantCulture);
            }
        }

        public bool IsView
        {
            get
            {
                return Id.StartsWith("view-", StringComparison.InvariantCulture);
            }
        }
    }
}
