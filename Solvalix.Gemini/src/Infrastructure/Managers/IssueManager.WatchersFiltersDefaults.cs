/*
 * Removes issue watchers with an audit entry, builds watcher, time-entry and comment DTOs, turns
 * issue-number references in text into HTML links, wraps filtered issue queries and resolves
 * project default values. Every query wrapper passes its filter through
 * _filterManager.TransformFilter first and hands the cached custom fields and closed statuses to
 * the data layer. The default-value methods share one lookup order: the project's defaults for the
 * issue type, then the type-less defaults under the null key, and last the first entries of the
 * project template's metadata lists.
 */
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Loads the watcher row by its own id, takes the watcher off the issue entity, writes an
        /// audit entry and saves the issue with Update; the IssueWatchers row is deleted here only
        /// for email watchers.
        /// </summary>
        public void WatcherDelete(int id)
        {
            var watcher = GeminiContext.IssueWatchers.Get(id);

            var issue = Get(watcher.IssueId);
            issue.Entity.RemoveWatcher(watcher.UserId.GetValueOrDefault());

            // add the issue audit
            IssueAudit audit = _issueAuditManager.GetIssueAuditObject();
            audit.IssueId = watcher.IssueId;
            audit.ProjectId = watcher.ProjectId;

            if (watcher.UserId.HasValue)
            {
                // The display name for the audit comes from the watcher DTOs that Get loaded,
                // searched by user id.
                var user = issue.Watchers.Find(w => w.Entity.UserId == watcher.UserId);

                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Watcher, 0, 0, user.Fullname);
            }
            else
            {
                // matching email
                issue.Entity.RemoveWatcher(watcher.Email);

                // Email watchers are held as rows in IssueWatchers, so the row is deleted as well
                // as the address being removed from the issue entity.
                GeminiContext.IssueWatchers.Delete(id);
                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Watcher, 0, 0, watcher.Email);
            }

            this.Update(issue.Entity, true);
        }

        /// <summary>
        /// Precondition: the user must already watch the issue, because the watcher found here is
        /// dereferenced with no null check.
        /// </summary>
        public void WatcherDelete(int userId, int issueId)
        {
            var issue = Get(issueId);
            var watcher = issue.Watchers.Find(w => w.Entity.UserId == userId && w.Entity.IssueId == issueId);

            issue.Entity.RemoveWatcher(watcher.Entity.UserId.GetValueOrDefault());

            var user = issue.Watchers.Find(w => w.Entity.UserId == watcher.Entity.UserId);

            // add the issue audit
            IssueAudit audit = _issueAuditManager.GetIssueAuditObject();
            audit.IssueId = issueId;
            audit.ProjectId = watcher.Entity.ProjectId;

            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Watcher, 0, 0, user.Fullname);

            Update(issue.Entity, true);
        }

        /// <summary>
        /// User watchers come first, resolved from the ids in GetWatchers and sorted by
        /// IssueWatcherDto's own ordering; email watchers are then appended, sorted by address. A
        /// user id that _userManager cannot resolve is skipped.
        /// </summary>
        private List<IssueWatcherDto> GetWatchersDto(Issue issue)
        {
            var users = issue.GetWatchers();

            // The capacity is only an upper bound, since unresolved users are skipped.
            var dtos = new List<IssueWatcherDto>(users.Count);

            foreach (var userId in users)
            {
                var user = _userManager.Get(userId);

                if (user == null)
                    continue;

                IssueWatcherDto dto = new IssueWatcherDto(new IssueWatcher() { IssueId = issue.Id, ProjectId = issue.ProjectId, UserId = userId });
                dto.Fullname = user.Fullname;
                dto.Username = user.Entity.Username;
                dto.Email = user.Entity.Email;
                dtos.Add(dto);
            }

            dtos.Sort();

            // The IssueWatchers table is only queried when an '@' appears somewhere in the issue's
            // stored watcher value.
            if (issue.Watchers.Contains('@'))
            {
                var emailWatchers = GeminiContext.IssueWatchers.GetAll(issue.Id);
                // Rows with an empty Email are dropped, so only email watchers are appended after
                // the user list.
                emailWatchers.RemoveAll(e => e.Email.IsEmpty());

                emailWatchers.Sort((x, y) => x.Email.CompareTo(y.Email));

                emailWatchers.ForEach(e => dtos.Add(new IssueWatcherDto(e)));
            }

            return dtos;
        }

        /// <summary>
        /// Wraps each time entry in a DTO. The full name stays unset when the user cannot be found,
        /// and the time type label is read from the meta cache only when TimeTypeId has a value.
        /// </summary>
        private List<IssueTimeTrackingDto> GetTimeEntriesDto(List<IssueTimeTracking> times)
        {
            List<IssueTimeTrackingDto> dtos = new List<IssueTimeTrackingDto>(times.Count);

            foreach (var time in times)
            {
                IssueTimeTrackingDto dto = new IssueTimeTrackingDto(time);

                var user = _userManager.Get(time.UserId);
                if (user != null)
                    dto.Fullname = user.Fullname;

                if (time.TimeTypeId.HasValue)
                    dto.TimeType = Cache.Meta.TimeTypeGet(time.TimeTypeId.Value).Label;

                dtos.Add(dto);
            }

            return dtos;
        }

        /// <summary>
        /// Rewrites references made of the configured qualifier followed by digits into issue
        /// links. For example, with qualifier "#" the text "see #42" matches "#42", and group 1
        /// holds "42". The qualifier is placed into the pattern unescaped, so any regex syntax in
        /// it acts as pattern syntax.
        /// </summary>
        public void ApplyLinkQualifier(IssueDto issue)
        {
            string qualifier = UserContext.Config.IssueLinkQualifier;

            // With no qualifier configured, the description, custom fields and comments are left
            // as they are.
            if (!qualifier.HasValue())
                return;

            Regex linkFinder = new Regex(string.Format("{0}([0-9]+)", qualifier), RegexOptions.Compiled | RegexOptions.IgnoreCase);

            MatchEvaluator evaluator = ProcessLinkQualifier;

            // The description, formatted custom field data and comment text are replaced in place,
            // and null values stay null.
            issue.Entity.Description = issue.Description == null ? null : linkFinder.Replace(issue.Description, evaluator);

            issue.CustomFields.ForEach(c => c.FormattedData = c.FormattedData == null ? null : linkFinder.Replace(c.FormattedData, evaluator));

            issue.Comments.ForEach(c => c.Entity.Comment = c.Entity.Comment == null ? null : linkFinder.Replace(c.Entity.Comment, evaluator));
        }

        /// <summary>
        /// The evaluator for the link regex: it returns either an anchor around the matched text or
        /// the matched text unchanged.
        /// </summary>
        private string ProcessLinkQualifier(Match match)
        {
            int id = match.Groups[1].Value.ToInt();

            // An id of 0 leaves the text as written.
            if (id == 0)
                return match.Value;

            var issue = Get(id, true);

            // References to missing issues, or to issues the current user cannot see, stay as
            // plain text, so the linked title is never shown to such a user.
            if (issue == null || issue.Id == 0 || !UserContext.PermissionsManager.CanSeeItem(issue.Project, issue))
                return match.Value;

            // The title is HTML-attribute encoded, a closed issue gets the "strike-through" class,
            // and the visible link text is the original match, such as "#42".
            return string.Format(@"<a href='{0}' title='{1}' class='{2}'>{3}</a>", NavigationHelper.GetIssuePageUrl(issue, UserContext.Card.Id, UserContext.Url), Microsoft.Security.Application.Encoder.HtmlAttributeEncode(issue.Title), issue.IsClosed ? "strike-through" : string.Empty, match.Value);
        }

        /// <summary>
        /// Keyword search over open and closed issues. Sub-issues are grouped under their parent
        /// unless includeSubIssues is true, and the results are capped at maxResults.
        /// </summary>
        public List<IssueDto> GetIssues(string keyword, bool includeSubIssues = false, int maxResults = 50)
        {
            IssuesFilter issueFilter = new IssuesFilter();
            issueFilter.IncludeClosed = true;
            issueFilter.SearchKeywords = keyword;
            issueFilter.GroupDependencies = !includeSubIssues; //part of query.
            return Convert(GeminiContext.Issues.GetIssues(_filterManager.TransformFilter(issueFilter), maxResults, Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed()));
        }

        public List<IssueDto> GetIssues(IssuesFilter filter, int maxResults = 50)
        {
            // The AsOf string is parsed into a date and passed to Convert.
            var asOfDate = filter.AsOf.GetDateForString();

            return Convert(GeminiContext.Issues.GetIssues(_filterManager.TransformFilter(filter), maxResults, Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed()), asOf: asOfDate);
        }

        /// <summary>
        /// A positive MaxItemsToReturn sends the call to the paged overload as page 0 of that size,
        /// and its total is discarded. A null MaxItemsToReturn compares false, so it runs the
        /// unpaged query, the only path that honours light.
        /// </summary>
        public List<IssueDto> GetFiltered(IssuesFilter filter, bool light = false)
        {
            int total;

            if (filter.MaxItemsToReturn > 0)
                return GetFiltered(filter, 0, filter.MaxItemsToReturn.Value, out total);

            var issues = GeminiContext.Issues.GetFiltered(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed());

            var asOfDate = filter.AsOf.GetDateForString();

            return Convert(issues, light, asOfDate);
        }

        /// <summary>
        /// Returns one page of converted issues, with the full match count in total.
        /// </summary>
        public List<IssueDto> GetFiltered(IssuesFilter filter, int page, int perPage, out int total)
        {
            var asOfDate = filter.AsOf.GetDateForString();

            var results = GeminiContext.Issues.GetFiltered(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed(), page, perPage, out total);

            return Convert(results, asOf: asOfDate);
        }

        /// <summary>
        /// Returns raw entities around issueId rather than DTOs; currentLocation and total come
        /// from the data layer.
        /// </summary>
        public List<Issue> GetSurrounding(IssuesFilter filter, int issueId, int surround, out int currentLocation, out int total)
        {
            return GeminiContext.Issues.GetSurrounding(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed(), issueId,
                surround, out currentLocation, out total);
        }

        /// <summary>
        /// Example: an issue of type 7 with no defaults for type 7 uses DefaultValues[null]; if
        /// that is empty too, the first type in the project template is returned. A project id of 0
        /// or less returns 0.
        /// </summary>
        public int GetDefaultTypeId(Issue issue)
        {
            if (issue.ProjectId <= 0)
                return 0;

            ProjectDto project = _projectManager.Get(issue.ProjectId);

            // The DefaultValues indexer yields null when no entry exists, and that is what the
            // fallbacks below rely on.
            ProjectDefaultValues defaults = issue.TypeId == 0 ? project.DefaultValues[null] : project.DefaultValues[issue.TypeId];

            if (defaults == null && issue.TypeId != 0)
                defaults = project.DefaultValues[null];

            if (defaults == null)
                return this._metaManager.TypeGetAll(project.Entity.TemplateId)[0].Entity.Id;

            return defaults.Values.TypeId;
        }

        /// <summary>
        /// Unlike the entity overload, this one overwrites the DTO's fields with the defaults
        /// whether or not they already hold values. The lookup key is the typeId argument, not the
        /// entity's current TypeId.
        /// </summary>
        public IssueDto SetDefaultValues(IssueDto issue, int? typeId)
        {
            if (issue.Entity.ReportedBy == 0)
                issue.Entity.ReportedBy = UserContext.User.Entity.Id;

            // A type id of 0 is treated as no type, so the type-less defaults under the null key
            // are used.
            if (typeId == 0 && typeId.HasValue)
                typeId = null;

            ProjectDto project = _projectManager.Get(issue.Entity.ProjectId);
            ProjectDefaultValues defaults = project.DefaultValues[typeId];

            // _hasTypeDefaults is set false when a type was in play and the lookup fell back to
            // the null key. It is set true when defaults were found and the entity already has a
            // type; otherwise it keeps its previous value.
            if (defaults == null && (issue.Entity.TypeId != 0 || typeId.HasValue))
            {
                defaults = project.DefaultValues[null];
                _hasTypeDefaults = false;
            }
            else if (issue.Entity.TypeId != 0)
                _hasTypeDefaults = true;

            // With no configured defaults at all, the entity overload fills the empty fields from
            // template metadata instead.
            if (defaults == null)
            {
                issue.Entity = SetDefaultValues(issue.Entity);
                return issue;
            }
            else
            {
                // The defaults are checked against the project template once, before they are
                // copied, and skipped if already marked Validated.
                if (!defaults.Validated)
                    _projectManager.ValidateDefaults(defaults, project.Entity.TemplateId);

                issue.Entity.AddAffectedVersions(defaults.Values.AffectedVersionIds);
                issue.Entity.AddComponents(defaults.Values.ComponentIds);
                issue.Entity.Description = defaults.Values.Description;
                issue.Entity.DueDate = ParseDate(defaults.Values.DueDate);
                issue.Entity.EstimatedHours = defaults.Values.EstimatedHours;
                issue.Entity.EstimatedMinutes = defaults.Values.EstimatedMinutes;
                // A stored FixedInVersionId of 0 means no version and is saved as null.
                issue.Entity.FixedInVersionId = defaults.Values.FixedInVersionId == 0 ? (int?)null : defaults.Values.FixedInVersionId;
                issue.Entity.PercentComplete = defaults.Values.PercentComplete;
                issue.Entity.Points = defaults.Values.Points;
                issue.Entity.PriorityId = defaults.Values.PriorityId;
                issue.Entity.ResolutionId = defaults.Values.ResolutionId;
                issue.Entity.AddResources(defaults.Values.ResourceIds);
                issue.Entity.SeverityId = defaults.Values.SeverityId;
                issue.Entity.StartDate = ParseDate(defaults.Values.StartDate);
                issue.Entity.StatusId = defaults.Values.StatusId;
                issue.Entity.Title = defaults.Values.Title;
                // An explicit typeId wins; otherwise the type from the defaults is used.
                issue.Entity.TypeId = typeId == null ? defaults.Values.TypeId : typeId.Value;
                issue.Entity.Visibility = defaults.Values.Visibility;

                // custom fields
                var cfs = _customFieldManager.GetProjectCustomFields(project.Entity, CustomField.UsedInType.Issue);

                // set default
                foreach (var custom in defaults.Values.CustomFields)
                {
                    // Defaults for custom fields not defined for issues in this project are
                    // ignored. An existing data object on the issue is reused; otherwise a new one
                    // is created and appended.
                    var foundCf = cfs.Find(c => c.Entity.Id == custom.Key);
                    if (foundCf != null)
                    {
                        var data = issue.CustomFields.Find(c => c.Entity.CustomFieldId == custom.Key);

                        if (data == null)
                        {
                            data = new CustomFieldDataDto(new CustomFieldData() { CustomFieldId = custom.Key });

                            issue.CustomFields.Add(data);
                        }

                        // Type codes not listed here leave the data object empty, even though it
                        // has already been added to the issue.
                        switch (foundCf.Entity.Type)
                        {
                            case "A":
                                // ignore auto gen field
                                break;
                            // for text fields use the string data
                            case "Y":
                            case "R":
                            case "T":
                            case "L":
                            case "C":
                            case "M":
                            case "U":
                            case "V":
                                data.Entity.Data = custom.Value;
                                break;
                            case "D":
                                data.Entity.DateData = custom.Value.GetDateForString();
                                break;
                            case "N":
                                // numerics default
                                double output;

                                // TryParse uses the current culture. A value that fails to parse
                                // clears any numeric data the field already held.
                                if (Double.TryParse(custom.Value, out output))
                                    data.Entity.NumericData = output;
                                else
                                    data.Entity.NumericData = null;
                                break;
                        }
                    }
                }

                return issue;
            }
        }

        /// <summary>
        /// Fills only empty fields: ids of 0, a blank title, or a description that is exactly
        /// string.Empty, so a null description stays null. Components, resources and affected
        /// versions are added only when putDefaults is true and the matching list is empty.
        /// </summary>
        public Issue SetDefaultValues(Issue issue, bool putDefaults = false)
        {
            if (issue.ProjectId <= 0)
                return issue;

            if (issue.ReportedBy == 0)
                issue.ReportedBy = UserContext.User.Entity.Id;

            ProjectDto project = _projectManager.Get(issue.ProjectId);

            ProjectDefaultValues defaults = issue.TypeId == 0 ? project.DefaultValues[null]: project.DefaultValues[issue.TypeId];

            if(defaults == null && issue.TypeId != 0)
                defaults = project.DefaultValues[null];

            if (defaults == null)
            {
                // Defaults are synthesised from the first priority, severity, resolution, status
                // and type of the template, which assumes each list has at least one entry. These
                // defaults are not validated.
                defaults = new ProjectDefaultValues();
                defaults.Values.PriorityId = _metaManager.PriorityGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.SeverityId = _metaManager.SeverityGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.ResolutionId = _metaManager.ResolutionGetAll(project.Entity.TemplateId)[0].Id;
                defaults.Values.StatusId = _metaManager.StatusGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.TypeId = _metaManager.TypeGetAll(project.Entity.TemplateId)[0].Entity.Id;
            }
            else
            {
                if (!defaults.Validated)
                    _projectManager.ValidateDefaults(defaults, project.Entity.TemplateId);
            }

            if (issue.Description == string.Empty)
                issue.Description = defaults.Values.Description;

            if (!issue.Title.HasValue())
                issue.Title = defaults.Values.Title;

            if (issue.PriorityId == 0)
                issue.PriorityId = defaults.Values.PriorityId;

            if (issue.SeverityId == 0)
                issue.SeverityId = defaults.Values.SeverityId;

            if (issue.TypeId == 0)
                issue.TypeId = defaults.Values.TypeId;

            if (issue.StatusId == 0)
                issue.StatusId = defaults.Values.StatusId;

            if (issue.ResolutionId == 0)
                issue.ResolutionId = defaults.Values.ResolutionId;

            // Runs whether or not putDefaults is set, after the scalar fields are filled and
            // before any list defaults are added.
            ValidateItemOrganization(issue);

            if (!putDefaults)
                return issue;

            if (issue.GetComponents().Count == 0)
                issue.AddComponents(defaults.Values.ComponentIds);

            if (issue.GetResources().Count == 0)
                issue.AddResources(defaults.Values.ResourceIds);

            if (issue.GetAffectedVersions().Count == 0)
                issue.AddAffectedVersions(defaults.Values.AffectedVersionIds);

            return issue;
        }

        /// <summary>
        /// Resolves defaults in the same order as SetDefaultValues, but does not validate
        /// configured defaults. Returns null when the issue has no project.
        /// </summary>
        public ProjectDefaultValues GetDefaults(Issue issue)
        {
            if (issue.ProjectId <= 0)
                return null;

            ProjectDto project = _projectManager.Get(issue.ProjectId);

            ProjectDefaultValues defaults = issue.TypeId == 0 ? project.DefaultValues[null] : project.DefaultValues[issue.TypeId];

            if (defaults == null && issue.TypeId != 0)
                defaults = project.DefaultValues[null];

            if (defaults == null)
            {
                defaults = new ProjectDefaultValues();
                defaults.Values.PriorityId = _metaManager.PriorityGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.SeverityId = _metaManager.SeverityGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.ResolutionId = _metaManager.ResolutionGetAll(project.Entity.TemplateId)[0].Id;
                defaults.Values.StatusId = _metaManager.StatusGetAll(project.Entity.TemplateId)[0].Entity.Id;
                defaults.Values.TypeId = _metaManager.TypeGetAll(project.Entity.TemplateId)[0].Entity.Id;
            }

            return defaults;
        }

        /// <summary>
        /// Only the title and description are filtered; the same instance is changed and returned.
        /// </summary>
        public Issue ReplaceExpletives(Issue issue)
        {
            issue.Description = base.ReplaceExpletives(issue.Description);

            issue.Title = base.ReplaceExpletives(issue.Title);

            return issue;
        }

        /// <summary>
        /// Returns an empty list when the user may not perform the comment action on the issue.
        /// Comments whose conversion yields null are left out.
        /// </summary>
        public List<IssueCommentDto> IssueCommentsGet(int issueId)
        {
            var comments = GeminiContext.IssueComments.GetAllLazy(issueId);

            var commentDtos = new List<IssueCommentDto>();

            var issue = Get(issueId);

            if(!UserContext.PermissionsManager.CanDoAction(UserAction.Comment, ItemAttributeVisibility.Comment, issue.Project, issue))
                return commentDtos;

            foreach (var comment in comments)
            {
                var dto = Convert(comment);

                if (dto != null)
                    commentDtos.Add(dto);
            }

            return commentDtos;
        }

        public IssueCommentDto IssueCommentGet(int Id)
        {
            var comment = GeminiContext.IssueComments.Get(Id);

            // An unknown id returns null rather than throwing.
            if (comment == null)
                return null;

            return Convert(comment);
        }
    }
}
