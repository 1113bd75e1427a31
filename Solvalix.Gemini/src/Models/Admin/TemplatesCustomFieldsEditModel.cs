/*
 * Builds the option lists for the template custom-field editor: the field type, the cascading
 * parent field and the user, component and version restrictions. Both constructors assign the
 * controller first, because the parent and restriction lists are read through it. The second
 * constructor also takes the edited field, so that its current values come preselected. For an
 * existing field, the parent list leaves out the field itself and every field that cascades from
 * it, directly or further down, so none of them can be chosen as its parent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using System;
using System.Collections;
using System.Globalization;
using System.Web;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesCustomFieldsEditModel : TemplatesBaseModel
    {        
        /// <summary>
        /// GetParentFields and GetLimitList use this to reach the custom-field and project-group
        /// managers, so it must be assigned before they run.
        /// </summary>
        readonly BaseController _controller;        
        
        public TemplatesCustomFieldsEditModel(BaseController controller, int templateId)
        {            
            _controller = controller;
            // A new, blank field. With no field passed on, nothing in the type, parent, component
            // or version lists is marked selected.
            CustomField = new CustomField();
            FieldTypes = GetFieldTypes();
            ParentField = GetParentFields(templateId);
            GetLimitList();
        }

        public TemplatesCustomFieldsEditModel(CustomField field, BaseController controller, int templateId)
        {
            _controller = controller;
            CustomField = field;

            FieldTypes = GetFieldTypes(field);
            ParentField = GetParentFields(templateId, field);
            GetLimitList(field);
        }

        public List<SelectListItem> GetParentFields(int templateId, CustomField field=null)
        {
            // Only dropdown ("C") and multi-select ("L") fields are offered as cascading parents;
            // fields of any other type never appear in the list.
            var allFields = _controller.CustomFieldManager.GetTemplateCustomFields(templateId).Where(cf => cf.Entity.Type == "C" || cf.Entity.Type == "L");
            var ignoreFields = new List<int>();
            // A new field has no dependents yet, so nothing is excluded.
            if (field != null)
            {
                ignoreFields = GetDependentFields(field, allFields);
            }


            // Each remaining field becomes an option whose value is its id, formatted in invariant
            // culture. The option the edited field already names as its parent is marked selected.
            var fields = allFields.Where(cf => !ignoreFields.Contains(cf.Entity.Id))
            .Select(cf => new SelectListItem
            {
                Text = cf.Entity.Name,
                Value = cf.Entity.Id.ToString(CultureInfo.InvariantCulture),
                Selected = field != null && field.CascadingParentField == cf.Entity.Id
            })
            .ToList();

            // The "Not Cascading" choice always sits first, with value 0.
            fields.Insert(0, new SelectListItem { Text = "Not Cascading", Value = "0" });

            return fields;
        }

        /// <summary>
        /// Collects the given field's id and then, recursively, the ids of every field whose parent
        /// is that field, and their children in turn. Example: if field 7 has parent 5 and field 9
        /// has parent 7, starting at 5 yields [5, 7, 9]. Only fields in the passed collection are
        /// followed, so here the walk stops at any descendant that is not a dropdown or
        /// multi-select field.
        /// </summary>
        private List<int> GetDependentFields(CustomField field, IEnumerable<CustomFieldDto> customFieldDtos)
        {
            var ignoreFields = new List<int>();
            // The field itself is excluded too, so it cannot be offered as its own parent.
            ignoreFields.Add(field.Id);
            var dependentFields = customFieldDtos.Where(cf => cf.Entity.CascadingParentField == field.Id);
            foreach (var dependentField in dependentFields)
            {
                ignoreFields.AddRange(GetDependentFields(dependentField.Entity, customFieldDtos));
            }
            return ignoreFields;
        }

        /// <summary>
        /// This is static so that the list page model can reuse it. Each option's value is the
        /// one-letter type code stored in CustomField.Type, and the option whose code equals the
        /// given field's type is selected. With no field, the type is empty and no option matches.
        /// </summary>
        public static List<SelectListItem> GetFieldTypes(CustomField field = null)
        {
            string type = "";

            if (field != null)
                type = field.Type;

            return new List<SelectListItem>
                                          {new SelectListItem()
                                               {
                                                   Text = "Textbox",
                                                   Value = "T",
                                                   Selected = type == "T"
                                               },
                                           new SelectListItem()
                                               {
                                                   Text = "Rich Textbox",
                                                   Value = "R",
                                                   Selected = type == "R"
                                               },
                                           new SelectListItem
                                               {
                                                   Text = "Numeric",
                                                   Value = "N",
                                                   Selected = type == "N"
                                               },
                                           new SelectListItem
                                               {
                                                 Text = "Dropdown List",
                                                   Value = "C",
                                                   Selected = type == "C"
                                               },
                                           new SelectListItem
                                               {
                                                   Text = "Multi Select List",
                                                   Value = "L",
                                                   Selected = type == "L"
                                               },
                                           new SelectListItem
                                               {
                                                   Text = "Checkbox",
                                                   Value = "Y",
                                                   Selected = type == "Y"
                                               },
                                           new SelectListItem
                                               {
                                                  Text = "Date Picker",
                                                   Value = "D",
                                                   Selected = type == "D"
                                               },
                                           new SelectListItem
                                               {
                                            Text = "Attachment",
                                                   Value = "A",
                                                   Selected = type == "A"
                                               },
                                           new SelectListItem
                                               {
                                            Text = "Version Picker",
                                                   Value = "V",
                                                   Selected = type == "V"
                                               },
                                           new SelectListItem
                                               {
                                            Text = "Component Picker",
                                                   Value = "M",
                                                   Selected = type == "M"
                                               },
                                           new SelectListItem()
                                               {
                                               Text = "User Picker",
                                                   Value = "U",
                                                   Selected = type == "U"
                                               }
                                          };
        }

        /// <summary>
        /// A single ListLimiter string serves all three restriction lists. Each list marks as
        /// selected whichever option the limiter matches. With no field, the limiter is empty.
        /// </summary>
        private void GetLimitList(CustomField field = null)
        {
            //users, versions & components
            string limiter = "";

            if (field != null)
                limiter = field.ListLimiter;

            // User restrictions are built from the project groups, and GroupsHelper decides how
            // the limiter selects among them.
            UserRestrictions = GroupsHelper.GetGroupDropDown(limiter, _controller.ProjectGroupManager.GetAll());

            // Components can be limited to all, locked or unlocked ones.
            ComponentRestrictions = new List<SelectListItem>
                                         {new SelectListItem
                                              {
                                                   Text = "All",
                                                   Value = "ALL",
                                                   Selected = limiter == "ALL"
                                               },
                                           new SelectListItem
                                               {
                                                   Text = "Locked",
                                                   Value = "L",
                                                   Selected = limiter == "L"
                                               },
                                           new SelectListItem
                                               {
                                               Text = "Unlocked",
                                                   Value = "U",
                                                   Selected = limiter == "U"
                                               }
                                          };

            // Versions can be limited by their archived and released state, with each code pairing
            // the two; for example, "UR" is labelled unarchived and released.
            VersionRestrictions = new List<SelectListItem>
                                         {new SelectListItem
                                              {
                                                   Text = "All",
                                                   Value = "L",
                                                   Selected = limiter == "ALL"
                                               },
                                           new SelectListItem
                                               {
                                                   Text = "Unarchived, Unreleased",
                                                   Value = "UU",
                                                   Selected = limiter == "UU"
                                               },
                                           new SelectListItem
                                               {
                                               Text = "Unarchived, Released",
                                                   Value = "UR",
                                                   Selected = limiter == "UR"
                                               },
                                           new SelectListItem
                                               {
                                               Text = "Archived, Unreleased",
                                                   Value = "AU",
                                                   Selected = limiter == "AU"
                                               },
                                           new SelectListItem
                                               {
                                               Text = "Archived, Released",
                                                   Value = "AR",
                                                   Selected = limiter == "AR"
                                               }
                                          };
        }

        /// <summary>
        /// The field being edited, which is blank for a new one.
        /// </summary>
        public CustomField CustomField { get; set; }

        public IEnumerable<SelectListItem> FieldTypes { get; set; }

        /// <summary>
        /// Always begins with the "Not Cascading" entry, followed by the eligible parent fields.
        /// </summary>
        public IEnumerable<SelectListItem> ParentField { get; set; }

        public IEnumerable<SelectListItem> ComponentRestrictions { get; set; }

        public IEnumerable<SelectListItem> VersionRestrictions { get; set; }

        public IEnumerable<SelectListItem> UserRestrictions { get; set; }
    }
}
