/*
 * Manages enquiry queues in the admin area and renders their editors. The list model takes every
 * queue from the context, and Editor and Add both render the same Queue partial view with a select
 * list of projects. Single properties are read and saved through GetProperty and SaveProperty,
 * where Enabled is returned raw for editing but shown as localized Yes/No text. SaveData builds a
 * queue from the posted form fields and either creates or updates it. DeleteMessage warns about
 * the mailboxes tied to a queue, and DeleteAction removes those mailboxes before the queue itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// List view model holding the queues that GetModel loads from the context.
    /// </summary>
    public class BreezeQueueModel : BaseAdminModel
    {
        public List<EnquiryQueue> Queues;
    }

    /// <summary>
    /// Editor view model: the queue being edited, plus the project choices for its project field.
    /// </summary>
    public class BreezeQueueEditModel : BaseAdminModel
    {
        public EnquiryQueue Queue { get; set; }

        public System.Web.Mvc.SelectList Projects { get; set; }
    }

    public class BreezeQueueModelBuilder: BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            return new BreezeQueueModel { Queues = Controller.GeminiContext.EnquiryQueues.GetAll() };
        }

        /// <summary>
        /// Produces display text. Enabled is matched case-insensitively, so "enabled" also maps to
        /// the localized No or Yes resource; every other property goes to the base GetValue.
        /// </summary>
        protected string GetValue(EnquiryQueue entity, string property)
        {
            if (string.Compare(property, "Enabled", true) == 0)
            {
                if (!entity.Enabled)
                    return Controller.GetResource(ResourceKeys.No);

                return Controller.GetResource(ResourceKeys.Yes);
            }

            return base.GetValue(entity, property);
        }

        public override string GetProperty(int id, string property)
        {
            var entity = Controller.GeminiContext.EnquiryQueues.Get(id);

            // For editing, Enabled is returned as the raw bool text ("True" or "False") rather
            // than the localized display text that GetValue gives.
            if (string.Compare(property, "Enabled", true) == 0)
            {
                return entity.Enabled.ToString();
            }

            return GetValue(entity, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var entity = Controller.GeminiContext.EnquiryQueues.Get(id);            
            // The value is applied by the base SetValue, persisted with QueueManager.Update, and
            // the updated entity's display text is returned so the UI shows what was stored.
            SetValue(entity, property, value);
            return GetValue(Controller.QueueManager.Update(entity), property);
        }

        public override object SaveData()
        {
            int id = Controller.Request["id"].ToInt();

            EnquiryQueue queue;

            // An id of 0 takes the create path; any other id loads the existing queue before its
            // fields are overwritten.
            if (id == 0)
            {
                queue = new EnquiryQueue();
                // Only new queues get an owner, the current user; existing queues keep their
                // UserId.
                queue.UserId = Controller.UserContext.User.Entity.Id;
            }
            else
            {
                queue = Controller.QueueManager.Get(id);
            }

            queue.Name = Controller.Request["Name"];
            queue.Description = Controller.Request["Description"];
            queue.Color = Controller.Request["Color"];
            // The form field "Active" feeds Enabled and "Project" feeds ProjectId; the form names
            // differ from the property names.
            queue.Enabled = Controller.Request["Active"].ToBool();
            queue.ProjectId = Controller.Request["Project"].ToInt();

            if (id == 0)
            {
                Controller.QueueManager.Create(queue);
            }
            else
            {
                Controller.QueueManager.Update(queue);
            }

            return string.Empty;
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();
                        
            BreezeQueueEditModel model = new BreezeQueueEditModel();

            model.Queue = Controller.GeminiContext.EnquiryQueues.Get(id);

            // Project options use each project's entity, with Id as the value and Name as the
            // text; no item is preselected here.
            model.Projects = new System.Web.Mvc.SelectList(Controller.ProjectManager.GetAll().Select(p => p.Entity), "Id", "Name");
                        
            var content = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/Queue.cshtml", model);
            
            return content;
        }

        public override string Add()
        {
            // A blank queue goes to the same partial view that Editor uses, so one view serves
            // both create and edit.
            var queue = new EnquiryQueue();

            BreezeQueueEditModel model = new BreezeQueueEditModel();

            model.Queue = queue;

            model.Projects = new System.Web.Mvc.SelectList(Controller.ProjectManager.GetAll().Select(p => p.Entity), "Id", "Name");

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/Queue.cshtml", model);
        }

        /// <summary>
        /// Builds HTML text for the delete prompt. For queue "Support" with mailboxes A and B the
        /// result is "Note that the following mailboxes will also be
        /// deleted:&lt;br/&gt;&amp;nbsp;&amp;nbsp;&amp;nbsp;A&lt;br
        /// /&gt;&amp;nbsp;&amp;nbsp;&amp;nbsp;B&lt;br /&gt;&lt;br/&gt; Delete Support?"; without
        /// mailboxes it is just "Delete Support?".
        /// </summary>
        public override string DeleteMessage(int id)
        {            
            var queue = Controller.QueueManager.Get(id);

            var mailboxes = Controller.GeminiContext.EnquiryMailboxes.GetByQueueId(id);

            if (mailboxes.Count > 0)
            {
                StringBuilder message = new StringBuilder();

                foreach (var mailbox in mailboxes)
                {
                    message.Append("&nbsp;&nbsp;&nbsp;");
                    message.Append(mailbox.Name);
                    message.Append("<br />");
                }
                
                // Placeholder {1} receives the mailbox list and {0} the queue name, so the
                // arguments appear in the reverse of their order in the text.
                return string.Format("Note that the following mailboxes will also be deleted:<br/>{1}<br/> Delete {0}?", queue.Name, message.ToString());
            }

            return string.Format("Delete {0}?", queue.Name);
        }

        public override string DeleteAction(int id)
        {
            var queue = Controller.QueueManager.Get(id);

            var mailboxes = Controller.GeminiContext.EnquiryMailboxes.GetByQueueId(id);
            var enquiries = Controller.GeminiContext.Enquiries.GetByQueueId(id);

            // Each mailbox on the queue is deleted through MailboxManager before the queue, which
            // matches the warning shown by DeleteMessage.
            foreach (var mailbox in mailboxes)
            {
                Controller.MailboxManager.Delete(mailbox.Id);
            }            

            Controller.QueueManager.Delete(queue.Id);

            return string.Empty;
        }
    }

    /// <summary>
    /// Mailbox list model; Message can be set only from within the same assembly.
    /// </summary>
    public class BreezeMailboxModel : BaseAdminModel
    {
        public List<EnquiryMailbox> Mailboxes;

        public string Message { get; internal set; }
    }
}
