/*
 * Handles the comment, attachment, calendar, source-control link and navigation-card parts of
 * issue management. Comment and attachment writes follow the same path: clean the input, save it
 * through GeminiContext, refresh the owning issue with Update(Get(...).Entity), then write an
 * audit entry holding the old and new values. Comment creation saves the comment before its
 * attachments, so each attachment can take the new comment id. Convert turns comment entities into
 * DTOs, fills in the visibility group name, and returns null for comments the current user may not
 * see. The card methods load up to 100 badge issue ids through the issue filter and drop badges
 * that no longer match an issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Meta;

using Base = Solvalix.Foundation.Commons.Entity.Base;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Foundation.Caching;
using Solvalix.Foundation.Utility.Helpers;
namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        #region Comments

        /// <summary>
        ///     Create Issue Comment
        /// </summary>
        public IssueCommentDto IssueCommentCreate(IssueComment comment)
        {
            // Expletives are replaced first, then script tags are removed and the HTML is cleaned,
            // so the stored text has gone through all three steps.
            comment = ReplaceExpletives(comment);

            comment.Comment = TextHelper.RemoveScriptTags(comment.Comment);

            comment.Comment = TextHelper.CleanHtml(comment.Comment);

            // The attachments are copied before the comment is saved, because `comment` is
            // replaced by the entity that Create returns. comment.Attachments must not be null,
            // since the List constructor throws on a null source.
            var attachments = new List<IssueAttachment>(comment.Attachments);

            //ensure we capture the current user name
            if (comment.Fullname.IsEmpty())
            {
                // If no user is found for UserId, Fullname stays empty.
                var user = _userManager.Get(comment.UserId);

                if (user != null)
                {
                    comment.Fullname = user.Fullname;
                }
            }

            // pre is read before the cache is cleared and postIssue after it; both are later
            // passed to Update.
            var pre = Get(comment.IssueId);

            ClearCache();

            var postIssue = Get(comment.IssueId);

            // The before-dispatcher may return a different comment instance, and its result is the
            // one that gets saved.
            comment = GeminiEventDispatcher.Instance.BeforeIssueCommentedDispatcher(UserContext, comment, postIssue);

            //create the comment
            comment = GeminiContext.IssueComments.Create(comment);

            // Runs after the comment has an id but before any of its attachments are stored.
            GeminiEventDispatcher.Instance.AfterIssueCommentedDispatcher(UserContext, comment, postIssue);

            //handle attachments
            if (attachments != null)
            {
                comment.Attachments = new List<IssueAttachment>();

                foreach (var attachment in attachments)
                {
                    if (attachment.Name.HasValue())
                    {
                        // Only attachments with a name are stored, each linked to the new comment
                        // id. setRevised is false, so no per-attachment cache removal or issue
                        // Update happens; the single Update further down covers them. Logging
                        // stays on, so each attachment still gets its own audit entry.
                        attachment.CommentId = comment.Id;

                        comment.Attachments.Add(IssueAttachmentCreate(attachment, false).Entity);
                    }
                }
            }

            //custom field updated dates
            var dates = postIssue.CustomFields.FindAll(c => "u".Equals(c.Entity.Tag, StringComparison.InvariantCultureIgnoreCase));

            // Each custom field on the issue whose Tag equals "u" (ignoring case) is saved again
            // through the custom field manager.
            foreach (var date in dates)
            {
                _customFieldManager.Update(date.Entity);
            }

            Update(postIssue.Entity, pre);

            //log the comment
            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = comment.IssueId;
            issueAudit.ProjectId = comment.ProjectId;
            // A new comment is logged with old id 0 and empty old text, and with its own id and
            // text as the new values.
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.Comment, 0, comment.Id, string.Empty, comment.Comment);

            // Can return null when the current user is not allowed to see the comment.
            return Convert(comment);
        }

        public IssueCommentDto IssueCommentUpdate(IssueComment comment)
        {
            // The stored version is read before the update so that its text can serve as the old
            // value in the audit entry.
            var original = GeminiContext.IssueComments.Get(comment.Id);

            comment = ReplaceExpletives(comment);

            comment.Comment = TextHelper.RemoveScriptTags(comment.Comment);

            comment.Comment = TextHelper.CleanHtml(comment.Comment);

            var attachments = new List<IssueAttachment>(comment.Attachments);

            // Unlike creation, no before or after dispatchers run here, and Fullname is not filled
            // in.
            comment = GeminiContext.IssueComments.Update(comment);

            //handle attachments
            if (attachments != null)
            {
                comment.Attachments = new List<IssueAttachment>();

                foreach (var attachment in attachments)
                {
                    if (attachment.Name.HasValue())
                    {
                        attachment.CommentId = comment.Id;

                        // IssueAttachmentUpdate calls Update on the issue for each attachment, and
                        // the issue is updated once more after the loop.
                        comment.Attachments.Add(IssueAttachmentUpdate(attachment).Entity);
                    }
                }
            }

            Update(Get(comment.IssueId).Entity);

            //log the comment
            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = comment.IssueId;
            issueAudit.ProjectId = comment.ProjectId;
            // The comment id is passed as both the old id and the new id, because the comment
            // exists before and after the edit.
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.Comment, comment.Id, comment.Id, original.Comment, comment.Comment);

            return Convert(comment);
        }

        public void IssueCommentDelete(int Id)
        {
            // The comment is loaded first because its IssueId, ProjectId and text are still needed
            // after it is deleted.
            var comment = GeminiContext.IssueComments.Get(Id);

            //delete attachments
            IssueCommentAttachmentDelete(comment.IssueId, Id);

            //check for enquiries against this comment
            var enquiries = GeminiContext.Enquiries.GetByIssueId(comment.IssueId);
            // Enquiries that point at this comment are detached and saved before the comment is
            // deleted, so none keep its id.
            foreach (var enquiry in enquiries.Where(e => e.CommentId == Id))
            {
                enquiry.CommentId = null;
                GeminiContext.Enquiries.Update(enquiry);
            }

            GeminiContext.IssueComments.Delete(Id);

            Update(Get(comment.IssueId).Entity);

            //log the comment
            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = comment.IssueId;
            issueAudit.ProjectId = comment.ProjectId;
            // A removal is logged with the old id and text, new id 0 and empty new text.
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.Comment, comment.Id, 0, comment.Comment, string.Empty);
        }

        /// <summary>
        /// Converts dates, then sets the DTO's Visibility to the project group name when Visibility
        /// is positive and the group exists. The permission check uses that DTO, and attachments
        /// are loaded only after the check passes.
        /// </summary>
        private IssueCommentDto Convert(IssueComment comment)
        {
            if (comment == null) return null;

            ConvertDates(comment);

            var dto = new IssueCommentDto(comment);

            if (comment.Visibility > 0)
            {
                var group = _projectGroupManager.Get(comment.Visibility);

                if (group != null)
                {
                    dto.Visibility = group.Name;
                }
            }

            var issue = Get(comment.IssueId);

            if (!UserContext.PermissionsManager.CanSeeComment(issue, dto))
            {
                return null;
            }

            dto.Attachments =  GeminiContext.IssueComments.GetAttachmentsLazy(comment.IssueId, comment.Id).Select(Convert).ToList();
            
            return dto;
        }

        public IssueComment ReplaceExpletives(IssueComment comment)
        {
            // Calls the base class's string overload, then changes and returns the same instance.
            comment.Comment = base.ReplaceExpletives(comment.Comment);

            return comment;
        }


        #endregion

        #region Attachments

        public List<IssueAttachmentDto> IssueAttachmentsGet(int issueId)
        {
            var items =  GeminiContext.Issues.GetIssueAttachments(issueId);

            var results = new List<IssueAttachmentDto>();

            foreach (var attachment in items)
            {
                // Each attachment is checked against its own project and issue, loading both for
                // every item. Attachments the user may not view are skipped, not treated as
                // errors.
                if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.Attachment,
                        _projectManager.Get(attachment.ProjectId).Entity, Get(attachment.IssueId), 0))
                    continue;

                results.Add(Convert(attachment));
            }

            return results;
        }

        public IssueAttachmentDto  IssueAttachmentGet(int id)
        {
            // An unknown id gives null rather than an exception.
            var attachment = GeminiContext.Issues.GetAttachment(id);

            if (attachment == null)
            {
                return null;
            }

            return Convert(attachment);
        }

        public IssueAttachmentDto IssueAttachmentCreate(IssueAttachment attachment, Boolean setRevised = true, Boolean log = true)
        {
            attachment = GeminiContext.Issues.IssueAttachmentCreate(attachment);

            // IssueCommentCreate passes false and updates the issue once after all its
            // attachments. When true, the issue is taken out of the cache before it is reloaded
            // and updated.
            if (setRevised)
            {
                RemoveFromCache(attachment.IssueId);
                
                Update(Get(attachment.IssueId).Entity);
            }

            if (log)
            {
                //log the attachment
                var issueAudit = _issueAuditManager.GetIssueAuditObject();
                issueAudit.IssueId = attachment.IssueId;
                issueAudit.ProjectId = attachment.ProjectId;
                // Logs empty old text and the short file name as the new value; the comment id is
                // 0 when the attachment has no comment.
                _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.Attachment, 0, attachment.CommentId.GetValueOrDefault(), string.Empty, attachment.ShortFileName);
            }

            return Convert(attachment);
        }

        public IssueAttachmentDto IssueAttachmentUpdate(IssueAttachment attachment)
        {
            // Refreshes the issue but writes no audit entry.
            attachment = GeminiContext.Issues.IssueAttachmentUpdate(attachment);

            Update(Get(attachment.IssueId).Entity);

            return Convert(attachment);
        }

        public void IssueAttachmentDelete(int Id)
        {
            // The attachment is read before deletion so its issue, project and file name are still
            // available; the id must exist, or the following Update call dereferences null.
            var attachment = GeminiContext.Issues.GetAttachment(Id);

            GeminiContext.Issues.IssueAttachmentDelete(Id);

            Update(Get(attachment.IssueId).Entity);

            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = attachment.IssueId;
            issueAudit.ProjectId = attachment.ProjectId;
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.Attachment, 0, attachment.CommentId.GetValueOrDefault(), attachment.ShortFileName, string.Empty);
        }

        public void IssueCommentAttachmentDelete(int issueId, int commentId)
        {
            // The bulk delete runs only when the comment has at least one attachment. It is keyed
            // by commentId alone, and it writes no audit entry and does no issue Update.
            var attachments = GeminiContext.Issues.GetCommentAttachment(issueId, commentId);

            if (attachments != null && attachments.Count > 0)
            {
                GeminiContext.Issues.DeleteCommentAttachment(commentId);
            }
        }
        #endregion

        #region Calendar

        /// <summary>
        /// The caller's filter is changed in place. Empty start-date bounds are filled from start
        /// and end as short date strings in the current culture, and sorting is forced to StartDate
        /// ascending. Issues whose start date the user cannot view are then removed from the
        /// results.
        /// </summary>
        public List<IssueDto> GetByStartDate(DateTime start, DateTime end, IssuesFilter filter)
        {
            if (filter.InitialStartDate.IsEmpty())
            {
                filter.InitialStartDate = start.ToShortDateString();
            }

            if (filter.FinalStartDate.IsEmpty())
            {
                filter.FinalStartDate = end.ToShortDateString();
            }

            filter.SortField = "StartDate";
            filter.SortOrder = "Asc";

            var issues = GetFiltered(filter, false);

            issues.RemoveAll(i => !UserContext.PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.StartDate, i.Project, i));
            
            return issues;
        }

        /// <summary>
        /// Same as GetByStartDate but for due dates. Bounds already set on the filter take priority
        /// over start and end.
        /// </summary>
        public List<IssueDto> GetByDueDate(DateTime start, DateTime end, IssuesFilter filter)
        {
            if (filter.InitialDueDate.IsEmpty())
            {
                filter.InitialDueDate = start.ToShortDateString();
            }

            if (filter.FinalDueDate.IsEmpty())
            {
                filter.FinalDueDate = end.ToShortDateString();
            }

            filter.SortField = "DueDate";
            filter.SortOrder = "Asc";

            var issues = GetFiltered(filter, false);

            issues.RemoveAll(i => !UserContext.PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.DueDate, i.Project, i));
            
            return issues;
        }

        #endregion

        #region SCM
        public List<SourceControlFile> SourceControlFileGet(int Id)
        {
            // Each file is checked against its issue, which is loaded twice per file; files the
            // user may not view are left out.
            var files =  GeminiContext.SourceControlFiles.GetAllLazy(Id);

            var results = new List<SourceControlFile>();

            foreach (var file in files)
            {
                if (!UserContext.PermissionsManager.CanDoAction(UserAction.View, ItemAttributeVisibility.SourceControl,
                        Get(file.IssueId).Project, Get(file.IssueId), 0))
                    continue;

                results.Add(file);
            }

            return results;
        }

        public List<SourceControlFile> SourceControlFilesGet(int issueId)
        {
            var files = GeminiContext.SourceControlFiles.GetAll(issueId);

            // Returns null when the issue cannot be loaded, even though the files have already
            // been read.
            var issue = Get(issueId);

            if (issue == null)
            {
                return null;
            }
            
            return files;
        }

        public SourceControlFile SourceControlFileCreate(SourceControlFile file)
        {
            // The issue is updated and the link is logged before the file is created. The audit
            // text joins name, path and repository with spaces.
            var issue = Get(file.IssueId);

            Update(issue.Entity);
           
            //log the link
            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = issue.Entity.Id;
            issueAudit.ProjectId = issue.Entity.ProjectId;
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.SourceControl, 0, 0, string.Empty, file.Name + " " + file.Path + " " + file.Repository);

            return GeminiContext.SourceControlFiles.Create(file);
        }

        public SourceControlFile SourceControlFileUpdate(SourceControlFile file)
        {
            // The loaded issue is not used; only the file is saved.
            Get(file.IssueId);

            return GeminiContext.SourceControlFiles.Update(file);
        }

        public void SourceControlFileDelete(int Id)
        {
            // The file is read first so its details can go into the audit entry; it is deleted
            // last.
            var file = GeminiContext.SourceControlFiles.Get(Id);

            var issue = Get(file.IssueId);

            Update(issue.Entity);

            //log the link
            var issueAudit = _issueAuditManager.GetIssueAuditObject();
            issueAudit.IssueId = issue.Entity.Id;
            issueAudit.ProjectId = issue.Entity.ProjectId;
            _issueAuditManager.LogChange(issueAudit, ItemAttributeVisibility.SourceControl, 0, 0, file.Name + " " + file.Path + " " + file.Repository, string.Empty);

            GeminiContext.SourceControlFiles.Delete(Id);
        }
        #endregion

        /// <summary>
        /// Returns an empty list for a null card or a card with no badges. Otherwise it joins at
        /// most the first 100 badge ids with "|" into a filter that includes closed issues, runs
        /// that filter through TransformFilter, and then GetFiltered.
        /// </summary>
        public List<IssueDto> GetBadgesData(NavigationCard card)
        {
            if (card == null || card.CardData.Badges.Count == 0)
            {
                return new List<IssueDto>();
            }

            var hasBadgesAtTop = card.CardData.Badges.Take(100);

            var issueFilter = new IssuesFilter();
            issueFilter.IncludeClosed = true;

            issueFilter.Issues = hasBadgesAtTop.ToDelimited("|");

            return GetFiltered(_filterManager.TransformFilter(issueFilter), false);
        }


        public override CardDataModel OnNavigationCardShowData(NavigationCard card)
        {
            CardDataModel model = new CardDataModel();

            // Issue-page cards always report Total 1. The single item is added only when the card
            // has badges and an IssueId.
            if (card.CardType == ProjectTemplatePageType.Issue)
            {
                model.Total = 1;
                model.Title = GetResource(ResourceKeys.Item);

                if (card.CardData.Badges.Count > 0)
                {
                    if (card.IssueId != null)
                    {
                        var item = Get((int)card.IssueId);

                        model.Items.Add(new CardDataItem()
                        {
                            Description = item.Entity.Title,
                            Title = item.IssueKey,
                            Url = NavigationHelper.GetIssuePageUrl(item, UserContext.Card.Id, UserContext.Url),
                            Id = item.Entity.Id
                        });

                    }
                }

                model.Card = card;

                return model;
            }
            else
            {
                var items = GetBadgesData(card);

                items.ForEach(item =>
                {
                    model.Items.Add(new CardDataItem()
                    {
                        Description = item.Entity.Title,
                        Title = item.IssueKey,
                        Url = NavigationHelper.GetIssuePageUrl(item, UserContext.Card.Id, UserContext.Url),
                        Id = item.Entity.Id
                    });
                });

                // Uses the same first 100 ids that GetBadgesData used. Any id with no matching
                // returned issue is removed from the card. Example: badges [5, 8, 9] with issues 5
                // and 9 returned removes 8 and sets update.
                var resourceIds = card.CardData.Badges.Take(100).ToList();

                bool update = false;

                for (var i = resourceIds.Count - 1; i >= 0; i--)
                {
                    if (items.Find(data => data.Entity.Id == resourceIds[i]) == null)
                    {
                        card.CardData.Badges.Remove(resourceIds[i]);
                        update = true;
                    }
                }

                if (update)
                {
                    // The card is saved only when at least one badge was removed.
                    new NavigationCardsManager(this).Update(card, true);
                }

                model.Total = model.Items.Count;
                // The singular title is used for exactly one item; the plural is used otherwise,
                // including zero.
                model.Title = model.Items.Count == 1 ? GetResource(ResourceKeys.Item) : GetResource(ResourceKeys.Items);
                model.Card = card;

                return model;
            }
        }
    }
}
