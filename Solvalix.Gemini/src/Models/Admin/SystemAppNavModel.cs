/*
 * Drives the admin screen for navigation cards and workspaces. GetModel fills the default
 * workspace and user dropdowns. Add renders either a partial listing one user's workspaces or the
 * card editor. SaveData branches on the posted "mode" to add a card, change the default workspace,
 * or move workspaces to another owner; any other mode rewrites the default root card.
 * Single-property edits go through GetProperty and SaveProperty, and the local GetValue shows
 * three boolean flags as Yes or No.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemAppNavModel : BaseAdminModel
    {
        public List<NavigationCard> SystemCards { get; set; }
        public IEnumerable<SelectListItem> Workspaces { get; set; }
        public IEnumerable<SelectListItem> Pages { get; set; }
        public List<NavigationCard> OwnedWorkspaces { get; set; }
        public IEnumerable<SelectListItem> AllUsers { get; set; }
        public IEnumerable<SelectListItem> ActiveUsers { get; set; }
        public UserDto SelectedUser { get; set; }
    }

    public class SystemAppNavModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new SystemAppNavModel();

            model.SystemCards = Controller.NavigationCardsManager.GetSystemCards();

            var userWS = Controller.NavigationCardsManager.GetUser(Controller.UserContext.User.Entity.Id, false);

            // A placeholder card with an empty Key is placed first so the dropdown offers a "None
            // -" choice, and the configured DefaultWorkspaceId preselects the current default.
            userWS.Insert(0, new NavigationCard { Key = string.Empty, Title = "None -" });

            model.Workspaces = new SelectList(userWS, "Id", "Display", GeminiApp.Config.DefaultWorkspaceId);

            // Only users with a positive id are listed, and a "Select User" placeholder is put at
            // the top.
            var allUsers = Controller.UserManager.GetAll().FindAll(u => u.Entity.Id > 0);

            allUsers.Insert(0, new UserDto { Fullname = "Select User" });

            model.AllUsers = new SelectList(allUsers, "Entity.Id", "Fullname");

            return model;
        }

        public override string Add()
        {
            var model = new SystemAppNavModel();

            // In "userworkspace" mode, a missing or non-numeric userid parses to 0, so the partial
            // is rendered with an empty workspace list and no selected user.
            if (Controller.Request["mode"] == "userworkspace")
            {
                var userId = Controller.Request["userid"].ToInt(0);

                if(userId > 0)
                {
                    model.OwnedWorkspaces = Controller.NavigationCardsManager.GetUser(userId, false);
                    model.SelectedUser = Controller.UserManager.Get(userId);
                    // The selected user is left out of the target list, so their workspaces cannot
                    // be moved back to them.
                    var activeUsers = Controller.UserManager.GetActiveUsers(true, 0).FindAll(u => u.Entity.Id > 0 && u.Entity.Id != userId);
                    activeUsers.Insert(0, new UserDto { Fullname = "Select User" });
                    model.ActiveUsers = new SelectList(activeUsers, "Entity.Id", "Fullname");
                }
                else
                {
                    model.OwnedWorkspaces = new List<NavigationCard>();
                }
                    
                return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/_UserWorkspaceList.cshtml", model);
            }

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/AppNav.cshtml", model);
        }

        public override object SaveData()
        {
            // Modes are checked in order, and any value other than these three falls through to
            // rebuilding the default root card.
            var mode = Controller.Request.Form["mode"];

            if (mode == "add")
                return HandleAddCard();

            if (mode == "defaultws")
                return HandleDefaultWS();

            if (mode == "moveworkspace")
                return HandleMoveWorkspace();

            var project = Controller.Request.Form["Project"];
            var page = Controller.Request.Form["Page"];

            var defaultRoot = Controller.NavigationCardsManager.GetDefaultCard();

            // If no stored default card exists, a new generated card is built that is hidden from
            // both anonymous and signed-in users.
            if (defaultRoot == null || defaultRoot.IsNew)
            {
                defaultRoot = new NavigationCard();
                defaultRoot.IsGenerated = true;
                defaultRoot.VisibleToAnonymousUser = false;
                defaultRoot.VisibleToAuthenticatedUser = false;
            }

            // The card is first reset to the plain "projects" page with no project; it points at a
            // project only if projects exist and a project code was posted.
            defaultRoot.Url = "projects";
            defaultRoot.CardType = default(ProjectTemplatePageType);
            defaultRoot.ProjectId = null;

            //set default page
            var projects = Controller.ProjectManager.GetAll();

            if (projects.Count > 0 && !string.IsNullOrEmpty(project))
            {
                var projectEntity = projects.Find(p => p.Entity.Code == project);

                // The posted page name is parsed as a ProjectTemplatePageType, so a blank or
                // unknown name, such as "xyz", falls back to Summary for both the URL and the
                // CardType.
                defaultRoot.Url = NavigationHelper.GetProjectPageUrl(projectEntity, page.ToEnum<ProjectTemplatePageType>(ProjectTemplatePageType.Summary), "", "");
                defaultRoot.CardType = page.ToEnum<ProjectTemplatePageType>(ProjectTemplatePageType.Summary);
                defaultRoot.ProjectId = projectEntity.Entity.Id;
            }

            Controller.NavigationCardsManager.Update(defaultRoot, true, false);

            return string.Empty;
        }

        private string HandleMoveWorkspace()
        {
            // The posted ids come as a comma-separated list, for example "4,9" becomes 4 and 9.
            var workspaces = Controller.Request.Form["userWorkspace"].ToIntList(',', true);
            var newOwnerID = Controller.Request.Form["NewOwnerId"].ToInt();

            // "No User" is returned when no new owner was chosen, and then no card is changed.
            if(newOwnerID == 0)
            {
                return "No User";
            }

            // Each card is loaded, given the new owner, and updated one by one; the cache is
            // invalidated afterwards so navigation lists show the new owners.
            foreach (var id in workspaces)
            {
                var navCard = Controller.NavigationCardsManager.Get(id);
                navCard.UserId = newOwnerID;
                Controller.NavigationCardsManager.Update(navCard, false, false);
            }

            //Clear Cache
            Controller.Cache.NavigationCards.Invalidate();

            return "OK";
        }

        private string HandleDefaultWS()
        {
            var configManager = GeminiApp.Container.Resolve<IConfiguration>();

            var config = configManager.Get();
            // Two configurations are loaded: config receives the change, and configCopy is passed
            // next to it to both event calls.
            var configCopy = configManager.Get();

            var newDefaultWSID = Controller.Request.Form["Workspace"].ToInt(0);

            // Nothing is saved unless the value changes; GetValueOrDefault makes an unset default
            // count as 0, so posting 0 when no default is set does nothing.
            if (config.DefaultWorkspaceId.GetValueOrDefault() != newDefaultWSID)
            {
                config.DefaultWorkspaceId = newDefaultWSID;

                //Send the Before Update Event
                //Ensure before event configuration is in the valid state after updates
                config = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, config, configCopy);

                // The item is built after the event call, so its value comes from the
                // configuration that BeforeUpdated returned.
                var settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.DefaultWorkspaceID.ToString(), SettingValue = config.DefaultWorkspaceId.ToString() };

                // A workspace id of 0 means "no default": the stored setting is deleted and the
                // value is cleared to null in memory; any other id is written with Update.
                if (newDefaultWSID == 0)
                {
                    config.DefaultWorkspaceId = null;

                    //delete
                    configManager.Delete(settingNews);
                }
                else
                {
                    //new
                    configManager.Update(settingNews);
                }

                // The refreshed configuration is applied before AfterUpdated is raised, so event
                // handlers see the new default.
                GeminiApp.RefreshConfig(config);

                //Send the After Update Event
                GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, config, configCopy);
            }

            return string.Empty;
        }

        private string HandleAddCard()
        {
            var title = Controller.Request.Form["title"];
            var message = Controller.Request.Form["message"];
            var url = Controller.Request.Form["url"];
            var newWindow = Controller.Request.Form["newwin"].ToBool();

            // Title, message and URL are all required; if any is empty, "ERROR" is returned and
            // nothing is created.
            if (title.IsEmpty() || message.IsEmpty() || url.IsEmpty())
            {
                return "ERROR";
            }
            var card = new NavigationCard();
            card.CardType = default(ProjectTemplatePageType);
            card.ProjectId = null;
            card.IsGenerated = true;
            // Added cards are visible to anonymous users but not to signed-in users.
            card.VisibleToAnonymousUser = true;
            card.VisibleToAuthenticatedUser = false;

            // The posted title goes into Key and the posted message goes into Title.
            card.Key = title;
            card.Title = message;
            card.Url = url;
            card.LastSeen = DateTime.UtcNow; //take it right to top
            card.NewWindow = newWindow;

            card = Controller.NavigationCardsManager.Create(card, true, false);

            return string.Empty;
        }

        public override string DeleteAction(int id)
        {
            Controller.NavigationCardsManager.Delete(id);

            return string.Empty;
        }

        /// <summary>
        /// Property names are matched without regard to case, and each of the three flags becomes
        /// "Yes" or "No"; any other property is handled by the base class.
        /// </summary>
        protected string GetValue(NavigationCard entity, string property)
        {
            if (string.Compare(property, "VisibleToAnonymousUser", true) == 0)
            {
                if (!entity.VisibleToAnonymousUser)
                    return "No";

                return "Yes";
            }

            if (string.Compare(property, "VisibleToAuthenticatedUser", true) == 0)
            {
                if (!entity.VisibleToAuthenticatedUser)
                    return "No";

                return "Yes";
            }

            if (string.Compare(property, "NewWindow", true) == 0)
            {
                if (!entity.NewWindow)
                    return "No";

                return "Yes";
            }

            return base.GetValue(entity, property);
        }

        public override string GetProperty(int id, string property)
        {
            var p = Controller.GeminiContext.NavigationCards.Get(id);

            // This calls base.GetValue directly, so the Yes/No text from the local GetValue is not
            // used here.
            return base.GetValue(p, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var p = Controller.GeminiContext.NavigationCards.Get(id);

            // The value is set on the loaded card and persisted through the manager, and the
            // returned card's value is formatted by the local GetValue.
            SetValue(p, property, value, false);

            p = Controller.NavigationCardsManager.Update(p, true, false);

            return GetValue(p, property);
        }
    }
}
