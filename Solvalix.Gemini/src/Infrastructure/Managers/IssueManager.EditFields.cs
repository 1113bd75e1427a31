/*
 * Builds the form model for creating a new item (id 0) or editing an existing one, including the
 * case of a single field edited inline. For a new item it first picks a project and type the user
 * may create in, then applies posted values and type defaults. It then makes sure the type belongs
 * to the project's template and converts each visible screen field into a field model. Hidden
 * fields for the previous type, the originator type and originator data are added, and an
 * organization field is put first. UserContext.Project is changed along the way to match the
 * item's project.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;

using Solvalix.Foundation.Commons.Extensions;

using DotNetOpenAuth.OAuth2;

using HtmlAgilityPack;

using Ionic.Zip;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NHibernate.Linq;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Returns a form with PermissionDenied set when the user may not create or edit. Returns
        /// null when property names a field the screen does not contain. Otherwise returns the
        /// populated form; when property is given, only that one field plus the hidden and
        /// organization fields are included.
        /// </summary>
        public override FormModel GetEditFields(BaseController controller, ProjectTemplatePageType pageType, int id, HttpRequestBase request, bool isInlineEdit, bool includeProjectsField = false, string property = null)
        {
            FormModel form = new FormModel(id.ToString());

            List<Pair<string, string>> discardedFields;
            
            ProjectDto project = null;

            // An id of 0 means a new, unsaved item, so nothing is loaded.
            IssueDto issue = id == 0 ? new IssueDto() : Get(id);

            // Items without an organization fall back to the user's default organization; this
            // value later preselects the organization field.
            int orgId = issue.Entity.OrganizationId != null ? (int)issue.Entity.OrganizationId : UserContext.User.DefaultOrganization.Id;

            if (id == 0)
            {
                // A new item takes the current project if there is one, otherwise the first active
                // project.
                if (UserContext.Project.Entity.Id != 0)
                {
                    issue.Entity.ProjectId = UserContext.Project.Entity.Id;
                    project = UserContext.Project;
                }
                else
                {
                    List<ProjectDto> projects = _projectManager.GetActive();

                    if (projects.Count == 0)
                    {
                        return new FormModel("") { PermissionDenied = true };
                    }

                    project = projects[0];

                    issue.Entity.ProjectId = project.Entity.Id;
                }

                // When creation is not allowed in the chosen project, the first active project
                // that allows it is used instead. ProjectId stays unchanged only when no active
                // project allowed creation, and that case is denied below.
                if (!UserContext.PermissionsManager.CanCreateItem(project.Entity))
                {
                    List<ProjectDto> projects = _projectManager.GetActive();

                    foreach (ProjectDto p in projects)
                    {
                        if (UserContext.PermissionsManager.CanCreateItem(p.Entity))
                        {
                            issue.Entity.ProjectId = p.Entity.Id;
                            break;
                        }
                    }

                    if (issue.Entity.ProjectId == project.Entity.Id)
                    {
                        return new FormModel("") { PermissionDenied = true };
                    }
                }

                // A Type value in the request preselects the item type before defaults are
                // applied.
                var defaultType = controller.Request["Type"];

                if (defaultType.HasValue())
                {
                    issue.Entity.TypeId = defaultType.ToInt();
                }

                issue.Entity = SetDefaultValues(issue, issue.Entity.TypeId).Entity;
            }
            else if (!UserContext.PermissionsManager.CanEditItem(issue))
            {
                return new FormModel("") { PermissionDenied = true };
            }

            // Records the project before posted edits are applied, so a project change made on the
            // form can be detected below.
            int currentProject = issue.Entity.ProjectId;

            // Merges the posted form values into the issue.
            issue = GetEdits(pageType, request, issue, includeProjectsField, out discardedFields);
            issue.CustomFields = UserContext.Issue.CustomFields;

            // Because && binds tighter than ||, defaults are reapplied when the project changed or
            // when a posted prevType is present and its defaults differ from the new type's.
            // Example: prevType 3, new type 5, differing defaults, so they are reapplied; a change
            // of project alone also triggers it.
            if (id == 0 && _hasTypeDefaults)
            {
                issue.Entity = SetDefaultValues(issue, issue.Entity.TypeId).Entity;
            }
            else if (id == 0)
            {
                int prevType = controller.Request.Form["prevType"].ToInt();

                if (prevType != 0 && project != null && project.DefaultValues[prevType] != project.DefaultValues[issue.Entity.TypeId] || currentProject != issue.Entity.ProjectId)
                {
                    issue.Entity = SetDefaultValues(issue, issue.Entity.TypeId).Entity;
                }
            }

            // Later permission and field lookups read UserContext.Project, so it must follow the
            // item's possibly changed project.
            if (issue.Entity.ProjectId != UserContext.Project.Entity.Id)
            {
                UserContext.Project = _projectManager.Get(issue.Entity.ProjectId);
            }

            List<IssueTypeDto> types = _metaManager.TypeGetAll(_projectManager.Get(issue.Entity.ProjectId).Entity.TemplateId);

            // The current type may belong to another template after a project change. It is then
            // mapped to a type with the same label, ignoring case; failing that, to the default
            // type, and finally to the template's first type.
            if (types.Find(t => t.Entity.Id == issue.Entity.TypeId) == null)
            {
                IssueTypeDto oldType = _metaManager.TypeGet(issue.Entity.TypeId);

                IssueTypeDto newType = types.Find(t => String.Compare(t.Entity.Label, oldType.Entity.Label, true) == 0);

                if (newType == null)
                {
                    issue.Entity.TypeId = GetDefaultTypeId(issue.Entity);

                    if (types.Find(t => t.Entity.Id == issue.Entity.TypeId) == null && types.Count > 0)
                    {
                        issue.Entity.TypeId = types[0].Entity.Id;
                    }
                }
                else
                {
                    issue.Entity.TypeId = newType.Entity.Id;
                }
            }

            IssueTypeDto type = _metaManager.TypeGet(issue.Entity.TypeId);

            // For a new item, a type the user cannot create is swapped for the first creatable
            // type of the template; if none is creatable, the type is left as it is.
            if (id == 0 && !UserContext.PermissionsManager.CanDoItemTypeAction(ItemAction.Create, type, issue.Entity.ProjectId))
            {
                foreach (IssueTypeDto t in types)
                {
                    if (UserContext.PermissionsManager.CanDoItemTypeAction(ItemAction.Create, t, issue.Entity.ProjectId))
                    {
                        issue.Entity.TypeId = t.Entity.Id;
                        type = t;
                        break;
                    }
                }
            }

            // New items use the create screen and existing items use the edit screen.
            List<ScreenField> screenFields = id == 0 ? type.Entity.Screen.Create : type.Entity.Screen.Edit;

            ItemAction action = id == 0 ? ItemAction.Create : ItemAction.Update;

            // The project field is not part of the screen definition, so it is built separately
            // and added ahead of the screen fields.
            if (id == 0 || includeProjectsField)
            {
                BaseFieldModel field = GetField(action, new ScreenField() { Id = ((int)ItemAttributeVisibility.ProjectId).ToString(), Type = ScreenField.FieldType.Field }, issue.Entity.ProjectId, issue, controller, includeProjectsField);

                if (field != null && field.TemplateFile.HasValue())
                {
                    form.Fields.Add(new Pair<string, BaseFieldModel>(field.Title, field));
                }
            }

            var visibility = issue.Entity.Visibility;

            // The type field must appear alongside the project field. If the screen lacks it, the
            // list is copied before adding it so the type's own screen list is not altered.
            // Sequence -999 marks it to skip the visibility checks in the loop below.
            if (includeProjectsField)
            {
                ScreenField typeSF = screenFields.Find(s => s.Type == ScreenField.FieldType.Field && String.Compare(s.Id, ((int)ItemAttributeVisibility.Type).ToString(), StringComparison.InvariantCultureIgnoreCase) == 0);

                if (typeSF == null)
                {
                    screenFields = new List<ScreenField>(screenFields);

                    screenFields.Add(new ScreenField() { Id = ((int)ItemAttributeVisibility.Type).ToString(), Type = ScreenField.FieldType.Field,  ProjectGroups = new List<int>() { 1 }, Label = LocalizationHelper.GetResource(UserContext, ResourceKeys.Type), Sequence = -999 });
                }
            }

            if (property.HasValue())
            {
                ScreenField fieldFound = null;

                // Any comma-separated id in the custom field details that resolves to a custom
                // field stored on the issue ends the search. If the screen has no matching field,
                // fieldFound stays null.
                if (IssueFieldsHelper.IsCustomField(property))
                {
                    string cfdetails = IssueFieldsHelper.GetCustomFieldDetails(property);

                    string[] details = cfdetails.Split(',');

                    foreach (string d in details)
                    {
                        if (d.HasValue())
                        {
                            CustomFieldDto cf = _customFieldManager.Get(d.ToInt());

                            if (cf != null)
                            {
                                CustomFieldDataDto customField = issue.CustomFields.Find(c => c.Name == cf.Entity.Name);

                                if (customField != null)
                                {
                                    fieldFound = screenFields.Find(f => f.Type == ScreenField.FieldType.CustomField && f.Id == customField.Entity.CustomFieldId.ToString());
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Standard fields are matched by comparing both ids as ItemAttributeVisibility
                    // values.
                    fieldFound = screenFields.Find(f => f.Type == ScreenField.FieldType.Field && f.Id.ToEnum<ItemAttributeVisibility>() == property.ToEnum<ItemAttributeVisibility>());
                }

                if (fieldFound == null)
                {
                    return null;
                }

                // In single-property mode, only the matched field is rendered.
                screenFields = new List<ScreenField>();

                screenFields.Add(fieldFound);
            }

            UserContext.Project = _projectManager.Get(issue.Entity.ProjectId);

            foreach (ScreenField field in screenFields)
            {
                // Visibility is forced to System during the permission checks and then restored to
                // the saved value before the field model is built.
                issue.Entity.Visibility = (int)ItemVisibility.System;

                if (field.Sequence != -999)
                {
                    // A field must be visible for Search and also for the create or update action;
                    // otherwise it is skipped.
                    if (!UserContext.PermissionsManager.CanSeeAttribute(ItemAction.Search, field, issue.Project, issue))
                    {
                        continue;
                    }

                    ItemAction visAction = id == 0 ? ItemAction.Create : ItemAction.Update;

                    if (!UserContext.PermissionsManager.CanSeeAttribute(visAction, field, issue.Project, issue))
                    {
                        continue;
                    }
                }

                issue.Entity.Visibility = visibility;

                BaseFieldModel model = GetField(action, field, issue.Entity.ProjectId, issue, controller, includeProjectsField, isInlineEdit);

                if (model != null && model.TemplateFile.HasValue())
                {
                    form.Fields.Add(new Pair<string, BaseFieldModel>(model.Title, model));

                    // A hidden prevType field echoes the rendered type value, so the next post can
                    // compare it with the chosen type when deciding whether to reapply defaults.
                    if (field.Type == ScreenField.FieldType.Field && String.Compare(model.Id, "Type", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        TextBoxFieldModel prevType = new TextBoxFieldModel();
                        prevType.Hidden = true;
                        prevType.Value = model.Value;
                        prevType.Id = "prevType";
                        prevType.Title = "prevType";
                        form.Fields.Add(new Pair<string, BaseFieldModel>(prevType.Title, prevType));
                    }
                }
            }

            // Restores visibility, since the last loop pass may have ended on a skipped field
            // while it was still set to System.
            issue.Entity.Visibility = visibility;

            // A hidden sourcetype field always carries the originator type.
            TextBoxFieldModel advFlag = new TextBoxFieldModel();
            advFlag.Id = ((int)ItemAttributeVisibility.OriginatorType) + "_Type";
            advFlag.Title = "sourcetype";
            advFlag.Value = issue.Entity.OriginatorType.ToString();
            advFlag.Hidden = true;

            form.Fields.Add(new Pair<string, BaseFieldModel>(advFlag.Title, advFlag));

            // Originator data is added as a hidden field only when the screen did not already
            // render the originator field.
            if (form.Fields.Find(f => f.Value.Id == ((int)ItemAttributeVisibility.OriginatorType).ToString()) == null)
            {
                TextBoxFieldModel advFlagData = new TextBoxFieldModel();
                advFlagData.Id = ((int)ItemAttributeVisibility.OriginatorType).ToString();
                advFlagData.Required = false;
                advFlagData.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Source);
                advFlagData.Value = issue.Entity.OriginatorData;
                advFlagData.Hidden = true;
                form.Fields.Add(new Pair<string, BaseFieldModel>(advFlagData.Title, advFlagData));
            }

            // The organization field is inserted at index 0: a combo box when the user has several
            // organizations, a hidden field when there is exactly one, and nothing when there are
            // none.
            if (UserContext.User.Organizations.Count > 1)
            {
                ComboBoxFieldModel organization = new ComboBoxFieldModel()
                {
                    Title = GetResource(ResourceKeys.Organization),
                    Values = UserContext.User.Organizations.Select(o => new ListItem() { ItemId = o.Id.ToString(), ItemText = o.Name }).ToList(),
                    Id = ((int)ItemAttributeVisibility.Organization).ToString(),
                    Value = orgId.ToString()
                };

                form.Fields.Insert(0, new Pair<string, BaseFieldModel>() { Key = GetResource(ResourceKeys.Organization), Value = organization });
            }
            else if (UserContext.User.Organizations.Count == 1)
            {
                BaseFieldModel organization = new BaseFieldModel() { Hidden = true, Value = orgId.ToString(), Id = ((int)ItemAttributeVisibility.Organization).ToString() };
                form.Fields.Insert(0, new Pair<string, BaseFieldModel>() { Key = GetResource(ResourceKeys.Organization), Value = organization });
            }

            return form;
        }
    }
}
