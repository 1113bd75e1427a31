/*
 * Drives the admin screens for a template's custom fields and for the rows of their lookup lists,
 * choosing which by the request values it reads. When "customfieldid" or a null property is
 * present, the calls act on one lookup row; otherwise they act on the custom field record itself.
 * After each insert, update or delete of a lookup row, the custom-field cache is invalidated
 * locally and its cache key is posted to every other web node. The lookup grid in Add and Editor
 * is built the same way: rows are loaded and given project names and parent-row text taken from
 * GetCustomFieldParentLookupData.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using static Solvalix.Gemini.Infrastructure.BaseController;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesCustomFieldsModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Global admins always pass. Others must be Administrator on the project named by
        /// "projectId". A missing or non-numeric value becomes 0, and the projectId &gt; 0 test
        /// then stops the project entity from being read.
        /// </summary>
        public override bool CanAccess()
        {
            int projectId = Controller.Request["projectId"].ToInt(0);
            var project = Controller.ProjectManager.Get(projectId);
            return Controller.UserContext.User.IsGlobalAdmin || (projectId > 0 && Controller.UserContext.PermissionsManager.IsInRole(project.Entity, Roles.Administrator));
        }

        /// <summary>
        /// Fills the template drop-down with GetTemplateId() preselected. It lists only the custom
        /// fields whose TemplateId matches that template.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            var model = new TemplatesCustomFieldsModel();

            var templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            model.CustomFields = Controller.GeminiContext.CustomFields.GetAll().FindAll(m => m.TemplateId == GetTemplateId());
            return model;
        }

        /// <summary>
        /// A null property means "id" is a lookup row key, not a custom field id. The field comes
        /// from "customfieldid" and the column from "cfproperty". A key that is not found gives an
        /// empty string.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            if (property == null)
            {
                var customField = Controller.CustomFieldManager.Get(Controller.Request["customfieldid"].ToInt());
                // Loads with no project filter, so a row restricted to any project can still be
                // found by its key.
                customField.Entity.LookupData = Controller.CustomFieldManager.LoadLookup(customField.Entity, null);

                var result = string.Empty;
                var data = customField.Entity.LookupData.Find(c => c.Key == id.ToString());

                if (data == null)
                    return string.Empty;

                if (Controller.Request["cfproperty"] == "description")
                    result = data.Value;
                else if (Controller.Request["cfproperty"] == "projectid")
                {
                    var projects = Controller.Cache.Projects.GetAll();

                    // Builds a quoted object of every cached project plus a 'selected' entry, e.g.
                    // {'1':'Alpha','2':'Beta','selected': '2'} for a row with ProjectId 2, or 0
                    // when the row has none. The closing brace is written by the doubled }} in the
                    // last format string.
                    var sb = new StringBuilder("{");

                    foreach (var project in projects)
                        sb.AppendFormat("'{0}':'{1}',", project.Id, project.Name);

                    sb.AppendFormat("'selected': '{0}'}}", data.ProjectId.HasValue ? data.ProjectId.Value : 0);

                    return sb.ToString();
                }
                else if (Controller.Request["cfproperty"] == "parentkey")
                {
                    // When the field has no usable parent list, this branch falls back to
                    // returning the row key, as the final else does.
                    var cfParendData = GetCustomFieldParentLookupData(customField);

                    if (cfParendData != null)
                    {
                        var sb = new StringBuilder("{");

                        foreach (var item in cfParendData)
                            sb.AppendFormat("'{0}':'{1}',", item.Key, item.Value);

                        // An empty ParentKey is sent as "0", so the editor can show "no parent
                        // selected".
                        sb.AppendFormat("'selected': '{0}'}}", data.ParentKey.HasValue() ? data.ParentKey : "0");

                        return sb.ToString();
                    }
                    else
                        result = data.Key;
                }
                else
                    result = data.Key;

                return result;
            }

            // A non-null property edits a column of the custom field itself, through the base
            // class GetValue.
            var customField2 = Controller.GeminiContext.CustomFields.Get(id);
            return GetValue(customField2, property);
        }
        
        /// <summary>
        /// Mirrors GetProperty. For a lookup row it turns "cfproperty" into a table column and
        /// writes the raw submitted value there. It returns display text rather than that value
        /// when the column is a project or parent key.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            if (property == null)
            {
                var customField = Controller.CustomFieldManager.Get(Controller.Request["customfieldid"].ToInt());

                property = Controller.Request["cfproperty"] ?? string.Empty;
                string val = value;

                // "id" edits the key column. val stays the new key, which is returned on success.
                if (string.Compare(property, "id", StringComparison.InvariantCultureIgnoreCase) == 0)
                    property = customField.Entity.LookupValueField;
                else if (string.Compare(property, "projectid", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var project = Controller.ProjectManager.Get(value.ToInt());
                    val = project != null ? project.Entity.Name : string.Empty;
                }
                else if (string.Compare(property, "parentkey", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var data = GetCustomFieldParentLookupData(customField);
                    var item = data == null ? null : data.Find(s => s.Key == value);
                    val = item != null ? item.Value : string.Empty;
                    property = customField.Entity.CascadingLookupValueField;
                }
                else
                    property = customField.Entity.LookupTextField;
                
                // On any failure the old key is returned and the cache is left untouched, so the
                // editor falls back to the row's existing key.
                try
                {
                    Controller.GeminiContext.CustomFields.UpdateCustomFieldLookupRow(customField.Entity, id.ToString(), property, value);
                }
                catch (Foundation.Commons.Exceptions.DuplicateKeyException)
                {
                    return id.ToString();
                }
                catch (Exception e)
                {
                    GeminiApp.LogException(e, false, string.Format("Edit custom field - {0} - Key {1} to {2}", customField.Entity.Name, id, value));
                    return id.ToString();
                }

                // Drops the local cache first, then sends its key to the other web nodes so they
                // reload the changed lookup data too.
                Controller.Cache.CustomFields.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Controller.Cache.CustomFields.CacheKey });

                return val;
            }

            // Writes the field property, saves it, then reads the property back from the updated
            // entity, so any change made on save is what comes back.
            var customField2 = Controller.GeminiContext.CustomFields.Get(id);
            SetValue(customField2, property, value, false);
            return GetValue(Controller.CustomFieldManager.Update(customField2).Entity, property);
        }
        /// <summary>
        /// With a nonzero "customfieldid", inserts a lookup row and re-renders that field's lookup
        /// grid. Without one, it renders a blank form for a new custom field in the current
        /// template.
        /// </summary>
        public override string Add()
        {
            int customFieldId = Controller.Request["customfieldid"].ToInt();

            if (customFieldId != 0)
            {
                var cf = Controller.CustomFieldManager.Get(customFieldId);

                string newKey = Controller.Request["id"] ?? string.Empty;
                string newValue = Controller.Request["description"] ?? string.Empty;
                int? projectId = Controller.Request["projectid"].ToInt();
                // A project id of 0 or one that cannot be parsed is stored as null, meaning the
                // row is not tied to a project.
                if (projectId == 0 || !projectId.HasValue) projectId = null;
                string parentKey = Controller.Request["parentkey"] ?? null;

                Controller.GeminiContext.CustomFields.InsertCustomFieldLookupRow(cf.Entity, newKey, projectId, newValue, parentKey);
                Controller.Cache.CustomFields.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Controller.Cache.CustomFields.CacheKey });

                // Read again after the cache invalidation, so the model uses the field as it is
                // now.
                var customField = Controller.CustomFieldManager.Get(Controller.Request["customfieldid"].ToInt());

                TemplatesCustomFieldsLookupModel model = new TemplatesCustomFieldsLookupModel
                {
                    CustomFieldId = customFieldId,
                    HasProjectId = customField.Entity.ProjectIdFilter,
                    SelectedProject = projectId.GetValueOrDefault(),
                    HideProjects = Controller.Request["hideProject"].ToBool(),
                    CanEditIdField = Controller.GeminiContext.CustomFields.CanEditKeyField(customField.Entity)
                };

                var projects = Controller.ProjectManager.GetAll();
                model.Projects = new SelectList(projects.Select(p => p.Entity), "Id", "Name");

                var parentData = GetCustomFieldParentLookupData(cf);
                // The parent list is requested twice. The null test uses the first result, and the
                // list is built from the second.
                model.CascadingParentLookupData = parentData != null ? new SelectList(GetCustomFieldParentLookupData(cf), "Key", "Value") : null;

                if (model.CascadingParentLookupData != null)
                    model.CascadingLookupFieldName = Controller.CustomFieldManager.Get(cf.Entity.CascadingParentField.Value).Entity.Name;

                // With hideProject set, only rows for the selected project are listed. A null
                // projectId becomes 0 through GetValueOrDefault.
                var lookUps = model.HideProjects ? Controller.CustomFieldManager.LoadLookup(customField.Entity, model.SelectedProject) : Controller.CustomFieldManager.LoadLookup(customField.Entity, null);
                model.DataRows = new List<LocalCustomFieldLookupData>();

                foreach (var row in lookUps)
                {
                    var currentRow = new LocalCustomFieldLookupData(row);

                    // Project names are filled in only when the field filters by project. A row
                    // whose project no longer exists gets an empty name.
                    if (cf.Entity.ProjectIdFilter)
                    {
                        if (row.ProjectId.HasValue)
                        {
                            var project = projects.Find(s => s.Entity.Id == row.ProjectId);
                            currentRow.ProjectName = project != null ? project.Entity.Name : string.Empty;
                        }
                    }
                    // Rows whose ParentKey is not in the parent list show an empty parent value.
                    if (parentData != null && row.ParentKey.HasValue())
                    {
                        var parent = parentData.Find(s => s.Key == row.ParentKey);
                        currentRow.ParentValue = parent != null ? parent.Value : string.Empty;
                    }

                    model.DataRows.Add(currentRow);
                }

                return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/CustomFieldLookup.cshtml", model);
            }

            TemplatesCustomFieldsEditModel model2 = new TemplatesCustomFieldsEditModel(Controller, GetTemplateId());

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/CustomField.cshtml", model2);
        }

        /// <summary>
        /// Opens either the field's edit form (mode "edit") or its lookup-row grid. The grid is
        /// built the same way as in Add, except that the project filter comes from the "projectId"
        /// request value.
        /// </summary>
        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();
            var customField = Controller.CustomFieldManager.Get(id);
            var mode = Controller.Request["mode"].ToLower();

            if (mode == "edit")
            {
                var model = new TemplatesCustomFieldsEditModel(customField.Entity, Controller, GetTemplateId());
                return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/CustomField.cshtml", model);
            }

            TemplatesCustomFieldsLookupModel model2 = new TemplatesCustomFieldsLookupModel();
            model2.CustomFieldId = id;
            model2.HasProjectId = customField.Entity.ProjectIdFilter;
            model2.HideProjects = Controller.Request["hideProject"].ToBool();
            model2.SelectedProject = Controller.Request["projectId"].ToInt(0);
            model2.CanEditIdField = Controller.GeminiContext.CustomFields.CanEditKeyField(customField.Entity);

            var cfD = Controller.CustomFieldManager.Get(model2.CustomFieldId);
            var parentData = GetCustomFieldParentLookupData(cfD);
            model2.CascadingParentLookupData = parentData != null ? new SelectList(GetCustomFieldParentLookupData(cfD), "Key", "Value") : null;

            if (model2.CascadingParentLookupData != null)
                model2.CascadingLookupFieldName = Controller.CustomFieldManager.Get(cfD.Entity.CascadingParentField.Value).Entity.Name;

            var projects = Controller.ProjectManager.GetAll();
            // The first project in the list is preselected, or 0 when no projects exist.
            model2.Projects = new SelectList(projects.Select(p => p.Entity), "Id", "Name", projects.Count > 0 ? projects.First().Entity.Id : 0);
            customField.Entity.LookupData = model2.HideProjects ? Controller.CustomFieldManager.LoadLookup(customField.Entity, model2.SelectedProject) : Controller.CustomFieldManager.LoadLookup(customField.Entity, null);

            var data = customField.Entity.LookupData;
            
            model2.DataRows = new List<LocalCustomFieldLookupData>();
                        
            foreach (var row in data)
            {
                var currentRow = new LocalCustomFieldLookupData(row);

                if (customField.Entity.ProjectIdFilter)
                {
                    if (row.ProjectId.HasValue)
                    {
                        var project = projects.Find(s => s.Entity.Id == row.ProjectId);
                        currentRow.ProjectName = project != null ? project.Entity.Name : string.Empty;
                    }
                }
                if (parentData != null && row.ParentKey.HasValue())
                {
                    var parent = parentData.Find(s => s.Key == row.ParentKey);
                    currentRow.ParentValue = parent != null ? parent.Value : string.Empty;
                }

                model2.DataRows.Add(currentRow);
            }

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/CustomFieldLookup.cshtml", model2);
        }

        /// <summary>
        /// Returns the parent field's lookup rows for cascading lists. It returns null when the
        /// field has no positive CascadingParentField, or when the parent's Type is neither "L" nor
        /// "C". Callers treat null as "no cascading".
        /// </summary>
        public List<CustomFieldLookupData> GetCustomFieldParentLookupData(CustomFieldDto customField)
        {
            if (customField.Entity.CascadingParentField.HasValue && customField.Entity.CascadingParentField.Value > 0)
            {
                var cfP = Controller.CustomFieldManager.Get(customField.Entity.CascadingParentField.Value);

                if (cfP.Entity.Type != "L" && cfP.Entity.Type != "C")
                    return null;

                // A static parent returns its stored LookupData. Any other parent is loaded from
                // its lookup source with no project filter.
                if (cfP.Entity.UseStaticData)
                    return cfP.Entity.LookupData;
                else
                    return Controller.GeminiContext.CustomFields.LoadLookup(cfP.Entity, null);
            }

            return null;
        }

        /// <summary>
        /// Saves the field form. Id 0 creates a new field; any other id loads and overwrites the
        /// existing one.
        /// </summary>
        public override object SaveData()
        {
            var id = Controller.Request["Id"].ToInt();

            var cf = id == 0 ? new CustomField() : Controller.CustomFieldManager.Get(id).Entity;

            cf.Name = Controller.Request["Name"];
            cf.Type = Controller.Request["Type"];
            cf.ScreenLabel = Controller.Request["ScreenLabel"];
            cf.ScreenTooltip = Controller.Request["ScreenTooltip"];

            // Multi-select is honoured only for types L, U, V and M. Every other type has it
            // cleared, even if the box was ticked.
            switch (cf.Type)
            {
                case "L":
                case "U":
                case "V":
                case "M":
                    cf.CanMultiSelect = Controller.Request["MultiSelect"] == "on"; break;
                default:
                    cf.CanMultiSelect = false; break;
            }

            cf.CanFilter = Controller.Request["CanFilter"].ToBool();

            // Min and max are cleared when blank. MaxLen is changed only when the form posts it,
            // so an absent value keeps the stored length.
            if (Controller.Request["MinimumValue"].HasValue()) cf.MinValue = Controller.Request["MinimumValue"].ToDouble(); else cf.MinValue = null;
            if (Controller.Request["MaximumValue"].HasValue()) cf.MaxValue = Controller.Request["MaximumValue"].ToDouble(); else cf.MaxValue = null;
            if (Controller.Request["MaximumLength"] != null) cf.MaxLen = Controller.Request["MaximumLength"].ToInt();

            cf.RegularExpression = Controller.Request["RegularExpression"] ?? string.Empty;
            cf.LookupName = Controller.Request["LookupTableName"];

            // An absent "CascadingField" removes the cascading link.
            if (Controller.Request["CascadingField"] != null) cf.CascadingParentField = Controller.Request["CascadingField"].ToInt(); else cf.CascadingParentField = null;

            cf.CascadingLookupValueField = Controller.Request["CascadingLookupValueField"];
            cf.LookupValueField = Controller.Request["LookupKeyFieldName"];
            cf.LookupTextField = Controller.Request["LookupDescriptionFieldName"];
            cf.LookupSortField = Controller.Request["LookupSortFieldName"];
            cf.ProjectIdFilter = Controller.Request["FilterByProject"] == "on";
            cf.ShowInAttributes = Controller.Request["ShowInAttributes"] == "on";
            cf.AllowNoSelection = Controller.Request["AllowNoSelection"] == "on";
            cf.AutoComplete = Controller.Request["AutoComplete"] == "on";
            cf.TemplateId = GetTemplateId();
            cf.UseStaticData = Controller.Request["LookupType"] == "Static";

            // Static data is kept only for static lookups. Switching to a table-backed lookup
            // empties it.
            if (cf.UseStaticData) cf.LookupStaticData = Controller.Request["LookupStaticData"] ?? string.Empty;
            else
                cf.LookupStaticData = string.Empty;

            // ListLimiter is set only for types V, M and U. Other types keep whatever value they
            // already had.
            switch (cf.Type)
            {
                case "V":
                    cf.ListLimiter = Controller.Request["VersionRestriction"];
                    break;
                case "M":
                    cf.ListLimiter = Controller.Request["ComponentRestriction"];
                    break;
                case "U":
                    // The comma-separated group list is split on commas and passed to ToDelimited
                    // with "|" as the separator. A missing value is split as an empty string.
                    cf.ListLimiter = (Controller.Request["GroupRestriction"] ?? string.Empty).Split(',').ToDelimited("|");
                    break;
            }

            if (id == 0)
            {
                // The lookup table is created before the field, so a new field can point at it.
                if (Controller.Request["CreateTable"].ToBool())
                {
                    // try create table, if this blows, then assume we are joining to an existing table
                    try
                    {
                        Controller.CustomFieldManager.CreateCustomFieldLookupTable(cf.LookupName, cf.LookupValueField,
                            cf.LookupTextField, cf.ProjectIdFilter, cf.CascadingLookupValueField);
                    }
                    catch (Exception)
                    {
                    }
                }
                Controller.CustomFieldManager.Create(cf);
            }
            else
                Controller.CustomFieldManager.Update(cf);

            return base.SaveData();
        }

        /// <summary>
        /// Builds the confirmation text from how many data items use the field. Zero gives the
        /// short prompt; any other count warns that the data will be removed.
        /// </summary>
        public override string DeleteMessage(int id)
        {
            var field = Controller.CustomFieldManager.Get(id);
            var fields = Controller.CustomFieldManager.CountFieldUsages(id);

            if (fields == 0)
                return $"{field.Entity.Name} has no data. Delete?";

            return $"{field.Entity.Name} has {fields} items of data. Deleting will remove all this data! See screens management to remove for view.  Delete?";
        }

        /// <summary>
        /// With a nonzero "customfieldid", "id" is a lookup row key to delete. The cache is then
        /// invalidated and broadcast, and id is returned without reaching the base class. Otherwise
        /// "id" is the custom field, which is deleted before the base action runs.
        /// </summary>
        public override string DeleteAction(int id)
        {
            var groupId = Controller.Request["customfieldid"].ToInt();

            if (groupId != 0)
            {
                var cf = Controller.CustomFieldManager.Get(groupId);
                Controller.GeminiContext.CustomFields.DeleteCustomFieldLookupRow(cf.Entity, id.ToString());

                Controller.Cache.CustomFields.Invalidate();
                GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Controller.Cache.CustomFields.CacheKey });

                return id.ToString();
            }
            else
                Controller.CustomFieldManager.Delete(id);

            return base.DeleteAction(id);
        }
    }
}
