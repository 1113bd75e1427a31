/*
 * Backs the admin screen for issue statuses in a project template. It lists the template's
 * statuses, renders the shared meta-item editor and delete dialog, saves edits through MetaManager
 * and re-sequences the list. A delete first moves issues to a replacement status and strips
 * transitions to the status from the template's issue type workflows. Only after that is the
 * status itself deleted.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Models.Admin;
using static Solvalix.Gemini.Infrastructure.BaseController;

namespace Solvalix.Gemini.Models.Admin
{
    using Commons.Dto;
    using Commons.Meta;
    using static Commons.Meta.ItemWorkflow;
    using Foundation.Contracts;
    using System.Linq;
    using System.Web.Mvc;

    public class TemplatesStatusModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new TemplatesStatusModel();

            // Grab templates and build SelectList object for drop-down.
            var templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            // Grab item's model and build list of meta-data data.
            var statuses = Controller.GeminiContext.Meta.StatusGet()
                                    .FindAll(m => m.TemplateId == GetTemplateId());

            foreach (var status in statuses)
            {
                // Each status is converted by MetaManager before it is added to the model's list.
                model.Status.Add(Controller.MetaManager.Convert(status));
            }

            return model;
        }

        /// <summary>
        /// Formats a status for inline edits. Property names compare case-insensitively, and
        /// anything other than IsFinal and Image falls through to the base formatting.
        /// </summary>
        protected string GetValue(IssueStatus entity, string property)
        {
            if (string.Compare(property, "IsFinal", true) == 0)
            {
                // A non-final status shows a blank cell rather than "No".
                if (!entity.IsFinal)
                {
                    return string.Empty;
                }

                return this.Controller.GetResource(ResourceKeys.Yes);
            }

            if (string.Compare(property, "Image", true) == 0)
            {
                // The image is rendered as an img tag whose src is the user context Url followed
                // by the stored image path.
                return string.Format("<img src='{0}{1}' class='valign-text-bottom'/>", Controller.UserContext.Url, entity.Image);
            }

            return base.GetValue(entity, property);
        }

        public override string GetProperty(int id, string property)
        {
            var item = Controller.GeminiContext.Meta.StatusGet(id);
            // This read calls base.GetValue directly, so it bypasses the IsFinal and Image
            // formatting above.
            return base.GetValue(item, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var item = Controller.GeminiContext.Meta.StatusGet(id);
            SetValue(item, property, value);

            var meta = Controller.MetaManager.StatusUpdate(item);
            // StatusUpdate returns a wrapper, and its Entity goes through the overload above, so
            // IsFinal and Image come back as display text and markup.
            return GetValue(meta.Entity, property);
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            var meta = Controller.MetaManager.StatusGet(id);
            var model = new TemplatesMetaEditModel(meta.Entity);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override string Add()
        {
            var entity = new IssueStatus();
            var model = new TemplatesMetaEditModel(entity);

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaItem.cshtml", model);
        }

        public override object SaveData()
        {
            var model = new TemplatesMetaEditModel(Controller);

            // An Id of 0 means a new status; otherwise the stored entity inside the wrapper is
            // loaded and overwritten.
            var entity = (model.Id == 0) ? new IssueStatus() : Controller.MetaManager.StatusGet(model.Id).Entity;

            // Values the form didn't post come back from the request as null and overwrite what
            // was stored. Flag becomes IsFinal and Icon becomes Image.
            entity.Label = model.Label;
            entity.Comment = model.Comment;
            entity.IsFinal = model.Flag;
            entity.Color = model.Color;
            entity.Image = model.Icon;
            entity.TemplateId = GetTemplateId();

            if (model.Id == 0)
            {
                Controller.MetaManager.StatusCreate(entity);
            }
            else
            {
                Controller.MetaManager.StatusUpdate(entity);
            }

            return base.SaveData();
        }

        public override string DeleteForm(int id)
        {
            var meta = Controller.MetaManager.StatusGet(id);

            var model = new TemplatesMetaDeleteModel();
            model.ObjectName = "Status";
            model.Label = meta.Entity.Label;
            model.Id = meta.Entity.Id;

            // Replacements come from the deleted status's own template and exclude the status
            // itself.
            model.Replacements = new SelectList(
                Controller.MetaManager.StatusGetAll(meta.Entity.TemplateId).Where(s => s.Entity.Id != id).Select(o => o.Entity), "Id", "Label");

            return RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/MetaDelete.cshtml", model);
        }

        /// <summary>
        /// Handles deletion of the specified item.
        /// </summary>
        public override string DeleteAction(int id)
        {
            var status = Controller.MetaManager.StatusGet(id).Entity;
            var replaceId = Controller.Request["Replacement"].ToInt();
            // Issues are moved to the replacement first, while the old status still exists.
            Controller.IssueManager.UpdateRelation(status, replaceId);

            // Only issue types of the currently selected template are scanned, and each one is
            // saved whether or not a transition was removed.
            var types = Controller.MetaManager.TypeGetAll(GetTemplateId());

            foreach (var type in types)
            {
                foreach (WorkflowItem item in type.Entity.Workflow.Status)
                {
                    // Dropping transitions that point at the deleted id keeps workflows from
                    // referring to a status that is about to be removed.
                    item.Transitions.RemoveAll(t => t.StatusId == id);
                }

                Controller.MetaManager.TypeUpdate(type.Entity);
            }

            // The status is removed last, once issues and workflows no longer point at it.
            Controller.MetaManager.StatusDelete(id);

            return base.DeleteAction(id);
        }

        /// <summary>
        /// Handles re-sequencing of the objects for display.
        /// </summary>
        public override string Resequence()
        {
            // The template's statuses are passed in their current Sequence order, with
            // StatusUpdate to persist each one and a setter that writes the new Sequence.
            var items = Controller.GeminiContext.Meta.StatusGet().FindAll(s => s.TemplateId == GetTemplateId()).OrderBy(s => s.Sequence).ToList();
            return base.Resequence(items, Controller.MetaManager.StatusUpdate, (entity, sequence) => entity.Sequence = sequence);
        }
    }
}
