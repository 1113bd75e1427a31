using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Models;
using Version = Solvalix.Gemini.Commons.Entity.Version;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Project versions as dtos in tree order (each child after its parent, one level deeper),
    /// the lists the item forms offer, and the burndown of one version.
    /// </summary>
    public class VersionManager : BaseManager<Version, VersionDto, IVersions, IVersionCache>
    {
        ProjectManager _projectManager;

        public VersionManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public VersionManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext, geminiContext.Versions, cache == null ? null : cache.Versions)
        {
        }

        private ProjectManager ProjectManager
        {
            get
            {
                if (_projectManager == null)
                {
                    _projectManager = new ProjectManager(this);
                }

                return _projectManager;
            }
        }

        protected override VersionDto ConvertInternal(Version entity)
        {
            if (entity == null)
            {
                return null;
            }

            VersionDto dto = new VersionDto(entity, ProjectManager.Get(entity.ProjectId));

            if (entity.ParentId.HasValue)
            {
                Version parent = Cache.Versions.Get(entity.ParentId.Value);
                dto.ParentVersionName = parent == null ? string.Empty : parent.Name;
            }

            return dto;
        }

        /// <summary>
        /// Tree order with the roots and the children of each version by ascending sequence. A
        /// version whose parent is not in the list is left out.
        /// </summary>
        public override List<VersionDto> Convert(List<Version> entities)
        {
            return ToTree(base.Convert(entities), false);
        }

        /// <summary>
        /// Tree order as Convert, the highest sequence first at every level.
        /// </summary>
        public List<VersionDto> ConvertDesc(List<Version> entities)
        {
            return ToTree(base.Convert(entities), true);
        }

        public override VersionDto Create(Version entity)
        {
            // A new version without a position goes after the project's last one.
            if (entity.Sequence == 0)
            {
                List<Version> all = Cache.Versions.FindAll(v => v.ProjectId == entity.ProjectId);
                entity.Sequence = all.Count == 0 ? 1 : all.Max(v => v.Sequence) + 1;
            }

            return base.Create(entity);
        }

        /// <summary>
        /// The project's versions in tree order. addNone puts an unsaved "None" entry (id 0) first;
        /// includeArchived keeps the archived versions.
        /// </summary>
        public List<VersionDto> GetProjectsVersions(int projectId, bool addNone, bool includeArchived = true)
        {
            return GetProjectsVersions(new List<int> { projectId }, addNone, includeArchived);
        }

        public List<VersionDto> GetProjectsVersions(List<int> projectIds, bool addNone, bool includeArchived = true)
        {
            List<VersionDto> versions = Convert(Cache.Versions.FindAll(v => projectIds.Contains(v.ProjectId) && (includeArchived || !v.Archived)));

            if (addNone)
            {
                VersionDto none = new VersionDto(new Version { Name = GetResource(ResourceKeys.None) }, new ProjectDto());
                versions.Insert(0, none);
            }

            return versions;
        }

        /// <summary>
        /// The version the project's roadmap opens on: the first unreleased, unarchived version by
        /// sequence, or null.
        /// </summary>
        public VersionDto GetFirstRoadmapVersion(int projectId)
        {
            Version first = Cache.Versions.FindAll(v => v.ProjectId == projectId && !v.Released && !v.Archived)
                .OrderBy(v => v.Sequence).FirstOrDefault();

            return first == null ? null : Convert(first);
        }

        public List<ListItem> ToListItem(List<VersionDto> versions, List<int> selected)
        {
            List<ListItem> data = new List<ListItem>(versions.Count);

            foreach (VersionDto dto in versions)
            {
                // The "None" entry (id 0) gets an empty item id; names are indented by level.
                data.Add(new ListItem { ItemId = dto.Entity.Id == 0 ? string.Empty : dto.Entity.Id.ToString(), ItemText = GetHierachyLevel(dto.HierarchyLevel) + dto.Entity.Name, ItemLabel = dto.Entity.Label, IsSelected = selected.Contains(dto.Entity.Id) });
            }

            return data;
        }

        /// <summary>
        /// The burndown of the filter's first version: a point every days days from the version's
        /// start to its release (or today), counted as items, hours or points, plus the burnup, the
        /// work left per resource, the open and closed counts and the time totals of the filter's
        /// items. statusesAsClosed names open statuses whose items count as closed. The figures go
        /// into model, or a new one.
        /// </summary>
        public RoadmapModel GetBurndownModel(IssuesFilter filter, int days, CountTypes countType, IssueManager issueManager, RoadmapModel model = null, List<string> statusesAsClosed = null)
        {
            if (model == null)
            {
                model = new RoadmapModel();
            }

            if (days < 1)
            {
                days = 1;
            }

            model.Days = days;
            model.ItemHours = countType;

            List<int> closedStatuses = statusesAsClosed == null ? new List<int>() : statusesAsClosed.Select(s => s.ToInt()).Where(s => s > 0).ToList();

            List<IssueDto> issues = issueManager.GetFiltered(filter);
            model.Issues = issues;

            model.Closed = issues.Count(i => i.IsClosed || closedStatuses.Contains(i.Entity.StatusId));
            model.Open = issues.Count - model.Closed;

            model.Estimated = issues.Sum(i => i.Entity.EstimatedHours * 60 + i.Entity.EstimatedMinutes);
            model.Logged = issues.Sum(i => i.Entity.LoggedHours * 60 + i.Entity.LoggedMinutes);
            model.Remain = model.Estimated > model.Logged ? model.Estimated - model.Logged : 0;
            model.TimeLoggedOver = model.Logged > model.Estimated ? model.Logged - model.Estimated : 0;

            VersionDto version = filter.GetVersions().Select(id => Get(id)).FirstOrDefault(v => v != null);

            if (version == null)
            {
                return model;
            }

            model.VersionId = version.Entity.Id;
            model.VersionLabel = version.Entity.Name;
            model.ReleaseStartDate = version.Entity.StartDate;
            model.ReleaseEndDate = version.Entity.ReleaseDate;

            List<DateTime> intervals = GetIntervals(version.Entity, issues, days);
            bool ownItemsOnly = UserContext.PermissionsManager.IsInRole(version.Project.Entity, Roles.CanOnlyViewOwnItems);

            model.Burndown = MyBusiness.GetVersionBurndownData(version.Entity.ProjectId, version.Entity.Id, intervals, countType, ownItemsOnly);
            model.Burnup = MyBusiness.GetVersionBurnupData(version.Entity.ProjectId, version.Entity.Id, intervals, countType, ownItemsOnly);
            model.WorkBreakdown = MyBusiness.GetVersionWorkBreakdown(version.Entity.Id, closedStatuses);
            model.EstimatedEndDate = GetEstimatedEndDate(model.Burndown);

            return model;
        }

        /// <summary>
        /// The statuses of the filter's projects that are not final, those saved on the card's
        /// burndown settings selected: the ones the user may count as closed.
        /// </summary>
        public List<ListItem> GetOpenStatuses(IssuesFilter filter, NavigationCard card, ProjectManager projectManager, MetaManager metaManager)
        {
            List<string> selected = new List<string>();
            string key = ProjectTemplatePageType.Burndown.ToString();

            if (card != null && card.Options.ContainsKey(key) && card.Options[key].ToInt() == 0)
            {
                BurndownCardModel settings = card.Options[key].FromJson<BurndownCardModel>();

                if (settings != null && settings.StatusesAsClosed != null)
                {
                    selected = settings.StatusesAsClosed;
                }
            }

            return metaManager.StatusGetAll(filter).FindAll(s => !s.Entity.IsFinal)
                .Select(s => new ListItem { ItemId = s.Entity.Id.ToString(), ItemText = s.Entity.Label, ItemLabel = s.Entity.Label, IsSelected = selected.Contains(s.Entity.Id.ToString()) })
                .ToList();
        }

        private List<DateTime> GetIntervals(Version version, List<IssueDto> issues, int days)
        {
            DateTime today = DateTime.Today;
            DateTime start;

            if (version.StartDate.HasValue)
            {
                start = version.StartDate.Value.Date;
            }
            else
            {
                // Without a start date the chart begins with the version's oldest item.
                start = issues.Count == 0 ? today : issues.Min(i => i.Entity.Created).Date;
            }

            DateTime end = version.ReleaseDate.HasValue && version.ReleaseDate.Value.Date > start ? version.ReleaseDate.Value.Date : today;

            if (end < start)
            {
                end = start;
            }

            List<DateTime> intervals = new List<DateTime>();

            for (DateTime date = start; date < end; date = date.AddDays(days))
            {
                intervals.Add(date);
            }

            intervals.Add(end);

            return intervals;
        }

        private static DateTime? GetEstimatedEndDate(List<VersionBurndown> burndown)
        {
            List<VersionBurndown> known = burndown.FindAll(b => b.OpenCount.HasValue);

            if (known.Count < 2)
            {
                return null;
            }

            VersionBurndown first = known.First();
            VersionBurndown last = known.Last();
            double elapsedDays = (last.EndInterval - first.EndInterval).TotalDays;
            int burned = first.OpenCount.Value - last.OpenCount.Value;

            if (elapsedDays <= 0 || burned <= 0)
            {
                return null;
            }

            // The open work left, burned at the rate seen so far.
            return last.EndInterval.AddDays(Math.Ceiling(last.OpenCount.Value * elapsedDays / burned));
        }

        private List<VersionDto> ToTree(List<VersionDto> all, bool descending)
        {
            List<VersionDto> data = new List<VersionDto>(all.Count);

            foreach (VersionDto root in Sort(all.FindAll(v => !v.Entity.ParentId.HasValue), descending))
            {
                data.Add(root);
                AddChildren(root, all, data, descending);
            }

            return data;
        }

        private void AddChildren(VersionDto version, List<VersionDto> all, List<VersionDto> data, bool descending)
        {
            foreach (VersionDto child in Sort(all.FindAll(v => v.Entity.ParentId.HasValue && v.Entity.ParentId.Value == version.Entity.Id), descending))
            {
                child.HierarchyLevel = version.HierarchyLevel + 1;
                data.Add(child);
                AddChildren(child, all, data, descending);
            }
        }

        private static List<VersionDto> Sort(List<VersionDto> versions, bool descending)
        {
            versions.Sort();

            if (descending)
            {
                versions.Reverse();
            }

            return versions;
        }
    }
}
