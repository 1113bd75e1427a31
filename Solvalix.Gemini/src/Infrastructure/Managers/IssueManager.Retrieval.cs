/*
 * Builds read-side issue data for the current user: a full issue with its hierarchy, links,
 * history, source-control files and comment attachments, plus attachment, link and watcher
 * conversions and roadmap lists. Each list is filtered through UserContext.PermissionsManager
 * before it is returned. An optional asOf string is parsed into a date so that history, links,
 * hierarchy and comment attachments are read as of that moment. An empty asOf, or one that does
 * not parse, falls back to current data. Get is the main entry point: it converts the issue, then
 * calls GetHierarchy, GetLinks, GetHistory and FillCommentsAttchment in turn.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Data;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Gemini.Commons;

using Microsoft.Win32;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Foundation.Utility;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Decides which end of the link the passed issue is by comparing OtherIssueId with
        /// issue.Id, then loads only the opposite end. Example: for issue 5 and a link with IssueId
        /// 5 and OtherIssueId 9, issue 9 is loaded as OtherIssue. For a link with IssueId 3 and
        /// OtherIssueId 5, issue 3 is loaded as Issue.
        /// </summary>
        public IssueLinkDto Convert(IssueDto issue, IssueLink entity)
        {
            IssueLinkDto dto = new IssueLinkDto(entity);

            // The link label comes from the cached meta data, looked up by LinkTypeId.
            dto.LinkType = Cache.Meta.LinkTypeGet(entity.LinkTypeId).Label;

            if (entity.OtherIssueId != issue.Id)
            {
                dto.OtherIssue = Convert(GeminiContext.Issues.Get(entity.OtherIssueId));
                dto.Issue = issue;
            }
            else
            {
                dto.Issue = Convert(GeminiContext.Issues.Get(entity.IssueId));
                dto.OtherIssue = issue;
            }

            return dto;
        }

        /// <summary>
        /// Keeps input order; the list capacity is preset to the entity count.
        /// </summary>
        public List<IssueAttachmentDto> Convert(List<IssueAttachment> entities)
        {
            List<IssueAttachmentDto> dtos = new List<IssueAttachmentDto>(entities.Count);

            entities.ForEach(e => dtos.Add(Convert(e)));

            return dtos;
        }

        public IssueAttachmentDto Convert(IssueAttachment entity)
        {
            // Fix the Timestamp            
            ConvertDates(entity);
            
            // ConvertDates runs before the DTO is built, so the DTO copies the converted
            // timestamps. IsImage comes from the content type, and the icon path from the assets
            // URL plus the name's extension.
            return new IssueAttachmentDto(entity) { IsImage = ImageHelper.IsImageContentType(entity.ContentType), IconPath = ImageHelper.GetFileAttachmentIconPath(UserContext.AssetsUrl, FileHelper.GetFileExtension(entity.Name)) };
        }

        public List<IssueAuditDto> GetHistory(IssueDto entity, string asOf)
        {
            // Only an asOf that parses to a date limits history to that moment; an empty or
            // unparseable value gets the full history.
            if (asOf.HasValue())
            {
                var asOfDate= Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(asOf);
                if (asOfDate.HasValue)
                {
                    // Fetch all history.
                    var issueHistory = GeminiContext.IssueAudits.GetAll(entity.Id, asOfDate.Value);
                    return GetHistory(entity, issueHistory);
                }
            }
            return GetHistory(entity);
        }

        public List<IssueAuditDto> GetHistory(IssueDto entity)
        {
            // Fetch all history.
            var issueHistory = GeminiContext.IssueAudits.GetAll(entity.Id);
            return GetHistory(entity, issueHistory);
        }


        /// <summary>
        /// Mutates the passed audits list, removing entries in four passes before converting the
        /// survivors. The passes are: standard attributes the user cannot view, custom fields the
        /// user cannot view, comment audits whose comment is gone, and attachment audits without a
        /// match.
        /// </summary>
        private List<IssueAuditDto> GetHistory(IssueDto entity, List<IssueAudit> audits)
        {
            List<IssueAuditDto> list = new List<IssueAuditDto>(audits.Count);
            // Remove field history dependent on visibility              
            List<ItemAttributeVisibility> fields = audits.FindAll(a => !a.IsCustom).Select(a => a.AttributeChanged).Distinct().ToList();

            foreach (var field in fields)
            {
                if (!UserContext.PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.View, field, entity.Project, entity))
                {
                    audits.RemoveAll(a => a.AttributeChanged == field);
                }
            }

            // Remove custom field history dependent on visibility            
            List<String> customFields = audits.FindAll(a => a.IsCustom).Select(a => a.FieldChanged).Distinct().ToList();

            foreach (var custom in customFields)
            {
                if (!UserContext.PermissionsManager.CanSeeCustom(Gemini.Commons.Permissions.ItemAction.View, custom, entity.Project, entity))
                {
                    audits.RemoveAll(a => a.FieldChanged == custom);
                }
            }

            // Remove the audit if they comment has been deleted
            List<IssueAudit> comments = audits.FindAll(a => !a.IsCustom && a.AttributeChanged == ItemAttributeVisibility.Comments);

            foreach (var audit in comments)
            {
                // IdAfter holds the comment id as text. An id that reads as 0 keeps the audit; any
                // other id keeps it only if entity.Comments contains a comment with that id.
                int commentId = audit.IdAfter.ToInt();

                if (commentId != 0)
                {
                    var existingComment = entity.Comments.Find(c => c.Entity.Id == commentId);
                    if (existingComment == null)
                        audits.Remove(audit);
                }
            }

            // remove the attachments which are removed 
            List<IssueAudit> attachments = audits.FindAll(a => !a.IsCustom && a.AttributeChanged == ItemAttributeVisibility.Attachments && a.IdAfter.HasValue() && a.IdAfter.ToInt() != 0);
            // Only audits whose IdAfter is present and nonzero get here; each is removed when no
            // entry in entity.Comments has that id.
            foreach (var audit in attachments)
            {
                int attachmentId = audit.IdAfter.ToInt();
                if (attachmentId != 0)
                {
                    var existingAttachment = entity.Comments.Find(c => c.Entity.Id == attachmentId);
                    if (existingAttachment == null)
                        audits.Remove(audit);
                }
            }

            // Conversion runs after every removal, so the result holds only surviving audits, in
            // stored order.
            foreach (var audit in audits)
            {
                ConvertDates(audit);
                IssueAuditDto auditDto = new IssueAuditDto(audit);
                list.Add(auditDto);
            }

            return list;
        }

        public List<IssueLinkDto> GetLinks(IssueDto entity)
        {
            return GetLinks(entity, null);
        }

        public List<IssueLinkDto> GetLinks(IssueDto entity, string asOf)
        {
            List<IssueLink> links;
            // Uses the same asOf fallback as GetHistory: the dated query runs only when the string
            // parses.
            if (asOf.HasValue())
            {
                var asOfDate = Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(asOf);
                if (asOfDate.HasValue)
                    links = GeminiContext.IssueLinks.GetByIssueId(entity.Id, asOfDate.Value);
                else
                    links = GeminiContext.IssueLinks.GetByIssueId(entity.Id);
            }
            else
            {
                links = GeminiContext.IssueLinks.GetByIssueId(entity.Id);
            }
            List<IssueLinkDto> data = new List<IssueLinkDto>(links.Count);

            // Each conversion fetches the far end of its link, so there is one issue load per
            // link.
            links.ForEach(l => data.Add(Convert(entity, l)));
            // clear the links pointing to restricted projects
            data.RemoveAll(i => !UserContext.PermissionsManager.CanSeeItem(i.OtherIssue.Project, i.OtherIssue) || !UserContext.PermissionsManager.CanSeeItem(i.Issue.Project, i.Issue));

            return data;
        }
        /// <summary>
        /// Walks the tree depth-first, adding each parent before its children, with siblings
        /// ordered by Id. Example: root 1 with children 4 and 2, where 2 has child 7, gives 1, 2,
        /// 7, 4. Children are found by scanning the whole list at every node.
        /// </summary>
        private void AddKidsToHierarchy(Issue issue, List<Issue> all, List<Issue> ordered)
        {
            ordered.Add(issue);

            var kids = all.FindAll(p => p.ParentIssueId == issue.Id && p.ParentIssueId.HasValue).OrderBy(i => i.Id).ToList();

            foreach (var kid in kids)
            {
                AddKidsToHierarchy(kid, all, ordered);
            }
        }
        /// <summary>
        /// Returns (indent, DTO) pairs for the whole tree that contains the entity. A plain issue
        /// that is neither parent nor sub-issue gets an empty list.
        /// </summary>
        public List<Pair<int, IssueDto>> GetHierarchy(Issue entity, IssuesFilter callerIssuesFilter = null, string asOf = null)
        {
            var entities = new List<Pair<int, IssueDto>>();

            int rootId = 0;

            if (entity.IsSubIssue)
            {
                // HierarchyKey is split on '|' and segment 1 is taken as the root id. Example:
                // "|12|40|" has three bars and splits to "", "12", "40", "", giving root 12. A
                // sub-issue key with one bar or none leaves rootId at 0.
                if (entity.HierarchyKey.Occurence("|") > 1)
                {
                    rootId = entity.HierarchyKey.Split('|')[1].ToInt();
                }
            }
            else if (entity.IsParent)
            {
                rootId = entity.Id;
            }
            if (rootId != 0)
            {

                // fetch the whole hierarchy from database
                IssuesFilter filter = new IssuesFilter();
                
                filter.UserId = UserContext.User.Entity.Id;
                filter.Issues = rootId.ToString();
                filter.AsOf = asOf;

                // When the caller groups open dependencies, the closed statuses are joined with
                // '|', and StatusesNot turns them into an exclusion.
                if (callerIssuesFilter != null && callerIssuesFilter.GroupDependenciesOpen)
                {
                    filter.GroupDependenciesOpen = callerIssuesFilter.GroupDependenciesOpen;
                    filter.Statuses = String.Join("|", _metaManager.StatusGetClosed().ToArray());
                    filter.StatusesNot = true;
                }

                var issues = GeminiContext.Issues.GetAllFromParent(_filterManager.TransformFilter(filter));

                List<Issue> ordered = new List<Issue>(issues.Count);

                var slaList = Cache.SLA.GetAll();
                // The walk starts from the first row returned, and only rows reachable from it
                // through ParentIssueId end up in ordered.
                AddKidsToHierarchy(issues[0], issues, ordered);

                foreach (Issue issue in ordered)
                {
                    // The indent is derived from the bar count: 2 bars give (2-1)*2 = 2, and 3
                    // bars give 4; a count of 0 stays 0.
                    int indent = issue.HierarchyKey.Occurence("|");

                    if (indent != 0)
                    {
                        indent = (indent - 1) * 2;
                    }                    
                    // Each issue is converted with empty comment, attachment, time and
                    // custom-field lists and one shared SLA list. filter.AsOf is re-parsed for
                    // every issue.
                    entities.Add(new Pair<int, IssueDto>(indent, Convert(issue, new List<IssueComment>(), new List<IssueAttachment>(), new List<IssueTimeTracking>(), new List<CustomFieldData>(), slaList, Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(filter.AsOf))));
                }
            }

            // Filtering happens after the indents are computed, so a visible child of a hidden
            // parent keeps its original indent.
            entities.RemoveAll(i => !UserContext.PermissionsManager.CanSeeItem(i.Value.Project, i.Value));

            // It is better to let the hierarchy in each issue is full and let the consumers filter with the group restriction
            // just check now to clear those which are restricted 
            foreach (var item in entities)
            {
                // Every DTO references the same list instance, so a later change to it is visible
                // through all of them.
                item.Value.Hierarchy = entities;
            }
            ClearCache();
            return entities;
        }
        public List<IssueDto> RemoveRestrictedIssues(List<IssueDto> issues)
        {
            // Removes in place and returns the same list instance.
            issues.RemoveAll(i => !UserContext.PermissionsManager.CanSeeItem(i.Project, i));
            return issues;
        }

        public IssueDto Get(int id, bool light = false, string asOf = null)
        {
            // An entry found in _issues is returned as is, regardless of light or asOf.
            if (_issues.ContainsKey(id))
            {
                return _issues[id];
            }

            var issue = GeminiContext.Issues.Get(id, asOf);

            if (issue == null)
            {
                return null;
            }

            // The asOf overload of Convert is used only when a string is supplied.
            IssueDto dto = asOf.HasValue() ? Convert(issue, asOf) : Convert(issue);
            if (!light)
            {
                dto.Hierarchy = GetHierarchy(issue, null, asOf);
                dto.Links = GetLinks(dto, asOf);
                dto.History = GetHistory(dto, asOf);
                // The item's source-control files (Convert leaves the list empty)
                dto.SourceControlFiles = GeminiContext.SourceControlFiles.GetAll(dto.Id);

                // Reviser is the Fullname of the first visible history entry, or the reporter when
                // no history survived the permission filtering.
                if (dto.History != null && dto.History.Count > 0)
                {
                    dto.Reviser = dto.History[0].Entity.Fullname;
                }
                else
                {
                    dto.Reviser = dto.Reporter;
                }
                // Special case for comments attachements because they are not audited
                FillCommentsAttchment(dto, asOf);
            }
            return dto;
        }

        /// <summary>
        /// Starts from the current user's project filter and copies only the sort field and order
        /// from sort. Version ids are joined with a trailing '|' each, so 3 and 7 become "3|7|". A
        /// null or empty versionIds leaves Versions unset.
        /// </summary>
        public List<IssueDto> GetRoadmap(int projectId, IssuesFilter sort = null, params int[] versionIds)
        {
            // overring the filter without deserializing it
            IssuesFilter filter = IssuesFilter.CreateProjectFilter(UserContext.User.Entity.Id, projectId);
            
            if (sort != null)
            {
                filter.SortField = sort.SortField;
                filter.SortOrder = sort.SortOrder;
            }
            if (versionIds != null && versionIds.Length > 0)
            {
                StringBuilder builder = new StringBuilder(versionIds.Length);
                foreach (var id in versionIds)
                {
                    builder.AppendFormat("{0}|", id);
                }
                filter.Versions = builder.ToString();
            }
            var issues = GeminiContext.Issues.GetFiltered(_filterManager.TransformFilter(filter), Cache.CustomFields.GetAll(), new List<int>());
            return Convert(issues, default(DateTime?));
        }

        public List<IssueDto> GetRoadmap(int projectId)
        {
            // Uses the data layer's roadmap query with the plain project filter and no version
            // restriction.
            var issues = GeminiContext.Issues.GetRoadmap(_filterManager.TransformFilter(IssuesFilter.CreateProjectFilter(UserContext.User.Entity.Id, projectId)), Cache.CustomFields.GetAll(), new List<int>());

            return Convert(issues, default(DateTime?));
        }

        /// <summary>
        /// Loads all comment attachments for the issue in one query, as of the parsed date when
        /// there is one, then hands them out by CommentId. Comments without a match keep whatever
        /// Attachments they already had.
        /// </summary>
        private void FillCommentsAttchment(IssueDto dto, string asOf)
        {
            List<IssueAttachment> attachments;
            if (asOf.HasValue())
            {
                var asOfDate = Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(asOf);
                if (asOfDate.HasValue)
                    attachments = GeminiContext.Issues.GetCommentAttachment(dto.Id, asOfDate.Value);
                else
                    attachments = GeminiContext.Issues.GetCommentAttachment(dto.Id);
            }
            else
            {
                attachments = GeminiContext.Issues.GetCommentAttachment(dto.Id);
            }
            List<IssueAttachment> tmp = new List<IssueAttachment>();
            foreach (var comment in dto.Comments)
            {
                tmp = attachments.FindAll(a => a.CommentId == comment.Entity.Id);
                if (tmp != null && tmp.Count > 0)
                {
                    comment.Attachments = Convert(tmp);                    
                }
            }
        }
        /// <summary>
        /// A Visibility above 0 is looked up as a project group, and the group name replaces it on
        /// the DTO when the group exists. The permission check runs afterwards, on the DTO.
        /// </summary>
        private List<IssueCommentDto> GetCommentsDto(IssueDto issue, List<IssueComment> comments)
        {
            List<IssueCommentDto> list = new List<IssueCommentDto>(comments.Count);

            foreach (var comment in comments)
            {
                ConvertDates(comment);
                IssueCommentDto commentDto = new IssueCommentDto(comment);

                if (comment.Visibility > 0)
                {
                    ProjectGroup group = _projectGroupManager.Get(comment.Visibility);

                    if (group != null)
                        commentDto.Visibility = group.Name;
                }
                // Remove comments dependent on visibility                
                if (UserContext.PermissionsManager.CanSeeComment(issue, commentDto))
                {
                    list.Add(commentDto);
                }
            }

            return list;
        }

        /// <summary>
        /// The permission check does not depend on the individual attachment, so the result is
        /// either every attachment or none. ConvertDates still runs on each entity.
        /// </summary>
        private List<IssueAttachmentDto> GetAttachmentsDto(IssueDto issue, List<IssueAttachment> attachments)
        {
            List<IssueAttachmentDto> list = new List<IssueAttachmentDto>(attachments.Count);

            foreach (var attachment in attachments)
            {
                ConvertDates(attachment);
                IssueAttachmentDto attachementDto = new IssueAttachmentDto(attachment);
                // Remove attachments dependent on visibility
                if (UserContext.PermissionsManager.CanDoAction(UserAction.ViewAttachments, ItemAttributeVisibility.Attachments, issue.Project, issue, 0))
                {
                    list.Add(attachementDto);
                }
            }

            return list;
        }

        public IssueWatcherDto Convert(IssueWatcher watcher)
        {
            // Null in gives null out. Only watchers with a UserId get their name, username and
            // email from the user manager.
            if (watcher == null) return null;

            var dto = new IssueWatcherDto(watcher);

            if (watcher.UserId != null)
            {
                var user = _userManager.Get(watcher.UserId.Value);
                dto.Fullname = user.Fullname;
                dto.Username = user.Entity.Username;
                dto.Email = user.Entity.Email;
            }

            return dto;
        }

        public IssueWatcherDto WatchersGet(int id)
        {
            var watcher = GeminiContext.IssueWatchers.Get(id);

            if (watcher == null) return null;

            return Convert(watcher);
        }

        /// <summary>
        /// Returns null when the issue does not exist. A user watcher is only added to the issue
        /// entity, while an email watcher also gets its own stored IssueWatcher row. Update then
        /// saves the issue and returns it refreshed. An audit entry is logged with the watcher's
        /// full name or email as the new value.
        /// </summary>
        public IssueWatcherDto WatcherCreate(int issueId, int? userId, string email)
        {
            IssueDto issue = Get(issueId, false);

            if (issue == null) return null;

            IssueWatcher watcher = null;

            if (userId.HasValue)
            {
                issue.Entity.AddWatcher(userId.Value);
            }
            else
            {
                issue.Entity.AddWatcher(email);
                watcher = GeminiContext.IssueWatchers.Create(new IssueWatcher{Email = email, IssueId = issueId, ProjectId = issue.Entity.ProjectId});
            }

            issue = Update(issue.Entity, true);

            // Add audits for contacts being added
            var audit = _issueAuditManager.GetIssueAuditObject();
            audit.IssueId = issueId;
            audit.ProjectId = issue.Entity.ProjectId;

            if (userId.HasValue)
            {
                // The watcher is taken from the refreshed issue's Watchers, so its Fullname comes
                // from Convert.
                var cw = issue.Watchers.Find(w => w.Entity.UserId == userId);
                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.WatchersAdded, 0, 0, string.Empty, cw.Fullname);
                return cw;
            }

            _issueAuditManager.LogChange(audit, ItemAttributeVisibility.WatchersAdded, 0, 0, string.Empty, email);
            // Built directly from the stored row created above, without a user lookup.
            return new IssueWatcherDto(watcher);
        }
    }
}
