/*
 * Copies an issue into a chosen type and project, remapping project- and template-specific values
 * by name, then re-creating custom field values, attachments, comments, time entries and links
 * against the new issue. The rest of the file returns recent comments the current user may see,
 * resource availability, and a sanitized list of issues. CopyIssue reuses the source issue's own
 * entity as the input to Create. It reads the original again by its old id to get the values it
 * copies from, so the old id is kept before Id is zeroed. Before-copy events are dispatched first;
 * completion and after-copy events are dispatched only once every child record has been created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Manager for Issues
    /// </summary>
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Copies an issue
        /// </summary>
        /// <param name="oldIssue">The issue to copy</param>
        /// <param name="copyOption">Target type, target project and what to copy</param>
        /// <returns>The new issue, or null when no type or project is given</returns>
        public IssueDto CopyIssue(IssueDto oldIssue, CopyOption copyOption)
        {
            // A zero type or project id returns null before any event is dispatched or the entity
            // is changed.
            if (copyOption.TypeId == 0 || copyOption.ProjectId == 0)
            {
                return null;
            }

            GeminiEventDispatcher.Instance.BeforeIssueCopyDispatcher(UserContext, oldIssue);

            // The source entity becomes the template for the new issue; its id is saved first
            // because it is still needed to reload the original and to link the copy back to it.
            var entity = oldIssue.Entity;
            var oldIssueId = entity.Id;

            entity.Id = 0;
            entity.TypeId = copyOption.TypeId;
            entity.ProjectId = copyOption.ProjectId;
            entity.IsParent = false;

            RemoveFromCache(oldIssueId);

            // The reloaded original supplies every value copied below: components, versions,
            // labels, custom fields, attachments, comments, time entries and links.
            var originalIssue = Get(oldIssueId, false, null);

            // Remapping runs only when the target project differs from the original's; a copy
            // within the same project keeps every id unchanged.
            if (originalIssue.Project.Id != entity.ProjectId)
            {
                var project = _projectManager.Get(entity.ProjectId);

                if (project != null)
                {
                    // Components are matched by name, ignoring case. Each original component id is
                    // removed and replaced by the target component's id when one matches, or
                    // dropped otherwise. Example: source "UI" and target "ui" gives the target's
                    // id, while an unmatched "Backend" is dropped. If the target project has no
                    // components, the old ids stay.
                    var components = new ComponentManager(this).GetProjectsComponents(project.Entity.Id, false);

                    if (components != null && components.Count() > 0)
                    {
                        foreach (var component in originalIssue.Components)
                        {
                            var newComponent = components.Find(c => string.Compare(c.Entity.Name, component.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                            entity.RemoveComponent(component.Entity.Id);

                            if (newComponent != null)
                            {
                                entity.AddComponent(newComponent.Entity.Id);
                            }
                        }
                    }

                    var versions = _versionManager.GetProjectsVersions(project.Entity.Id, false, false);
                    var originalVersions = _versionManager.GetProjectsVersions(originalIssue.Project.Id, false, false);

                    if (versions != null && versions.Count() > 0)
                    {
                        foreach (var version in originalIssue.Entity.GetAffectedVersions())
                        {
                            // The old version's id is first turned into its name, which is then
                            // looked up in the target project. An id not found among the original
                            // project's versions is left on the entity as it is.
                            var oldVersionName = originalVersions.Find(f => f.Entity.Id == version);

                            if (oldVersionName != null)
                            {
                                var newVersion = versions.Find(c => string.Compare(c.Entity.Name, oldVersionName.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                                entity.RemoveAffectedVersion(version);

                                if (newVersion != null)
                                {
                                    entity.AddAffectedVersion(newVersion.Entity.Id);
                                }
                            }                            
                        }

                        // The fixed-in version is matched on the original's version name; no match
                        // clears it to null. Nothing changes when the target project has no
                        // versions.
                        if (originalIssue.Entity.FixedInVersionId != null)
                        {
                            var fixedInVersion = versions.Find(c => string.Compare(c.Entity.Name, originalIssue.FixedInVersion, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                            if (fixedInVersion != null)
                            {
                                entity.FixedInVersionId = fixedInVersion.Entity.Id;
                            }
                            else
                            {
                                entity.FixedInVersionId = null;
                            }
                        }                        
                    }

                    // Priority, severity, status and resolution are remapped only when the two
                    // projects use different templates. Each is matched by label, ignoring case,
                    // and falls back to the first entry of the target list, so each list must have
                    // at least one entry. Example: "High" found in the target gives its id;
                    // otherwise priorities[0] is used.
                    if (project.Entity.TemplateId != originalIssue.Project.TemplateId)
                    {
                        var priorities = _metaManager.PriorityGetAll(project.Entity.TemplateId);
                        var priority = priorities.Find(c => string.Compare(c.Entity.Label, originalIssue.Priority, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (priority != null)
                        {
                            entity.PriorityId = priority.Entity.Id;
                        }
                        else
                        {
                            entity.PriorityId = priorities[0].Entity.Id;
                        }

                        var severities = _metaManager.SeverityGetAll(project.Entity.TemplateId);
                        var severity = severities.Find(c => string.Compare(c.Entity.Label, originalIssue.Severity, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (severity != null)
                        {
                            entity.SeverityId = severity.Entity.Id;
                        }
                        else
                        {
                            entity.SeverityId = severities[0].Entity.Id;
                        }

                        var statuses = _metaManager.StatusGetAll(project.Entity.TemplateId);
                        var status = statuses.Find(c => string.Compare(c.Entity.Label, originalIssue.Status, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (status != null)
                        {
                            entity.StatusId = status.Entity.Id;
                        }
                        else
                        {
                            entity.StatusId = statuses[0].Entity.Id;
                        }

                        var resolutions = _metaManager.ResolutionGetAll(project.Entity.TemplateId);
                        // The resolution label sits one level deeper, at Entity.Entity.Label,
                        // unlike the other three lists.
                        var resolution = resolutions.Find(c => string.Compare(c.Entity.Entity.Label, originalIssue.Resolution, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (resolution != null)
                        {
                            entity.ResolutionId = resolution.Entity.Id;
                        }
                        else
                        {
                            entity.ResolutionId = resolutions[0].Entity.Id;
                        }
                    }
                }
            }

            // Without CopyWatcher the watcher list is cleared to an empty string.
            if (!copyOption.CopyWatcher)
            {
                entity.Watchers = string.Empty;
            }

            // Without CopyTime the logged totals start at zero; with CopyTime they are rebuilt
            // later from the copied time entries.
            if (!copyOption.CopyTime)
            {
                entity.LoggedHours = 0;
                entity.LoggedMinutes = 0;
            }

            // All SLA fields are cleared, so none of the source's SLA state carries over to the
            // copy.
            entity.SLAId = null;
            entity.SLAResolution = null;
            entity.SLAResolutionDate = null;
            entity.SLAStatus = null;
            entity.SLAStatusDate = null;
            entity.SLAStatusTimePassed = null;

            // Every step after this one attaches records to the created issue's id and project.
            var issue = Create(entity, true);

            // Custom field values are copied only when the issue was created and the original has
            // values.
            if (issue != null && originalIssue.CustomFields.Count > 0)
            {
                var customFields = _customFieldManager.GetTemplateCustomFields(issue.Project.TemplateId);

                if (customFields.Count > 0)
                {
                    foreach (var customField in customFields)
                    {
                        // A value is copied when the target template has a field with the same
                        // name, ignoring case, and the same type. Example: a text field "Region"
                        // on the source maps to a text field "region" on the target, but it is
                        // skipped if the target field is numeric.
                        var customFieldData = originalIssue.CustomFields.Find(c => string.Compare(c.Name, customField.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (customFieldData != null && customFieldData.Type == customField.Entity.Type)
                        {
                            var existingCustonFieldData = issue.CustomFields.SingleOrDefault(cf => cf.Entity.CustomFieldId == customField.Entity.Id);

                            // If the new issue already holds a value for this field, that row's id
                            // is reused so the Update overwrites it; otherwise the id is 0.
                            customFieldData.Entity.Id = existingCustonFieldData == null ? 0 : existingCustonFieldData.Entity.Id;
                            customFieldData.Entity.IssueId = issue.Id;
                            customFieldData.Entity.ProjectId = issue.Project.Id;
                            customFieldData.Entity.CustomFieldId = customField.Entity.Id;

                            GeminiContext.CustomFields.Update(new CustomFieldData(customFieldData.Entity));
                        }
                    }
                }
            }

            if (copyOption.CopyAttachment)
            {
                var attachments = originalIssue.Attachments;

                foreach (var a in attachments)
                {
                    // The attachment is fetched again by id to get its content, which is then set
                    // on the entity being re-created.
                    var attachment = IssueAttachmentGet(a.Entity.Id);

                    a.Entity.IssueId = issue.Id;
                    a.Entity.ProjectId = issue.Project.Id;
                    a.Entity.Content = attachment.Entity.Content;

                    IssueAttachmentCreate(a.Entity, true, true);
                }
            }

            if (copyOption.CopyComments)
            {
                var comments = originalIssue.Comments;

                // The comments are reversed before the loop, so they are created in the opposite
                // order to the one Comments returns.
                comments.Reverse();

                foreach (var c in comments)
                {
                    c.Entity.IssueId = issue.Entity.Id;
                    c.Entity.ProjectId = issue.Project.Id;

                    // Each comment is created before its attachments, because its new id is needed
                    // as their CommentId.
                    var comment = IssueCommentCreate(c.Entity);

                    if (c.Attachments != null && c.Attachments.Count > 0)
                    {
                        foreach (var a in c.Attachments)
                        {
                            var attachment = IssueAttachmentGet(a.Entity.Id);

                            attachment.Entity.CommentId = comment.Entity.Id;
                            attachment.Entity.IssueId = issue.Entity.Id;
                            attachment.Entity.ProjectId = issue.Entity.ProjectId;

                            IssueAttachmentCreate(attachment.Entity, true, true);
                        }
                    }
                }
            }

            // These totals are reset only on the in-memory result; the final Get reads the issue
            // again.
            issue.Entity.LoggedHours = 0;
            issue.Entity.LoggedMinutes = 0;

            if (copyOption.CopyTime)
            {
                var timeEntries = originalIssue.TimeEntries;

                // A separate time-tracking manager is built from this manager's cache, user
                // context and data context.
                var timeTrackingManager = new TimeTrackingManager(Cache, UserContext, GeminiContext);

                var projectTimeTypes = _metaManager.TimeTypeGetAll(issue.Project.TemplateId);

                foreach (var timeEntry in timeEntries)
                {
                    timeEntry.Entity.Id = 0;

                    timeEntry.Entity.IssueId = issue.Entity.Id;

                    timeEntry.Entity.ProjectId = issue.Project.Id;

                    // Time types are remapped only across templates, and only when the target
                    // template has at least one. Matching is by label, ignoring case, with the
                    // first time type as the fallback.
                    if (issue.Project.TemplateId != originalIssue.Project.TemplateId && projectTimeTypes.Count > 0)
                    {
                        var timeType = projectTimeTypes.Find(t => t.Label.Equals(timeEntry.TimeType, System.StringComparison.InvariantCultureIgnoreCase));

                        if (timeType != null)
                        {
                            timeEntry.Entity.TimeTypeId = timeType.Id;
                        }
                        else
                        {
                            timeEntry.Entity.TimeTypeId = projectTimeTypes.First().Id;
                        }

                    }

                    timeTrackingManager.Create(timeEntry.Entity);

                }

            }

            if (copyOption.CopyLinks)
            {
                var links = originalIssue.Links;

                foreach (var l in links)
                {
                    // Each original link is re-created from the copy to the same other issue, with
                    // the same link type.
                    IssueLinkCreate(issue.Id, l.Entity.OtherIssueId, l.Entity.LinkTypeId);
                }

                var linkTypes = _metaManager.LinkTypeGetAll(issue.Project.TemplateId);

                // The copy is also linked back to its source issue using the first link type of
                // the target template, when that template has any.
                if (linkTypes != null && linkTypes.Count() > 0)
                {
                    IssueLinkCreate(issue.Id, oldIssueId, linkTypes.First().Id);
                }

            }

            // Both handlers receive the reloaded original and the new issue, with completion
            // dispatched before after-copy.
            GeminiEventDispatcher.Instance.CopyIssueCompleteDispatcher(UserContext, originalIssue, issue);
            GeminiEventDispatcher.Instance.AfterIssueCopyDispatcher(UserContext, originalIssue, issue);

            // The copy is read again so the result includes the custom fields, attachments,
            // comments, time entries and links created above.
            return Get(issue.Entity.Id, false, null);

        }

        /// <summary>
        /// Get recent comments the current user may see
        /// </summary>
        public IList<IssueComment> GetRecentComments(IssuesFilter filter, DateTime dateTime1, DateTime dateTime2)
        {
            var parameters = new Dictionary<string, object> ();

            parameters.Add("commentFrom", dateTime1);
            // The upper bound is moved forward one day so comments made during the last day are
            // included when dateTime2 is a midnight date. Example: from day 1 to day 3 queries up
            // to day 4.
            parameters.Add("commentTo", dateTime2.AddDays(1));

            // The query combines the transformed filter, all cached custom fields, the closed
            // statuses and the recent-comments SQL.
            var data = GeminiContext.Issues.GetIDsQuery<IssueComment>(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), _metaManager.StatusGetClosed(), GeminiContext.IssueComments.GetRecentSQL(), parameters);

            var list = new List<IssueComment>(data.Count);

            foreach (var r in data)
            {
                // Each comment is checked against the user's permissions, so the result can be
                // shorter than the query result.
                if(UserContext.PermissionsManager.CanSeeComment(r))
                {
                    list.Add(r);
                }
            }

            return list;
        }

        /// <summary>
        /// Get resources availability
        /// </summary>
        public List<Pair<int, DateTime?>> GetResourceAvailability(IEnumerable<int> resources)
        {
           // The resource ids are turned into a list and passed with the closed statuses to the
           // availability query.
           return GeminiContext.Issues.GetResourceAvailability(resources.ToList(), _metaManager.StatusGetClosed());
        }

        public List<IssueDto> Santize(List<IssueDto> source)
        {
            // The per-issue overload is called on each element and its return value is ignored;
            // the same list instance is returned.
            source.ForEach(s => Santize(s));
            return source;
        }
        
    }
}
