/*
 * Backs the admin screen for link types in a project template. It lists them for the selected
 * template, renders the shared meta-item editor and delete dialog, and writes changes through
 * MetaManager. Saves and deletes read their inputs from the current request. A delete first moves
 * existing issue relations to a chosen replacement and only then removes the type.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Models.Admin;
using static Solvalix.Gemini.Infrastructure.BaseController;

namespace Solvalix.Gemini.Models.Admin
{
    using System.Web.Mvc;

    public class TemplatesLinksModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new TemplatesLinksModel();

            // Grab templates and build SelectList object for drop-down.
            var templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            // Grab item's model and build list of meta-data data.
            model.Types = Controller.GeminiContext.Meta.LinkTypeGet().FindAll(m => m.TemplateId == GetTemplateId());

            return model;
        }

        public override string GetProperty(int id, string property)
        {
            var item = Controller.GeminiContext.Meta.LinkTypeGet(id);
            return GetValue(item, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var item = Controller.GeminiContext.Meta.LinkTypeGet(id);
            SetValue(item, property, value);

            // The returned text is read from the object that LinkTypeUpdate hands back, so the
            // inline edit shows what was stored.
            var newValue = Controller.MetaManager.LinkTypeUpdate(item);
            return GetValue(newValue, property);
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            var composite = Controller.MetaManager.LinkGet(id);
            var model = new TemplatesMetaEditModel(composite);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            var entity = new IssueLinkType();
            var model = new TemplatesMetaEditModel(entity);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            var model = new TemplatesMetaEditModel(Controller);

            // An Id of 0 in the posted form marks a new link type; any other Id loads the existing
            // one to be overwritten.
            var entity = (model.Id == 0) ? new IssueLinkType() : Controller.MetaManager.LinkGet(model.Id);

            entity.Label = model.Label;
            // The editor's Comment input is stored as the link type's Description.
            entity.Description = model.Comment;
            // TemplateId is set to the current template on both create and update, so an edited
            // item ends up under the template being viewed.
            entity.TemplateId = GetTemplateId();

            if (model.Id == 0)
            {
                Controller.MetaManager.LinkTypeCreate(entity);
            }
            else
            {
                Controller.MetaManager.LinkTypeUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            var meta = Controller.MetaManager.LinkGet(id);

            var model = new TemplatesMetaDeleteModel();
            model.ObjectName = "Links";
            model.Label = meta.Label;
            model.Id = meta.Id;

            // Replacement choices come from the deleted item's own template and leave out the item
            // itself.
            model.Replacements = new SelectList(
                Controller.MetaManager.LinkTypeGetAll(meta.TemplateId).FindAll(t => t.Id != id), "Id", "Label");

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        public override string DeleteAction(int id)
        {
            var status = Controller.MetaManager.LinkGet(id);
            var replaceId = Controller.Request["Replacement"].ToInt();
            // Relations are repointed to the replacement before the delete, so no issue keeps
            // referring to the removed link type.
            Controller.IssueManager.UpdateRelation(status, replaceId);
            Controller.MetaManager.LinkTypeDelete(id);

            return base.DeleteAction(id);
        }
    }
}
