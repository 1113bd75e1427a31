/*
 * Serves the AJAX calls behind navigation cards, the saved views that appear as workspaces in the
 * user's navigation. It covers creating, duplicating, updating, deleting, ordering and sharing
 * cards, rendering the new, edit and delete dialogs, and acting on a card's items: clearing
 * badges, following, emailing and sending reports. Create and update actions read a NavigationCard
 * as JSON from the raw request body, HTML-decode its text, persist it through
 * NavigationCardsManager and notify the manager that GetManagerForCard returns. Most of them then
 * answer with fresh navigation markup from GetUserNavigationMarkup so the client can redraw the
 * list. Sharing ties cards together through OriginatorCardId: copies point at their source, and
 * the delete and unlock paths re-point or detach those copies.
 */
using System.Threading;
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.IO;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Session state is read-only, so these actions cannot write session values. Request validation
    /// is off, so card JSON and form fields carrying markup-like text reach the actions. Output
    /// caching is disabled, so every AJAX call runs on the server.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [ValidateInput(false), OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class AjaxAppNavController : BaseAjaxController
    {
        /// <summary>
        /// Creates a card from the JSON body and returns the stored card along with the re-rendered
        /// navigation markup.
        /// </summary>
        [HttpPost]
        public ActionResult AddNavigationCard()
        {
            NavigationCard card = new NavigationCard();

            // The card is posted as a JSON document rather than form fields, so the input stream
            // is read whole and deserialized directly.
            using (var reader = new StreamReader(Request.InputStream))
            {
                var body = reader.ReadToEnd();
                card = body.FromJson<NavigationCard>();      
            }

            // Option values arrive HTML-encoded from the client. Each value is decoded in place,
            // keyed by its existing key, before the card is stored.
            foreach (var key in card.Options.Keys)
            {
                card.Options[key] = HttpUtility.HtmlDecode(card.Options[key]);
            }

            // Stamped with server local time at creation.
            card.LastSeen = DateTime.Now;

            // The posted type is kept because Workspace cards are stored as Issues cards. The
            // saved value lets the response restore Workspace after Create.
            var type = card.CardType;
            if (card.CardType == ProjectTemplatePageType.Workspace)
            {
                card.CardType = ProjectTemplatePageType.Issues;
            }

            // A positive Id means an existing card is being saved as a new one. The new card gets
            // a fresh identity, no originator link and only the old Menu and Taxonomy.
            // Subscription, sharing, reports and badges are dropped, and Lock is off. For example,
            // posting card 42 creates a new card that keeps 42's menu and taxonomy and nothing
            // else from its CardData.
            if (card.Id > 0)
            {
                card.Id = 0;
                card.OriginatorCardId = null;

                var menu = card.CardData.Menu;
                var taxonomy = card.CardData.Taxonomy;

                // Replacing CardData rather than editing it guarantees no leftover sharing or
                // report settings travel to the new card.
                card.CardData = new NavigationCard.CardDataOptions();
                card.CardData.Menu = menu;
                card.CardData.Taxonomy = taxonomy;
                card.CardData.Lock = false;
                // The URL is rebuilt because the type and CardData may have changed above. The two
                // extra arguments are passed as empty strings.
                card.Url = NavigationHelper.GetWorkspaceUrl(card, "", "");
                
            }

            // Keywords are decoded only when a filter exists and has keywords, so a null Filter is
            // left alone.
            if (card.Filter != null && card.Filter.SearchKeywords.HasValue())
            {
                card.Filter.SearchKeywords = HttpUtility.HtmlDecode(card.Filter.SearchKeywords);
            }

            // Create new
            card.UserId = CurrentUser.Entity.Id;

            // Create returns the persisted card, which replaces the local reference, so later
            // steps see the assigned Id.
            card = NavigationCardsManager.Create(card, true, false);

           

            // Only true when a Workspace card was stored as Issues. A new NavigationCard is built
            // from the created one and its type set back to Workspace for the notification and
            // response, while the stored card stays Issues.
            if (type != card.CardType)
            {
                card = new NavigationCard(card);
                card.CardType = ProjectTemplatePageType.Workspace;
            }

            // The manager may be null, in which case no added-notification is sent.
            var rmanager = GetManagerForCard(card);

            if (rmanager != null)
            {
                rmanager.OnNavigationCardAdded(card);
            }

            // The response carries both the new navigation markup and the card, so the client can
            // redraw the list and select the card.
            var response = new JsonResponse() { Success = true, Result = new { markup = GetUserNavigationMarkup(), card = card } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Deletes the current card. When the owner field is positive, the card's shared copy
        /// belonging to that user is first promoted to take over as the source.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteNavigationCard()
        {
            var card = CurrentCard;

            // A value of 0 comes from the blank entry that DeleteWorkspace puts first in its owner
            // list, and it selects the plain delete branch.
            var owner = Request["owner"].ToInt();

            if (card != null)
            {
                if (owner > 0)
                {
                    // The owner's cards are searched for the copy made from this card, identified
                    // by its OriginatorCardId equalling the card's Id.
                    var ownerCards = NavigationCardsManager.GetUser(owner, true);

                    var ownerCard = ownerCards.Find(c => c.OriginatorCardId == card.Id);

                    if (ownerCard != null && ownerCard.IsExisting)
                    {
                        // Ownership moves to the owner's copy before that copy inherits the
                        // source's sharing, subscription and reports. Clearing OriginatorCardId
                        // then makes the copy a standalone source card.
                        NavigationCardsManager.MoveOwner(card, ownerCard, false);

                        ownerCard.CardData.Subscription = card.CardData.Subscription;
                        ownerCard.CardData.SharedGroups = card.CardData.SharedGroups;
                        ownerCard.CardData.SharedUsers = card.CardData.SharedUsers;
                        ownerCard.CardData.Reports = card.CardData.Reports;
                        ownerCard.OriginatorCardId = null;
                        
                        NavigationCardsManager.Update(ownerCard, false, false);


                        // Any manual issue ordering stored for the deleted card is moved to the
                        // promoted card. Empty or missing catalogs are skipped.
                        var catalog = NavigationCardsManager.GetSequencedIssues(card);

                        if (catalog != null && catalog.Sequence.Count > 0)
                        {
                            catalog.CardId = ownerCard.Id;

                            NavigationCardsManager.SaveSequencedIssues(catalog);
                        }
                    }
                    
                    // The source card is deleted whether or not a matching owner copy was found.
                    NavigationCardsManager.Delete(card.Id);
                }
                else
                {
                    // Plain delete: the card is removed, its scheduled report is cancelled and its
                    // manager is told it was removed.
                    NavigationCardsManager.Delete(card.Id);
                    AppManager.Instance.UnscheduleAppNavReport(card);

                    var manager = GetManagerForCard(card);

                    if (manager != null)
                    {
                        manager.OnNavigationCardRemoved(card);
                    }

                    // Each option key is parsed as a page type, and unparsable keys become Custom.
                    // For every key whose type differs from the card's own type, the manager
                    // lookup and removal notification run again, each time with the same card
                    // argument.
                    foreach (var key in card.Options.Keys)
                    {
                        var type = key.ToEnum<ProjectTemplatePageType>(ProjectTemplatePageType.Custom);

                        if (type != card.CardType)
                        {
                            manager = GetManagerForCard(card);

                            if (manager != null)
                            {
                                manager.OnNavigationCardRemoved(card);
                            }
                        }
                    }

                    // The Id is zeroed so the returned card no longer carries the deleted Id.
                    card.Id = 0;
                }
            }

            // When there is no current card, nothing is deleted, yet the response still reports
            // success with fresh markup and a null card.
            var response = new JsonResponse() { Success = true, Result = new { markup = GetUserNavigationMarkup(), card = card } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Stores the posted card as a new card with a prefixed title and an empty subscription.
        /// </summary>
        [HttpPost]
        public ActionResult DuplicateNavigationCard()
        {
            NavigationCard card = new NavigationCard();

            using (var reader = new StreamReader(Request.InputStream))
            {
                var body = reader.ReadToEnd();
                card = body.FromJson<NavigationCard>();
            }

            // Zeroing the Id makes Create insert a new card rather than touch the source.
            card.Id = 0;

            foreach (var key in card.Options.Keys)
            {
                card.Options[key] = HttpUtility.HtmlDecode(card.Options[key]);
            }

            card.LastSeen = DateTime.Now;
            // The title is prefixed with the Copy resource key value. For example, a card titled
            // "Bugs" becomes "<value of ResourceKeys.Copy> Bugs".
            card.Title = string.Format("{0} {1}", ResourceKeys.Copy, card.Title);
            // Subscriptions are reset, but other posted CardData such as sharing, reports and menu
            // are kept as sent.
            card.CardData.Subscription = new NavigationCard.CardDataOptions.SubscriptionSettings();

            // The duplicate is detached from any originator, so it is not treated as a shared
            // copy.
            card.OriginatorCardId = null;

            // Create new
            card = NavigationCardsManager.Create(card, true, false);

            var rmanager = GetManagerForCard(card);

            if (rmanager != null)
            {
                rmanager.OnNavigationCardAdded(card);
            }

            var response = new JsonResponse() { Success = true, Result = new { markup = GetUserNavigationMarkup(), card = card } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Persists the current card's AlwaysShow flag and active view, but only when one of them
        /// differs from the stored value.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateNavigationCardState(bool alwaysShow, string activeView)
        {
            // Writing is skipped when nothing changed. A null activeView never equals a stored
            // string, so it always triggers a write, which stores an empty string.
            if (alwaysShow != CurrentCard.CardData.State.AlwaysShow || CurrentCard.CardData.State.ActiveView != activeView)
            {
                CurrentCard.CardData.State.AlwaysShow = alwaysShow;
                CurrentCard.CardData.State.ActiveView = activeView ?? string.Empty;

                NavigationCardsManager.Update(CurrentCard, true, true);
            }

            return JsonSuccess();
        }
    
        /// <summary>
        /// Saves the posted card over the stored one. If the card is locked and shared, it
        /// re-shares the card so recipients' copies receive the update.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateNavigationCard()
        {
            NavigationCard card = new NavigationCard();

            using (var reader = new StreamReader(Request.InputStream))
            {
                var body = reader.ReadToEnd();
                card = body.FromJson<NavigationCard>();
            }

            if (card.Filter != null && card.Filter.SearchKeywords.HasValue())
            {
                card.Filter.SearchKeywords = HttpUtility.HtmlDecode(card.Filter.SearchKeywords);
            }

            foreach (var key in card.Options.Keys)
            {
                card.Options[key] = HttpUtility.HtmlDecode(card.Options[key]);
            }

            card.LastSeen = DateTime.Now;

            // Update returns the stored card, which replaces the posted object for the steps
            // below.
            card = NavigationCardsManager.Update(card, true, false);

            // Only locked cards with at least one shared group or user are pushed out again. Each
            // group and user id is sent as a selected ListItem along with the card's JSON.
            if (card.CardData.Lock)
            {
                if ((card.CardData.SharedGroups != null && card.CardData.SharedGroups.Count > 0) || (card.CardData.SharedUsers != null && card.CardData.SharedUsers.Count > 0))
                {
                    var model = new ShareModel();

                    model.Card = card.ToJson();

                    if (card.CardData.SharedGroups != null && card.CardData.SharedGroups.Count > 0)
                    {
                        foreach (var item in card.CardData.SharedGroups)
                        {
                            model.Groups.Add(new ListItem() { IsSelected = true, ItemId = item.ToString() });
                        }
                    }

                    if (card.CardData.SharedUsers != null && card.CardData.SharedUsers.Count > 0)
                    {
                        foreach (var user in card.CardData.SharedUsers)
                        {
                            model.Users.Add(new ListItem() { IsSelected = true, ItemId = user.ToString() });
                        }
                    }
                    
                    NavigationCardsManager.ShareCard(model, false);
                }
            }

            // The response includes the localized Saved text so the client can show a
            // confirmation.
            var response = new JsonResponse() { Success = true, Result = new { markup = GetUserNavigationMarkup(), card = card, saved = GetResource(ResourceKeys.Saved) } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Returns the current user's cards and navigation markup in one compressed response.
        /// </summary>
        [HttpPost, CompressFilter]
        public ActionResult FetchCards(bool? chat, string chatIds, string from, string to)
        {
            var cards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);

            var response = new JsonResponse() { Success = true, Result = new { cards = cards, markup = GetUserNavigationMarkup() } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Makes cardId the first card by rewriting the user's card order as a pipe-delimited id
        /// list.
        /// </summary>
        [HttpPost]
        public ActionResult SetDefault(int cardId)
        {
            var cards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);

            // The other cards keep their existing relative order. For example, cards 7, 3 and 9
            // with sequences 1, 2 and 3 and cardId 9 give "7|3", and the next line makes it
            // "9|7|3". The id is prepended even if it is not one of the user's cards.
            var value = string.Join("|", cards.OrderBy(c => c.Sequence).Where(c => c.Id != cardId).Select(c => c.Id.ToString()));

            value = cardId + "|" + value;

            NavigationCardsManager.UpdateSequence(CurrentUser.Entity.Id, value);

            return JsonSuccess();
        }

        [HttpPost, CompressFilter]
        public ActionResult SortCards()
        {
            var cards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);

            // The client sends the complete new order as a pipe-delimited id string, and it is
            // passed to UpdateSequence unchanged.
            string sequence = Request["sequence"];

            NavigationCardsManager.UpdateSequence(CurrentUser.Entity.Id, sequence);

            var response = new JsonResponse() { Success = true, Result = new { saved = GetResource(ResourceKeys.Saved) } };

            return Content(response.ToJson(), "text/json");
        }

        /// <summary>
        /// Empties the card's badge list and saves it.
        /// </summary>
        public ActionResult ClearBadgeCount(int cardId)
        {
            var card = NavigationCardsManager.Get(cardId);

            card.CardData.Badges.Clear();

            NavigationCardsManager.Update(card, true, true);

            return JsonSuccess("ok", "");
        }

        /// <summary>
        /// Renders the AppNavCards partial with the current user's saved cards. The mutating
        /// actions return this string so the client can swap in the updated navigation.
        /// </summary>
        public string GetUserNavigationMarkup()
        {
            var model = new BaseModel();

            model.SavedCards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);

            var content = RenderPartialViewToString("AppNavCards", model);

            return content;
        }

        /// <summary>
        /// Removes the listed items from the card's badges and returns the re-rendered updates list
        /// with its item count.
        /// </summary>
        [HttpPost]
        public ActionResult ClearItems(AppNavCardModel model)
        {
            var success = false;
            var message = GetResource(ResourceKeys.Failed);

            var card = NavigationCardsManager.Get(model.Id);

            // Nothing is removed unless at least one item was sent and the card exists. Otherwise
            // the response reports failure but still renders the updates.
            if (model.ChangedItems.Length > 0 && card != null)
            {
                var items = model.ChangedItems.ToList();

                // Badges are matched by value against the posted item ids. Duplicates in the badge
                // list are all removed.
                card.CardData.Badges.RemoveAll(b => items.Contains(b));

                NavigationCardsManager.Update(card, true, true);
                
                success = true;
                message = GetResource(ResourceKeys.Items) + " "+ GetResource(ResourceKeys.Deleted);
            }

            var cardData = IssueManager.OnNavigationCardShowData(card);

            return Json(new JsonResponse() { Success = success, Message = message, Result = new { updates = RenderPartialViewToString("~/Views/Workspace/Notifications/_Updates.cshtml", cardData), count = cardData.Items.Count() } });
        }

        /// <summary>
        /// Adds the current user as a watcher to each posted issue.
        /// </summary>
        [HttpPost]
        public ActionResult FollowItems(AppNavCardModel model)
        {
            var success = false;
            var message = GetResource(ResourceKeys.Failed);

            if (model.ChangedItems.Length > 0)
            {
                var filter = new IssuesFilter();
                // The issue ids are joined with pipes into the filter. For example, items [12, 40]
                // become "12|40".
                filter.Issues = String.Join("|", model.ChangedItems);
 
                var issues = IssueManager.GetFiltered(filter, false);

                // Success is set only if at least one issue matched, so an id list that matches no
                // issues reports failure.
                foreach (var issue in issues)
                {
                    IssueManager.WatcherCreate(issue.Entity.Id, CurrentUser.Entity.Id, null);
                    
                    success = true;
                    message = GetResource(ResourceKeys.Following) + " " + (GetResource(ResourceKeys.Items));
                }
            }

            return Json(new JsonResponse() { Success = success, Message = message });
        }

        /// <summary>
        /// Lists every dashboard item the edit dialog offers as a key and localized label. The keys
        /// are the strings stored in CardData.Dashboard.Items, and the list order sets the order of
        /// unselected items in the dialog.
        /// </summary>
        private List<Pair<string, string>> GetDashboardItems()
        {
            return new List<Pair<string, string>>
        {
            new Pair<string, string>("open", GetResource(ResourceKeys.OpenSummary)),
            new Pair<string, string>("closed", GetResource(ResourceKeys.ClosedSummary)),
            new Pair<string, string>("total", GetResource(ResourceKeys.TotalSummary)),
            new Pair<string, string>("progress", GetResource(ResourceKeys.ProgressPercentage)),
            new Pair<string, string>("tracked-progress", GetResource(ResourceKeys.TrackedProgress)),
            new Pair<string, string>("open-today", GetResource(ResourceKeys.OpenedToday)),
            new Pair<string, string>("closed-today", GetResource(ResourceKeys.ClosedToday)),
            new Pair<string, string>("total-points", GetResource(ResourceKeys.TotalPoints)),
            new Pair<string, string>("releasedate", GetResource(ResourceKeys.EstCompletionDate)),
            new Pair<string, string>("startdate", GetResource(ResourceKeys.StartDate)),
            new Pair<string, string>("enddate", GetResource(ResourceKeys.EndDate)),
            new Pair<string, string>("estimated", GetResource(ResourceKeys.MetricEstimatedEffort)),
            new Pair<string, string>("logged", GetResource(ResourceKeys.TimeLogged)),
            new Pair<string, string>("remaining", GetResource(ResourceKeys.MetricTimeRemaining)),
            new Pair<string, string>("type", GetResource(ResourceKeys.TypeChart)),
            new Pair<string, string>("severity", GetResource(ResourceKeys.SeverityChart)),
            new Pair<string, string>("priority", GetResource(ResourceKeys.PriorityChart)),
            new Pair<string, string>("status", GetResource(ResourceKeys.StatusChart)),
            new Pair<string, string>("resolution", GetResource(ResourceKeys.ResolutionChart)),
            new Pair<string, string>("resource", GetResource(ResourceKeys.ResourceChart)),
            new Pair<string, string>("version", GetResource(ResourceKeys.VersionChart)),
            new Pair<string, string>("component", GetResource(ResourceKeys.ComponentChart)),
            new Pair<string, string>("burndown-items", GetResource(ResourceKeys.BurndownItems)),
            new Pair<string, string>("burndown-hours", GetResource(ResourceKeys.BurndownHours)),
            new Pair<string, string>("burndown-points", GetResource(ResourceKeys.BurndownPoints)),
            new Pair<string, string>("burnup-items", GetResource(ResourceKeys.BurnupItems)),
            new Pair<string, string>("burnup-hours", GetResource(ResourceKeys.BurnupHours)),
            new Pair<string, string>("burnup-points", GetResource(ResourceKeys.BurnupPoints)),
            new Pair<string, string>("velocity-items", GetResource(ResourceKeys.VelocityItems)),
            new Pair<string, string>("velocity-hours", GetResource(ResourceKeys.VelocityHours)),
            new Pair<string, string>("velocity-points", GetResource(ResourceKeys.VelocityPoints))
        };
        }

        /// <summary>
        /// Renders the new-workspace dialog with a suggested taxonomy and the page apps the user
        /// may see.
        /// </summary>
        public ActionResult NewWorkspace()
        {
            WorkspaceAddModel model = new WorkspaceAddModel();

            var projectsIds = GetFilteredProjects();

            string taxonomy = string.Empty;

            // A taxonomy is preselected only when it is unambiguous: either a single filtered
            // project, or several projects that all use one template. In both cases the first
            // project's template key is used.
            if (projectsIds.Count == 1)
            {
                var project = ProjectManager.Get(projectsIds[0]);

                if (project != null)
                {
                    taxonomy = project.Template.TemplateKey;
                }
            }
            else
            {
                // For example, projects 5 and 8 both on template 2 give one distinct template, so
                // project 5's template key is preselected. Mixed templates leave the selection
                // empty.
                var templates = ProjectManager.Get(projectsIds).Select(p => p.Entity.TemplateId).Distinct().ToList();

                if (templates.Count == 1)
                {
                    var project = ProjectManager.Get(projectsIds[0]);

                    if (project != null)
                    {
                        taxonomy = project.Template.TemplateKey;
                    }
                }
            }

            model.Taxonomies = new SelectList(ProjectTemplateManager.GetAll(), "TemplateKey", "Name", taxonomy);

            // Apps the user lacks permission for are omitted, and none start selected.
            foreach (var a in AppManager.Instance.PageWidgetsGet())
            {
                if (PermissionSetManager.CanSeeApp(a))
                    model.PageApps.Add(new AppNavCardModel.MenuModel() { AppId = a.AppKey, ControlId = a.AppControlUrl, Selected = false, Caption = AppManager.Instance.PageWidgetsCaption(this, UserContext, GeminiContext, Cache, CurrentProject, CurrentCard, a.AppGuid, a.AppControlGuid) });
            }

            return Json(new JsonResponse() { Success = true, Message = "", Result = new { content = RenderPartialViewToString("~/Views/Workspace/New.cshtml", model) } });
        }

        /// <summary>
        /// Renders the delete dialog. For shared cards it includes a list of users who could take
        /// over the card.
        /// </summary>
        public ActionResult DeleteWorkspace()
        {
            WorkspaceDeleteModel model = new WorkspaceDeleteModel();

          var users = new List<UserDto>();

            // Candidate owners are the users of the shared groups plus any directly shared users
            // not already present, looked up one by one.
            if (CurrentCard.CardData.IsShared)
            {
                var groups = CurrentCard.CardData.SharedGroups;

                users = NavigationCardsManager.GetUsersFromGroups(CurrentCard, groups, false);

                foreach (var userId in CurrentCard.CardData.SharedUsers)
                {
                    if (!users.Exists(u => u.Entity.Id == userId))
                    {
                        var user = UserManager.Get(userId);

                        users.Add(user);
                    }
                }

                // A blank entry with Id 0 is added and the list sorted by lowercased full name.
                // Choosing it posts owner 0, which DeleteNavigationCard treats as a plain delete.
                users.Insert(0, new UserDto(new User() { Id = 0, Firstname = string.Empty, Surname = string.Empty }));

                users.Sort(delegate(UserDto x, UserDto y)
                {
                    return x.Fullname.ToLowerInvariant().CompareTo(y.Fullname.ToLowerInvariant());
                });
            }

            model.Card = CurrentCard;

            // The list's value is the user's entity Id, which becomes the owner field posted to
            // DeleteNavigationCard.
            model.Owner = new SelectList(users, "Entity.Id", "Fullname");

            return Json(new JsonResponse() { Success = true, Message = "", Result = new { content = RenderPartialViewToString("~/Views/Workspace/Delete.cshtml", model) } });
        }

        /// <summary>
        /// Builds the edit dialog for the current card: menu choices, sharing, subscription and
        /// report recipients, Excel reports, dashboard items and the source owner for shared
        /// copies.
        /// </summary>
        public ActionResult EditWorkspace()
        {
            AppNavCardModel model = new AppNavCardModel();

            var card = CurrentCard;

            // With no current card, the dialog is rendered from an empty model and the response
            // reports failure.
            if (card == null)
            {
                return Json(new JsonResponse() { Success = false, Message = "", Result = new { content = RenderPartialViewToString("~/Views/Workspace/Edit.cshtml", model) } });
            }

            // The stored schedule is a Quartz cron expression. It is converted to the format the
            // dialog's cron widget reads.
            model.EmailInterval = TimeHelper.QuartzToJqueryCron(card.CardData.Reports.Interval);

            var interactionGroups = UserManager.GetInteractionGroups(CurrentUser.Entity.Id);

            var userSettings = CurrentUser.GetSettings();

            // The email subject and message are prefilled from what the user last sent, which
            // EmailItems saves to user settings.
            model.EmailMessage = userSettings.AppNavSettings.AppNavCardEmailMessage;

            model.EmailSubject = userSettings.AppNavSettings.AppNavCardEmailSubject;

            model.ShowBadgeCounts = card.CardData.ShowBadgeCounts;

            model.HighlightChanges = card.CardData.HighlightChanges;

            // Each menu flag is true when the card's menu has an entry of that page type.
            // UpdateAppNavCard rebuilds the menu from the matching checkboxes.
            model.MenuGrid = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.Issues) != null;

            model.MenuBoard = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.Board) != null;

            model.MenuCalendar = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.Calendar) != null;

            model.MenuTimeline = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.TimelineTimeTracking) != null;

            model.MenuProgress = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.Metrics) != null;

            foreach (var app in AppManager.Instance.PageWidgetsGet())
            {
                if (PermissionSetManager.CanSeeApp(app))
                {
                    // A page app counts as selected when the menu has a Custom entry whose AppId
                    // and ControlId match the app case-insensitively.
                    var app2 = card.CardData.Menu.Menus.Find(m => m.PageType == ProjectTemplatePageType.Custom && m.AppId.HasValue() && m.AppId.Equals(app.AppKey, StringComparison.InvariantCultureIgnoreCase) && m.ControlId.HasValue() && m.ControlId.Equals(app.AppControlUrl, StringComparison.InvariantCultureIgnoreCase));

                    model.PageApps.Add(new AppNavCardModel.MenuModel() { AppId = app.AppKey, ControlId = app.AppControlUrl, Selected = app2 != null, Caption = AppManager.Instance.PageWidgetsCaption(this, UserContext, GeminiContext, Cache, CurrentProject, card, app.AppGuid, app.AppControlGuid) });
                }
            }

            model.Taxonomies = new SelectList(ProjectTemplateManager.GetAll(), "TemplateKey", "Name", card.CardData.Taxonomy);

            // The user and group lists are built only when the current user has interaction
            // groups. Otherwise those model lists stay as the model constructed them.
            if (interactionGroups.Count > 0)
            {
                // The Id -2 user is excluded from every candidate list built here.
                var allUsers = Cache.Users.FindAll(u => u.Active && u.Id != -2);
                var users = new List<User>();
                // Used as a set of user ids so a user reachable through several groups is added
                // once.
                var users2 = new Dictionary<int, int>();

                var filteredProjId = GetFilteredProjects();

                foreach (var item in interactionGroups)
                {
                    var group = ProjectGroupManager.Get(item.ItemId.ToInt());

                    if (group != null)
                    {
                        // Group Id 1 adds every user in allUsers. Group Id 3 does the same but
                        // skips Id -1. Any other group adds only its members for the filtered
                        // projects who are also in allUsers.
                        if (group.Id == 1)
                        {
                            // all users
                            foreach (var user in allUsers)
                            {
                                if (!users2.ContainsKey(user.Id))
                                {
                                    users.Add(user);
                                    users2.Add(user.Id, user.Id);
                                }
                            }
                        }
                        else if (group.Id == 3)
                        {
                            // all users
                            foreach (var user in allUsers)
                            {
                                if (user.Id != -1 && !users2.ContainsKey(user.Id))
                                {
                                    users.Add(user);
                                    users2.Add(user.Id, user.Id);
                                }
                            }
                        }
                        else
                        {
                            // group need to see if group covers filtered projects
                            foreach (var groupUser in group.MembersForProjects(filteredProjId))
                            {
                                var user = allUsers.Find(u => u.Id == groupUser.UserId);

                                if (user != null && !users2.ContainsKey(user.Id))
                                {
                                    users.Add(user);
                                    users2.Add(user.Id, user.Id);
                                }
                            }
                            
                        }
                    }
                }

                // Sorted by lowercased full name, and the current user is then removed so people
                // do not pick themselves.
                users.Sort(delegate(User x, User y)
                {
                    return x.Fullname.ToLowerInvariant().CompareTo(y.Fullname.ToLowerInvariant());
                });

                
                var index = users.FindIndex(u => u.Id == CurrentUser.Entity.Id);

                if (index != -1)
                {
                    users.RemoveAt(index);
                }

                model.Lock = card.CardData.Lock;
                model.EnableChat = card.CardData.EnableChat;
                model.EnableOthersToSequence = card.CardData.EnableOthersToSequence;
                
                // When the card is not locked, the in-memory shared lists are cleared so the
                // dialog shows no share selections. This action makes no Update call.
                if (!model.Lock)
                {
                    card.CardData.SharedGroups = new List<int>();
                    card.CardData.SharedUsers = new List<int>();
                }
                
                // Above 100 candidates the dialog switches to autocomplete, and each list is cut
                // to the first 100 alphabetically.
                model.AutoCompleteUsers = users.Count > 100;

                var listUser = users;

                if (model.AutoCompleteUsers)
                {
                    listUser = users.Take(100).ToList();

                    // Already-selected users outside the first 100 are appended so their
                    // selections still show. For example, with 250 users and a shared user ranked
                    // 180th, the list holds 101 entries.
                    foreach (var shared in card.CardData.SharedUsers)
                    {
                        if (listUser.Find(u => u.Id == shared) == null)
                        {
                            var user = users.Find(u => u.Id == shared);

                            if (user != null)
                            {
                                listUser.Add(user);
                            }
                        }
                    }
                }

                model.InteractionUsers = new MultiSelectList(listUser, "Id", "Fullname", card.CardData.SharedUsers);

                model.InteractionGroups = new MultiSelectList(interactionGroups, "ItemId", "ItemLabel", card.CardData.SharedGroups);

                // The list is reset to the full sorted list before each pass, because the previous
                // pass appended to its own truncated copy and left users untouched.
                listUser = users;

                if (model.AutoCompleteUsers)
                {
                    listUser = users.Take(100).ToList();

                    foreach (var shared in card.CardData.Reports.EmailUsers)
                    {
                        if (listUser.Find(u => u.Id == shared) == null)
                        {
                            var user = users.Find(u => u.Id == shared);

                            if (user != null)
                            {
                                listUser.Add(user);
                            }
                        }
                    }
                }

                model.ReportsUserListItem = new MultiSelectList(listUser, "Id", "Fullname", card.CardData.Reports.EmailUsers);

                // The ad-hoc email list has no preselection and no appended selections, only the
                // first 100 when truncated.
                model.EmailToUsers = new MultiSelectList(model.AutoCompleteUsers ? users.Take(100) : users, "Id", "Fullname");            
                
                listUser = users;

                if (model.AutoCompleteUsers)
                {
                    listUser = users.Take(100).ToList();

                    foreach (var shared in card.CardData.Subscription.Users)
                    {
                        if (listUser.Find(u => u.Id == shared) == null)
                        {
                            var user = users.Find(u => u.Id == shared);

                            if (user != null)
                            {
                                listUser.Add(user);
                            }
                        }
                    }
                }

                model.SubscriptionUsers = new MultiSelectList(listUser, "Id", "Fullname", card.CardData.Subscription.Users);

                model.SubscriptionGroups = new MultiSelectList(interactionGroups, "ItemId", "ItemLabel", card.CardData.Subscription.Groups);


                model.ReportsGroupListItem = new MultiSelectList(interactionGroups, "ItemId", "ItemLabel", card.CardData.Reports.EmailGroups);

                model.EmailToGroups = new MultiSelectList(interactionGroups, "ItemId", "ItemLabel");
 
            }

            var reports = new List<Pair<string, string>>();

            // A pseudo-entry for the card summary always heads the report list, ahead of the Excel
            // reports.
            reports.Add(new Pair<string, string>("##summary##", "Card Summary"));

            var reportManager = new ReportPermissionsManager(IssueManager);

            var allPermissions = reportManager.GetAll();

            var projIds = GetFilteredProjects();

            foreach (var report in ExcelReportsManager.Instance.Reports)
            {
                var permission = allPermissions.Find(r => r.Filename.Equals(report.Key, StringComparison.InvariantCultureIgnoreCase));

                // An Excel report is offered when no permission record exists for its file name
                // (matched case-insensitively), or when the record allows viewing for the filtered
                // projects.
                if (permission == null || reportManager.CanViewReport(PermissionsManager, CurrentUser, permission, projIds))
                {
                    reports.Add(report);
                }
            }

            model.ReportsExcelListItem = new MultiSelectList(reports, "Key", "Value", card.CardData.Reports.ExcelReports);

            model.Card = card;
            
            // model.Card is the same object as card, so this sets the default color on the card in
            // memory when it has none.
            model.Card.Color = card.Color.HasValue() ? card.Color : NavigationCard.DefaultColor;

            var items = GetDashboardItems();

            // Selected dashboard items come first in the card's stored order, with keys not in the
            // known list using the key as their label. The remaining known items follow
            // unselected. For example, a stored ["velocity-points", "open"] shows those two
            // checked, then "closed", "total" and the rest unchecked.
            foreach (var item in card.CardData.Dashboard.Items)
            {
                var meta = items.Find(i => i.Key == item);

                model.Dashboard.Items.Add(new Tuple<string, bool, string>(item, true, meta == null ? item : meta.Value));
            }

            foreach (var item in items)
            {
                if (model.Dashboard.Items.Find(i => i.Item1 == item.Key) == null)
                {
                    model.Dashboard.Items.Add(new Tuple<string, bool, string>(item.Key, false, item.Value));
                }
            }

            // The manager, if one is found, supplies the card's current items for display in the
            // dialog.
            var manager = GetManagerForCard(card);

            if (manager != null)
            {
                model.CardItems = manager.OnNavigationCardShowData(card);
            }

            // For a copy of another card, the dialog names the source card's user as owner.
            // Missing sources or users leave Owner unset.
            if (card.OriginatorCardId > 0)
            {
                var source = NavigationCardsManager.Get(card.OriginatorCardId.Value);

                if (source != null)
                {
                    if (source.UserId > 0)
                    {
                        var user = UserManager.Get(source.UserId.Value);

                        if (user != null)
                        {
                            model.Owner = user.Fullname;
                        }
                    }
                }
            }

            return Json(new JsonResponse() { Success = true, Message = "", Result = new { content = RenderPartialViewToString("~/Views/Workspace/Edit.cshtml", model) } });
        }

        /// <summary>
        /// Returns the users whose full name contains the search term case-insensitively, limited
        /// to those reachable through the current user's interaction groups.
        /// </summary>
        public ActionResult FindUser(string term, string cf)
        {
            var allUsers = UserManager.Convert(Cache.Users.FindAll(u => u.Active && u.Id != -2 && u.Fullname.Contains(term, StringComparison.InvariantCultureIgnoreCase)));

            var filteredProjId = GetFilteredProjects();

            var interactionGroups = UserManager.GetInteractionGroups(CurrentUser.Entity.Id);

            var users = new List<UserDto>();
            var users2 = new Dictionary<int, int>();

            foreach (var item in interactionGroups)
            {
                var group = ProjectGroupManager.Get(item.ItemId.ToInt());

                if (group != null)
                {
                    // The expansion matches EditWorkspace: group 1 adds all matches, group 3 skips
                    // Id -1, and other groups add members for the filtered projects. Here the
                    // search also rechecks Active on each user.
                    if (group.Id == 1)
                    {
                        // all users
                        foreach (var user in allUsers)
                        {
                            if (user.Entity.Active && !users2.ContainsKey(user.Entity.Id))
                            {
                                users.Add(user);
                                users2.Add(user.Entity.Id, user.Entity.Id);
                            }
                        }
                    }
                    else if (group.Id == 3)
                    {
                        // all users
                        foreach (var user in allUsers)
                        {
                            if (user.Entity.Id != -1 && user.Entity.Active && !users2.ContainsKey(user.Entity.Id))
                            {
                                users.Add(user);
                                users2.Add(user.Entity.Id, user.Entity.Id);
                            }
                        }
                    }
                    else
                    {
                        // group need to see if group covers filtered projects
                        foreach (var groupUser in group.MembersForProjects(filteredProjId))
                        {
                            var user = allUsers.Find(u => u.Entity.Id == groupUser.UserId);

                            if (user != null && !users2.ContainsKey(user.Entity.Id))
                            {
                                users.Add(user);
                                users2.Add(user.Entity.Id, user.Entity.Id);
                            }
                        }
                    }
                }
            }

            users.Sort(delegate(UserDto x, UserDto y)
            {
                return x.Entity.Fullname.ToLowerInvariant().CompareTo(y.Entity.Fullname.ToLowerInvariant());
            });

            // The current user is dropped after sorting, and the result goes out as list items
            // with nothing preselected.
            var index = users.FindIndex(u => u.Entity.Id == CurrentUser.Entity.Id);

            if (index != -1)
            {
                users.RemoveAt(index);
            }

            return JsonSuccess(UserManager.ToListItem(users, new List<int>()), "");
        }

        /// <summary>
        /// Persists whether the dashboard is always shown, saving only when the value changes. It
        /// returns the stored card, or the unchanged current card.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateDashboardState(bool show)
        {
            if (CurrentCard.CardData.Dashboard.AlwaysShow != show)
            {
                CurrentCard.CardData.Dashboard.AlwaysShow = show;

                return JsonSuccess(NavigationCardsManager.Update(CurrentCard, true, true));
            }

            return JsonSuccess(CurrentCard);
        }
    
        /// <summary>
        /// Saves the edit dialog to the card. It applies text, sharing, subscription, report, menu
        /// and dashboard settings, re-shares or drops copies, schedules the report and detaches
        /// copies when sharing is unlocked.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateAppNavCard(AppNavCardModel model)
        {
            var card = NavigationCardsManager.Get(model.Id);

            NavigationCard response = null;

            bool success = false;
            var message = GetResource(ResourceKeys.Failed);
            // revoke is set when the share lock is turned off. menuChange goes back to the client
            // so it can react to a changed menu or taxonomy.
            var revoke = false;
            var menuChange = false;
            var lockChange = false;

            try
            {
                if (card != null)
                {
                    card.Key = model.Key;
                    card.Title = model.Title;
                    card.CardData.Comment = model.Comment;
                    card.Color = model.Color;
                    card.CardData.Subscription.IndividualAlert = model.IndividualAlerts;
                    card.CardData.Subscription.Created = model.SubscribeOnCreated;
                    card.CardData.Subscription.Updated = model.SubscribeOnUpdated;
                    card.CardData.Subscription.Commented = model.SubscribeOnCommented;
                    card.CardData.Reports.Interval = model.EmailInterval;
                    // Missing recipient lists become empty lists, so clearing a selection in the
                    // dialog clears the stored list.
                    card.CardData.Reports.EmailUsers = model.ReportsUserList != null ? model.ReportsUserList.ToList() : new List<int>();
                    card.CardData.Reports.EmailGroups = model.ReportsGroupList != null ? model.ReportsGroupList.ToList() : new List<int>();
                    card.CardData.Reports.ExcelReports = model.ReportsExcelList != null ? model.ReportsExcelList.ToList() : new List<string>();


                    // card.Locked guards the sharing lock. When it is not set, the share-lock
                    // checkbox is applied, and a card whose share lock goes from on to off is
                    // marked for revoke.
                    if (!card.Locked)
                    {
                        var lockShare = Request["share-lock"].ToBool();

                        if (card.CardData.Lock && !lockShare) revoke = true;

                        card.CardData.Lock = lockShare;
                    }

                    if (!card.Locked)
                    {
                        // Chat and others-may-sequence are read only while shared-locked.
                        // Unlocking turns chat off but leaves EnableOthersToSequence as stored.
                        if (card.CardData.Lock)
                        {
                            card.CardData.EnableChat = Request["share-chat"].ToBool();
                            card.CardData.EnableOthersToSequence = Request["share-sequence"].ToBool();
                        }
                        else
                        {
                            card.CardData.EnableChat = false;
                        }
                        
                    }

                    // The shared groups and users are replaced outside the Locked guard, so they
                    // are updated even on a Locked card.
                    card.CardData.SharedGroups = model.InteractionGroupList != null ? model.InteractionGroupList.ToList() : new List<int>();
                    card.CardData.SharedUsers = model.InteractionUserList != null ? model.InteractionUserList.ToList() : new List<int>();
                    card.CardData.ShowBadgeCounts = Request["changes-showbadgecounts"].ToBool();
                    card.CardData.HighlightChanges = Request["changes-highlightchanges"].ToBool();

                    card.CardData.Reports.CronDayOfMonth = model.CronDayOfMonth;
                    card.CardData.Reports.CronDayOfWeek = model.CronDayOfWeek;
                    card.CardData.Reports.CronMinutes = model.CronMinutes;
                    card.CardData.Reports.CronMonth = model.CronMonth;
                    card.CardData.Reports.CronPeriod = model.CronPeriod;
                    card.CardData.Reports.CronTimeHour = model.CronTimeHour;
                    card.CardData.Reports.CronTimeMin = model.CronTimeMin;
                    card.CardData.Subscription.Users = model.SubscriptionUsersList != null ? model.SubscriptionUsersList.ToList() : new List<int>();
                    card.CardData.Subscription.Groups = model.SubscriptionGroupsList != null ? model.SubscriptionGroupsList.ToList() : new List<int>();

                    // The menu is rebuilt from checkboxes in a fixed order: grid, board, calendar,
                    // timeline, progress, then permitted page apps. The previous list is copied
                    // first for comparison.
                    if (!card.Locked)
                    {
                        var oldmenu = new List<NavigationCard.CardDataOptions.MenuOptions.MenuOption>(card.CardData.Menu.Menus);

                        card.CardData.Menu.Menus.Clear();

                        if (Request["workspace-menu-grid"].ToBool())
                        {
                            card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.Issues });
                        }

                        if (Request["workspace-menu-board"].ToBool())
                        {
                            card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.Board });
                        }

                        if (Request["workspace-menu-calendar"].ToBool())
                        {
                            card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.Calendar });
                        }

                        if (Request["workspace-menu-timeline"].ToBool())
                        {
                            card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.TimelineTimeTracking });
                        }

                        if (Request["workspace-menu-progress"].ToBool())
                        {
                            card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.Metrics });
                        }

                        foreach (var app in AppManager.Instance.PageWidgetsGet())
                        {
                            // App checkboxes are named "workspace-menu-" plus the app key, a
                            // hyphen and the control URL.
                            if (Request["workspace-menu-" + app.AppKey + '-' + app.AppControlUrl].ToBool())
                            {
                                card.CardData.Menu.Menus.Add(new NavigationCard.CardDataOptions.MenuOptions.MenuOption() { PageType = ProjectTemplatePageType.Custom, AppId = app.AppKey, ControlId = app.AppControlUrl });
                            }
                        }

                        var oldTax = card.CardData.Taxonomy;

                        card.CardData.Taxonomy = Request["Taxonomy"] ?? string.Empty;

                        // menuChange is set if the taxonomy changed (ignoring case), if the menu
                        // length changed, or if any position holds a different page type. For
                        // example, old [Issues, Board] and new [Issues, Calendar] differ at index
                        // 1. Swapping one Custom app for another at the same position compares
                        // equal.
                        if (!oldTax.Equals(card.CardData.Taxonomy, StringComparison.InvariantCultureIgnoreCase))
                        {
                            menuChange = true;
                        }
                        else if (oldmenu.Count != card.CardData.Menu.Menus.Count)
                        {
                            menuChange = true;
                        }
                        else
                        {
                            for (var i = 0; i < oldmenu.Count; i++)
                            {
                                if (oldmenu[i].PageType != card.CardData.Menu.Menus[i].PageType)
                                {
                                    menuChange = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Every shared group and user becomes a selected list item for ShareCard. This
                    // runs whether or not the card is share-locked.
                    var shares = new List<ListItem>();

                    if (!card.CardData.SharedGroups.IsNullOrEmpty() && card.CardData.SharedGroups.Count > 0)
                    {
                        foreach (var item in card.CardData.SharedGroups)
                        {
                            var i = new ListItem() { ItemId = item.ToString(), IsSelected = true };
                            
                            shares.Add(i);
                        }
                    }

                    var users = new List<ListItem>();

                    if (!card.CardData.SharedUsers.IsNullOrEmpty() && card.CardData.SharedUsers.Count > 0)
                    {
                        foreach (var item in card.CardData.SharedUsers)
                        {
                            var i = new ListItem() { ItemId = item.ToString(), IsSelected = true };

                            users.Add(i);
                        }
                    }

                    // With recipients, the card is pushed to them. With none, the copies whose
                    // originator is this card are deleted, passing an empty list as the second
                    // argument.
                    if (shares.Count > 0 || users.Count > 0)
                    {
                        var sm = new ShareModel();

                        sm.Groups = shares;
                        sm.Users = users;
                        sm.Card = card.ToJson();

                        NavigationCardsManager.ShareCard(sm, false);
                    }
                    else
                    {
                        // delete any reference to cards with originating, we do not copy to cards that no one else owns.
                        GeminiContext.NavigationCards.DeleteByOriginator(card.Id, new List<int>());
                    }

                    // The dashboard selection is replaced by the posted items, in the order
                    // posted.
                    card.CardData.Dashboard.Items.Clear();

                    foreach (var item in model.DashboardItems)
                    {
                        card.CardData.Dashboard.Items.Add(item);
                    }

                    response = NavigationCardsManager.Update(card, true, true);

                    if (response != null)
                    {
                        success = true;
                        message = GetResource(ResourceKeys.Saved);

                        // After a successful save, the report is scheduled when SendReport is set
                        // and unscheduled otherwise.
                        if (response.CardData.Reports.SendReport)
                        {
                            AppManager.Instance.ScheduleAppNavReport(CurrentUser, response);
                        }
                        else
                        {
                            AppManager.Instance.UnscheduleAppNavReport(response);
                        }

                        // On revoke, each copy made from this card is unlocked, has chat turned
                        // off and loses its originator link, so it stays with its holder as an
                        // independent card. The card itself is skipped.
                        if (revoke)
                        {
                            var subcards = NavigationCardsManager.GetByOriginalCard(response.Id);

                            if (subcards != null && subcards.Count > 0)
                            {
                                foreach (var sub in subcards)
                                {
                                    if (sub.Id != response.Id)
                                    {
                                        sub.CardData.Lock = false;
                                        sub.CardData.EnableChat = false;
                                        sub.OriginatorCardId = null;

                                        NavigationCardsManager.Update(sub, true, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is returned and logged. A failure after the save leaves
                // success true, so the response reports success with that text.
                message = ex.Message;
                GeminiApp.LogException(ex, false, "");
            }

            return Json(new JsonResponse() { Success = success, Message = message, Result = new { card = response, menuchange = menuChange } });
        }

        /// <summary>
        /// Emails links to the chosen items to the selected users and groups, then saves the
        /// subject and message as the user's defaults.
        /// </summary>
        [HttpPost]
        public ActionResult EmailItems(AppNavCardModel model)
        {
            var success = true;
            var message = string.Empty;

            // When email alerts are disabled, nothing is sent and the response is success with an
            // empty message.
            if (GeminiApp.Config.EmailAlertsEnabled)
            {
                success = false;
                message = GetResource(ResourceKeys.Email) + " " + GetResource(ResourceKeys.Failed);

                // send emails
                var users = new Dictionary<int, User>();

                // Recipients are gathered only when items were posted. Group members are active
                // users with a project-group entry matching the group id, and the dictionary keeps
                // each user once.
                if (model.ChangedItems.Length > 0)
                {
                    var allUsers = UserManager.GetActiveUsers(false, 0);

                    if (model.EmailToListGroups != null)
                    {
                        foreach (var groupId in model.EmailToListGroups.ToList())
                        {
                            var selected = allUsers.FindAll(u => u.Entity.GetProjectGroups().Find(p => p.ProjectGroupId == groupId) != null);

                            foreach (var user in selected)
                            {
                                if (!users.ContainsKey(user.Entity.Id))
                                {
                                    users.Add(user.Entity.Id, user.Entity);
                                }
                            }                            
                        }
                    }

                    if (model.EmailToListUsers != null)
                    {
                        foreach (var userId in model.EmailToListUsers.ToList())
                        {
                            var user = allUsers.Find(u => u.Entity.Id == userId);

                            if (user != null && !users.ContainsKey(user.Entity.Id))
                            {
                                users.Add(user.Entity.Id, user.Entity);
                            }                            
                        }
                    }
                }

                 var filter = new IssuesFilter();
                filter.Issues = String.Join("|", model.ChangedItems);

                var issues = IssueManager.GetFiltered(filter, false);

                var url = new StringBuilder();

                foreach (IssueDto dto in issues)
                {
                    // Each link is built from the site URL and the issue page URL for the current
                    // card. It shows the issue key followed by the title.
                    var itemUrl = NavigationHelper.GetIssuePageUrl(dto.Entity.ProjectId, dto.EscapedProjectCode, dto.Entity.Id, UserContext.Card.Id, string.Empty, dto.AsOf);

                    url.AppendFormat("<a href='{0}{1}' target='_blank'>{2}</a> {3}<br />", UserContext.Url, itemUrl, dto.IssueKey, dto.Entity.Title);
                }

                // The body is the user's message in a paragraph followed by the item links.
                var bodyMessage = String.Format("<p>{0}</p>{1}", model.EmailMessage, url);

                    // send
                    foreach (var user in users.Values)
                    {
                        string error;

                        EmailHelper.Send(this.UserContext.Config, model.EmailSubject, bodyMessage, user.Email, user.Fullname, true, out error, null);

                        // Success becomes true once one send call has run, so an empty recipient
                        // list leaves the failure message in place.
                        success = true;
                        message = GetResource(ResourceKeys.Email) + " Sent";
                    }

                    // The subject and message are stored for the next EditWorkspace dialog, even
                    // when no email went out.
                    var settings = CurrentUser.GetSettings();

                    settings.AppNavSettings.AppNavCardEmailMessage = model.EmailMessage;
                    settings.AppNavSettings.AppNavCardEmailSubject = model.EmailSubject;

                    UserManager.UpdateSettings(CurrentUser.Entity.Id, settings);
            }

            return Json(new JsonResponse() { Success = success, Message = message });
        }

        /// <summary>
        /// Runs the card's report once, using the recipients and Excel reports selected in the
        /// dialog, without changing the stored settings.
        /// </summary>
        [HttpPost]
        public ActionResult SendReport(AppNavCardModel model)
        {
            var card = NavigationCardsManager.Get(model.Id);

            // The stored lists are copied, replaced by the posted selections for the run, then
            // restored. For example, stored email users [4] and posted [4, 9] send to both, and
            // the card returns to [4]. No Update call is made, and empty or null posted lists
            // become empty lists for the run.
            var currentExcels = new List<string>(card.CardData.Reports.ExcelReports);

            card.CardData.Reports.ExcelReports = (!model.ReportsExcelList.IsNullOrEmpty()) ? model.ReportsExcelList.ToList() : new List<string>();

            var currentGroups = new List<int>(card.CardData.Reports.EmailGroups);

            card.CardData.Reports.EmailGroups = (!model.ReportsGroupList.IsNullOrEmpty()) ? model.ReportsGroupList.ToList() : new List<int>();

            var currentUsers = new List<int>(card.CardData.Reports.EmailUsers);

            card.CardData.Reports.EmailUsers = (!model.ReportsUserList.IsNullOrEmpty()) ? model.ReportsUserList.ToList() : new List<int>(); ;

            AppManager.Instance.RunAppNavReport(card);

            card.CardData.Reports.ExcelReports = currentExcels;
            card.CardData.Reports.EmailGroups = currentGroups;
            card.CardData.Reports.EmailUsers = currentUsers;

            return Json(new JsonResponse() { Success = true, Message = "Report sent" });
        }
    }
}
