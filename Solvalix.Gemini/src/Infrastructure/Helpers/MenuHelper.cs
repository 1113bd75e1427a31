/*
 * Builds the navigation menus for a workspace card and for a project by turning stored page-type
 * entries into MenuOption items with a localized label, an icon and a URL. GetMenuItem supplies
 * the label and icon for one page type. GetWorkspaceMenu and GetProjectMenu call it once per
 * stored entry, then set the URL and drop entries the current user should not see. Both menus drop
 * Strategy, ChangeLog, Schedule and Activity entries, and they hide the progress, calendar,
 * documents, planner, test and timeline pages from helpdesk users. GetWorkspaceMenu also writes
 * entries into the card's stored menu before it reads that menu.
 */
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Xml.Serialization;
namespace Solvalix.Gemini.Infrastructure.Helpers
{
    /// <summary>
    /// Every member is static, and each one works only on what the passed user context and
    /// controller hold, plus the AppManager singleton.
    /// </summary>
    public class MenuHelper
    {
        /// <summary>
        /// Resolves a page type's label through the resource lookup that also takes the project
        /// template key. Several page types read a differently named key: TimeTracking reads Items,
        /// Schedule reads Reports, Strategy reads Roadmap, Home reads Details, RelatedIssues reads
        /// LinkedItems and Worklog reads Time. A page type without a case, such as
        /// CustomProjectPage, returns an empty string rather than null.
        /// </summary>
        public static string GetMenuLabel(UserContext userContext, string projectTemplateKey, ProjectTemplatePageType pageType)
        {
            var label = string.Empty;
            switch (pageType)
            {
                case ProjectTemplatePageType.Activity:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Activity);
                    break;
                case ProjectTemplatePageType.Progress:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Progress);
                    break;
                case ProjectTemplatePageType.Calendar:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Calendar);
                    break;
                case ProjectTemplatePageType.ChangeLog:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Changelog);
                    break;
                case ProjectTemplatePageType.Documents:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Documents);
                    break;
                case ProjectTemplatePageType.TimeTracking:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Items);
                    break;
                case ProjectTemplatePageType.Planner:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Planner);
                    break;
                case ProjectTemplatePageType.Schedule:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Reports);
                      break;
                case ProjectTemplatePageType.Strategy:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Roadmap);
                    break;
                case ProjectTemplatePageType.TestCases:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Tests);
                    break;
                case ProjectTemplatePageType.Timeline:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Timeline);
                    break;
                case ProjectTemplatePageType.Home:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Details);
                    break;
                case ProjectTemplatePageType.Attachments:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Attachments);
                    break;
                case ProjectTemplatePageType.RelatedIssues:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.LinkedItems);
                    break;
                case ProjectTemplatePageType.Comments:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Comments);
                    break;
                case ProjectTemplatePageType.History:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.History);
                    break;
                case ProjectTemplatePageType.Worklog:
                    label = LocalizationHelper.GetResource(userContext, projectTemplateKey, ResourceKeys.Time);
                    break;
            }
            return label;
        }
        /// <summary>
        /// Builds the base entry for one page type. The label comes from the resource lookup
        /// without a template key, and the icon is a fixed name or an IconHelper constant. Schedule
        /// and TestCases get a label but no icon. CustomProjectPage gets only the plug icon,
        /// because callers fill in its label from the app caption. A page type without a case comes
        /// back with neither property assigned. No URL is set here; the callers add it.
        /// </summary>
        public static MenuOption GetMenuItem(UserContext userContext, ProjectTemplatePageType pageType)
        {
            var option = new MenuOption();
            switch (pageType)
            {
                case ProjectTemplatePageType.Activity:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Activity);
                    option.Icon = "user-clock";
                    break;
                case ProjectTemplatePageType.Progress:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Progress);
                    option.Icon = "chart-line";
                    break;
                case ProjectTemplatePageType.Calendar:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Calendar);
                    option.Icon = "calendar-alt";
                    break;
                case ProjectTemplatePageType.ChangeLog:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Changelog);
                    option.Icon = "clipboard|sync-alt";
                    break;
                case ProjectTemplatePageType.Documents:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Documents);
                    option.Icon = IconHelper.IconNames.Documents;
                    break;
                case ProjectTemplatePageType.TimeTracking:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Items);
                    option.Icon = "th-list";
                    break;
                case ProjectTemplatePageType.Planner:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Planner);
                    option.Icon = IconHelper.IconNames.Board;
                    break;
                case ProjectTemplatePageType.Schedule:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Reports);
                    break;
                case ProjectTemplatePageType.Strategy:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Roadmap);
                    option.Icon = "road";
                    break;
                case ProjectTemplatePageType.TestCases:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Tests);
                    break;
                case ProjectTemplatePageType.Timeline:
                    option.Label = LocalizationHelper.GetResource(userContext, ResourceKeys.Timeline);
                    option.Icon = "clock";
                    break;
                case ProjectTemplatePageType.CustomProjectPage:
                    option.Icon = "plug";
                    break;
            }
            return option;
        }
        /// <summary>
        /// Returns the current workspace card's menu in the order of the card's stored entries. The
        /// method runs in two phases. First it makes sure userContext.Card.CardData.Menu holds
        /// entries, changing the card's data when needed. Then it maps each stored entry to a
        /// MenuOption, sets its workspace URL and skips any entry hidden from this user. Example: a
        /// stored list of Board, Calendar and Strategy becomes Planner and Calendar for a normal
        /// user and an empty list for a helpdesk user.
        /// </summary>
        public static List<MenuOption> GetWorkspaceMenu(BaseController controller, UserContext userContext)
        {
            var menus = new List<MenuOption>();
            //if card is new, add the default menu items
            if (userContext.Card.IsNew)
            {
                // A new card gets the task list, planner, calendar and timeline pages, in that
                // order, appended to whatever its stored menu already holds. After these come one
                // CustomProjectPage entry for each permitted app.
                userContext.Card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                {
                    PageType = ProjectTemplatePageType.TimeTracking
                });
                userContext.Card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                {
                    PageType = ProjectTemplatePageType.Planner
                });
                userContext.Card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                {
                    PageType = ProjectTemplatePageType.Calendar
                });
                userContext.Card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                {
                    PageType = ProjectTemplatePageType.Timeline   
                });
                // Only page apps flagged visible to portal users are offered as defaults. Each
                // entry stores the app key and control URL, and the second phase passes these to
                // GetPageApp to find the app again.
                var appsPages = AppManager.Instance.GetPageAppsVisibleToPortalUsers();

                foreach (var app in appsPages)
                {
                    // An app that the permission set hides never enters the stored menu, so it is
                    // absent from the card's data as well as from the result.
                    if(controller.PermissionSetManager.CanSeeApp(app))
                    {
                        userContext.Card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                        {
                            PageType = ProjectTemplatePageType.CustomProjectPage,
                            AppId = app.AppKey,
                            ControlId = app.AppControlUrl
                        });
                    }
                }
            }
            else if (userContext.Card.CardData.Menu == null || userContext.Card.CardData.Menu.Menus == null
                || userContext.Card.CardData.Menu.Menus.Count == 0)
            {
                // An existing card with a missing or empty stored menu is given a fresh list
                // holding only the task list page, so the loop below has at least one entry to
                // turn into a menu item.
                userContext.Card.CardData.Menu = new NavigationCard.CardDataOptions.MenuOptions
                {
                    Menus = new List<NavigationCard.CardDataOptions.MenuOptions.MenuOption>
                    {
                        new NavigationCard.CardDataOptions.MenuOptions.MenuOption
                        {
                            PageType = ProjectTemplatePageType.TimeTracking
                        }
                    }
                };
            }

            // Read once before the loop. When true, several cases below build the URL and then
            // skip the entry.
            bool isHelpDeskUser = userContext.PermissionsManager.IsHelpdeskUser();

            // Iterates the stored list, including any defaults just added, so the result keeps the
            // stored order.
            foreach (var item in userContext.Card.CardData.Menu.Menus)
            {
                // The URL set in the cases below is left null for page types not listed, such as
                // TimeTracking's siblings that only get a label.
                // The workspace form (AjaxAppNav.UpdateAppNavCard) stores the list, board, timeline and
                // progress pages as Issues, Board, TimelineTimeTracking and Metrics; this menu names
                // them TimeTracking, Planner, Timeline and Progress (they had no label or address).
                var pageType = item.PageType == ProjectTemplatePageType.Issues ? ProjectTemplatePageType.TimeTracking
                    : item.PageType == ProjectTemplatePageType.Board ? ProjectTemplatePageType.Planner
                    : item.PageType == ProjectTemplatePageType.TimelineTimeTracking ? ProjectTemplatePageType.Timeline
                    : item.PageType == ProjectTemplatePageType.Metrics ? ProjectTemplatePageType.Progress : item.PageType;

                // The label, the icon and the switch below all use the renamed type, while the
                // session check further down still compares against the stored one.
                var menu = GetMenuItem(userContext, pageType);

                //skip items that we dont have access to
                switch (pageType)
                {
                    // For Progress, Calendar, Documents, Planner, TestCases and Timeline, the URL
                    // is set first and the entry is then dropped for helpdesk users. The continue
                    // moves on to the next stored entry, so menus.Add is not reached for that
                    // entry.
                    case ProjectTemplatePageType.Progress:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Progress);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Calendar:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Calendar);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Documents:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Documents);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    // The task list is the one built-in page in this switch that helpdesk users
                    // keep.
                    case ProjectTemplatePageType.TimeTracking://tasks
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.TimeTracking);
                        break;
                    case ProjectTemplatePageType.Planner:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Planner);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.TestCases:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.TestCases);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Timeline:
                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Timeline);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.CustomProjectPage:
                        // Looks the app up again from the stored key and control identifier. If no
                        // app is found, the entry is skipped.
                        var app = AppManager.Instance.GetPageApp(item.AppId, item.ControlId);
                        if (app == null)
                            continue;

                        // The caption call takes the app's GUIDs rather than the stored
                        // identifiers. Its result becomes the label, which GetMenuItem left
                        // unassigned for this page type.
                        menu.Label = AppManager.Instance.PageWidgetsCaption(controller, userContext, controller.GeminiContext, controller.Cache, null, null, app.AppGuid, app.AppControlGuid);

                        if (menu.Label == null)//indicates current user doesnt have access to app, hide it
                            continue;

                        menu.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.CustomProjectPage, item.AppId, item.ControlId);
                        menu.Icon = app.AppIcon;
                        // The app's own icon replaces the plug icon from GetMenuItem. A null,
                        // empty or whitespace-only icon falls back to info-circle.
                        if (string.IsNullOrWhiteSpace(menu.Icon))
                            menu.Icon = "info-circle";
                        // The project menu hides every custom page from helpdesk users, but this
                        // menu keeps a custom page for them when its app is flagged visible to
                        // portal users.
                        if (isHelpDeskUser && !app.AppVisibleToPortalUsers) continue;
                        break;
                    // These four page types never appear in the workspace menu, whatever the
                    // user's role.
                    case ProjectTemplatePageType.Strategy:
                    case ProjectTemplatePageType.ChangeLog:
                    case ProjectTemplatePageType.Schedule:
                    case ProjectTemplatePageType.Activity:
                        continue;
                }

                // Compares the card type with the stored page type, not the renamed one. So an
                // entry stored as Issues does not match a card of type TimeTracking. The entry
                // that does match gets ?session appended to its URL.
                if (userContext.Card.CardType == item.PageType)
                    menu.Url += "?session";

                // A page type with no case in the switch, such as Home, is added with whatever
                // GetMenuItem assigned and without a URL from this method.
                menus.Add(menu);
            }

            return menus;
        }

        /// <summary>
        /// Returns the current project's menu from its template's menu list, in template order,
        /// with URLs that point into the project. Unlike GetWorkspaceMenu, it reads page types as
        /// stored without renaming them, never writes to the template, and can insert divider
        /// entries.
        /// </summary>
        public static List<MenuOption> GetProjectMenu(BaseController controller, UserContext userContext)
        {
            var menus = new List<MenuOption>();

            // A template with a null or empty menu list yields an empty result; no default entries
            // are created here.
            if (userContext.Project.Template.Menu == null || userContext.Project.Template.Menu.Count == 0) return menus;

            bool isHelpDeskUser = userContext.PermissionsManager.IsHelpdeskUser();

            foreach (var item in userContext.Project.Template.Menu)
            {
                // The project-group check runs first. An entry hidden by its groups is dropped
                // before any label or URL lookup, and it adds no divider either.
                if (!userContext.PermissionsManager.IsVisible(item.ProjectGroups, userContext.Project.Entity.Id)) continue;

                var menu = MenuHelper.GetMenuItem(userContext, item.PageType);

                switch (item.PageType)
                {
                    case ProjectTemplatePageType.Strategy:
                    case ProjectTemplatePageType.ChangeLog:
                    case ProjectTemplatePageType.Schedule:
                    case ProjectTemplatePageType.Activity:
                        continue;
                    case ProjectTemplatePageType.Progress:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.Progress);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Calendar:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.Calendar);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Documents:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.Documents);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    // As in the workspace menu, the task list stays visible to helpdesk users.
                    case ProjectTemplatePageType.TimeTracking://tasks
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.TimeTracking);
                        break;
                    case ProjectTemplatePageType.Planner:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.Planner);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.TestCases:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.TestCases);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.Timeline:
                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.Timeline);
                        if (isHelpDeskUser)
                            continue;

                        break;
                    case ProjectTemplatePageType.CustomProjectPage:
                        // Here the stored AppId and ControlId go straight to the caption call, and
                        // a null caption hides the entry. There is no app lookup and no icon
                        // override, so the entry keeps the plug icon.
                        menu.Label = AppManager.Instance.PageWidgetsCaption(controller, userContext, controller.GeminiContext, controller.Cache, null, null, item.AppId, item.ControlId);

                        if (menu.Label == null)//indicates current user doesnt have access to app, hide it
                            continue;

                        menu.Url = NavigationHelper.GetProjectAuthorityUrl(userContext, userContext.Project, ProjectTemplatePageType.CustomProjectPage, item.AppId, item.ControlId);

                        // Helpdesk users never see custom pages in the project menu, even when the
                        // app is visible to portal users.
                        if (isHelpDeskUser)
                            continue;

                        break;
                }

                menus.Add(menu);

                // A divider follows an entry only if that entry was itself added; a skipped
                // flagged entry brings no divider. Example: with Calendar flagged and then
                // TimeTracking, a normal user gets Calendar, a divider and TimeTracking, while a
                // helpdesk user gets only TimeTracking.
                if (item.SeperateAfter)
                {
                    menus.Add(new MenuOption { IsDivider = true });
                }
            }

            return menus;
        }
    }
}
