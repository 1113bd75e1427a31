/*
 * Builds and saves the menu layout of a project template. GetModel lists six fixed building-block
 * pages plus one Component entry per installed page widget. It marks the entries that appear in
 * the template's saved menu and orders them by their saved position, with the rest behind.
 * SaveData takes the ordered list posted back from the page as JSON and decodes each checkbox id
 * into page type, app id and control id. It then replaces the template's whole menu with the
 * result and updates the template through the project template manager.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

using Solvalix.Foundation.Commons.Extensions;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Business;
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesMenusModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            TemplatesMenusModel model = new TemplatesMenusModel();

            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();

            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            // With no templates installed, only the template picker is filled and the menu stays
            // empty.
            if (templates.Count == 0)
                return model;

            InstalledProjectTemplate template = templates.Find(p => p.Id == GetTemplateId());

            // If the requested template id matches no installed template, the page also shows only
            // the picker.
            if (template == null)
                return model;

            //Default building blocks
            //Read only so user can't change them
            //If this is changed, pls update SaveData too
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.Attachments, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.Attachments) });
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.RelatedIssues, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.RelatedIssues) });
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.Home, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.Home) });
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.Comments, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.Comments) });
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.History, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.History) });
            model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.Worklog, Label = MenuHelper.GetMenuLabel(Controller.UserContext, template.TemplateKey, ProjectTemplatePageType.Worklog) });

            // Each page widget becomes a Component option identified by its app and control GUIDs,
            // with its caption as the label.
            List<BaseAppController> jsWidgets = AppManager.Instance.PageWidgetsGet();

            foreach (BaseAppController jswidget in jsWidgets)
            {
                model.Menu.Add(new TemplatesMenusModel.MenuItemOption() { PageType = ProjectTemplatePageType.Component, AppId = jswidget.AppGuid, ControlId = jswidget.AppControlGuid, Label = AppManager.Instance.PageWidgetsCaption(Controller, Controller.UserContext, Controller.GeminiContext, Controller.Cache, null, null, jswidget.AppGuid, jswidget.AppControlGuid) });
            }

            // Every option starts at sequence 100, so options missing from the saved menu sort
            // after the selected ones, which get 1, 2, 3 and so on in saved order.
            model.Menu.ForEach(m => m.Sequence = 100);

            //Update selections, only those matching templates values
            int sequence = 1;

            // A match needs the same page type. Component entries must also have the same app and
            // control ids, compared case-insensitively, because many options share the Component
            // page type.
            foreach (MenuItem item in template.Template.Menu)
            {
                //Find correct menu item
                TemplatesMenusModel.MenuItemOption selected = model.Menu.Find(m => m.PageType == item.PageType && (item.PageType != ProjectTemplatePageType.Component || (string.Compare(m.AppId, item.AppId, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(m.ControlId, item.ControlId, StringComparison.InvariantCultureIgnoreCase) == 0)));

                if (selected != null)
                {
                    //We found one - mark selected and update grid
                    selected.Selected = true;
                    selected.SeperateAfter = item.SeperateAfter;
                    selected.ProjectGroups = item.ProjectGroups;
                    selected.Sequence = sequence++;
                    // A selected item with no project groups gets group 1, the same default
                    // SaveData stores.
                    if (selected.ProjectGroups.Count == 0)
                        selected.ProjectGroups.Add(1);
                }
            }

            //order based on new sequence
            model.Menu.Sort((x, y) => x.Sequence.CompareTo(y.Sequence));

            return model;
        }

        public override object SaveData()
        {  
            // The posted value is a JSON array in display order; an empty value leaves the
            // template untouched.
            string data = Controller.Request["data"];

            if (data.IsEmpty())
                return string.Empty;

            List<PersistedMenu> menu = data.FromJson<List<PersistedMenu>>();

            int sequence = 1;

            List<MenuItem> items = new List<MenuItem>();

            foreach (PersistedMenu item in menu)
            {
                MenuItem menuItem = new MenuItem();

                // Ids look like chk plus pageType_appId_controlId. For example,
                // chkComponent_abc_def gives pageType Component (first underscore at index 9),
                // appId abc (second underscore at 13) and controlId def. chkHome has no
                // underscore, so it stays pageType Home with empty ids.
                string id = item.Id.Replace("chk", string.Empty);
                int index = id.IndexOf('_');
                string appId = string.Empty, controlId = string.Empty;                
                string pageType = id;

                if (index != -1)
                {
                    pageType = id.Substring(0, index);
                    int previousIndex = index;
                    index = id.IndexOf('_', index+1);

                    if (index != -1)
                    {
                        appId = id.Substring(previousIndex + 1, index - previousIndex - 1);
                        previousIndex = index;

                        index = id.IndexOf('_', index);
                        if (index != -1)
                        {
                            controlId = id.Substring(index + 1);
                        }
                    }

                }

                // Page type text is converted with Home passed as the fallback value.
                menuItem.PageType = pageType.ToEnum<ProjectTemplatePageType>(ProjectTemplatePageType.Home);
                // Positions follow the posted order, starting at 1.
                menuItem.Sequence = sequence++;
                menuItem.SeperateAfter = item.SeperateAfter;
                // Project groups arrive as a pipe-separated string.
                menuItem.ProjectGroups = item.ProjectGroups.ToIntList('|', true);
                menuItem.ControlId = controlId;
                menuItem.AppId = appId;

                if (menuItem.ProjectGroups.Count == 0)
                    menuItem.ProjectGroups.Add(1);

                items.Add(menuItem);
            }

            // The template's entire menu is replaced, so any entry not posted back is dropped.
            InstalledProjectTemplate template = Controller.ProjectTemplateManager.Get(GetTemplateId());

            template.Template.Menu = items;

            template = Controller.ProjectTemplateManager.Update(template);

            return string.Empty;
        }



        /// <summary>
        /// Shape of one posted JSON entry: Id is the checkbox id decoded in SaveData, and
        /// ProjectGroups is the pipe-separated group list.
        /// </summary>
        public class PersistedMenu
        {
            public string Id { get; set; }
            public string GlobalGroups { get; set; }
            public string ProjectGroups { get; set; }
            public bool SeperateAfter { get; set; }

        }
    }
}
