/*
 * Fills an activity timeline model for the span from model.FromDate to model.ToDate with three
 * lists: items created, comments made, and items revised with their field changes. Each list comes
 * from its own copy of the caller's issue filter, whose date bounds are first cleared and then set
 * for that query. Every entry is dropped unless the current user may see the relevant attribute of
 * its item. Avatars are flagged for users who have stored picture data.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Models;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ActivityHelper
    {
        /// <summary>
        /// Returns the same model it was given. Created is replaced, but Comments and Updated are
        /// appended to, so they must already be non-null lists.
        /// </summary>
        public static ActivityTimelineModel GetModel(ActivityTimelineModel model, IssuesFilter filter, UserManager userManager, IssueManager issueManager)
        {
            // Copying first leaves the caller's filter untouched, and clearing its dates stops
            // them from narrowing the three queries below.
            filter = new IssuesFilter(filter);
            filter.RevisedBefore = string.Empty;
            filter.RevisedAfter = string.Empty;
            filter.CreatedBefore = string.Empty;
            filter.CreatedAfter = string.Empty;

            var createdFilter = new IssuesFilter(filter);
            createdFilter.CreatedAfter = model.FromDate.ToShortDateString();
            createdFilter.CreatedBefore = model.ToDate.ToShortDateString();
            createdFilter.SortField = "DateCreated";
            createdFilter.SortOrder = 1.ToString();

            var created = issueManager.GetFiltered(createdFilter);
            // Items whose created date the user may not view are removed before the timeline is
            // built.
            created.RemoveAll(i => !userManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.CreatedDate, i.Project, i));

            model.Created = new List<ActivityTimelineModel.CreatedModel>();

            foreach (var issue in created)
            {
                var user = userManager.Get(issue.Entity.ReportedBy);
                var settings = user.GetSettings();

                // The creating user is the item's reporter, and UseGravatar is true only when that
                // user's settings hold picture bytes.
                model.Created.Add(new ActivityTimelineModel.CreatedModel() { UserId = user.Entity.Id, Item = issue, UseGravatar = settings.Picture != null && settings.Picture.Length > 0 });
            }
            //Get comments
            var commentFilter = new IssuesFilter(filter);
            commentFilter.RevisedAfter = model.FromDate.ToShortDateString();
            commentFilter.RevisedBefore = model.ToDate.ToShortDateString();

            var comments = new List<IssueComment>(issueManager.GetRecentComments(commentFilter, model.FromDate, model.ToDate));

            foreach (var comment in comments)
            {
                var com = new ActivityTimelineModel.CommentModel();
                // The text goes through ToMaxMore with 1000 before its HTML is converted to plain
                // text and with 250 after, keeping the snippet short.
                com.Comment = comment.Comment.ToMaxMore(1000).ConvertHtmlToText2().ToMaxMore(250);
                com.Dated = comment.Created;
                var issue2 = issueManager.Get(comment.IssueId);
                // A comment is shown only if the user may view comments on its item, which is
                // loaded once per comment for this check.
                if (userManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.Comments, issue2.Project, issue2))
                {
                    com.IssueKey = issue2.IssueKey;
                    com.IssueId = issue2.Entity.Id;
                    com.ProjectId = issue2.Entity.ProjectId;
                    com.ProjectCode = issue2.ProjectCode;
                    var user = userManager.Get(comment.UserId);
                    // Comments from a known user take that user's current full name and avatar;
                    // otherwise the name stored on the comment is used, with UserId -1 and no
                    // avatar.
                    if (user.Entity.IsExisting && user.Entity.Id != -1)
                    {
                        com.Author = user.Fullname;
                        com.UserId = user.Entity.Id;
                        var settings = user.GetSettings();

                        com.UseGravatar = settings.Picture != null && settings.Picture.Length > 0;
                    }
                    else
                    {
                        com.Author = comment.Fullname;
                        com.UserId = -1;
                        //don't use gravatar
                        com.UseGravatar = false;
                    }

                    model.Comments.Add(com);
                }
            }

            var updatedFilter = new IssuesFilter(filter);
            updatedFilter.RevisedAfter = model.FromDate.ToShortDateString();
            updatedFilter.RevisedBefore = model.ToDate.ToShortDateString();
            updatedFilter.IncludeClosed = true;
            updatedFilter.SortField = "DateRevised";
            updatedFilter.SortOrder = 1.ToString();

            var updated = issueManager.GetFiltered(updatedFilter);
            updated.RemoveAll(i => !userManager.UserContext.PermissionsManager.CanSeeAttribute(ItemAction.View, ItemAttributeVisibility.RevisedDate, i.Project, i));

            foreach (var issue in updated)
            {
                // Items whose revised date is not later than their created date are skipped, as
                // they have no later update.
                if (issue.Created >= issue.Revised)
                    continue;

                var thisUpdated = new ActivityTimelineModel.UpdatedModel();
                thisUpdated.IssueId = issue.Entity.Id;
                thisUpdated.IssueKey = issue.IssueKey;
                thisUpdated.ProjectCode = issue.ProjectCode;
                thisUpdated.ProjectId = issue.Entity.ProjectId;
                thisUpdated.Title = issue.Entity.Title;

                var history = issueManager.GetHistory(issue);

                if (history.Count == 0)
                {
                    continue;
                }

                // The updating user is read from the first history entry as returned, before
                // sorting; a missing or zero user id becomes -1.
                thisUpdated.UserId = history[0].Entity.UserId.GetValueOrDefault();

                if (thisUpdated.UserId == 0)
                {
                    thisUpdated.UserId = -1;
                }

                var user = userManager.Get(thisUpdated.UserId);

                if (user != null)
                {
                    var settings = user.GetSettings();

                    thisUpdated.UseGravatar = settings.Picture != null && settings.Picture.Length > 0;
                }

                // History is put in ascending creation order and trimmed to entries whose calendar
                // date lies within the range.
                history.Sort((x, y) => x.Entity.Created.CompareTo(y.Entity.Created));
                history.RemoveAll(a => a.Date.Date < model.FromDate.Date || a.Date.Date > model.ToDate.Date);

                foreach (var entry in history)
                {
                    var change = new ActivityTimelineModel.UpdatedModel.ChangeLog();
                    // FormatAuditEntry runs on each entry, with the en-US culture, before its
                    // Change and Field are checked.
                    issueManager.FormatAuditEntry(issue, entry, false, "en-US");

                    // Only entries with both a change text and a field name become change log
                    // lines, and an item left with none is not added to Updated.
                    if (entry.Change.HasValue() && entry.Field.HasValue())
                    {
                        change.Author = entry.Author;
                        change.Change = entry.Change;
                        change.Dated = entry.Date;
                        change.Field = entry.Field;
                        thisUpdated.Changes.Add(change);
                    }
                }

                if (thisUpdated.Changes.Count > 0)
                {
                    model.Updated.Add(thisUpdated);
                }
            }

            return model;
        }
    }
}
