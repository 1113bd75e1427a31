/*
 * Backs the admin screen for time types in a project template. It lists them for the chosen
 * template, renders the shared editor and delete dialog, saves through MetaManager and
 * re-sequences them. Edits are read from the posted form. A delete first moves existing relations
 * to a chosen replacement type and only then removes the time type.
 */
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Meta;

using Solvalix.Gemini.Models.Admin;
using static Solvalix.Gemini.Infrastructure.BaseController;

namespace Solvalix.Gemini.Models.Admin
{
    using System.Web.Mvc;

    public class TemplatesTimeModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new TemplatesTimeModel();

            // Grab templates and build SelectList object for drop-down.
            var templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            // Grab item's model and build list of meta-data data.
            model.Types = Controller.GeminiContext.Meta.TimeTypeGet().FindAll(m => m.TemplateId == GetTemplateId());

            return model;
        }

        public override string GetProperty(int id, string property)
        {
            var item = Controller.GeminiContext.Meta.TimeTypeGet(id);
            return GetValue(item, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var item = Controller.GeminiContext.Meta.TimeTypeGet(id);
            SetValue(item, property, value);

            var newValue = Controller.MetaManager.TimeTypeUpdate(item);
            // The returned text is formatted from the object that TimeTypeUpdate hands back, so
            // the cell shows the stored value.
            return GetValue(newValue, property);
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            var timeType= Controller.MetaManager.TimeTypeGet(id);

            var model = new TemplatesMetaEditModel(timeType);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            var entity = new TimeType();
            var model = new TemplatesMetaEditModel(entity);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            var model = new TemplatesMetaEditModel(Controller);

            // An Id of 0 means create; any other Id loads the existing time type to be
            // overwritten.
            var entity = (model.Id == 0) ? new TimeType() : Controller.MetaManager.TimeTypeGet(model.Id);

            entity.Label = model.Label;
            // The dialog's Comment input is stored as the time type's Description.
            entity.Description = model.Comment;
            // TemplateId is reset to the current template on both create and update.
            entity.TemplateId = GetTemplateId();

            if (model.Id == 0)
            {
                Controller.MetaManager.TimeTypeCreate(entity);
            }
            else
            {
                Controller.MetaManager.TimeTypeUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            var timeType = Controller.MetaManager.TimeTypeGet(id);

            var model = new TemplatesMetaDeleteModel();
            model.ObjectName = "Time";
            model.Label = timeType.Label;
            model.Id = timeType.Id;

            // Replacements are the other time types in the deleted item's own template.
            model.Replacements = new SelectList(
                Controller.MetaManager.TimeTypeGetAll(timeType.TemplateId).FindAll(t => t.Id != id), "Id", "Label");

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            var item = Controller.MetaManager.TimeTypeGet(id);
            var replaceId = Controller.Request["Replacement"].ToInt();

            // Relations are repointed before TimeTypeDelete, so nothing still references the
            // removed type.
            Controller.IssueManager.UpdateRelation(item, replaceId);
            Controller.MetaManager.TimeTypeDelete(id);

            return base.DeleteAction(id);
        }

        /// <summary>
        /// Handles re-sequencing of the objects for display.
        /// </summary>
        public override string Resequence()
        {
            // As with statuses, the current template's time types are passed in Sequence order,
            // with TimeTypeUpdate to persist each one and a setter for the new Sequence.
            var items = Controller.GeminiContext.Meta.TimeTypeGet().FindAll(t => t.TemplateId == GetTemplateId()).OrderBy(t => t.Sequence).ToList();
            return base.Resequence(items, Controller.MetaManager.TimeTypeUpdate, (entity, sequence) => entity.Sequence = sequence);
        }
    }
}
