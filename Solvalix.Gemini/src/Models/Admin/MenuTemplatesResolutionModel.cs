/*
 * Backs the admin screen for issue resolutions scoped to a project template, following the same
 * flow as priorities and severities. MetaManager hands back IssueResolution entities directly, so
 * no DTO conversion is needed. GetModel lists the resolutions of the template chosen by
 * GetTemplateId(). The edit form's Flag value is stored as IsResolved, and that flag is the one
 * property given special display.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensions;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesResolutionModel : TemplatesBaseModel
    {
        /// <summary>
        /// No constructor sets this list, so it stays null until GetModel assigns the filtered
        /// list.
        /// </summary>
        public List<IssueResolution> Resolution { get; set; }
    }

    public class TemplatesResolutionModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            TemplatesResolutionModel model = new TemplatesResolutionModel();

            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            // The drop-down lists every installed template and preselects the current one.
            model.Templates = new SelectList(templates, Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Id), Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Name), GetTemplateId());

            // FindAll returns a new list holding only the resolutions whose TemplateId matches the
            // current template.
            model.Resolution = Controller.GeminiContext.Meta.ResolutionGet().FindAll(m => m.TemplateId == GetTemplateId());

            return model;
        }

        /// <summary>
        /// Formats IsResolved for display, matching the property name without regard to case. A
        /// resolved entry shows the localized Yes resource, and an unresolved one shows an empty
        /// string rather than a No. Other properties use the base formatting.
        /// </summary>
        protected string GetValue(IssueResolution entity, string property)
        {
            if (String.Compare(property, ReflectionExtensions.GetMemberName((IssueResolution m) => m.IsResolved), true) == 0)
            {
                if (!entity.IsResolved)
                {
                    return string.Empty;
                }

                return Controller.GetResource(ResourceKeys.Yes);
            }

            return base.GetValue(entity, property);
        }

        public override string GetProperty(int id, string property)
        {
            IssueResolution entity = Controller.GeminiContext.Meta.ResolutionGet(id);
            // Uses the base formatter, so IsResolved is shown in the base form here and not as Yes
            // or blank.
            return base.GetValue(entity, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            IssueResolution resolution = Controller.GeminiContext.Meta.ResolutionGet(id);
            SetValue(resolution, property, value);
            // ResolutionUpdate returns the entity itself, which goes straight into the local
            // GetValue, so saving IsResolved answers with Yes or an empty string.
            return GetValue(Controller.MetaManager.ResolutionUpdate(resolution), property);
        }

        public override string Editor()
        {
            int id = Controller.Request["Id"].ToInt();

            IssueResolution meta = Controller.MetaManager.ResolutionGet(id);

            TemplatesMetaEditModel model = new TemplatesMetaEditModel(meta);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            // A new, unsaved entity fills the shared MetaItem editor, and the Id it posts back is
            // what SaveData checks for 0.
            IssueResolution entity = new IssueResolution();

            TemplatesMetaEditModel model = new TemplatesMetaEditModel(entity);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(Controller);

            // A posted Id of 0 creates a new resolution. Otherwise the stored one is loaded and
            // its Label, IsResolved and TemplateId are overwritten.
            IssueResolution entity = model.Id == 0 ? new IssueResolution() : Controller.MetaManager.ResolutionGet(model.Id);

            entity.Label = model.Label;
            // The edit model's general Flag field carries the resolved checkbox for this type.
            entity.IsResolved = model.Flag;
            entity.TemplateId = GetTemplateId();

            if (model.Id == 0)
            {
                Controller.MetaManager.ResolutionCreate(entity);
            }
            else
            {
                Controller.MetaManager.ResolutionUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            IssueResolution resolution = Controller.MetaManager.ResolutionGet(id);

            TemplatesMetaDeleteModel model = new TemplatesMetaDeleteModel();

            model.ObjectName = "Resolution";
            model.Label = resolution.Label;
            model.Id = resolution.Id;
            // Replacement candidates are the other resolutions of the same template, bound by the
            // literal member names Id and Label.
            model.Replacements = new SelectList(Controller.MetaManager.ResolutionGetAll(resolution.TemplateId).FindAll(r => r.Id != id), "Id", "Label");

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            IssueResolution resolution = Controller.MetaManager.ResolutionGet(id);

            int replacementResolutionId = Controller.Request["Replacement"].ToInt();

            // Issues are moved to the replacement before the resolution is deleted, so nothing
            // still points at the removed entry.
            Controller.IssueManager.UpdateRelation(resolution, replacementResolutionId);

            Controller.MetaManager.ResolutionDelete(id);
            return base.DeleteAction(id);
        }

        public override string Resequence()
        {
            List<IssueResolution> resolutions = Controller.GeminiContext.Meta.ResolutionGet().FindAll(t => t.TemplateId == GetTemplateId()).OrderBy(t => t.Sequence).ToList();

            // Both type arguments are IssueResolution, because ResolutionUpdate takes and returns
            // the entity type.
            return base.Resequence<IssueResolution, IssueResolution>(resolutions, Controller.MetaManager.ResolutionUpdate, (entity, sequence) => { entity.Sequence = sequence; });
        }
    }
}
