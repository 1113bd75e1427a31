/*
 * Builds the admin screen and edit actions for issue severities within a project template, in the
 * same way as the priority builder. GetModel shows a template drop-down and the severities of the
 * selected template, converted to DTOs through MetaManager.Convert. The override methods handle a
 * single property, the add and edit form, the delete flow with its replacement choice, and
 * resequencing. Reads come from GeminiContext.Meta or MetaManager and every write goes through
 * MetaManager. All of them work on the template given by GetTemplateId().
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
    public class TemplatesSeverityModel : TemplatesBaseModel
    {
        public List<IssueSeverityDto> Severity { get; set; }

        public TemplatesSeverityModel()
        {
            // Created here so the Add calls in GetModel have a list to append to.
            Severity = new List<IssueSeverityDto>();
        }
    }

    public class TemplatesSeverityModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            TemplatesSeverityModel model = new TemplatesSeverityModel();

            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            model.Templates = new SelectList(templates, Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Id), Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Name), GetTemplateId());

            // GetTemplateId() is called once for each severity inside the filter, and only
            // matching severities are kept.
            List<IssueSeverity> severities = Controller.GeminiContext.Meta.SeverityGet().FindAll(m => m.TemplateId == GetTemplateId());

            foreach (IssueSeverity meta in severities)
            {
                model.Severity.Add(Controller.MetaManager.Convert(meta));
            }

            return model;
        }

        /// <summary>
        /// An Image property, matched without regard to case, is returned as an img tag whose src
        /// joins the user context's Url with the stored image path. Other properties go to the base
        /// formatter.
        /// </summary>
        private string GetValue(IssueSeverity severity, string property)
        {
            if (String.Compare(property, ReflectionExtensions.GetMemberName((IssueSeverityDto m) => m.Image), true) == 0)
            {
                return String.Format("<img src='{0}{1}' class='valign-text-bottom'/>", Controller.UserContext.Url, severity.Image);
            }

            return base.GetValue(severity, property);
        }

        public override string GetProperty(int id, string property)
        {
            IssueSeverity entity = Controller.GeminiContext.Meta.SeverityGet(id);
            // Skips the local Image handling and returns the base formatting.
            return base.GetValue(entity, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            IssueSeverity severity = Controller.GeminiContext.Meta.SeverityGet(id);
            SetValue(severity, property, value);

            // SeverityUpdate returns a DTO, and its Entity goes through the local GetValue, so a
            // saved Image comes back as HTML.
            return GetValue(Controller.MetaManager.SeverityUpdate(severity).Entity, property);
        }

        public override string Editor()
        {
            int id = Controller.Request["Id"].ToInt();

            IssueSeverityDto meta = Controller.MetaManager.SeverityGet(id);

            // The editor is built from the DTO's Entity, not from the DTO itself.
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(meta.Entity);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            IssueSeverity entity = new IssueSeverity();

            TemplatesMetaEditModel model = new TemplatesMetaEditModel(entity);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(Controller);

            // An Id of 0 means a new severity. Otherwise the stored entity is loaded and then
            // overwritten by the posted fields.
            IssueSeverity entity = model.Id == 0 ? new IssueSeverity() : Controller.MetaManager.SeverityGet(model.Id).Entity;

            entity.Label = model.Label;
            entity.Color = model.Color;
            entity.Image = model.Icon;
            // The severity is tied to the template currently selected, on update as well as on
            // create.
            entity.TemplateId = GetTemplateId();

            if (model.Id == 0)
            {
                Controller.MetaManager.SeverityCreate(entity);
            }
            else
            {
                Controller.MetaManager.SeverityUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            IssueSeverityDto severity = Controller.MetaManager.SeverityGet(id);

            TemplatesMetaDeleteModel model = new TemplatesMetaDeleteModel();

            model.ObjectName = "Severity";
            model.Label = severity.Entity.Label;
            model.Id = severity.Entity.Id;
            // Lists the other severities of the same template, with the one being deleted filtered
            // out by Id, as choices for reassigning its issues.
            model.Replacements = new SelectList(
                Controller.MetaManager.SeverityGetAll(severity.Entity.TemplateId).Where(s => s.Entity.Id != id)
                .Select(o => o.Entity),
                Extensions.ReflectionExtensions.GetMemberName<IssueSeverity>(m => m.Id),
                Extensions.ReflectionExtensions.GetMemberName<IssueSeverity>(m => m.Label));

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            IssueSeverity severity = Controller.MetaManager.SeverityGet(id).Entity;

            int newSeverityId = Controller.Request["Replacement"].ToInt();

            // The replacement Id comes from the posted Replacement field, and issues are
            // reassigned before SeverityDelete removes the entry.
            Controller.IssueManager.UpdateRelation(severity, newSeverityId);

            Controller.MetaManager.SeverityDelete(id);
            return base.DeleteAction(id);
        }

        public override string Resequence()
        {
            // Sorting by the present Sequence keeps the current order for the base Resequence,
            // which saves each entity through SeverityUpdate.
            List<IssueSeverity> severity = Controller.GeminiContext.Meta.SeverityGet().FindAll(t => t.TemplateId == GetTemplateId()).OrderBy(t => t.Sequence).ToList();

            return base.Resequence<IssueSeverity, IssueSeverityDto>(severity, Controller.MetaManager.SeverityUpdate, (entity, sequence) => { entity.Sequence = sequence; });
        }
    }
}
