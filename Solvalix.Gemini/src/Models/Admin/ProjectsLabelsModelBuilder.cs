/*
 * Lists, edits, creates and deletes project labels for the admin screens, and sets each project's
 * LabelId to point at its label. GetModel joins every label with the projects whose LabelId
 * matches it to build the list rows. Editor and Add render the same partial view, one prefilled
 * and one blank, and SaveData reads that form's posted LabelName and ProjectsList. DeleteAction
 * clears LabelId on the label's projects before it deletes the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Commons.Dto;
using System.IO;
using System.Web;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Api;

namespace Solvalix.Gemini.Models.Admin
{
    public class ProjectsLabelsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            ProjectsLabelsModel model = new ProjectsLabelsModel();

            var dbLabels = Controller.GeminiContext.ProjectLabels.GetAll();

            var projects = Controller.GeminiContext.Projects.GetAll();

            List<Project> matchingProjects;

            foreach (var label in dbLabels)
            {
                // All projects are fetched once before the loop and filtered in memory for each
                // label, instead of being queried once per label.
                matchingProjects = projects.FindAll(x => x.LabelId == label.Id);

                var buffer = new StringBuilder(50);
                matchingProjects.ForEach(y => buffer.Append(y.Name + ", "));

                // Drops the trailing separator: projects A and B give "A, B, " (length 6), which
                // is cut to "A, B". A label with no projects leaves the buffer empty, so its
                // string is empty.
                if (buffer.Length > 2)
                    buffer.Length = buffer.Length - 2;

                model.Labels.Add(new ProjectsLabelsModel.LabelModel()
                {
                    Id = label.Id,
                    Label = label.Name,
                    Projects = buffer.ToString(),
                });
            }

            return model;    
        }

        public override string GetProperty(int id, string property)
        {
            var label = Controller.GeminiContext.ProjectLabels.Get(id);

            return GetValue(label, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var label = Controller.GeminiContext.ProjectLabels.Get(id);

            SetValue(label, property, value, false);

            // Returns the property as read from the entity that Update hands back, not from the
            // local copy.
            return GetValue(Controller.ProjectLabelManager.Update(label).Entity, property);
        }

        public override object SaveData()
        {
            int id = Controller.Request["id"].ToInt();

            ProjectLabelDto label;

            // An id of 0 means a new label; any other id loads the stored one.
            if (id == 0)
            {
                // The nested initializer sets Name on the Entity the DTO already holds rather than
                // creating a new one. It therefore relies on ProjectLabelDto constructing its
                // Entity.
                label = new ProjectLabelDto() { Entity = { Name = "" }, Projects = new System.Collections.Generic.List<Project>() };
                label.Entity.Id = 0;                
            }
            else
            {
                label = Controller.ProjectLabelManager.Get(id);
            }            

            label.Entity.Name = Controller.Request["LabelName"];

            if (id == 0)
            {
                Controller.ProjectLabelManager.Create(label.Entity);

                // Only creation invalidates the cached label list; the update branch leaves the
                // cache as it is.
                Controller.Cache.ProjectLabels.Invalidate();
            }
            else
                Controller.ProjectLabelManager.Update(label.Entity);

            // ProjectsList is a comma-separated list of project ids, and each listed project is
            // pointed at this label. Projects that are not listed are not touched in this loop.
            foreach (var projId in Controller.Request["ProjectsList"].SplitEntries(','))
            {
                var proj = Controller.ProjectManager.Get(projId);

                proj.Entity.LabelId = label.Entity.Id;

                Controller.ProjectManager.Update(proj.Entity);
            }

            return string.Empty;
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();

            ProjectsLabelsEditModel model = new ProjectsLabelsEditModel();            

            model.Label = Controller.ProjectLabelManager.Get(id);

            // Passing the ids of the label's current projects as the selected values marks those
            // projects as already chosen.
            model.Projects =  new MultiSelectList(Controller.ProjectManager.GetAll().Select(p => p.Entity), "Id", "Name", model.Label.Projects.Select(p => p.Id));

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Projects/Editors/Label.cshtml", model);
        }
        public override string Add()
        {
            ProjectLabelDto label = new ProjectLabelDto() { Entity = new ProjectLabel(), Projects = new System.Collections.Generic.List<Project>() };

            var model = new ProjectsLabelsEditModel() { Label = label, Projects = new MultiSelectList(Controller.ProjectManager.GetAll().Select(p => p.Entity), "Id", "Name") };

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Projects/Editors/Label.cshtml", model);
        }

        public override string DeleteMessage(int id)
        {
            var label = Controller.ProjectLabelManager.Get(id);

            // The name is HTML-encoded because the message itself contains markup. The count shows
            // how many projects will lose the label.
            return string.Format("Delete {0}? <br/><br/>{1} projects will be unlabelled.", HttpUtility.HtmlEncode(label.Entity.Name), label.Projects.Count);
        }

        public override string DeleteAction(int id)
        {
            // unassign labels from projects
            var label = Controller.ProjectLabelManager.Get(id);

            // Clearing LabelId first means no project is left holding the id of the deleted label.
            foreach (var proj in label.Projects)
            {
                proj.LabelId = null;
                Controller.ProjectManager.Update(proj);
            }

            Controller.ProjectLabelManager.Delete(label.Entity.Id);

            return string.Empty;
        }
    }
}
