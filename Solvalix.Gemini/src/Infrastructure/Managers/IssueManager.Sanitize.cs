/*
 * Strips out issue fields that the current user may not view, and loads filtered issues in
 * batches. Santize checks each attribute of an issue against the permissions manager for the
 * issue's project. When a check fails, it blanks, zeroes, nulls or clears both the entity value
 * and the display copies on the dto. It edits the passed dto in place and returns that same
 * instance. GetLargeFiltered first fetches the matching ids through GetFilteredIds, then loads
 * full dtos 100 ids at a time through GetFiltered. RegisterViewing records who is viewing which
 * issues, and GetViewing reads those records back, keeping only those on issues whose project the
 * current user has the Edit role in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Extensions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Foundation.Utility;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// manager class provides CRUD operations at the issue level
    /// </summary>
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Plain settings holder: a target type id and project id plus five boolean copy flags.
        /// </summary>
        public class CopyOption
        {
            public int TypeId { get; set; }
            public int ProjectId { get; set; }
            public bool CopyWatcher { get; set; }
            public bool CopyTime { get; set; }
            public bool CopyAttachment { get; set; }
            public bool CopyComments { get; set; }
            public bool CopyLinks { get; set; }
        }

        /// <summary>
        /// Each check asks whether the current user may view one attribute of this issue in its
        /// project, and every denial clears all the places that attribute is held, so it cannot
        /// show through either the entity or the formatted dto fields. The checks do not depend on
        /// each other, so their order only matters where two checks reset the same field. Callers
        /// holding the original reference see the stripped values too, because the same object is
        /// returned.
        /// </summary>
        public IssueDto Santize(IssueDto source)
        {
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.TitleIsVisible, source.Project, source))
            {
                source.Entity.Title = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.DescriptionIsVisible, source.Project, source))
            {
                source.Entity.Description = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.AffectedVersionIsVisible, source.Project, source))
            {
                // Both the stored version list on the entity and the formatted version numbers are
                // blanked, since either alone would reveal the versions.
                source.Entity.AffectedVersions = string.Empty;
                source.AffectedVersionNumbers = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ResourcesIsVisible, source.Project, source))
            {
                source.Entity.Resources = string.Empty;
                source.ResourceNames = string.Empty;
                // Clear empties the list the dto already holds, so Resources, like the other
                // collections cleared below, must not be null here.
                source.Resources.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.AttachmentIsVisible, source.Project, source))
            {
                // Attachments are held both on the entity and on the dto, and both lists are
                // emptied.
                source.Entity.Attachments.Clear();
                source.Attachments.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.CommentIsVisible, source.Project, source))
            {
                source.Comments.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.HierarchyIsVisible, source.Project, source))
            {
                source.Hierarchy.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.HistoryIsVisible, source.Project, source))
            {
                source.History.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.RelatedIsVisible, source.Project, source))
            {
                source.Links.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.TimeIsVisible, source.Project, source))
            {
                // Hours, minutes and the entries are all reset together, so no logged total can be
                // rebuilt from what remains.
                source.Entity.LoggedHours = 0;
                source.Entity.LoggedMinutes = 0;
                source.TimeEntries.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.WatchersIsVisible, source.Project, source))
            {
                source.Entity.Watchers = string.Empty;
                source.Watchers.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ClosedDateIsVisible, source.Project, source))
            {
                source.Entity.ClosedDate = null;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ComponentIsVisible, source.Project, source))
            {
                source.Entity.Components = string.Empty;
                source.ComponentNames = string.Empty;
                source.Components.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.CreatedDateIsVisible, source.Project, source))
            {
                // Created is not nullable, so it is reset to default(DateTime), which is
                // DateTime.MinValue, rather than to null as ClosedDate is above.
                source.Entity.Created = default(DateTime);
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ModifiedDateIsVisible, source.Project, source))
            {
                source.Entity.Revised = default(DateTime);
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.DueDateIsVisible, source.Project, source))
            {
                source.Entity.DueDate = null;
            }
            // This check and the created date check both write to the same Created field, so
            // failing either one hides the created date.
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.MStoneCreatedDateIsVisible, source.Project, source))
            {
                source.Entity.Created = default(DateTime);
            }
            // Failing any one of these three milestone hour checks resets logged time and entries,
            // the same reset the TimeIsVisible check makes; estimated hours are only reset by the
            // EstimatedHoursIsVisible check further down.
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.MStoneEstimatedHoursIsVisible, source.Project, source) ||
                !UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.MStoneLoggedHoursIsVisible, source.Project, source) ||
                !UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.MStoneRemainingHoursIsVisible, source.Project, source))
            {
                source.Entity.LoggedHours = 0;
                source.Entity.LoggedMinutes = 0;
                source.TimeEntries.Clear();
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.MStoneModifiedDateIsVisible, source.Project, source))
            {
                // Like Created, Revised is reset by either the modified-date check or this
                // milestone one.
                source.Entity.Revised = default(DateTime);
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.EstimatedHoursIsVisible, source.Project, source))
            {
                source.Entity.EstimatedHours = 0;
                source.Entity.EstimatedMinutes = 0;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.FixedInVersionIsVisible, source.Project, source))
            {
                // The version id is nulled and its display name blanked, so neither the key nor
                // the label remains.
                source.Entity.FixedInVersionId = null;
                source.FixedInVersion = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.PercentCompleteIsVisible, source.Project, source))
            {
                source.Entity.PercentComplete = 0;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.PointsIsVisible, source.Project, source))
            {
                source.Entity.Points = 0;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.PriorityIsVisible, source.Project, source))
            {
                // The id is zeroed and the name and image are blanked together, so neither the
                // lookup key nor its rendered label and icon remain; severity, status and type
                // below follow the same pattern.
                source.Entity.PriorityId = 0;
                source.Priority = string.Empty;
                source.PriorityImage = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.SLAIsVisible, source.Project, source))
            {
                // The SLA id and both forms of time left, the full text and the minutes, are
                // cleared together.
                source.Entity.SLAId = null;
                source.SLATimeLeftFull = string.Empty;
                source.SLATimeLeftMinutes = null;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.RepeatedIsVisible, source.Project, source))
            {
                source.Entity.Repeated = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ReporterIsVisible, source.Project, source))
            {
                // The reporter's user id is zeroed and the reporter's display name blanked.
                source.Entity.ReportedBy = 0;
                source.Reporter = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ResolutionIsVisible, source.Project, source))
            {
                source.Entity.ResolutionId = 0;
                source.Resolution = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.ResolvedDateIsVisible, source.Project, source))
            {
                source.Entity.ResolvedDate = null;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.SeverityIsVisible, source.Project, source))
            {
                source.Entity.SeverityId = 0;
                source.Severity = string.Empty;
                source.SeverityImage = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.SourceIsVisible, source.Project, source))
            {
                // Source visibility governs OriginatorData.
                source.Entity.OriginatorData = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.StartDateIsVisible, source.Project, source))
            {
                source.Entity.StartDate = null;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.StatusIsVisible, source.Project, source))
            {
                source.Entity.StatusId = 0;
                source.Status = string.Empty;
                source.StatusImage = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.TypeIsVisible, source.Project, source))
            {
                source.Entity.TypeId = 0;
                source.Type = string.Empty;
                source.TypeImage = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.VisibilityIsVisible, source.Project, source))
            {
                // Visibility is held twice, as a number on the entity and as text on the dto, and
                // both are reset.
                source.Entity.Visibility = 0;
                source.Visibility = string.Empty;
            }
            if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.VotesIsVisible, source.Project, source))
            {
                source.Entity.Votes = 0;
            }

            // The same instance that was passed in, now with every denied attribute stripped.
            return source;
        }
        
        /// <summary>
        /// Returns just the issue ids based on the passed in filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IEnumerable<int> GetFilteredIds(IssuesFilter filter)
        {
            // Runs the filter through the filter manager and passes all cached custom fields and
            // the closed statuses to the data layer, which returns ids only, not loaded issues.
            return GeminiContext.Issues.GetFilteredIds(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed());
        }

        /// <summary>
        /// Returns a linked list of issue dtos for a situation where we need large nhibernate queries but need defferred loading of the full issue object
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public LinkedList<IssueDto> GetLargeFiltered(IssuesFilter filter, Func<IssueDto, bool> excludeFilter = null)
        {
            // With 250 ids the loop runs three times: start 0 with count 100, start 100 with count
            // 100, then start 200, where 200 + 100 > 250 trims count to 50.
            int batchSize = 100;
            List<int> ids = GetFilteredIds(filter).ToList();
            LinkedList<IssueDto> issuesToReturn = new LinkedList<IssueDto>();
            int batch = 0;
            // Each batch sets Issues on f, a separate object built from filter, so the Issues
            // property of the caller's filter is left as it was passed.
            var f = new IssuesFilter(filter);
            // Stops once start would reach the id count; when no ids match, no batch query runs
            // and an empty list is returned.
            while (batch * batchSize < ids.Count)
            {
                int start = batch * batchSize;
                int count = batchSize;

                if ((start + count) > ids.Count)
                {
                    count = ids.Count - start;
                }

                // Each batch filter names only this slice of ids, so one GetFiltered call loads at
                // most 100 issues.
                f.Issues = IssuesFilter.CreateFilterList(ids.GetRange(start, count));

                var results = GetFiltered(f, false);

                foreach (var item in results)
                {
                    // A null predicate keeps every item; otherwise items for which it returns true
                    // are dropped.
                    if(excludeFilter == null || !excludeFilter(item))
                    {
                        // AddLast keeps batch order and the order of results within each batch.
                        issuesToReturn.AddLast(item);
                    }
                }

                batch++;
            }

            return issuesToReturn;

        }

        /// <summary>
        /// ids is a comma-separated string of issue ids; when no user id is given, the current
        /// user's id is used.
        /// </summary>
        public void RegisterViewing(string ids, bool viewing, int? userId = null)
        {
            if (!userId.HasValue)
            {
                userId = UserContext.User.Entity.Id;
            }

            var values = ids.ToIntList(',', true);

            GeminiContext.Issues.RegisterViewing(values, userId.Value, viewing);
        }

        /// <summary>
        /// Builds a dto for each stored viewing, with the viewer's user dto, and loads its issue.
        /// The viewing is kept only if that issue exists and the current user has the Edit role in
        /// its project. The dto is built before this check, even for viewings that are then
        /// dropped.
        /// </summary>
        public List<UserViewingDto> GetViewing(List<int> ids)
        {
            var result = GeminiContext.Issues.GetViewings(ids);

            var result2 = new List<UserViewingDto>();

            result.ForEach(v =>
            {
                var dto = new UserViewingDto(v, UserContext) { UserDto = _userManager.Get(v.UserId) };

                var issue = Get(v.IssueId);

                // The null check comes first so issue.Project is never read from a missing issue.
                if (issue.IsNotNull() && UserContext.PermissionsManager.IsInRole(issue.Project, Roles.Edit))
                {
                    result2.Add(dto);
                }
            });

            return result2;
        }
    }
}
