/*
 * Background job that raises workspace badge counts for items changed by other users. Each
 * parameter is JSON naming an issue and the user who changed it. All parameters are parsed and
 * their issues loaded first, then every cached navigation card is checked against every change. A
 * badge rises when the card's owner is someone other than the modifier, is active, can see the
 * item, and the card's filter still matches it. Changed cards are saved, and if any badge rose the
 * card cache is invalidated and the other web nodes are notified.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Data.System;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.TimerJobs;
using Solvalix.Gemini.Models;
using Solvalix.Foundation.Commons.Extensions;

using Solvalix.Gemini.Infrastructure.Managers;
using System;

namespace Solvalix.Gemini.Infrastructure.Apps.Jobs
{
    public class CheckBadges : IGeminiJob
    {
        /// <summary>
        /// Shape of each JSON parameter. Only IssueId and UserId are read here; the issue itself is
        /// loaded separately.
        /// </summary>
        class CheckBadgesArgs
        {
            public int IssueId { get; set; }
            public int UserId { get; set; }
            public IssueDto Issue { get; set; }
        }

        /// <summary>
        /// Updates workspace badges for the changed items
        /// </summary>
        /// <param name="parameters">List of strings, each string is a json blob to act on</param>
        /// <returns></returns>
        public bool Run(IssueManager issueManager, List<string> parameters)
        {
            var userManager = new UserManager(issueManager);
            var cardsManager = new NavigationCardsManager(issueManager);

            bool anyUpdated = false;

            if (issueManager.UserContext.ResourceManager == null)
            {
                issueManager.UserContext.ResourceManager = ResourceManager.Instance;
            }

            var workspaces = new List<NavigationCard>(issueManager.Cache.NavigationCards.GetAll());

            var paramsList = new List<CheckBadgesArgs>(parameters.Count);
            var issues = new Dictionary<int, IssueDto>();

            foreach (var item in parameters)
            {
                try
                {
                    var obj = item.FromJson<CheckBadgesArgs>();
                    // A malformed blob, or a second entry for an IssueId already added
                    // (Dictionary.Add throws), is dropped by the empty catch. A null issue from
                    // Get is kept and skipped later.
                    issues.Add(obj.IssueId, issueManager.Get(obj.IssueId));
                    paramsList.Add(obj);
                }
                catch
                {

                }
            }

            foreach (var ws in workspaces)
            {
                try
                {
                    var updated = false;

                    foreach (var item in paramsList)
                    {
                        // check if badges are enabled for workspace

                        if (!ws.CardData.HighlightChanges && !ws.CardData.ShowBadgeCounts && !ws.CardData.Subscription.Commented
                                                        && !ws.CardData.Subscription.Created && !ws.CardData.Subscription.Updated)
                        {
                            try
                            {
                                // When every badge and subscription option is off, stale badges
                                // and alerts are cleared and the change loop breaks at once, so
                                // such a card is handled only once however many changes there are.
                                if (ws.CardData.Badges.Count > 0)
                                {
                                    ws.CardData.Badges.Clear();
                                    updated = true;
                                }

                                if (ws.CardData.Alerts.Count > 0)
                                {
                                    ws.CardData.Alerts.Clear();
                                    updated = true;
                                }
                                // bail out from here not just the workspace
                                break;
                            }
                            catch
                            {
                                // bail out from here not just the workspace
                                break;
                            }
                        }

                        // check if this isn't a ignored item due to bulk action

                        if (ws.HasItemId(item.IssueId))
                        {
                            continue;
                        }

                        // check workspace is someone's

                        if (ws.UserId.HasValue)
                        {
                            // check if the modifier is the owner

                            if (ws.UserId.Value != item.UserId)
                            {
                                // check if issue still exists

                                var issue = issues[item.IssueId];

                                if (issue != null)
                                {
                                    // get cached user

                                    var cachedUser = userManager.Get(ws.UserId.Value);
                                    // The copied context belongs to the card owner, so the
                                    // visibility and filter checks below are made as the owner.
                                    var userContext = issueManager.UserContext.Copy(cachedUser);

                                    if (userContext.User.Entity.Active)
                                    {
                                        var itemFilterManager = new ItemFilterManager(issueManager.Cache, userContext, issueManager.GeminiContext);
                                        var versionManager = new VersionManager(issueManager.Cache, userContext, issueManager.GeminiContext);
                                        var plannerManager = new PlannerManager(issueManager.Cache, userContext, issueManager.GeminiContext);

                                        // check user can see item

                                        if (userContext.PermissionsManager.CanSeeItem(issue.Project, issue))
                                        {
                                            // see if it still matches the workspace

                                            var filter = ws.Filter;

                                            // A card with no filter never gets a badge.
                                            if (filter != null && itemFilterManager.IsItemInFilter(issue, filter))
                                            {
                                                ws.IncrementBadge(item.IssueId);
                                                updated = true;
                                                anyUpdated = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Each card is saved at most once, after all changes have been checked against
                    // it.
                    if (updated)
                    {
                        cardsManager.Update(ws, false, false);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one card is logged with its id and the data session is closed,
                    // and then the loop moves on to the next card.
                    GeminiApp.LogException(e, false, "Workspace Badge Check Process - " + (ws==null? 0:ws.Id));

                    try
                    {
                        new Foundation.Data.SessionManager().CloseSession();
                    }
                    catch { }
                }
            }

            // Only a badge increment sets anyUpdated; cards whose badges were only cleared are
            // saved but do not trigger cache invalidation.
            if (anyUpdated)
            {
                try 
                {
                    issueManager.Cache.NavigationCards.Invalidate();
                    
                    var node = GeminiApp.GetWebNode();
                    // Other nodes receive the "cache" key with the card cache key as its value, so
                    // they can refresh their copies.
                    node.AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache",  Value = issueManager.Cache.NavigationCards.CacheKey });
                }
                catch
                {

                }
            }
            
            // The method returns true whatever happened to the individual cards.
            return true;
        }
    }
}
