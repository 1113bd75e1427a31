/*
 * Serves Web API actions for items and the data attached to them: filtered and card-driven lists,
 * hierarchy and links, item CRUD, comments, time entries, attachments, source control files, code
 * commits, watchers, links, originator lookups and custom field values. Most actions follow one
 * path: load the item through IssueManager, check the caller with PermissionsManager, call
 * NotifyNotFound or NotifyForbidden when a check fails, then delegate to a manager. Item results
 * pass through SanitizeItem or SanitizeItems, which replace each resource's user with the value
 * returned by UserManager.RemoveSensitiveData. Several reads also trim nested Hierarchy and Links
 * lists. Write actions are marked Transactionable. CodeCommitCreate ties commits to items through
 * GEM:id tags in the commit message and can log time from them.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using StringExtensions = Solvalix.Foundation.Commons.Extensions.StringExtensions;

namespace Solvalix.Gemini.Controllers.Api
{
    [System.Web.Mvc.OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None), System.Web.Mvc.ValidateInput(false)]
    [Infrastructure.Api.ExceptionHandling]
    public class ItemsController : BaseApiController
    {
        /// <summary>
        /// Changes the item in place and returns the same instance so callers can chain it. For
        /// each resource, User is replaced by RemoveSensitiveData's result and Entity is reset from
        /// that user's Entity, so both stay in step.
        /// </summary>
        private IssueDto SanitizeItem(IssueDto item)
        {
            foreach (var a in item.Resources)
            {
                a.User = UserManager.RemoveSensitiveData(a.User);
                a.Entity = a.User.Entity;
            }

            return item;
        }

        /// <summary>
        /// Sanitizes each item in place and returns the same list; an empty list passes through
        /// unchanged.
        /// </summary>
        private List<IssueDto> SanitizeItems(List<IssueDto> items)
        {
            foreach (var item in items)
                SanitizeItem(item);

            return items;
        }

        #region Issues
        #region Filtered
        [AuthorizeApi]
        public List<IssueDto> GetAppNavCardItems(int cardId)
        {
            // The card id selects the card; its CardType then picks the manager that fetches the
            // items.
            var card = NavigationCardsManager.Get(cardId);

            if (card == null)
                NotifyNotFound("Not Found");

            BaseManager avm = GetManagerForView(card.CardType);

            List<IssueDto> data = avm.GetItems(card);

            foreach (var item in data)
            {
                foreach (var component in item.Components)
                {
                    // Each component's Project is rebuilt as a new ProjectDto from its Entity,
                    // replacing the Project the manager attached.
                    component.Project = new ProjectDto(component.Project.Entity);
                }
            }

            return SanitizeItems(data);
        }

        [AuthorizeApi, HttpPost]
        /// <summary>
        /// Returns items based on a Gemini issues filter
        /// </summary>
        /// <param name="issueFilter">The JSON serialized Gemini IssueFilter</param>
        /// <returns>List of Issue Objects</returns>
        public List<IssueDto> GetFiltered(IssuesFilter issueFilter)
        {
            int rowsCount;
            List<IssueDto> result;
            // A positive MaxItemsToReturn uses the paged overload from row 0 with that count, so
            // 25 asks for the first 25 rows, and the total count goes to rowsCount. A null, zero
            // or negative value returns the whole filtered set.
            if (issueFilter.MaxItemsToReturn != null && issueFilter.MaxItemsToReturn > 0)
            {
                result = IssueManager.GetFiltered(issueFilter, 0, (int)issueFilter.MaxItemsToReturn, out rowsCount);
            }
            else
            {
                result = IssueManager.GetFiltered(issueFilter);
            }

            foreach (var item in result)
	        {
                // Each resource's user is scrubbed, and each component's Project is rebuilt from
                // its Entity, in the same way as in GetAppNavCardItems.
                foreach (var resource in item.Resources)
                {
                    resource.User = UserManager.RemoveSensitiveData(resource.User);
                    resource.Entity = resource.User.Entity;
                }

                foreach (var component in item.Components)
                {
                    component.Project = new ProjectDto(component.Project.Entity);
                }
	        }

            return SanitizeItems(result);
        }

        #endregion

        #region Item Related Data (Links/Hierarchies/Dependencies)
        [HttpGet, AuthorizeApi]
        public List<IssueDto> GetDependencies(int id)
        {
            var issue = IssueManager.Get(id);
         
            // GetHierarchy yields pairs whose Value is a related item; only related items the
            // current user can see are kept.
            var relations = IssueManager.GetHierarchy(issue.Entity);
            var output = new List<IssueDto>();

            foreach (var relation in relations)
            {
                if (PermissionsManager.CanSeeItem(relation.Value.Project, relation.Value))
                {
                    //we dont want the whole hierarchy
                    relation.Value.Hierarchy = new List<Pair<int, IssueDto>>();
                    output.Add(relation.Value);
                }
            }

            return SanitizeItems(output);
        }

        [HttpGet, AuthorizeApi]
        public List<IssueLinkDto> GetLinks(int id)
        {
            var issue = IssueManager.Get(id);
            var links = IssueManager.GetLinks(issue);
            var output = new List<IssueLinkDto>();

            foreach (var link in links)
            {
                // Both ends are reloaded by id so the permission check runs on full items. A link
                // is kept only when the other end still exists and the user can see both ends.
                var item = IssueManager.Get(link.Issue.Id);
                var otherItem = IssueManager.Get(link.OtherIssue.Id);

                if (PermissionsManager.CanSeeItem(item.Project, item) && otherItem != null && PermissionsManager.CanSeeItem(otherItem.Project, otherItem))
                {
                    //we dont want the whole hierarchy
                    link.OtherIssue.Hierarchy = new List<Pair<int, IssueDto>>();
                    link.Issue.Hierarchy = new List<Pair<int, IssueDto>>();

                    // Nested Links on both ends are emptied as well as Hierarchy, so each returned
                    // link is one level deep.
                    link.OtherIssue.Links = new List<IssueLinkDto>();
                    link.Issue.Links = new List<IssueLinkDto>();

                    output.Add(link);
                }
            }

            // SanitizeItem is applied to the Issue end of each kept link; OtherIssue is returned
            // as loaded.
            output.ForEach(v => SanitizeItem(v.Issue));

            return output;
        }
        #endregion

        #region Base CRUD
        [HttpGet, AuthorizeApi]
        public IssueDto Get(int id)
        {
            var item = IssueManager.Get(id);

            // Not found and forbidden are checked in that order, before any of the item's nested
            // data is touched.
            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanSeeItem(item.Project, item))
                NotifyForbidden("Forbidden");

            // Each hierarchy entry and both ends of every link get empty Hierarchy and Links
            // lists, so the returned graph stops one level below the item.
            foreach (var hierarchy in item.Hierarchy)
                hierarchy.Value.Hierarchy = new List<Pair<int, IssueDto>>();

            foreach (var item2 in item.Links)
            {
                item2.OtherIssue.Hierarchy = new List<Pair<int, IssueDto>>();
                item2.OtherIssue.Links = new List<IssueLinkDto>();

                item2.Issue.Hierarchy = new List<Pair<int, IssueDto>>();
                item2.Issue.Links = new List<IssueLinkDto>();
            }

            item.Resources.ForEach(r =>
            {
                // Resources are scrubbed here with a second argument of false, and then again by
                // SanitizeItem with the one-argument form.
                r.User = UserManager.RemoveSensitiveData(r.User, false);
                r.Entity = r.User.Entity;
            });

            return SanitizeItem(item);
        }

        [HttpGet, AuthorizeApi]
        public List<IssueDto> GetChangelog(int versionId)
        {
            var version = VersionManager.Get(versionId);

            if (version == null)
                NotifyNotFound("Not Found");

            // GetChangelog and GetRoadmap run the same query; they differ only in which page
            // permission is checked, Changelog here and Roadmap in GetRoadmap.
            if (!PermissionsManager.CanSeePage(ProjectTemplatePageType.Changelog, version.Project))
                NotifyForbidden("Forbidden");

            // The roadmap query is scoped to the version's project, with null as the second
            // argument and an array holding only this version id.
            var roadmap = IssueManager.GetRoadmap(version.Project.Entity.Id, null, new[] { versionId });

            return SanitizeItems(roadmap);
        }

        [AuthorizeApi, HttpGet]
        public List<IssueDto> GetRoadmap(int versionId)
        {
            var version = VersionManager.Get(versionId);

            if (version == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanSeePage(ProjectTemplatePageType.Roadmap, version.Project))
                NotifyForbidden("Forbidden");

            var roadmap = IssueManager.GetRoadmap(version.Project.Entity.Id, null, new[] { versionId });

            return SanitizeItems(roadmap);
        }

        [HttpGet, AuthorizeApi]
        public List<IssueAuditDto> GetHistory(int id)
        {
            var item = IssueManager.Get(id);

            if (item == null)
                NotifyNotFound("Not Found");

            var history = IssueManager.GetHistory(item);

            // A caller who cannot see the item gets NotifyNotFound, the same answer as for a
            // missing item.
            if (!PermissionsManager.CanSeeItem(item.Project, item))
                NotifyNotFound("Not Found");

            return history;
        }

        [AuthorizeApi, Transactionable]
        public IssueDto Post(Issue issue)
        {
            // A zero ProjectId is reported as missing data before the project is looked up.
            if (issue.ProjectId == 0)
                NotifyMissingData("ProjectId");

            var project = ProjectManager.Get(issue.ProjectId);

            if (!PermissionsManager.CanCreateItem(project.Entity))
                NotifyForbidden("Forbidden");

            // Creation is refused while the license reports an invalid instance, even for users
            // with create rights.
            if (GeminiApp.GeminiLicense.InvalidInstance)
                NotifyForbidden("Forbidden");

            // Items posted without an originator are stamped as PublicApi.
            if (issue.OriginatorType == IssueOriginatorType.Unknown)
                issue.OriginatorType = IssueOriginatorType.PublicApi;

            // EVERYONE, ANONYMOUS and ASSIGNEECREATOR are accepted as built-in visibilities; any
            // other value must name an existing project group, or NotifyNotFound is called.
            if (issue.Visibility != ProjectGroup.EVERYONE && issue.Visibility != ProjectGroup.ANONYMOUS && issue.Visibility != ProjectGroup.ASSIGNEECREATOR)
            {
                var group = ProjectGroupManager.Get(issue.Visibility);

                if (group == null)
                    NotifyNotFound("Visibility not found");
            }

            //new lines ot html
            if (UserDevice == Device.Mobile)
                issue.Description = TextHelper.ConvertEncodedTextToHTMLNewLine(HtmlHelper.HtmlEncode(issue.Description));
            
            var newIssue = IssueManager.Create(issue, true);

            return SanitizeItem(newIssue);
        }

        [AuthorizeApi, Transactionable]
        public IssueDto Put(Issue issue)
        {
            var project = ProjectManager.Get(issue.ProjectId);
            var dbIssue = IssueManager.Get(issue.Id);

            // A hierarchy key sent without a parent id (null or 0) is cleared, so an item without
            // a parent carries an empty key.
            if (issue.HierarchyKey.HasValue() && issue.ParentIssueId.GetValueOrDefault() == 0)
            {
                issue.HierarchyKey = "";
            }

            // Parent handling runs only when the parent id differs from the stored one; null and 0
            // count as equal.
            if (dbIssue.ParentIssueId.GetValueOrDefault() != issue.ParentIssueId.GetValueOrDefault())
            {
                //not null, sort out new hierarchy and parent flag
                if (issue.ParentIssueId > 0)
                {
                    // The new parent must exist and be visible to the caller. If it is not already
                    // flagged IsParent, the flag is set and the parent is saved.
                    var parent = IssueManager.Get(issue.ParentIssueId.Value);

                    if (parent == null || !PermissionsManager.CanSeeItem(parent.Project, parent))
                        NotifyForbidden("Forbidden");

                    if (!parent.Entity.IsParent)
                    {
                        parent.Entity.IsParent = true;
                        IssueManager.Update(parent.Entity, true);
                    }

                    // The new key is the parent's key with this item's own segment collapsed, then
                    // the parent id and a closing bar. For example, parent 12 with key |3|7|9| and
                    // item 9 gives |3|7| and then |3|7|12|; a parent with no key gives |12|.
                    var hierarchy = parent.HierarchyKey.HasValue() ? parent.HierarchyKey.Replace('|' + issue.Id.ToString() + '|', "|") : "|";
                    issue.HierarchyKey = string.Format("{0}{1}|", hierarchy, parent.Id);
                }

                //null, sort out parent flag
                if (dbIssue.ParentIssueId > 0)
                {
                    // The previous parent is reloaded. When its Hierarchy count is exactly 2, it
                    // is flagged as no longer a parent and saved.
                    var parent = IssueManager.Get(dbIssue.ParentIssueId.Value);

                    if (parent.Hierarchy.Count == 2)
                    {
                        parent.Entity.IsParent = false;
                        IssueManager.Update(parent.Entity, true);
                    }
                }
            }

            // The edit right is checked against the stored item. Moving the item to a different
            // project also needs create rights in the target project.
            if (!PermissionsManager.CanEditItem(dbIssue) || (issue.ProjectId != dbIssue.Project.Id && !PermissionsManager.CanCreateItem(project.Entity)))
                NotifyForbidden("Forbidden");

            // The same visibility rule as on create applies to the updated value.
            if (issue.Visibility != ProjectGroup.EVERYONE && issue.Visibility != ProjectGroup.ANONYMOUS && issue.Visibility != ProjectGroup.ASSIGNEECREATOR)
            {
                var group = ProjectGroupManager.Get(issue.Visibility);

                if (group == null)
                    NotifyNotFound("Visibility not found");
            }

            //new lines ot html
            if (UserDevice == Device.Mobile && !dbIssue.Description.Equals(issue.Description, StringComparison.InvariantCultureIgnoreCase))
                issue.Description = TextHelper.ConvertEncodedTextToHTMLNewLine(HtmlHelper.HtmlEncode(issue.Description));
            
            var newIssue = IssueManager.Update(issue, true);

            return SanitizeItem(newIssue);
        }

        [AuthorizeApi, Transactionable]
        public void Delete(int id)
        {
            var dbIssue = IssueManager.Get(id);
            var project = ProjectManager.Get(dbIssue.Project.Id);

            // The delete right is checked against the stored item before IssueManager.Delete
            // removes it by id.
            if (!PermissionsManager.CanDeleteItem(dbIssue))
                NotifyForbidden("Forbidden");

            IssueManager.Delete(id);
        }
        #endregion
        #endregion
        #region Issue Comments

        [HttpGet]
        [AuthorizeApi]
        public IssueCommentDto IssueCommentGet(int issueId, int id)
        {
            var dto = IssueManager.IssueCommentGet(id);

            // A comment that belongs to another item counts as not found, so the route's issueId
            // must match the comment's own IssueId.
            if (dto == null || dto.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(issueId);

            // Reading comments is gated by the ListCommentsHistory action on the Comments
            // attribute of the item.
            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.Comments, item.Project, item))
                NotifyForbidden("Forbidden");

            return dto;
        }

        [HttpGet]
        [AuthorizeApi]
        public List<IssueCommentDto> IssueCommentsGet(int issueId)
        {
            var dtoList = IssueManager.IssueCommentsGet(issueId);
            var item = IssueManager.Get(issueId);


            if (item == null)
                NotifyNotFound("Not Found");

            // The same ListCommentsHistory check on Comments guards the full list of the item's
            // comments.
            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.Comments, item.Project, item))
                NotifyForbidden("Forbidden");

            return dtoList;
        }

        [HttpPost]
        [AuthorizeApi]
        [Transactionable]
        public IssueCommentDto IssueCommentCreate(int issueId, IssueComment comment)
        {
            // hack until issueId routes to the right controller
            var item = IssueManager.Get(comment.IssueId);

            // The item is taken from the body's IssueId, not from the route's issueId. A zero
            // ProjectId on the comment is filled from that item.
            if (comment.ProjectId == 0)
                comment.ProjectId = item.Entity.ProjectId;

            // The author is set to the current user whatever the body sent.
            comment.UserId = CurrentUser.Entity.Id;

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Comments, item.Project, item))
                NotifyForbidden("Forbidden");

            // Comment visibility follows the same built-in-or-existing-group rule as items.
            if (comment.Visibility != ProjectGroup.EVERYONE && comment.Visibility != ProjectGroup.ANONYMOUS && comment.Visibility != ProjectGroup.ASSIGNEECREATOR)
            {
                var group = ProjectGroupManager.Get(comment.Visibility);

                if (group == null)
                    NotifyNotFound("Visibility not found");
            }

            //new lines ot html
            if (UserDevice == Device.Mobile)
                comment.Comment = TextHelper.ConvertEncodedTextToHTMLNewLine(HtmlHelper.HtmlEncode(comment.Comment));
            
            return IssueManager.IssueCommentCreate(comment);
        }

        [AuthorizeApi]
        [HttpPut]
        [Transactionable]
        public IssueCommentDto IssueCommentUpdate(int issueId, IssueComment comment)
        {
            // hack until issueId routes to the right controller
            var item = IssueManager.Get(comment.IssueId );

            // Unlike create, the edit check also receives the comment's Id along with the item.
            if (!PermissionsManager.CanDoAction(UserAction.Edit, ItemAttributeVisibility.Comments, item.Project, item, comment.Id))
                NotifyForbidden("Forbidden");

            if (comment.Visibility != ProjectGroup.EVERYONE && comment.Visibility != ProjectGroup.ANONYMOUS && comment.Visibility != ProjectGroup.ASSIGNEECREATOR)
            {
                var group = ProjectGroupManager.Get(comment.Visibility);

                if (group == null)
                    NotifyNotFound("Visibility not found");
            }

            //new lines ot html
            if (UserDevice == Device.Mobile)
                comment.Comment = TextHelper.ConvertEncodedTextToHTMLNewLine(HtmlHelper.HtmlEncode(comment.Comment));
            
            return IssueManager.IssueCommentUpdate(comment);
        }

        [HttpDelete]
        [AuthorizeApi]
        [Transactionable]
        public void IssueCommentDelete(int issueId, int Id)
        {
            var dto = IssueManager.IssueCommentGet(Id);

            if (dto == null || dto.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            // The item is loaded from the stored comment, after its IssueId has been matched to
            // the route.
            var item = IssueManager.Get(dto.Entity.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Comments, item.Project, item, Id))
                NotifyForbidden("Forbidden");

            IssueManager.IssueCommentDelete(Id);
        }
        #endregion
        #region Time Tracking

        [HttpGet]
        [AuthorizeApi]
        public IssueTimeTrackingDto GetTime(int issueId, int Id)
        {
            var track = TimeTrackingManager.Get(Id);

            // The time entry must belong to the route's issueId, or it counts as not found.
            if (track == null || track.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(track.Entity.IssueId);
            var project = ProjectManager.Get(track.Entity.ProjectId);

            if (item == null)
                NotifyNotFound("Not Found");

            // Viewing one entry uses CanSeeAttribute with View on TimeTracking, against the
            // entry's own project.
            if (!PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.TimeTracking, project.Entity, item))
                NotifyForbidden("Forbidden");

            return track;
        }

        [HttpGet]
        [AuthorizeApi]
        public List<IssueTimeTrackingDto> GetTimes(int issueId)
        {
            var times = TimeTrackingManager.GetIssueTimes(issueId);

            var item = IssueManager.Get(issueId);

            if (item == null)
                NotifyNotFound("Not Found");

            // Listing entries uses CanDoAction with ListCommentsHistory on TimeTracking, not the
            // attribute check used for a single entry.
            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.TimeTracking, item.Project, item))
                NotifyForbidden("Forbidden");

            return times;
        }

        [HttpPost]
        [AuthorizeApi]
        [Transactionable]
        public IssueTimeTrackingDto LogTime(int issueId, IssueTimeTracking timeTracking)
        {

            // The item comes from the body's IssueId; the route issueId plays no part in the
            // lookup.
            var item = IssueManager.Get(timeTracking.IssueId);

            // hack until issueId routes to the right controller

            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.TimeTracking, item.Project, item))
                NotifyForbidden("Forbidden");

            return TimeTrackingManager.Create(timeTracking);
        }

        [AuthorizeApi]
        [Transactionable]
        [HttpPut]
        public IssueTimeTrackingDto EditTime(int issueId, IssueTimeTracking timeTracking)
        {
            var item = IssueManager.Get(timeTracking.IssueId);

            if (item == null)
                NotifyNotFound("Not Found");

            // The edit check receives the entry's Id along with the item.
            if (!PermissionsManager.CanDoAction(UserAction.Edit, ItemAttributeVisibility.TimeTracking, item.Project, item, timeTracking.Id))
                NotifyForbidden("Forbidden");

            return TimeTrackingManager.Update(timeTracking);
        }

        [AuthorizeApi]
        [Transactionable]
        [HttpDelete]
        public void DeleteTime(int issueId, int Id)
        {
            var time = TimeTrackingManager.Get(Id);
            var item = IssueManager.Get(time.Entity.IssueId);

            // A missing item, or an entry that belongs to another item, counts as not found.
            if (item == null || time.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.TimeTracking, item.Project, item, Id))
                NotifyForbidden("Forbidden");

            TimeTrackingManager.Delete(Id);
        }
        #endregion
        #region Issue Attachments
        [HttpGet]
        [AuthorizeApi]
        public IssueAttachmentDto IssueAttachmentGet(int issueId, int Id)
        {
            var dto = IssueManager.IssueAttachmentGet(Id);

            // An attachment that belongs to another item counts as not found.
            if (dto == null || dto.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(issueId);

            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.Attachments, item.Project, item))
                NotifyForbidden("Forbidden");

            return dto;
        }

        [HttpGet]
        [AuthorizeApi]
        public List<IssueAttachmentDto> IssueAttachmentsGet(int issueId)
        {
            var dtoList = IssueManager.IssueAttachmentsGet(issueId);
            var item = IssueManager.Get(issueId);


            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.Attachments, item.Project, item))
                NotifyForbidden("Forbidden");

            return dtoList;
        }

        [HttpPost]
        [AuthorizeApi]
        [Transactionable]
        public IssueAttachmentDto IssueAttachmentCreate(int issueId, IssueAttachment attachment)
        {
            var item = IssueManager.Get(attachment.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Attachments, item.Project, item))
                NotifyForbidden("Forbidden");

            // The attachment is created through IssueManager with two flags, both passed as true.
            return IssueManager.IssueAttachmentCreate(attachment, true, true);
        }

        [AuthorizeApi]
        [Transactionable]
        [HttpPut]
        public IssueAttachmentDto IssueAttachmentUpdate(int issueId, IssueAttachment attachment)
        {
            var existing = IssueManager.IssueAttachmentGet(attachment.Id);

            // The stored attachment must already belong to the item named in the body; otherwise
            // NotifyNotFound is called.
            if (existing == null || existing.Entity.IssueId != attachment.IssueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(attachment.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Edit, ItemAttributeVisibility.Attachments, item.Project, item))
                NotifyForbidden("Forbidden");

            return IssueManager.IssueAttachmentUpdate(attachment);
        }

        [HttpDelete]
        [AuthorizeApi]
        [Transactionable]
        public void IssueAttachmentDelete(int issueId, int Id)
        {
            var dto = IssueManager.IssueAttachmentGet(Id);

            if (dto == null || dto.Entity.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(dto.Entity.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Attachments, item.Project, item, Id))
                NotifyForbidden("Forbidden");

            IssueManager.IssueAttachmentDelete(Id);
        }
        #endregion
        #region Source controll files
        [HttpGet]
        [AuthorizeApi]
        public SourceControlFile SourceControlFileGet(int issueId, int Id)
        {
            // A single file is read directly from GeminiContext.SourceControlFiles rather than
            // through IssueManager.
            var dto = GeminiContext.SourceControlFiles.Get(Id);

            if (dto == null || dto.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(dto.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.SourceControl, item.Project, item))
                NotifyForbidden("Forbidden");

            return dto;
        }

        [HttpGet]
        [AuthorizeApi]
        public List<SourceControlFile> SourceControlFilesGet(int issueId)
        {
            var dtoList = IssueManager.SourceControlFilesGet(issueId);
            var item = IssueManager.Get(issueId);


            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.SourceControl, item.Project, item))
                NotifyForbidden("Forbidden");

            return dtoList;
        }

        [HttpPost]
        [AuthorizeApi]
        [Transactionable]
        public SourceControlFile SourceControlFileCreate(int issueId, SourceControlFile file)
        {
            var item = IssueManager.Get(file.IssueId);

            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.SourceControl, item.Project, item))
                NotifyForbidden("Forbidden");

            // A file whose name, path and repository all match one already on the item, ignoring
            // case, is returned as is and not created again, so a repeated post yields the
            // existing record.
            var existing = item.SourceControlFiles.Find(s => string.Compare(s.Name, file.Name, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                                            string.Compare(s.Path, file.Path, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                                                            string.Compare(s.Repository, file.Repository, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (existing != null)
                return existing;

            return IssueManager.SourceControlFileCreate(file);
        }

        [HttpPut]
        [AuthorizeApi]
        [Transactionable]
        public SourceControlFile SourceControlFileUpdate(int issueId, SourceControlFile file)
        {
            var item = IssueManager.Get(file.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Edit, ItemAttributeVisibility.SourceControl, item.Project, item))
                NotifyForbidden("Forbidden");

            return IssueManager.SourceControlFileUpdate(file);
        }

        [HttpDelete]
        [AuthorizeApi]
        [Transactionable]
        public void SourceControlFileDelete(int issueId, int Id)
        {
            // SourceControlFileGet already applies the not-found check and the ListCommentsHistory
            // check before the delete check below.
            var dto = SourceControlFileGet(issueId, Id);

            if (dto == null || dto.IssueId != issueId)
                NotifyNotFound("Not Found");

            var item = IssueManager.Get(dto.IssueId);

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.SourceControl, item.Project, item, Id))
                NotifyForbidden("Forbidden");

            IssueManager.SourceControlFileDelete(Id);
        }
        #endregion

        #region Issue Source Control Commit
        [Transactionable]
        [HttpPost, AuthorizeApi]
        public CodeCommit CodeCommitCreate(CodeCommit commit)
        {
            // A body that failed to bind is logged with the raw request text and answered with an
            // empty CodeCommit.
            if (commit == null)
            {
                try
                {
                    // The raw body is read synchronously by waiting on the task.
                    var message = Request.Content.ReadAsStringAsync();
                    message.Wait();
                    GeminiApp.LogException("Null CodeCommit", "Null CodeCommit - " + message.Result);
                }
                catch
                {

                    // If reading the body fails, a fixed message is logged instead, and a failure
                    // of that log is swallowed so the action still returns.
                    try
                    {
                        GeminiApp.LogException("Null CodeCommit", "Null CodeCommit - Empty!");
                    }
                    catch
                    {
                    }
                }

                return new CodeCommit();
            }
            // lets see if we can match this to an issue
            // if we can than we can add a new source control code 
            // so that the commit resource is automatically linked to the issue
            var regex = new Regex("GEM:(?<issueid>[0-9]+)", RegexOptions.IgnoreCase);
            // Tags are GEM: followed by digits, matched in any letter case anywhere in the
            // comment, for example gem:123.
            var matches = regex.Matches(commit.Comment);
            var issueIds = new List<int>();

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    // Remove(0, 4) strips the four-character GEM: prefix, so GEM:123 gives 123.
                    var issue = IssueManager.Get(match.ToString().Remove(0, 4).ToInt());

                    if (issue != null)
                    {
                        // An item tagged more than once gets only one commit record and at most
                        // one time entry.
                        if (!issueIds.Contains(issue.Id))
                        {
                            // A commit without a name takes the current user's full name, and that
                            // name stays for the later matches.
                            if (commit.Fullname.IsEmpty())
                                commit.Fullname = CurrentUser.Fullname;

                            // The same commit object is reused for each matched item; its IssueId
                            // is overwritten before each Create call.
                            commit.IssueId = issue.Id;

                            issueIds.Add(issue.Id);

                            GeminiContext.CodeCommits.Create(commit);

                            #region Time Auto Commit#

                            try
                            {
                                // The time is read as the five characters starting one after the
                                // tag. For GEM:42 01:30 the match has index 0 and length 6, so
                                // 0+6+1+5 = 12 fits a 12-character comment and Substring reads
                                // 01:30.
                                if (match.Index + match.Length + 1 + 5 <= commit.Comment.Length)
                                {
                                    var time = commit.Comment.Substring(match.Index + match.Length + 1, 5);

                                    // Those five characters must be two digits, a colon and two
                                    // digits.
                                    var timeRegex = new Regex("[0-9][0-9]:[0-9][0-9]");

                                    var timeMatch = timeRegex.Match(time);

                                    if (timeMatch.Success)
                                    {
                                        // The first time type of the project's template is used;
                                        // if the template has none, no time entry is made.
                                        var timeTypes = MetaManager.TimeTypeGetAll(issue.Project.TemplateId);

                                        //make sure we have a timetype
                                        if (timeTypes.Count > 0)
                                        {
                                            //find user who initiated the commit
                                            var user = !commit.Fullname.HasValue() ? null : Cache.Users.Find(u => u.Username.Equals(commit.Fullname, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                                     u.Email.Equals(commit.Fullname, StringComparison.InvariantCultureIgnoreCase) ||
                                                                                                                     u.Fullname.Equals(commit.Fullname, StringComparison.InvariantCultureIgnoreCase));

                                            var tracking = new IssueTimeTracking();
                                            tracking.IssueId = issue.Id;
                                            tracking.ProjectId = issue.Entity.ProjectId;
                                            // The entry's comment is the commit comment capped by
                                            // ToMax at 1990 characters.
                                            tracking.Comment = commit.Comment.ToMax(1990);
                                            tracking.EntryDate = DateTime.Now;
                                            // For 01:30 this gives 1 hour and 30 minutes.
                                            tracking.Hours = timeMatch.Value.Substring(0, 2).ToInt();
                                            tracking.Minutes = timeMatch.Value.Substring(3, 2).ToInt();
                                            tracking.TimeTypeId = timeTypes[0].Entity.Id;
                                            // When no cached user's username, email or full name
                                            // matches the commit name, UserId is set to -2.
                                            tracking.UserId = user == null ? -2 : user.Id;

                                            TimeTrackingManager.Create(tracking);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while logging time is recorded, and the commit record
                                // already created above stays in place.
                                LogManager.LogError(ex, "CodeCommit - Time log");
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // An unknown item id is logged and skipped; the other tags in the same
                        // comment are still processed.
                        GeminiApp.LogException(new Exception("Item ID " + match.ToString().Remove(0, 4).ToInt() + " could not be found.") { Source = "Commit Failed" });
                    }
                }
            }

            // The commit is returned with the IssueId of the last matched item, or unchanged when
            // no tag matched.
            return commit;
        }
        #endregion

        #region Issue Watchers
        [HttpGet, AuthorizeApi]
        public List<IssueWatcherDto> IssueWatchersGet(int issueId)
        {
            var item = IssueManager.Get(issueId);

            if (item == null)
                NotifyNotFound("Not Found");

            if (!PermissionsManager.CanDoAction(UserAction.ListCommentsHistory, ItemAttributeVisibility.Watchers, item.Project, item))
                NotifyForbidden("Forbidden");

            // Watchers come from the loaded item, not from a separate query.
            return item.Watchers;
        }

        [HttpPost, AuthorizeApi, Transactionable]
        public IssueWatcherDto IssueWatchersCreate(int issueId, int userId)
        {
            var item = IssueManager.Get(issueId);

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Watchers, item.Project, item))
                NotifyForbidden("Forbidden");

            return IssueManager.WatcherCreate(issueId, userId, null);
        }

        [HttpPost, AuthorizeApi, Transactionable]
        public IssueWatcherDto IssueWatchersCreate(int issueId, string email)
        {
            var item = IssueManager.Get(issueId);

            // An address that fails IsEmail is turned away with NotifyForbidden, the same answer
            // as a missing right.
            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Watchers, item.Project, item, 0) || !email.IsEmail())
                NotifyForbidden("Forbidden");

            return IssueManager.WatcherCreate(issueId, null, email);
        }

        [HttpDelete, AuthorizeApi, Transactionable]
        public void IssueWatchersDelete(int userId, int issueId)
        {
            var item = IssueManager.Get(issueId);

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Watchers, item.Project, item, 0))
                NotifyForbidden("Forbidden");

            IssueManager.WatcherDelete(userId, issueId);
        }

        [HttpDelete, AuthorizeApi, Transactionable]
        public void IssueWatchersDelete(string email, int issueId)
        {
            var item = IssueManager.Get(issueId);

            if (!PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Watchers, item.Project, item, 0))
                NotifyForbidden("Forbidden");

            var watchers = GeminiContext.IssueWatchers.GetAll(issueId);

            // The watcher is matched by email, ignoring case, and deleted through the id-based
            // WatcherDelete overload.
            var watcher = watchers.Find(w => email.Equals(w.Email, StringComparison.InvariantCultureIgnoreCase));

            if (watcher == null)
                NotifyNotFound("Not Found");

            IssueManager.WatcherDelete(watcher.Id);
        }
        #endregion
        #region Links
        [HttpPost, AuthorizeApi, Transactionable]
        public IssueLink LinkCreate(int issueId, IssueLink link)
        {
            var item = IssueManager.Get(issueId);

            if (!PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Links, item.Project, item))
                NotifyForbidden("Forbidden");

            // Only OtherIssueId and LinkTypeId are taken from the body; the source of the link is
            // the route issueId.
            return IssueManager.IssueLinkCreate(issueId, link.OtherIssueId, link.LinkTypeId);
        }
        #endregion

        #region Repeated
        /// <summary>
        /// Gets list of repeated from all projects
        /// </summary>
        /// <returns>List of Issue objects</returns>
        [System.Web.Mvc.HttpGet, AuthorizeApi]
        public List<IssueDto> GetRepeated()
        {
            // Repeated items are kept only when the user can see them, then sanitized.
            var items = IssueManager.GetRepeated().FindAll(i => PermissionsManager.CanSeeItem(i.Project, i));

            return SanitizeItems(items);
        }
        #endregion

        #region By Originator
        [AuthorizeApi, System.Web.Mvc.HttpGet]
        public List<IssueDto> GetAllByOriginator(string type, string name)
        {
            // The type string goes through ToEnum with IssueOriginatorType.Api as its default, and
            // the results are filtered by visibility.
            var items = IssueManager.GetItemsForOriginator(StringExtensions.ToEnum<IssueOriginatorType>(type, IssueOriginatorType.Api), name).FindAll(i => PermissionsManager.CanSeeItem(i.Project, i));

            return SanitizeItems(items);
        }

        [AuthorizeApi, System.Web.Mvc.HttpGet]
        public IssueDto GetByOriginator(string type, string name)
        {
            var item = IssueManager.GetLastCreatedIssueForOriginator(StringExtensions.ToEnum<IssueOriginatorType>(type, IssueOriginatorType.Api), name);

            // A missing item returns null rather than calling NotifyNotFound; a hidden item calls
            // NotifyForbidden.
            if (item != null && !PermissionsManager.CanSeeItem(item.Project, item))
                NotifyForbidden("Forbidden");

            return item == null ? null : SanitizeItem(item);
        }
        #endregion

        #region Custom Fields
        [Transactionable]
        [AuthorizeApi, HttpPost]
        public CustomFieldData CustomFieldDataCreate(int issueId, CustomFieldData customField)
        {
            // Create and update share one path, because the update below inserts a value when the
            // item has none for that field.
            return CustomFieldDataUpdate(issueId, customField);
        }

        [Transactionable]
        [AuthorizeApi, HttpPut]
        public CustomFieldData CustomFieldDataUpdate(int issueId, CustomFieldData customField)
        {
            var issue = IssueManager.Get(customField.IssueId);

            // The edit right is checked for this one custom field, with its id passed as a string.
            if (!PermissionsManager.CanSeeCustom(ItemAction.Edit, customField.CustomFieldId.ToString(), issue.Project, issue))
                NotifyForbidden("Forbidden");

            // The audit entry is logged before the item's field list is changed.
            CustomFieldManager.LogAudit(issue, customField);

            // An existing value keeps its stored row Id and has its entity replaced by the posted
            // data; otherwise a new dto is appended.
            var field = issue.CustomFields.Find(c => c.Entity.CustomFieldId == customField.CustomFieldId);

            if (field == null)
            {
                var dto = new CustomFieldDataDto(customField);
                issue.CustomFields.Add(dto);
            }
            else
            {
                customField.Id = field.Entity.Id;
                field.Entity = customField;
            }

            // Saving the whole item persists the change. The posted object is returned, carrying
            // the existing Id when one was found.
            IssueManager.Update(issue);

            return customField;
        }
        #endregion
    }
}
