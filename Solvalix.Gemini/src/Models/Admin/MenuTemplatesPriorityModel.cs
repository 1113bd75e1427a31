/*
 * Builds the admin screen and its editing actions for issue priorities that belong to a project
 * template. GetModel fills a template drop-down and lists the priorities whose TemplateId matches
 * GetTemplateId(). The other overrides answer edit requests: reading or saving one property,
 * showing the add and edit form, saving that form, showing the delete form and deleting, and
 * resequencing. Entities come from GeminiContext.Meta or MetaManager and are written back through
 * MetaManager. Each action works on the template chosen by GetTemplateId(), so the lists and any
 * new or edited priority follow that template.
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
    public class TemplatesPriorityModel : TemplatesBaseModel
    {
        public List<IssuePriorityDto> Priority { get; set; }

        public TemplatesPriorityModel()
        {
            // Set in the constructor so GetModel can call Add on it without first checking for
            // null.
            Priority = new List<IssuePriorityDto>();
        }
    }

    public class TemplatesPriorityModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            TemplatesPriorityModel model = new TemplatesPriorityModel();

            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            // Marks the template returned by GetTemplateId() as the selected entry in the
            // drop-down.
            model.Templates = new SelectList(templates, Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Id), Extensions.ReflectionExtensions.GetMemberName<InstalledProjectTemplate>(m => m.Name), GetTemplateId());

            // The filter lambda calls GetTemplateId() once for each priority, and only those with
            // a matching TemplateId are kept.
            List<IssuePriority> priorities = Controller.GeminiContext.Meta.PriorityGet().FindAll(m => m.TemplateId == GetTemplateId());

            foreach (IssuePriority meta in priorities)
            {
                // MetaManager.Convert wraps each entity in the DTO type that the view's list is
                // typed to.
                model.Priority.Add(Controller.MetaManager.Convert(meta));
            }

            return model;
        }

        /// <summary>
        /// Gives Image special handling: a case-insensitive match on the property name returns an
        /// img tag built from the user context's Url followed by the stored image path. Every other
        /// property falls through to the base formatting.
        /// </summary>
        private string GetValue(IssuePriority priority, string property)
        {
            if (String.Compare(property, ReflectionExtensions.GetMemberName((IssuePriorityDto m) => m.Image), true) == 0)
            {
                return String.Format("<img src='{0}{1}' class='valign-text-bottom'/>", Controller.UserContext.Url, priority.Image);
            }

            return base.GetValue(priority, property);
        }

        public override string GetProperty(int id, string property)
        {
            IssuePriority priority = Controller.GeminiContext.Meta.PriorityGet(id);
            // Calls the base formatter directly, so Image comes back in the base form and not as
            // the img tag.
            return base.GetValue(priority, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            IssuePriority priority = Controller.GeminiContext.Meta.PriorityGet(id);
            SetValue(priority, property, value);

            // The value is read back from the entity that PriorityUpdate returns and goes through
            // the local GetValue, so saving Image returns a ready img tag.
            return GetValue(Controller.MetaManager.PriorityUpdate(priority).Entity, property);
        }

        public override string Editor()
        {
            int id = Controller.Request["Id"].ToInt();

            IssuePriorityDto meta = Controller.MetaManager.PriorityGet(id);

            TemplatesMetaEditModel model = new TemplatesMetaEditModel(meta.Entity);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            IssuePriority entity = new IssuePriority();

            // A blank entity opens the same MetaItem editor that Editor uses, and SaveData later
            // tells the two apart by a posted Id of 0.
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(entity);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            TemplatesMetaEditModel model = new TemplatesMetaEditModel(Controller);

            // An Id of 0 starts a new priority. Any other Id loads the stored one, and the posted
            // fields then overwrite it.
            IssuePriority entity = model.Id == 0 ? new IssuePriority() : Controller.MetaManager.PriorityGet(model.Id).Entity;

            entity.Label = model.Label;
            entity.Color = model.Color;
            entity.Image = model.Icon;
            // TemplateId is taken from the current selection on both create and update.
            entity.TemplateId = GetTemplateId();
            
            if (model.Id == 0)
            {
                Controller.MetaManager.PriorityCreate(entity);
            }
            else
            {
                Controller.MetaManager.PriorityUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            IssuePriorityDto priority = Controller.MetaManager.PriorityGet(id);

            TemplatesMetaDeleteModel model = new TemplatesMetaDeleteModel();

            model.ObjectName = ReflectionExtensions.GetMemberName((MenuTemplatesLookup m) => m.Priority);
            model.Label = priority.Entity.Label;
            model.Id = priority.Entity.Id;
            // The replacement choices are the other priorities of the same template, with the one
            // being deleted left out by Id.
            model.Replacements = new SelectList(
                Controller.MetaManager.PriorityGetAll(priority.Entity.TemplateId).Where(p => p.Entity.Id != id)
                .Select(o => o.Entity),
                Extensions.ReflectionExtensions.GetMemberName<IssuePriority>(m => m.Id),
                Extensions.ReflectionExtensions.GetMemberName<IssuePriority>(m => m.Label));

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            IssuePriority priority = Controller.MetaManager.PriorityGet(id).Entity;

            int newPriorityId = Controller.Request["Replacement"].ToInt();

            // Issues are reassigned to the chosen replacement before PriorityDelete runs, so the
            // old priority still exists while UpdateRelation works on it.
            Controller.IssueManager.UpdateRelation(priority, newPriorityId);

            Controller.MetaManager.PriorityDelete(id);

            return base.DeleteAction(id);
        }

        public override string Resequence()
        {
            // Ordering by the current Sequence keeps the existing relative order when the base
            // Resequence passes each entity to the setter and PriorityUpdate.
            List<IssuePriority> priorities = Controller.GeminiContext.Meta.PriorityGet().FindAll(t => t.TemplateId == GetTemplateId()).OrderBy(t => t.Sequence).ToList();

            return base.Resequence<IssuePriority, IssuePriorityDto>(priorities, Controller.MetaManager.PriorityUpdate, (entity, sequence) => { entity.Sequence = sequence; });
        }
    }
}
