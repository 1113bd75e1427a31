/*
 * Serves the workspace notifications pane to AJAX POST requests for the current user.
 * GetNotificationsPane picks a builder by mode: "last-item" renders the user's first stored action
 * through a partial view and returns its HTML. Any other mode returns the recent and pinned lists
 * as JSON data. Each builder reads CurrentUser.GetSettings() afresh and maps stored actions or
 * pins into WorkspaceNotificationsModel items.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Models;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using System.Dynamic;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Request validation is off for these actions. The session is read-only, so concurrent pane
    /// requests do not wait on a session write lock. Output caching is disabled, so each call
    /// rebuilds the pane from the current settings.
    /// </summary>
    [ValidateInput(false)]
    [SessionState(SessionStateBehavior.ReadOnly)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class AjaxWorkspaceNotificationsController : BaseAjaxController
    {
        [HttpPost]
        public ActionResult GetNotificationsPane(string mode)
        {
            var model = new WorkspaceNotificationsModel();

            // Lowercasing makes the match case-insensitive, so "Last-Item" also selects the HTML
            // branch. Mode must not be null, because ToLower is called on it directly.
            mode = mode.ToLower();

            switch (mode)
            {
                case "last-item":
                    model = GetLastItemModel();
                    var html = RenderPartialViewToString("~/Views/Workspace/Notifications/LastItem.cshtml", model);
                    return JsonSuccess(new
                    {
                        Html = html
                    });
            }

            // Reached for every mode other than "last-item", including an empty string.
            model = GetPinnedMenu();

            return JsonSuccess(model);
        }

        private WorkspaceNotificationsModel GetPinnedMenu()
        {
            var model = new WorkspaceNotificationsModel();

            var settings = CurrentUser.GetSettings();

            model.RecentTitle = GetResource(ResourceKeys.Created);
            model.PinnedTitle = GetResource(ResourceKeys.Pin);

            // Only the first ten actions appear: with 25 stored actions, items 11 to 25 are left
            // out.
            foreach (var p in settings.Actions.Take(10))
                model.RecentItems.Add(new WorkspaceNotificationsModel.Item { Label = p.Label, Url = p.Url, ItemId = p.EntityId });

            // A placeholder with an empty URL and id 0 is added when the list is empty, so each
            // returned list holds at least one item.
            if (!model.RecentItems.Any())
                model.RecentItems.Add(new WorkspaceNotificationsModel.Item
                {
                    Label = GetResource(ResourceKeys.None, Foundation.Commons.Enums.Resourcing.None),
                    Url = String.Empty,
                    ItemId = 0
                });

            foreach (var p in settings.Pinned)
                model.PinnedItems.Add(new WorkspaceNotificationsModel.Item { Label = p.Label, Url = p.Url, ItemId = p.EntityId });

            if (!model.PinnedItems.Any())
                model.PinnedItems.Add(new WorkspaceNotificationsModel.Item
                {
                    Label = GetResource(ResourceKeys.None, Foundation.Commons.Enums.Resourcing.None),
                    Url = String.Empty,
                    ItemId = 0
                });

            return model;
        }

        private WorkspaceNotificationsModel GetCreatedModel()
        {
            var model = new WorkspaceNotificationsModel();

            var settings = CurrentUser.GetSettings();
            model.RecentTitle = GetResource(ResourceKeys.Updated);

            foreach (var p in settings.Actions.Take(10))
                model.RecentItems.Add(new WorkspaceNotificationsModel.Item { Label = p.Label, Url = p.Url, ItemId = p.EntityId });

            return model;
        }

        private WorkspaceNotificationsModel GetLastItemModel()
        {
            var model = new WorkspaceNotificationsModel();

            var settings = CurrentUser.GetSettings();

            // With no stored actions the model stays empty, and the partial view gets no item.
            if (settings.Actions.Count > 0)
            {
                var item = settings.Actions.First();
                model.RecentItems.Add(new WorkspaceNotificationsModel.Item { Label = item.Label, Url = item.Url, ItemId = item.EntityId });
            }

            return model;
        }
    }
}
