/*
 * Holds the admin models and builder for templated content records. The builder passes list, add,
 * edit and form-save work to TemplatedContentHelper and renders the add/edit view. It handles
 * single-property reads and writes itself through the context, the manager and the template cache.
 * Deletion loads the record through TemplatedContentManager before removing it by Id.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure.Helpers;

#pragma warning disable 1591
namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatedContentViewModel:BaseAdminModel
    {

        /// <summary>
        /// Starts with an empty record list and IsAdmin set to true; callers outside admin must
        /// clear the flag.
        /// </summary>
        public TemplatedContentViewModel()
        {
            TemplatedContent = new List<RecordModel>();
            IsAdmin = true;
        }

        /// <summary>
        /// One list row: the template, whether the viewer may see it, and display text for its
        /// project, area and group.
        /// </summary>
        public class RecordModel
        {
            public Solvalix.Gemini.Commons.System.TemplatedContent Template { get; set; }
            public bool CanView { get; set; }
            public string ProjectDisplay { get; set; }
            public string AreaDisplay { get; set; }
            public string GroupDisplay { get; set; }
        }

        public List<RecordModel> TemplatedContent { get; set; }
        public bool IsAdmin { get; set; }
        public int ProjectId { get; set; }

    }
    /// <summary>
    /// Model for the add/edit editor, with select lists for projects, areas and groups and a flag
    /// for popup rendering.
    /// </summary>
    public class SystemTemplatedContentsEditModel : BaseAdminModel
    {
        public Solvalix.Gemini.Commons.System.TemplatedContent TemplatedContent { get; set; }

        public IEnumerable<System.Web.Mvc.SelectListItem> Projects { get; set; }
        public IEnumerable<System.Web.Mvc.SelectListItem> Areas { get; set; }
        
        public bool NoAdmin { get; set; }
        public int ProjectId { get; set; }
        public int? CurrentArea { get; set; }
        public IEnumerable<System.Web.Mvc.SelectListItem> Groups { get; set; }
        public bool IsInPopup { get; set; }
    }

    public class SystemTemplatedContentModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// The whole list model is built by TemplatedContentHelper from the current controller.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            var helper=new TemplatedContentHelper();
            var model=helper.GetModel(Controller);

            return model;
        }

        public override string GetProperty(int id, string property)
        {
            var entity = Controller.GeminiContext.TemplatedContent.Get(id);

            switch (property)
            {
                // "Projects" gets no special handling and reads the same way as the default case.
                case "Projects":
                    return GetValue(entity, property);

                case "Areas":
                    // Builds a single-quoted object literal of choices. For enum names X and Y it
                    // gives {'0':'None-text','X':'X','Y':'Y','selected': ''}, where each enum name
                    // maps to itself.
                    var sb = new System.Text.StringBuilder("{");
                    sb.AppendFormat("'0':'{0}',", Controller.GetResource(ResourceKeys.None));
                    var names = System.Enum.GetNames(typeof(Commons.System.ETemplateAssociatedAreas));

                    foreach (var name in names)
                    {
                        sb.AppendFormat("'{0}':'{1}',", name, name);
                    }
                    // "}}" in the format string writes one literal closing brace, which ends the
                    // literal after an empty selected value.
                    sb.AppendFormat("'selected': '{0}'}}", "");
                    return sb.ToString();

                default:
                    return GetValue(entity, property);
            }
        }

        /// <summary>
        /// Loads the entity, sets one property, saves it through the manager, and clears the cache
        /// entry for the saved entity. The return value is read from the saved entity, not from the
        /// input.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            //load the entity
            var entity = Controller.GeminiContext.TemplatedContent.Get(id); 

            SetValue(entity, property, value);

            TemplatedContentResponseDto response = Controller.TemplatedContentManager.Update(entity);

            //purge cache
            Controller.Cache.TemplateContentCache.Invalidate(response.Entity);

            return GetValue(response.Entity, property);
        }

        /// <summary>
        /// The helper reads the posted form for both add and edit; the saved record's Id comes back
        /// as a string.
        /// </summary>
        public override object SaveData()
        {
            //this is a save from add and edit editors
            var helper = new TemplatedContentHelper();
            var entity = helper.SaveContentFromForm(Controller);

            return entity.Id.ToString();
        }

        /// <summary>
        /// A missing or non-numeric "Id" goes through ToInt before the helper loads the record.
        /// </summary>
        public override string Editor()
        {
            //this is an admin editor, load up the proper area
            int id = Controller.Request["Id"].ToInt();

            var helper = new TemplatedContentHelper();
            var model = helper.GetEdit(Controller, id);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/TemplatedContent.cshtml", model);            
        }

        public override string Add()
        {
            var helper = new TemplatedContentHelper();

            // The popup flag is passed on so the shared editor view can render in a popup.
            bool isInPopup = Controller.Request["IsInPopup"].ToBool();

            var model = helper.GetAdd(Controller, null, 0, isInPopup);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/TemplatedContent.cshtml", model);
        }

        /// <summary>
        /// The confirmation text uses the record's name, so the record must exist.
        /// </summary>
        public override string DeleteMessage(int id)
        {
            var entity = Controller.TemplatedContentManager.Get(id);
            return  string.Format("Delete {0}?", entity.Name);
        }

        /// <summary>
        /// The record is fetched first and deleted by its own Id; the empty string signals success
        /// to the caller.
        /// </summary>
        public override string DeleteAction(int id)
        {
            var entity = Controller.TemplatedContentManager.Get(id);

            Controller.TemplatedContentManager.Delete(entity.Id);

            return string.Empty;
        }
    }
}
