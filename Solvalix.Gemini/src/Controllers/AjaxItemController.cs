/*
 * Handles the asynchronous requests that a work-item page makes against the issue being viewed. It
 * covers attachments, comments, dependencies, links, watchers, pins, source-control entries, time
 * entries, copying, votes, cascading custom-field values, widget popups, viewing presence and
 * templated responses. Many mutating actions run in the same order: check CanSeeItem, check the
 * attribute-level permission, call BeginTransaction, change data through IssueManager, store a
 * freshly loaded issue in UserContext.Issue, and rebuild the view model with IssueHelper.GetModel.
 * They then render partial views into a list of name/HTML pairs keyed by ItemAttributeVisibility
 * names, so the client can swap only those page sections. A failed permission check returns
 * JsonNoPermissions instead of throwing.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;
using Solvalix.Gemini.Models.Reports;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.UI;
using CommentVisibility = Solvalix.Gemini.Commons.Search.ItemVisibility;
using FileHelper = Solvalix.Gemini.Infrastructure.Helpers.FileHelper;

namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// ValidateInput(false) turns off ASP.NET request validation, so form fields carrying markup,
    /// such as the comment editor content, reach the actions. ReadOnly session state means these
    /// requests do not take the session write lock. The class-level OutputCache with Duration 0 and
    /// Location None disables output caching for every action that does not override it.
    /// </summary>
    [ValidateInput(false), SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly), OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class AjaxItemController : BaseAjaxController
    {
        #region Item Job functions

        /// <summary>
        /// Overrides the class-level no-cache setting with a one-second client cache for this
        /// download only.
        /// </summary>
        [OutputCache(Duration = 1, NoStore = false, Location = OutputCacheLocation.Client)]
        public ActionResult DownloadAttachment(string fileName, int fileId)
        {
            // The fileId alone selects the attachment, so the checks below tie it back to the
            // current issue before any bytes are returned.
            var attachment = GeminiContext.Issues.GetAttachment(fileId);

            // A missing or unsaved attachment gets the same no-permissions answer as a forbidden
            // one, so the response does not reveal whether the id exists.
            if (attachment == null || attachment.IsNew)
            {
                return JsonNoPermissions();
            }

            if(!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            // Blocks fetching another issue's attachment by id while viewing an issue the user is
            // allowed to see.
            if(attachment.IssueId != CurrentIssue.Entity.Id)
            {
                return JsonNoPermissions();
            }

            // Attachments with no CommentId hang off the issue itself and are governed by the
            // Attachments attribute permission. Attachments with a CommentId inherit the
            // visibility of their comment instead.
            if (!attachment.CommentId.HasValue)
            {
                if (!CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Attachments))
                {
                    return JsonNoPermissions();
                }
            }
            else
            {
                if (!CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Comments))
                {
                    return JsonNoPermissions();
                }

                // The comment must be present in the current issue's loaded comment list and
                // visible to this user. A null result, for example a comment that has been
                // removed, denies the download.
                var existing = CurrentIssue.Comments.Find(c => c.Entity.Id == attachment.CommentId.Value);
                if (existing == null || !PermissionsManager.CanSeeComment(CurrentIssue, existing))
                {
                    return JsonNoPermissions();
                }
            }

            // ShortFileName becomes the download name and the stored ContentType the response
            // type. The fileName argument is not consulted.
            return File(attachment.Content, attachment.ContentType, attachment.ShortFileName);
        }

        public ActionResult DownloadCustomFieldAttachment(string fileName, int customFieldDataId)
        {
            // The custom-field datum is looked up by its own id, and the checks below confirm it
            // belongs to the current issue before the file is served.
            var customFieldDatum = GeminiContext.CustomFields.GetAttachmentCustomField(customFieldDataId);

            if (customFieldDatum == null || customFieldDatum.IsNew)
            {
                return JsonNoPermissions();
            }

            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (customFieldDatum.IssueId != CurrentIssue.Entity.Id)
            {
                return JsonNoPermissions();
            }

            // Permission is checked per custom field, passing the field id as a string key, so a
            // user may see some attachment fields of an item but not others.
            if(!CanSeeItemCustom( ItemAction.View, customFieldDatum.CustomFieldId.ToString()))
            {
                return JsonNoPermissions();
            }

            // The DTO wrapper supplies the content type and file name, while the raw bytes come
            // straight from the stored datum.
            var customField = new AttachmentCustomFieldDataDto(customFieldDatum);
            return File(customFieldDatum.FileData, customField.ContentType, customField.FileName);
        }

        /// <summary>
        /// Renders a resized PNG copy of an image attachment. When issueId2 is positive the
        /// permission check runs against that issue, so a page can preview images belonging to
        /// another item. Otherwise the current issue is used.
        /// </summary>
        public ActionResult ImagePreview(int? issueId2, int fileId, int? width, int? height)
        {
            Issue issue;
            // A null issueId2 makes the lifted comparison false, so both null and non-positive
            // values fall through to the current issue.
            if (issueId2 > 0)
            {
                var issueDto = IssueManager.Get(issueId2.Value);
                if (issueDto == null || !PermissionsManager.CanSeeItem(issueDto.Project, issueDto))
                {
                    return JsonNoPermissions();
                }
                issue = issueDto.Entity;
            }
            else
            {
                if (!CanSeeItem())
                {
                    return JsonNoPermissions();
                }
                issue = CurrentIssue.Entity;
            }

            var attachment = GeminiContext.Issues.GetAttachment(fileId);

            if (attachment == null || attachment.IsNew)
            {
                return JsonNoPermissions();
            }

            // Whichever issue was chosen above, the attachment must belong to it, otherwise no
            // image is produced.
            if (issue == null || attachment.IssueId != issue.Id)
            {
                return JsonNoPermissions();
            }

            // A width or height of zero is treated like an omitted value, so the image's own
            // dimension is used instead of building a zero-sized bitmap.
            if (width.HasValue && width.Value == 0)
            {
                width = null;
            }
            if (height.HasValue && height.Value == 0)
            {
                height = null;
            }

            // Image.FromStream needs the stream to stay open while the image is used, which is why
            // both usings enclose all the drawing.
            using (MemoryStream stream = new MemoryStream(attachment.Content))
            {
                using (Image img = Image.FromStream(stream))
                {
                    // Each dimension is handled on its own and only ever shrunk. For a 2000x1000
                    // image with width=300 and height=0: height becomes null, so the output is
                    // 300x1000. A requested width of 5000 is clamped to 2000.
                    int _width = width.HasValue ? width.Value : img.Width;
                    int _height = height.HasValue ? height.Value : img.Height;

                    if (_width > img.Width)
                    {
                        _width = img.Width;
                    }
                    if (_height > img.Height)
                    {
                        _height = img.Height;
                    }

                    // The bitmap is drawn at the target size, so the image is stretched to exactly
                    // _width by _height rather than cropped.
                    var bmp = new Bitmap(_width, _height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // SourceCopy writes source pixels, alpha included, straight over the
                        // bitmap instead of blending. Bicubic interpolation governs the quality of
                        // the scaling.
                        g.CompositingMode = CompositingMode.SourceCopy;
                        g.CompositingQuality = CompositingQuality.HighSpeed;
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                        g.DrawImage(img, 0, 0, _width, _height);

                        using (MemoryStream imgStream = new MemoryStream())
                        {
                            // The output is always PNG, whatever the stored format was, and the
                            // bytes are copied out of the memory stream before it is disposed.
                            bmp.Save(imgStream, ImageFormat.Png);
                            return base.File(imgStream.ToArray(), "image/png");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Accepts one uploaded file and attaches it to the current issue. It needs both item
        /// visibility and Create permission on attachments.
        /// </summary>
        [HttpPost]
        public ActionResult UploadAttachment(string qqfile)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if(!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Attachments))
            {
                return JsonNoPermissions();
            }

            IssueAttachment attachment = new IssueAttachment();
            attachment.IssueId = CurrentIssue.Entity.Id;
            attachment.ProjectId = CurrentIssue.Entity.ProjectId;

            // Collects the page sections to re-render after the upload. Each pair is an
            // ItemAttributeVisibility name and its HTML.
            List<Pair<string, string>> items = new List<Pair<string, string>>();

            // There are two upload shapes. When no qqfile value is in the request but a multipart
            // file is present, name, type and bytes come from Request.Files[0]. Otherwise the raw
            // request body is the file, the qqfile argument supplies the name, and the content
            // type is derived from the file extension.
            if (String.IsNullOrEmpty(Request["qqfile"]) && Request.Files != null && Request.Files.Count > 0)
            {
                qqfile = Request.Files[0].FileName;
                attachment.Name = qqfile;
                // The length is cast to int and the buffer is filled by a single Read call sized
                // to that length.
                attachment.ContentLength = (int) Request.Files[0].InputStream.Length;
                attachment.ContentType = Request.Files[0].ContentType;
                byte[] file = new byte[attachment.ContentLength];
                Request.Files[0].InputStream.Read(file, 0, attachment.ContentLength);
                attachment.Content = file;
            }
            else
            {
                attachment.ContentLength = (int)Request.InputStream.Length;
                attachment.ContentType = ContentHelper.GetFileContentType(FileHelper.GetFileExtension(qqfile));
                attachment.Name = qqfile;
                byte[] file = new byte[attachment.ContentLength];
                Request.InputStream.Read(file, 0, attachment.ContentLength);
                attachment.Content = file;
            }

            // qqfile is checked only after the body has been read. A request with neither a file
            // part nor a qqfile name ends here with a generic error and nothing saved.
            if (String.IsNullOrEmpty(qqfile))
            {
                return JsonError();
            }

            // The attachment is written inside the transaction opened here. There is no explicit
            // commit in this action.
            BeginTransaction();
            IssueManager.IssueAttachmentCreate(attachment, true, true);

            //If we are coming from IE then we need to return some text back otherwise it will download a file which is shit
            if (UrlHelpers.IsIE(Url))
            {
                // When UrlHelpers.IsIE reports true, the action returns an empty success
                // immediately and skips re-rendering the attachment and history sections.
                return JsonSuccess(String.Empty);
            }

            // The cached copy of the issue is dropped before reloading, so the new attachment
            // appears in the model rendered below.
            IssueManager.RemoveFromCache(CurrentIssue.Id);

            UserContext.Issue = IssueManager.Get(attachment.IssueId);
            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            // The group selector always offers the groups the current user may pick, with value 1
            // preselected.
            issueModel.Groups = new SelectList(GroupsHelper.GetUserSelectableGroups(CurrentUser), "Key", "Value", 1);
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Attachments.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueAttachments.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));

            var response = new { Success = true, Result = items }.ToJson().Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");

            return Content(response, "text/html");
        }

        /// <summary>
        /// Returns freshly rendered history and attachment sections for the current issue without
        /// changing anything.
        /// </summary>
        [HttpGet, OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
        public ActionResult GetAttachments()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Attachments))
            {
                return JsonNoPermissions();
            }

            // Reloads the project of the current issue into UserContext before the model is built,
            // so rendering uses that issue's project.
            UserContext.Project = ProjectManager.Get(UserContext.Issue.Entity.ProjectId);

            List<Pair<string, string>> items = new List<Pair<string, string>>();

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Attachments.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueAttachments.cshtml", model)));

            return JsonSuccess(new { Result = items });
        }

        /// <summary>
        /// Deletes a single attachment. This GET action is marked NoStore, so responses to it are
        /// not stored.
        /// </summary>
        [HttpGet, OutputCache(Duration = 0, NoStore = true, Location = OutputCacheLocation.None)]
        public ActionResult DeleteAttachment(int attachmentId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            var dto = IssueManager.IssueAttachmentGet(attachmentId);

            var items = new List<Pair<string, string>>();

            // An unknown attachment id gives an explicit error here, unlike the download actions,
            // which answer with no-permissions.
            if (dto == null)
            {
                return JsonError("Unable to find file");
            }

            if (dto.Entity.IssueId != CurrentIssue.Entity.Id)
            {
                return JsonNoPermissions();
            }

            // Issue-level attachments need Delete permission on Attachments. Attachments belonging
            // to a comment instead need the comment to be visible and Edit permission on that
            // particular comment id.
            if (!dto.Entity.CommentId.HasValue)
            {
                if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.Attachments))
                {
                    return JsonNoPermissions();
                }
            }
            else
            {
                var existing = CurrentIssue.Comments.Find(c=> c.Entity.Id == dto.Entity.CommentId.Value);
                if (existing == null || !PermissionsManager.CanSeeComment(CurrentIssue, existing) || 
                    !CanDoItemAction(UserAction.Edit, ItemAttributeVisibility.Comments, existing.Entity.Id))
                {
                    return JsonNoPermissions();
                }
            }

            BeginTransaction();
            IssueManager.IssueAttachmentDelete(attachmentId);
            // The issue is reloaded with the second argument false, then its project, before the
            // history section is re-rendered. Only history is returned, along with the deleted id
            // so the client can remove the row itself.
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
            UserContext.Project = ProjectManager.Get(UserContext.Issue.Entity.ProjectId);

            var history = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", history)));

            return JsonSuccess(new { Id = attachmentId, Result = items });
        }

        /// <summary>
        /// Renders the email header details for a comment. It first confirms the comment is in the
        /// current issue and visible to the user.
        /// </summary>
        public ActionResult GetCommentMetaData(int commentId)
        {
            var comment = CurrentIssue.Comments.Find(c => c.Entity.Id == commentId);
            if (comment == null || !PermissionsManager.CanSeeComment(CurrentIssue, comment))
            {
                return JsonNoPermissions();
            }
            EmailEnquiryData o;
            // Enquiry comments keep their email data in a separate enquiry record found by comment
            // id. Other comments keep it as JSON in OriginatorData. Both are deserialised into
            // EmailEnquiryData.
            if(comment.Entity.OriginatorType == IssueOriginatorType.Enquiry)
            {
                var enquiry = GeminiContext.Enquiries.GetByCommentId(commentId);
                if (enquiry == null)
                {
                    return JsonError("Cannot fint enquiry data");
                }
                o = enquiry.EnquiryData.FromJson<EmailEnquiryData>();
                // Display names from enquiries are stripped of a trailing ';' and of one quote
                // layer. For example 'Name'; becomes Name: the ';' goes, then the closing quote,
                // then the opening quote.
                o.FromName = o.FromName.TrimEnd(';').TrimEnd('\'').TrimStart('\'');
                o.ToDisplayName = o.ToDisplayName.TrimEnd(';').TrimEnd('\'').TrimStart('\'');
            }
            else
            {
                o = comment.Entity.OriginatorData.FromJson<EmailEnquiryData>();
            }
            // A ';' in ToEmail means several recipients, so a single display name would mislead
            // and is blanked.
            if (o.ToEmail.Contains(';'))
            {
                o.ToDisplayName = string.Empty;
            }
            
            // Body is overwritten with the comment id so the _CommentMeta view receives that id
            // through this model.
            o.Body = commentId.ToString();

            return JsonSuccess(RenderPartialViewToString(this, "~/Views/Item/_CommentMeta.cshtml", o));
        }
        
        #endregion

        #region Item Action functions

        /// <summary>
        /// Builds the previous/next navigator for the current issue within the filter last used on
        /// the current card. It falls back to a project filter for this user and project when the
        /// session holds none.
        /// </summary>
        public ActionResult GetFilterNavigator()
        {
            int total = 0, currentOffset = 0;
            // Asks for one issue on each side, so GetSurrounding returns up to three items, plus
            // the current offset and the total count through the out parameters.
            int surrounding = 1;

            IssuesFilter filter = HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentIssue.Entity.ProjectId));

            filter = ItemFilterManager.TransformFilter(filter);

            List<Issue> items = IssueManager.GetSurrounding(filter, CurrentIssue.Entity.Id, surrounding, out currentOffset, out total);

            ViewIssueModel model = new ViewIssueModel();

            model.Issue = CurrentIssue;
            model.WorkspaceId = CurrentCard.Id;
            // FilterProjectId is read from the model after Issue and WorkspaceId are set, and its
            // project code is used by the navigator view.
            model.FilterProjectCode = ProjectManager.Get(model.FilterProjectId).Entity.Code;

            var index = items.FindIndex(s => s.Id == CurrentIssue.Entity.Id);

            if (index != -1)
            {
                // With surrounding = 1 a full window has 3 items: [prev, current, next], so
                // indexes 0 and 2 are used. With only 2 items the current one is either first,
                // giving just a next link from items[1], or second, giving just a previous link
                // from items[index - 1].
                if (items.Count == (surrounding * 2) + 1)
                {
                    model.PreviousIssue = items[surrounding - 1];
                    model.NextIssue = items[surrounding + 1];
                }
                else if (items.Count > 1)
                {
                    // If first in the list, just do next
                    if (index == 0)
                    {
                        model.NextIssue = items[1];
                    }
                    else
                    {
                        model.PreviousIssue = items[index - 1];
                    }
                }

                // Neighbours are reloaded to confirm they still exist and to fetch their project.
                // Tag1 is reused to carry the project code for building the link, and an issue
                // that no longer loads drops its link.
                if (model.PreviousIssue != null)
                {
                    var issueDto = IssueManager.Get(model.PreviousIssue.Id, true);
                    if (issueDto == null)
                    {
                        model.PreviousIssue = null;
                    }
                    else
                    {
                        model.PreviousIssue.Tag1 = issueDto.Project.Code;
                        model.PreviousIssue.ProjectId = issueDto.Entity.ProjectId;
                    }
                }
                if (model.NextIssue != null)
                {
                    var issueDto = IssueManager.Get(model.NextIssue.Id, true);
                    if (issueDto == null)
                    {
                        model.NextIssue = null;
                    }
                    else
                    {
                        model.NextIssue.Tag1 = issueDto.Project.Code;
                        model.NextIssue.ProjectId = issueDto.Entity.ProjectId;
                    }
                }
            }

            // The total and the 0-based or 1-based offset come straight from GetSurrounding and
            // are shown as the position within the filtered list.
            model.TotalIssues = total;
            model.CurrentIssueLocation = currentOffset;

            return Content(RenderPartialViewToString(this, "~/Views/Item/_Navigator.cshtml", model));
        }

        /// <summary>
        /// Deletes an issue and returns the issues-page URL plus refreshed navigation cards. A
        /// non-zero issueprojectid swaps the entity of UserContext.Project before the permission
        /// checks run.
        /// </summary>
        public ActionResult DeleteIssue(int issueId, int issueprojectid )
        {
            IssueDto issueDto = IssueManager.Get(issueId);
            ProjectDto project = new ProjectDto();
            if(issueprojectid != 0)
            {
                project = ProjectManager.Get(issueprojectid);
                UserContext.Project.Entity = project.Entity;
            }

            // The delete runs only when the user can see and delete the item and the issue loaded.
            // Otherwise the code still falls through and returns a success response with the
            // refreshed cards.
            if (CanSeeItem() && CanDeleteItem() && issueDto != null)
            {
                BeginTransaction();

                // Before deletion, recent-action entries pointing at this issue are removed from
                // the reporter's settings. The reporter is loaded by the ReportedBy id.
                UserDto reporter = UserManager.Get(issueDto.Entity.ReportedBy);
                UserSettings userSettings = reporter.GetSettings();
                userSettings.Actions.RemoveAll(a => a.EntityId == issueId);
                UserManager.UpdateSettings(reporter.Entity.Id, userSettings);
                IssueManager.Delete(issueId);
                // This action commits explicitly, after both the settings update and the issue
                // delete.
                CommitTransaction();
            }

            var model = new BaseModel();
            // The navigation card cache is invalidated so that GetUser reloads the current user's
            // saved cards instead of returning stale ones.
            Cache.NavigationCards.Invalidate();
            model.SavedCards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id);
            // The project audit entry is written whether or not the delete branch ran.
            LogProjectAudit(AreaVisibility.Issues, UserAction.Delete, issueId.ToString());

            return JsonSuccess(new { Url = NavigationHelper.GetIssuesPageUrl(CurrentCard.Id, UserContext.Url), Id = issueId, Result = RenderPartialViewToString(this, "AppNavCards", model) });
        }

        #endregion

        #region Item Comment functions

        /// <summary>
        /// Renders the comments section without the comment editor. It returns an error when the
        /// issue has no comments, which tells the client there is nothing to draw.
        /// </summary>
        public ActionResult GetComments()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanSeeItemAttribute(ItemAction.View, ItemAttributeVisibility.Comments))
            {
                return JsonNoPermissions();
            }

            if (CurrentIssue.Comments.Count == 0)
            {
                return JsonError();
            }

            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            issueModel.RenderCommentEditor = false;
            // The model's indexer is used to force the Comments attribute on, so the view renders
            // them.
            issueModel[ItemAttributeVisibility.Comments] = true;

            issueModel.Groups = new SelectList(GroupsHelper.GetUserSelectableGroups(CurrentUser), "Key", "Value", 1);

            return JsonSuccess(RenderPartialViewToString(this, "~/Views/Item/IssueComments.cshtml", issueModel));
        }

        [HttpGet]
        public ActionResult DeleteComment(int commentId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            // Loads the comment by id. The visibility check below runs against the current issue
            // using this loaded comment.
            var dto = IssueManager.IssueCommentGet(commentId);
            var items = new List<Pair<string, string>>();

            if (dto != null)
            {
                // Deleting requires the comment to be visible and Delete permission scoped to this
                // comment id.
                if (!PermissionsManager.CanSeeComment(CurrentIssue, dto) || !CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.Comments, commentId))
                {
                    return JsonNoPermissions();
                }

                BeginTransaction();
                IssueManager.IssueCommentDelete(commentId);
                UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
                UserContext.Project = ProjectManager.Get(UserContext.Issue.Entity.ProjectId);

                var history = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
                items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", history)));
                // History and touch info are refreshed after a delete. The comment row is removed
                // on the client using the returned Id.
                items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", history)));

                return JsonSuccess(new { Id = commentId, Result = items });
            }

            return JsonError("Unable to find file");
        }

        [HttpPost]
        //NOTE: Do not add caching ( OutputCacheLocation.None ) to post requests as IE10 returns cache data - suspect all browsers would cache
        [OutputCache(Duration = 0, NoStore = true, Location = OutputCacheLocation.None)]
        public ActionResult AddComment(int issueId, string items)
        {
            // Creates a comment on issueId and optionally copies it to other issues. The items
            // argument is a comma-separated list of issue ids.
            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Comments))
            {
                return JsonNoPermissions();
            }

            IssueComment comment = new IssueComment();
            List<Pair<string, string>> displayItems = new List<Pair<string, string>>();
            comment.IssueId = issueId;
            comment.ProjectId = CurrentIssue.Entity.ProjectId;
            // The comment body comes from the form field commentsWysiwygContent. Request
            // validation is off for this controller, so it may contain markup.
            comment.Comment = Request.Form["commentsWysiwygContent"];
            comment.UserId = CurrentUser.Entity.Id;
            comment.Fullname = CurrentUser.Entity.Fullname;

            // IsValidForCreate rejects the comment before any visibility or file handling happens.
            // The missing-data resource key is returned as the error.
            if (!comment.IsValidForCreate())
            {
                return JsonError(ResourceKeys.MissingData);
            }

            // Visibility resolves as follows: "-1" means Public; any non-zero integer is taken as
            // the visibility value; 0 or a value that ToInt turns into 0 also falls back to
            // Public. For example "3" gives 3 and "" gives Public.
            if (Request.Form["Visibility"] == "-1")
            {
                comment.Visibility = (int)CommentVisibility.Public;
            }
            else
            {
                int visibility = Request.Form["Visibility"].ToInt();
                if (visibility != 0)
                {
                    comment.Visibility = visibility;
                }
                else
                {
                    comment.Visibility = (int)CommentVisibility.Public;
                }
            }

            // Every uploaded file becomes an attachment on the comment and is read fully into
            // memory. The attachments are saved by IssueCommentCreate together with the comment.
            if (Request.Files != null && Request.Files.Count > 0)
            {
                comment.Attachments = new List<IssueAttachment>();
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    IssueAttachment attachment = new IssueAttachment();
                    attachment.IssueId = issueId;
                    attachment.ProjectId = CurrentIssue.Entity.ProjectId;
                    attachment.Name = Request.Files[i].FileName;
                    attachment.ContentLength = (int)Request.Files[i].InputStream.Length;
                    attachment.ContentType = Request.Files[i].ContentType;
                    byte[] file = new byte[attachment.ContentLength];
                    Request.Files[i].InputStream.Read(file, 0, attachment.ContentLength);
                    attachment.Content = file;
                    comment.Attachments.Add(attachment);
                }
            }

            // The comment and any copies share the transaction opened here. Only an
            // OperationCanceledException leads to an explicit rollback.
            BeginTransaction();

            try
            {
                IssueManager.IssueCommentCreate(comment);
                // The issue is reloaded after the create so the rendered comments, history and
                // touch info include the new comment.
                UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

                var issueModel = new ViewIssueModel(CurrentIssue);

                issueModel.Groups = new SelectList(GroupsHelper.GetUserSelectableGroups(CurrentUser), "Key", "Value", 1);

                var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);
                displayItems.Add(new Pair<string, string>(ItemAttributeVisibility.Comments.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueComments.cshtml", model)));
                displayItems.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));//Copy comments refreshes both, so need to refresh both.
                displayItems.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));//Copy comments refreshes both, so need to refresh both.

                // The response is built before any copies are made, so it describes only the issue
                // being viewed. Its markup characters are escaped because it is returned as
                // text/html.
                var response = new { Success = true, Id = CurrentIssue.Id, Result = displayItems }.ToJson().Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");

                if (items.HasValue())
                {
                    // Each target id other than the source issue is loaded and must allow comment
                    // creation on its own project. Ids that fail either check are skipped
                    // silently.
                    var ids = items.ToIntList(',');
                    foreach (int id in ids)
                    {
                        if (id != issueId)
                        {
                            IssueDto selectedItem = IssueManager.Get(id);
                            if (selectedItem != null && PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Comments, selectedItem.Project, selectedItem, 0))
                            {
                                //NOTE: Copy comment and attachments as it was modified by create
                                comment.ProjectId = selectedItem.Entity.ProjectId;
                                // The same comment object is reused for each target. Its issue and
                                // project are repointed and Id is reset to 0 so the next create
                                // inserts a new row instead of touching the previous one.
                                comment.IssueId = selectedItem.Entity.Id;
                                comment.Id = 0;

                                if (comment.Attachments != null && comment.Attachments.Count > 0)
                                {
                                    foreach (var attachment in comment.Attachments)
                                    {
                                        // The attachments carried by the comment are repointed the
                                        // same way, with Id and CommentId reset to 0, so each copy
                                        // gets its own attachment rows.
                                        attachment.IssueId = id;
                                        attachment.ProjectId = selectedItem.Entity.ProjectId;
                                        attachment.Id = 0;
                                        attachment.CommentId = 0;
                                    }
                                }

                                IssueManager.IssueCommentCreate(comment);
                            }
                        }
                    }
                }

                return Content(response, "text/html");
            }
            catch (OperationCanceledException e)
            {
                // Rolls back everything in this request, including copies already created, and
                // returns the cancellation message.
                RollbackTransaction();
                return JsonError(e.Message);
            }
        }

        [HttpPost]
        //NOTE: Do not add caching ( OutputCacheLocation.None ) to post requests as IE10 returns cache data - suspect all browsers would cache
        [OutputCache(Duration = 0, NoStore = true, Location = OutputCacheLocation.None)]
        public ActionResult UpdateComment(int commentId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Edit, ItemAttributeVisibility.Comments, commentId))
            {
                return JsonNoPermissions();
            }

            IssueCommentDto dto = IssueManager.IssueCommentGet(commentId);

            // A missing form field becomes an empty string, so the validity check below sees empty
            // content rather than null.
            dto.Entity.Comment = Request.Form["commentsWysiwygContent"] ?? string.Empty;

            var items = new List<Pair<string, string>>();

            if (!dto.Entity.IsValidForCreate())
            {
                // This failure is sent as JSON with a text/html content type, matching the
                // form-post responses these actions return.
                return Json(new { Success = false, Message = ResourceKeys.MissingData }, "text/html");
            }

            // Visibility uses the same rules as AddComment: "-1", 0 or an unparsable value give
            // Public, and any other integer is used as given.
            if (Request.Form["Visibility"] == "-1")
            {
                dto.Entity.Visibility = (int)CommentVisibility.Public;
            }
            else
            {
                int visibility = Request.Form["Visibility"].ToInt();
                if (visibility != 0)
                {
                    dto.Entity.Visibility = visibility;
                }
                else
                {
                    dto.Entity.Visibility = (int)CommentVisibility.Public;
                }
            }

            if (Request.Files != null && Request.Files.Count > 0)
            {
                // Uploaded files replace the entity's Attachments list with new attachments bound
                // to the current issue. What happens to existing attachments is up to
                // IssueCommentUpdate.
                dto.Entity.Attachments = new List<IssueAttachment>();
                for (int i = 0; i < Request.Files.Count; i++)
                {
                    IssueAttachment attachment = new IssueAttachment();
                    attachment.IssueId = CurrentIssue.Entity.Id;
                    attachment.ProjectId = CurrentIssue.Entity.ProjectId;
                    attachment.Name = Request.Files[i].FileName;
                    attachment.ContentLength = (int)Request.Files[i].InputStream.Length;
                    attachment.ContentType = Request.Files[i].ContentType;
                    byte[] file = new byte[attachment.ContentLength];
                    Request.Files[i].InputStream.Read(file, 0, attachment.ContentLength);
                    attachment.Content = file;
                    dto.Entity.Attachments.Add(attachment);
                }
            }

            BeginTransaction();

            IssueManager.IssueCommentUpdate(dto.Entity);
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            issueModel.Groups = new SelectList(GroupsHelper.GetUserSelectableGroups(CurrentUser), "Key", "Value", 1);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            items.Add(new Pair<string, string>(ItemAttributeVisibility.Comments.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueComments.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));//Update comments refreshes both, so need to refresh both.
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            // The response carries refreshed comments, history and touch info with markup
            // characters escaped for the text/html content type.
            var response = new { Success = true, Id = CurrentIssue.Id, Result = items }.ToJson().Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");
            return Content(response, "text/html");
        }

        #endregion

        #region Item Dependency functions

        [HttpGet]
        public ActionResult GetIssueDropdown(int? issueId, string term, string itemAction)
        {
            List<IssueDto> issues;
            if (itemAction == "dependency")
            {
                //Get dependency table issues
                issues = IssueManager.GetIssues(term, false);
                //Remove self
                if (issues.Any() && issueId.HasValue)
                {
                    // For dependencies the search passes false as the second argument, and the
                    // item being edited is excluded so it cannot depend on itself.
                    issues = issues.FindAll(i => i.Id != issueId && issueId.HasValue);
                }
            }
            else if (itemAction == "link")
            {
                issues = IssueManager.GetIssues(term);
                //Remove self
                if (issues.Any() && issueId.HasValue)
                {

                    // For links the current issue is loaded so that itself and every issue it
                    // already links to can be excluded from the suggestions.
                    var issue = IssueManager.Get(issueId.Value);
                    issues = issues.FindAll(s => s.Id != issueId.Value && !issue.Links.Any(i => i.OtherIssue.Entity.Id == s.Entity.Id));
                }
            }
            else
            {
                issues = IssueManager.GetIssues(term);
            }

            // Each suggestion uses the title as the display value and the issue key as the key.
            return JsonSuccess(issues.Select(i => new { Value = i.Title, Key = i.IssueKey }));
        }

        [HttpGet]
        public ActionResult AddDependency(int issueId, int parentIssueId, string childIssueKey)
        {
            BeginTransaction();
            // The child may be given as an issue key or as a plain numeric id. When key parsing
            // yields 0 the text is parsed as a number.
            int childissueId = IssueHelper.GetIssueId(childIssueKey);
            if (childissueId == 0)
                childissueId = childIssueKey.ToInt();

            var parentDto = IssueManager.Get(parentIssueId);

            // The parent must be visible and allow creating dependencies. The child only needs to
            // be visible to the user.
            if (parentDto == null || !PermissionsManager.CanSeeItem(parentDto.Project, parentDto))
            {
                return JsonNoPermissions();
            }

            if (!(parentDto != null && PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Dependencies, parentDto.Project, parentDto, 0)))
            {
                return JsonNoPermissions();
            }

            var dto = IssueManager.Get(childissueId);

            if (dto == null || !PermissionsManager.CanSeeItem(dto.Project, dto))
            {
                return JsonNoPermissions();
            }

            IssueManager.AddDependency(parentIssueId, childissueId);

            // The viewed issue is evicted from the cache and reloaded before rendering, so the new
            // dependency shows up.
            IssueManager.RemoveFromCache(issueId);
            var items = new List<Pair<string, string>>();
            UserContext.Issue = IssueManager.Get(issueId);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Dependencies.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueDependencies.cshtml", model)));
            // History is included only when the viewed issue is the parent. ReloadIssueId tells
            // the client to refresh the child as well.
            if (issueId == parentIssueId)
            {
                items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            }
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Result = true, ReloadSelf = issueId, ReloadIssueId = childissueId, Items = items });
        }

        [HttpGet]
        public ActionResult RenderDependencies()
        {
            // Re-renders the dependencies section and the item navigation for the current issue
            // without changing anything.
            var items = new List<Pair<string, string>>();
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Dependencies.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueDependencies.cshtml", model)));
            items.Add(new Pair<string, string>("ItemNav", RenderPartialViewToString(this, "~/Views/Item/ItemNav.cshtml", model)));

            return JsonSuccess(new { ReloadIssueId = CurrentIssue.Entity.Id, Items = items });
        }

        [HttpGet]
        public ActionResult DeleteDependency(int issueId, int removeIssueId)
        {
            BeginTransaction();
            var dto = IssueManager.Get(removeIssueId);

            if (dto == null || !PermissionsManager.CanSeeItem(dto.Project, dto))
            {
                return JsonNoPermissions();
            }

            //Delete the dependency between us
            if (dto.Entity.ParentIssueId.HasValue)
            {
                var parentDto = IssueManager.Get(dto.Entity.ParentIssueId.Value);

                if (parentDto == null || !PermissionsManager.CanSeeItem(parentDto.Project, parentDto))
                {
                    return JsonNoPermissions();
                }

                if (!(parentDto != null && PermissionsManager.CanDoAction(UserAction.Delete, ItemAttributeVisibility.Dependencies, parentDto.Project, parentDto, 0)))
                {
                    return JsonNoPermissions();
                }

                // RemoveDependency takes only the child id, since each issue has a single
                // ParentIssueId.
                IssueManager.RemoveDependency(removeIssueId);
            }
            else
            {
                return JsonNoPermissions();
            }

            // The viewed issue is reloaded from a cleared cache and its dependencies, touch info
            // and history are re-rendered.
            IssueManager.RemoveFromCache(issueId);
            var items = new List<Pair<string, string>>();
            UserContext.Issue = IssueManager.Get(issueId);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Dependencies.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueDependencies.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));

            return JsonSuccess(new { ReloadIssueId = issueId, Items = items });
        }

        #endregion

        #region Item Link functions

        [HttpGet]
        public ActionResult AddLink(string linkIssueKey, int linkType)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Links))
            {
                return JsonNoPermissions();
            }

            BeginTransaction();

            var items = new List<Pair<string, string>>();


            int issueId2;

            //Check against 'self'
            if (CurrentIssue.IssueKey != linkIssueKey)
            {
                BeginTransaction();
                // Resolving the target takes up to three tries: parse it as an issue key, then as
                // a plain number, then from a combined key-and-title string. The first non-zero
                // result wins.
                issueId2 = IssueHelper.GetIssueId(linkIssueKey);
                if (issueId2 == 0)
                {
                    issueId2 = linkIssueKey.ToInt();
                }
                if (issueId2 == 0)
                {
                    issueId2 = IssueHelper.GetIssueIdFromKeyAndTitle(linkIssueKey);
                }

                var issueDto = IssueManager.Get(issueId2);

                // The target must exist and be visible to the user. Create permission on links was
                // checked earlier against the current issue only.
                if (issueDto == null || !PermissionsManager.CanSeeItem(issueDto.Project, issueDto))
                {
                    return JsonNoPermissions();
                }

                IssueManager.IssueLinkCreate(CurrentIssue.Id, issueId2, linkType);

                // After the link is created, the cached copy of the current issue is dropped and
                // reloaded, then links, history and touch info are rendered.
                IssueManager.RemoveFromCache(CurrentIssue.Id);
                UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

                var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
                items.Add(new Pair<string, string>(ItemAttributeVisibility.Links.ToString(), RenderPartialViewToString(this, "~/Views/Item/_SeeAlso.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));
            }
            else
            {
                issueId2 = CurrentIssue.Id;
            }

            // Related holds the target id, or the current issue's id when the self-link case
            // returned without creating anything.
            return JsonSuccess(new { Id = CurrentIssue.Id, Related = issueId2, Result = items });
        }

        [HttpGet]
        public ActionResult DeleteLink(int linkIssueId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.Links))
            {
                return JsonNoPermissions();
            }

            var issue = IssueManager.Get(linkIssueId);
            if (issue == null || !PermissionsManager.CanSeeItem(issue.Project, issue))
            {
                return JsonNoPermissions();
            }

            BeginTransaction();
            IssueManager.IssueLinkDelete(CurrentIssue.Id, linkIssueId);

            var items = new List<Pair<string, string>>();

            IssueManager.RemoveFromCache(CurrentIssue.Id);
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Links.ToString(), RenderPartialViewToString(this, "~/Views/Item/_SeeAlso.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, Result = items });
        }

        #endregion

        #region Item Follow functions

        [HttpGet]
        public ActionResult GetUsersDropdown(string term = "")
        {
            var users = UserManager.GetUsers(term);

            return JsonSuccess(users.Select(u => new { Value = u.Firstname + " " + u.Surname, Key = u.Id }));
        }

        [HttpPost]
        public ActionResult AddWatcher(int issueId, string email)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!email.IsEmail() || !CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Watchers))
            {
                return JsonNoPermissions();
            }

            int id = 0;
            var items = new List<Pair<string, string>>();

            var delete = false;
            BeginTransaction();

            // Watchers are read for the issueId argument, while a new watcher is created on the
            // current issue.
            var watchers = GeminiContext.IssueWatchers.GetAll(issueId);

            // Addresses are compared case-insensitively, so differing letter case counts as the
            // same watcher and triggers removal.
            var watcher = watchers.Find(w => email.Equals(w.Email, StringComparison.InvariantCultureIgnoreCase));
            if (watcher != null)
            {
                delete = true;
                IssueManager.WatcherDelete(watcher.Id);
            }

            if (!delete)
            {
                // UserId in the response is the new watcher's id when one was added and 0 when one
                // was removed.
                id = IssueManager.WatcherCreate(CurrentIssue.Entity.Id, null, email).Entity.Id;
            }

            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Watchers.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueWatchers.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, UserId = id, Result = items });
        }

        [HttpPost]
        public ActionResult AddWatchers()
        {
            var items = Request.Form["items[]"];
            if (!items.HasValue())
            {
                return JsonNoPermissions();
            }

            var issueids = items.ToIntList(',');
            BeginTransaction();
            foreach (var issueid in issueids)
            {
                var delete = false;
                var dto = IssueManager.Get(issueid);

                if (dto != null && PermissionsManager.CanSeeItem(dto.Project, dto) &&
                    PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.Watchers, dto.Project, dto, 0))
                {

                    // GetWatchers returns the user ids watching the issue. Membership decides
                    // between removing and adding for this issue only.
                    var users = dto.Entity.GetWatchers();
                    if (users.Contains(CurrentUser.Entity.Id))
                    {
                        delete = true;
                        IssueManager.WatcherDelete(CurrentUser.Entity.Id, issueid);
                    }

                    if (!delete)
                    {
                        IssueManager.WatcherCreate(issueid, CurrentUser.Entity.Id, null);
                    }
                }
            }

            // The message is assembled from two resource strings joined by a space, regardless of
            // how many issues changed.
            return JsonSuccess(GetResource(ResourceKeys.FollowUnfollow, Resourcing.None) + ' ' + GetResource(ResourceKeys.Successful, Resourcing.None));
        }

        [HttpGet]
        public ActionResult AddWatcher(int issueId, int userId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            // The Create check is skipped when userId is 0, so a user who can see the item can
            // always follow or unfollow it for themselves.
            if (userId != 0 && !CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Watchers))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();

            var delete = false;
            BeginTransaction();
            if (userId == 0)
            {
                userId = CurrentUser.Entity.Id;
                var users = IssueManager.Get(issueId).Entity.GetWatchers();
                if (users.Contains(userId))
                {
                    delete = true;
                    IssueManager.WatcherDelete(userId, issueId);
                }
            }

            if (!delete)
            {
                // Reached for any explicit userId and for self-follow when not already watching.
                // The watcher is always created on the current issue.
                IssueManager.WatcherCreate(CurrentIssue.Entity.Id, userId, null);
            }

            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Watchers.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueWatchers.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, UserId = userId, Result = items });
        }

        [HttpGet]
        public ActionResult DeleteWatcher(int userid)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.Watchers))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();

            BeginTransaction();
            IssueManager.WatcherDelete(userid, CurrentIssue.Id);

            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Watchers.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueWatchers.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, Result = items });
        }

        [HttpPost]
        public ActionResult DeleteWatcher(string email)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.Watchers))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();

            var watchers = GeminiContext.IssueWatchers.GetAll(CurrentIssue.Id);

            var watcher = watchers.Find(w => email.Equals(w.Email, StringComparison.InvariantCultureIgnoreCase));
            if (watcher == null)
            {
                return JsonNoPermissions();
            }
            BeginTransaction();

            IssueManager.WatcherDelete(watcher.Id);

            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Watchers.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueWatchers.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, Result = items });
        }

        #endregion

        #region Item Pin Job functions

        /// <summary>
        /// Toggles pins for a list of issue ids. Ids already pinned are unpinned without further
        /// checks, and unpinned ids are pinned only when the issue loads and is visible.
        /// </summary>
        private ActionResult TogglePinsInternal(List<int> issues)
        {
            var user = UserContext.User.GetSettings();
            var savedItems = new List<UserSettings.Action>();
            var delete = new List<int>();

            foreach (var issueId in issues)
            {
                // The pinned state is read once from the settings loaded at the start, so an id
                // appearing twice in the list is judged against the same starting state.
                if (user.Pinned.Any(p => p.EntityId == issueId))
                {
                    delete.Add(issueId);
                }
                else
                {
                    var issue = IssueManager.Get(issueId);

                    if (issue != null && PermissionsManager.CanSeeItem(issue.Project, issue))
                    {
                        var item = new UserSettings.Action();
                        item.EntityId = issue.Id;
                        // Each pin stores a label of the form "key title" and a URL to the issue
                        // page built for the current card.
                        item.Label = string.Format("{0} {1}", issue.IssueKey, issue.Title);
                        item.Url = NavigationHelper.GetIssuePageUrl(issue.Project.Id,
                                                                    issue.EscapedProjectCode, issue.Id,
                                                                    UserContext.Card.Id, String.Empty,
                                                                    issue.AsOf);

                        savedItems.Add(item);
                    }
                }
            }

            // Removals and additions are sent as two batches after the loop, so the settings are
            // written at most twice.
            if (delete.Any())
            {
                UserManager.RemovePins(CurrentUser.Entity.Id, delete);
            }

            if (savedItems.Any())
            {
                UserManager.AddPins(CurrentUser.Entity.Id, savedItems);
            }

            return
                JsonSuccess(new
                {
                    Result = GetResource(ResourceKeys.PinUnPin, Resourcing.None) + ' ' + GetResource(ResourceKeys.Successful, Resourcing.None),
                    PinCount = UserContext.User.GetSettings().Pinned.Count
                });
        }

        [HttpPost]
        public ActionResult TogglePins()
        {
            var items = Request.Form["items[]"];
            if (items.IsEmpty())
            {
                return JsonNoPermissions();
            }

            var issues = items.ToIntList(',');
            BeginTransaction();

            return TogglePinsInternal(issues);
        }

        [HttpGet]
        public ActionResult TogglePin(int itemId)
        {
            if (itemId == 0)
            {
                return JsonNoPermissions();
            }

            return TogglePinsInternal(new List<int>() { itemId });
        }

        #endregion

        #region Item Widget functions

        [HttpGet]
        public ActionResult GetSourceControlPopup()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.SourceControl))
            {
                return JsonNoPermissions();
            }

            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            var popup = RenderPartialViewToString(this, "~/Views/Item/EditSourceControl.cshtml", model);

            return Json(new JsonResponse { Success = true, Message = String.Empty, Result = new { Popup = popup } });
        }

        [HttpPost]
        public ActionResult AddSourceControl()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.SourceControl))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();
            var file = new SourceControlFile();
            // Missing form fields become empty strings, so the new record never carries null name,
            // path or repository.
            file.Name = Request.Form["sc-file-name"] ?? string.Empty;
            file.Path = Request.Form["sc-file-path"] ?? string.Empty;
            file.Repository = Request.Form["sc-repository"] ?? string.Empty;
            file.IssueId = CurrentIssue.Id;
            BeginTransaction();

            var f = IssueManager.SourceControlFileCreate(file);
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            ViewIssueModel issueModel = new ViewIssueModel();
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            items.Add(new Pair<string, string>(ItemAttributeVisibility.SourceControl.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueSourceControl.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            // AttachmentId holds the id of the created source-control record so the client can
            // refer to it.
            return JsonSuccess(new { Id = CurrentIssue.Id, AttachmentId = f.Id, Result = items });
        }

        [HttpGet]
        public ActionResult DeleteSourceControl(int scid)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.SourceControl))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();

            BeginTransaction();
            IssueManager.SourceControlFileDelete(scid);
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

            ViewIssueModel issueModel = new ViewIssueModel();
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            items.Add(new Pair<string, string>(ItemAttributeVisibility.SourceControl.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueSourceControl.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, Result = items });
        }

        [HttpGet]
        public ActionResult GetTimeEntryPopup(int timeid)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.TimeEntries) 
                && !CanDoItemAction(UserAction.Edit, ItemAttributeVisibility.TimeEntries))
            {
                return JsonNoPermissions();
            }

            var timeManager = new TimeTrackingManager(Cache, UserContext, GeminiContext);
            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            if (timeid > 0)
            {
                // For an existing entry, the resource list is built from the entry's project and
                // preselects its user. Time types come from the issue's project template and
                // preselect the entry's type.
                model.TimeEntry = timeManager.Get(timeid);
                model.Resource = new SelectList(UserManager.GetProjectResources(model.TimeEntry.Entity.ProjectId).Select(p => p.Entity).ToList(), "Id", "Fullname", model.TimeEntry.Entity.UserId);
                model.TimeTypes = new SelectList(MetaManager.TimeTypeGetAll(model.Issue.Project.TemplateId), "Id", "Label", model.TimeEntry.Entity.TimeTypeId);

                //If we have edit permission and the comment is required, make it required
                if (PermissionsManager.CanDoAction(UserAction.Edit, ItemAttributeVisibility.TimeEntries, CurrentIssue.Project, CurrentIssue, 0) &&
                    PermissionsManager.IsFieldRequired(ItemAction.Edit, CurrentIssue, ItemAttributeVisibility.TimeEntries))
                {
                    model.IsTimeCommentRequired = true;
                }
            }
            else
            {
                // For a new entry with no selectable resources, the current user becomes the only
                // choice.
                if (model.Resource.Count() == 0)
                {
                    var selectedItem = new SelectListItem() { Selected = true, Value = CurrentUser.Entity.Id.ToString(), Text = CurrentUser.Entity.Fullname };
                    var selectList = new List<SelectListItem>();
                    selectList.Add(selectedItem);
                    model.Resource = new SelectList(selectList, "Value", "Text", CurrentUser.Entity.Id);
                }

                // The blank entry defaults to the current date and time, zero hours, zero minutes
                // and an empty comment.
                model.TimeEntry.Entity.EntryDate = DateTime.Now;
                model.TimeEntry.Entity.Hours = 0;
                model.TimeEntry.Entity.Minutes = 0;
                model.TimeEntry.Entity.Comment = String.Empty;

                var user = new UserManager(GeminiApp.Cache(), UserContext, GeminiContext);

                //If we have create permission and the comment is required, make it required
                if (PermissionsManager.CanDoAction(UserAction.Create, ItemAttributeVisibility.TimeEntries, CurrentIssue.Project, CurrentIssue, 0) &&
                    PermissionsManager.IsFieldRequired(ItemAction.Create, CurrentIssue, ItemAttributeVisibility.TimeEntries))
                {
                    // The comment is flagged as required only when the user can create entries and
                    // the template marks the field as required on create. The edit path above does
                    // the same for edit.
                    model.IsTimeCommentRequired = true;
                }
            }

            var popup = RenderPartialViewToString(this, "~/Views/Item/EditTimeEntry.cshtml", model);

            return Json(new JsonResponse { Success = true, Message = String.Empty, Result = new { Popup = popup } });
        }

        [HttpGet]
        public ActionResult GetCommentsEditorPopup()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }


            if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.Comments))
            {
                return JsonNoPermissions();
            }

            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);
            model.Controller = "items";
            model.PageType = ProjectTemplatePageType.EditItem;

            var popup = RenderPartialViewToString(this, "~/Views/Item/EditCommentsEditor.cshtml", model);
            return Json(new JsonResponse { Success = true, Message = String.Empty, Result = new { Popup = popup } });
        }
        [HttpPost]
        public ActionResult AddTimeEntry()
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            var id = Request.Form["id"].ToInt();
            var comment = Request.Form["issueTimeComment"] ?? string.Empty;
            if (id > 0)
            {
                if (!CanDoItemAction(UserAction.Edit, ItemAttributeVisibility.TimeEntries))
                {
                    return JsonNoPermissions();
                }

                //Cannot go null
                if (comment == string.Empty && PermissionsManager.IsFieldRequired(ItemAction.Edit, CurrentIssue, ItemAttributeVisibility.TimeEntries))
                {
                    return JsonError("Comment is required.");
                }
            }
            else
            {
                if (!CanDoItemAction(UserAction.Create, ItemAttributeVisibility.TimeEntries))
                {
                    return JsonNoPermissions();
                }

                if (comment == string.Empty && PermissionsManager.IsFieldRequired(ItemAction.Create, CurrentIssue, ItemAttributeVisibility.TimeEntries))
                {
                    return JsonError("Comment is required.");
                }
            }

            var items = new List<Pair<string, string>>();
            // The entry date is the posted date plus the current time of day. For example a date
            // posted for midnight, saved at 14:30, is stored at 14:30 on that date. Hours,
            // minutes, user and time type fall back to 0 when ToInt cannot parse them.
            var item = new IssueTimeTracking()
             {
                 Id = id,
                 IssueId = CurrentIssue.Id,
                 ProjectId = CurrentIssue.Entity.ProjectId,
                 Comment = comment,
                 EntryDate = Convert.ToDateTime(Request.Form["issueTimeEntryDate"]).Add(DateTime.Now.TimeOfDay),
                 Hours = Request.Form["issueTimeEntryHours"].ToInt(),
                 Minutes = Request.Form["issueTimeEntryMinute"].ToInt(),
                 UserId = Request.Form["issueTimeResource"].ToInt(),

                 TimeTypeId = Request.Form["issueTimeTimeType"].ToInt()
             };

            try
            {
                // When the entry fails IsValidForCreate, nothing is saved and no transaction is
                // opened, yet the sections below are still rendered and success is returned.
                if (item.IsValidForCreate())
                {
                    BeginTransaction();

                    var manager = new TimeTrackingManager(Cache, UserContext, GeminiContext);

                    if (item.Id > 0)
                    {
                        manager.Update(item);
                    }
                    else
                    {
                        manager.Create(item);
                    }
                }

                // Time changes can affect progress, dependencies and attribute values, so six
                // sections are re-rendered from a reloaded issue.
                IssueManager.RemoveFromCache(CurrentIssue.Id);
                UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);

                var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());
                items.Add(new Pair<string, string>(ItemAttributeVisibility.TimeEntries.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueTimeEntries.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.Dependencies.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueDependencies.cshtml", model)));
                items.Add(new Pair<string, string>("AttributePane", RenderPartialViewToString(this, "~/Views/Item/ItemAttributesPane.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.ProgressPane.ToString(), RenderPartialViewToString(this, "~/Views/Item/_ProgressInfo.cshtml", model)));
                items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

                // TimeId is the posted id for updates. For creates it depends on whether
                // manager.Create sets the new id on the entry.
                return JsonSuccess(new { Id = CurrentIssue.Id, TimeId = item.Id, Result = items });
            }
            catch (OperationCanceledException e)
            {
                return JsonError(e.Message);
            }

        }

        [HttpGet]
        public ActionResult DeleteTimeEntry(int timeId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            if (!CanDoItemAction(UserAction.Delete, ItemAttributeVisibility.TimeEntries))
            {
                return JsonNoPermissions();
            }

            var items = new List<Pair<string, string>>();

            BeginTransaction();
            var manager = new TimeTrackingManager(Cache, UserContext, GeminiContext);

            try
            {
                manager.Delete(timeId);
            }
            catch (OperationCanceledException e)
            {
                return JsonError(e.Message);
            }

            IssueManager.RemoveFromCache(CurrentIssue.Id);
            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());

            items.Add(new Pair<string, string>(ItemAttributeVisibility.TimeEntries.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueTimeEntries.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.History.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueHistory.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.Dependencies.ToString(), RenderPartialViewToString(this, "~/Views/Item/IssueDependencies.cshtml", model)));
            items.Add(new Pair<string, string>("AttributePane", RenderPartialViewToString(this, "~/Views/Item/ItemAttributesPane.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.ProgressPane.ToString(), RenderPartialViewToString(this, "~/Views/Item/_ProgressInfo.cshtml", model)));
            items.Add(new Pair<string, string>(ItemAttributeVisibility.TouchInfo.ToString(), RenderPartialViewToString(this, "~/Views/Item/_TouchInfo.cshtml", model)));

            return JsonSuccess(new { Id = CurrentIssue.Id, Result = items });
        }

        #endregion

        #region Item Copy functions

        [HttpGet]
        public ActionResult CopyIssuePopup(int newprojectid = 0)
        {
            if (!CanSeeItem() || (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Developers))
               || PermissionsManager.IsProjectReadOnly(CurrentProject.Entity))
            {
                return JsonNoPermissions();
            }

            ViewIssueModel issueModel = new ViewIssueModel(CurrentIssue);

            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, issueModel);

            // Target projects are those where the user can create items, with archived projects
            // removed. newprojectid, when positive, preselects the target instead of the current
            // project.
            var projects =
                ProjectManager.GetAll(ItemAction.Create).Select(p => p.Entity).ToList().FindAll(p => !p.Archived);

            model.Projects = new SelectList(projects, "Id", "Name", newprojectid > 0 ? newprojectid : CurrentProject.Entity.Id);

            // Item types come from the target project's template and keep only types the user may
            // create in that project. The current item's type is preselected.
            int projectTemplateId = CurrentProject.Entity.TemplateId;
            if (newprojectid > 0)
            {
                var projectDto = ProjectManager.Get(newprojectid);
                projectTemplateId = projectDto.Entity.TemplateId;
            }

            var types = new List<IssueTypeDto>(MetaManager.TypeGetAll(projectTemplateId));
            types.RemoveAll(t => !UserContext.PermissionsManager.CanDoItemTypeAction(ItemAction.Create, t,
                                                                                     newprojectid > 0 ? newprojectid : CurrentProject.Entity.Id));
            model.Types = new SelectList(types, "Entity.Id", "Entity.Label", CurrentIssue.Entity.TypeId);

            var popup = RenderPartialViewToString(this, "~/Views/Item/CopyIssue.cshtml", model);

            return Json(new JsonResponse { Success = true, Message = String.Empty, Result = new { Popup = popup } });
        }

        [HttpPost]
        public ActionResult CopyIssue()
        {
            if (!CanSeeItem() || (!PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Developers))
               || PermissionsManager.IsProjectReadOnly(CurrentProject.Entity))
            {
                return JsonNoPermissions();
            }

            // The posted target project must be among the projects where the user can create
            // items, otherwise nothing is copied.
            var targetProjectId = Request.Form["ProjectId"].ToInt();
            if (!ProjectManager.GetAll(ItemAction.Create).Any(p => p.Entity.Id == targetProjectId))
            {
                return JsonNoPermissions();
            }

            // Each copy flag is true when its form field is present and non-empty, as an HTML
            // checkbox sends a value only when ticked.
            var copyOptions = new IssueManager.CopyOption()
            {
                TypeId = Request.Form["TypeId"].ToInt(),
                ProjectId = Request.Form["ProjectId"].ToInt(),
                CopyAttachment = !Request.Form["attachments"].IsEmpty(),
                CopyWatcher = !Request.Form["watchers"].IsEmpty(),
                CopyComments = !Request.Form["comments"].IsEmpty(),
                CopyLinks = !Request.Form["links"].IsEmpty(),
                CopyTime = !Request.Form["time"].IsEmpty()
            };

            BeginTransaction();
            var newDto = IssueManager.CopyIssue(CurrentIssue, copyOptions);

            // Returns the URL of the new item's page so the client can navigate to it.
            return JsonSuccess(new { Url = NavigationHelper.GetIssuePageUrl(newDto, UserContext.Card.Id, UserContext.Url) });
        }

        #endregion

        #region Item Vote functions

        [HttpGet]
        public ActionResult VoteIssue(int issueId)
        {
            if (!CanSeeItem())
            {
                return JsonNoPermissions();
            }

            BeginTransaction();

            var userVote = GeminiContext.IssueVotes.GetIssueUser(issueId, CurrentUser.Entity.Id);


            if (userVote == null)
            {
                var vote = new IssueVote() { IssueId = issueId, UserId = CurrentUser.Entity.Id };
                IssueManager.IssueVoteCreate(vote);
            }
            else
            {
                IssueManager.IssueVoteDelete(userVote);
            }

            UserContext.Issue = IssueManager.Get(CurrentIssue.Id, false);
            UserContext.Project = CurrentProject;
            var model = IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, new ViewIssueModel());

            // Only the attributes pane is re-rendered, because the vote count is displayed there.
            return
                JsonSuccess(new
                {
                    Action = GetResource(ResourceKeys.Voted, Resourcing.None),
                    Result = RenderPartialViewToString(this, "~/Views/Item/ItemAttributesPane.cshtml", model)
                });
        }

        #endregion

        #region Item Field functions

        /// <summary>
        /// Returns the lookup options for every custom field whose cascading parent is fieldid,
        /// filtered by the parent's selected value or values.
        /// </summary>
        public ActionResult GetCascadeData(int fieldid, string value, int? projectId, int? issueId)
        {
            Dictionary<string, List<SelectListItem>> output = new Dictionary<string, List<SelectListItem>>();
            List<string> selectedVals = new List<string>();

            IssueDto issue = null;
            // When an issue is given it supplies the project if none was passed, and its stored
            // values mark which options are selected.
            if (issueId.HasValue && issueId.Value > 0)
            {
                issue = IssueManager.Get(issueId.Value);
                if (!projectId.HasValue)
                {
                    projectId = issue.Entity.ProjectId;
                }
            }

            var project = ProjectManager.Get(projectId);

            var cFields = CustomFieldManager.GetByProject(project.Entity.Id);

            cFields = cFields.Where((cf) => cf.Entity.CascadingParentField == fieldid).ToList();

            foreach (CustomFieldDto customField in cFields)
            {
                // A field whose lookup data has not been loaded yet gets it loaded for this
                // project before filtering.
                if (customField.Entity.LookupData.Count == 0)
                {
                    customField.Entity.LookupData.AddRange(CustomFieldManager.LoadLookup(customField.Entity, project.Entity.Id));
                }

                var lookupData = customField.Entity.LookupData;

                // value may hold several parent keys separated by '|'. For example "A|B" keeps
                // options whose ParentKey is A or B.
                List<CustomFieldLookupData> resultLookupData = lookupData.Where(d => value.SplitEntries("|").Contains(d.ParentKey)).ToList();

                // Fields that allow no selection get an empty key/value option at the top of the
                // list.
                if (customField.Entity.AllowNoSelection)
                {
                    resultLookupData.Insert(0, new CustomFieldLookupData() { Key = string.Empty, Value = string.Empty });
                }

                if (issue != null)
                {
                    var existingValue = issue.CustomFields.SingleOrDefault(cf => cf.Entity.CustomFieldId == customField.Entity.Id);
                    if (existingValue != null)
                    {
                        selectedVals = existingValue.Entity.Data.SplitEntries("|");
                    }
                }

                // Results are keyed "cf_" plus the child field id, for example "cf_12", so the
                // client can find the matching control.
                output.Add("cf_" + customField.Entity.Id.ToString(), resultLookupData.Select(f => new SelectListItem()
                {
                    Text = f.Value,
                    Value = f.Key,
                    Selected = selectedVals.Contains(f.Key)
                }).ToList());
            }

            return JsonSuccess(output.ToList());
        }

        #endregion

        #region app widget
        /// <summary>
        /// Model passed to canned-response templates. It exposes the posting user, the item, the
        /// fixed-in version's dates and the recipient's email and name.
        /// </summary>
        public class CannedResponseRazorModel
        {
            public Solvalix.Gemini.Commons.Dto.UserDto User { get; set; }
            public Solvalix.Gemini.Commons.Dto.IssueDto TheItem { get; set; }
            public DateTime? VersionReleaseDate { get; set; }
            public DateTime? VersionStartDate { get; set; }
            public string ToEmail { get; set; }
            public string ToFullname { get; set; }
            /// <summary>
            /// Returns the part before the first space. For "First Last" it gives "First", and a
            /// name without spaces is returned whole.
            /// </summary>
            public string ToFirstname
            {
                get
                {
                    if (ToFullname.IsEmpty() || !ToFullname.Contains(' '))
                    {
                        return ToFullname;
                    }
                    else
                    {
                        return ToFullname.Split(' ')[0];
                    }
                }
            }
            /// <summary>
            /// Returns the second space-separated token. For "First Last" it gives "Last", and a
            /// name without spaces is returned whole.
            /// </summary>
            public string ToSurname
            {
                get
                {
                    if (ToFullname.IsEmpty() || !ToFullname.Contains(' '))
                    {
                        return ToFullname;
                    }
                    else
                    {
                        return ToFullname.Split(' ')[1];
                    }
                }
            }
        }

        /// <summary>
        /// Returns HTML for an app popup on the item page. Item-pane attribute widgets are asked
        /// first with the posted form, and content widgets only when they return nothing.
        /// </summary>
        public ContentResult SubmitAppPanePopup(int issueId, string appId, string controlId, string appAction)
        {
            JsonResponse res = new JsonResponse() { Success = true };

            string html = AppManager.Instance.ItemPaneAttributeWidgetsOnShow(this, UserContext, GeminiContext, Cache, UserContext.Issue, appId, controlId, appAction, Request.Form);

            if (!html.HasValue())
            {
                html = AppManager.Instance.ItemContentWidgetsOnShow(this, UserContext, GeminiContext, Cache, UserContext.Issue, appId, controlId);
            }

            // The HTML travels in the PMBVPopup property of the result.
            res.Result = new { PMBVPopup = html };

            return Json(res);
        }

        #endregion

        #region AD Widget
        /// <summary>
        /// Shows directory details for a user by mapping configured names onto custom fields of the
        /// project's template. It returns an error when no mappings are configured or the template
        /// has no custom fields.
        /// </summary>
        public ActionResult GetUserADDetails(int userId, int projectId, int issueId )
        {
            ProjectDto project;
            // The widget configuration is read from the global widget store under this fixed key.
            var adMapping = GeminiContext.GlobalConfigurationWidgetStore.Get<ADWidgetData>("A7B35450-6490-42FA-BC61-4DE9EEA65162");
            if (adMapping == null || adMapping.Value == null || adMapping.Value.Mappings == null || adMapping.Value.Mappings.Count == 0)
            {
                return JsonError();
            }
            //Get all the fields from project
            if (projectId != 0)
            {
                // A projectId of 0 means the current project.
                project = ProjectManager.Get(projectId);
            }
            else
            {
                project = CurrentProject;
            }

            var fields = CustomFieldManager.GetAll().FindAll(c => c.Entity.TemplateId == project.Entity.TemplateId);

            if (fields.Count == 0)
            {
                return JsonError();
            }

            var userData = new List<Pair<string, string>>();

            //Loop mapping and find all custom field with that name
            foreach (var map in adMapping.Value.Mappings)
            {
                // Mappings already present in userData by key are skipped. Each remaining mapping
                // finds its field by case-insensitive name and loads the lookup row keyed by the
                // user id.
                if (userData.Find(d => d.Key == map.CustomField) == null)
                {
                    var field = fields.Find(c => c.Entity.Name.Equals(map.CustomField, StringComparison.InvariantCultureIgnoreCase));
                    if (field != null)
                    {
                        var userDetail = GeminiContext.CustomFields.LoadLookupRow(field.Entity, userId.ToString());
                        // Pairs hold the field's translated label and the looked-up value, and are
                        // rendered by the _UserADDetails view.
                        userData.Add(new Pair<string, string>(field.TranslatedLabel, userDetail.Value));
                    }
                }

            }
            return JsonSuccess(RenderPartialViewToString(this, "~/Views/Item/_UserADDetails.cshtml", userData));
        }

        #endregion

        #region Viewing


        /// <summary>
        /// Records whether the current user is viewing the posted issues, then returns who is
        /// viewing them. A missing or empty IssueIds[] list is an error.
        /// </summary>
        public ActionResult RegisterViewing(bool? viewing)
        {
            var data = Request["IssueIds[]"];

            if (data == null || data.Length == 0)
            {
                return JsonError("No Issue Id's");
            }

            // A null viewing flag counts as false. The raw comma-separated string is passed to
            // RegisterViewing, while GetViewing receives the parsed id list.
            IssueManager.RegisterViewing(data, viewing.GetValueOrDefault());
            var issueids = data.ToIntList(',');
            var result = IssueManager.GetViewing(issueids);

            return GetViewingResult(result);
        }

        /// <summary>
        /// Returns the current viewers of the posted issues without registering anything.
        /// </summary>
        public ActionResult GetViewing()
        {
            var data = Request["IssueIds[]"];
            var issueids = data.ToIntList(',');
            var result = IssueManager.GetViewing(issueids);

            return GetViewingResult(result);

        }

        /// <summary>
        /// The panel HTML is rendered only when someone is viewing. The raw data and the current
        /// user's id are returned too, so the client can tell its own entry apart.
        /// </summary>
        private ActionResult GetViewingResult(List<UserViewingDto> result)
        {
            var html = result.Any() ? RenderPartialViewToString(this, "~/Views/Item/_IssueViewingsPanel.cshtml", result) : string.Empty;

            return JsonSuccess(new { Html = html, Data = result, User = UserContext.User.Entity.Id });
        }

        #endregion
        #region Canned Responses

        /// <summary>
        /// Renders a canned response template with Razor. It builds a CannedResponseRazorModel from
        /// the issue, its fixed-in version, its originator, its reporter and its most recent
        /// enquiry.
        /// </summary>
        public static string GetCannedResponse(UserManager userManager, IEnquiries enquiriesService, IssueDto issue, UserDto postingUser,
            Solvalix.Gemini.Commons.Dto.System.TemplatedContentResponseDto responseDto)
        {
            // Set vars
            var razor = new CannedResponseRazorModel() { User = postingUser, TheItem = issue };

            // Version dates are filled only when a fixed-in version is set and still loads.
            if (issue.Entity.FixedInVersionId != null)
            {
                var versionManager = new VersionManager(userManager);
                var version = versionManager.Get(issue.Entity.FixedInVersionId.Value);
                if (version != null)
                {
                    razor.VersionReleaseDate = version.Entity.ReleaseDate;
                    razor.VersionStartDate = version.Entity.StartDate;
                }
            }

            // OriginatorData may hold "name|email". The last '|' part becomes the email, and the
            // text before it, with trailing '|' trimmed, becomes the name. For example "X|Y|Z"
            // gives email "Z" and name "X|Y".
            razor.ToEmail = issue.Entity.OriginatorData ?? string.Empty;
            razor.ToFullname = string.Empty;
            if (razor.ToEmail.Contains('|'))
            {
                var parts = razor.ToEmail.Split('|');
                if (parts.Length > 1)
                {
                    var email = parts.Last();
                    var fullname = razor.ToEmail.Replace(email, "").TrimEnd('|');
                    razor.ToEmail = email;
                    razor.ToFullname = fullname;
                }
            }

            // If we don't have an email then default authtor details to user
            if (razor.ToEmail.IsEmpty() && razor.ToFullname.IsEmpty())
            {
                // With neither email nor name known, the reporter's account supplies both,
                // provided that user still exists.
                var reporterUser = userManager.Get(issue.Entity.ReportedBy);
                if (reporterUser != null)
                {
                    razor.ToEmail = reporterUser.Entity.Email;
                    razor.ToFullname = reporterUser.Entity.Fullname;
                }
            }

            var enquiries = enquiriesService.GetByIssueId(issue.Id);
            if (enquiries.Count > 0)
            {
                // Enquiries are sorted by creation time in ascending order, so the last element is
                // the newest.
                enquiries.Sort((x, y) => x.Created.CompareTo(y.Created));
                var enquiry = enquiries[enquiries.Count - 1]; // Get the last comment

                var o = enquiry.EnquiryData.FromJson<EmailEnquiryData>();
                // If we don't have an email address for some reason (e.g. its not error), then set it to 
                // enquiry
                if (o.FromEmail.HasValue() && o.FromEmail.IndexOf(razor.ToEmail, StringComparison.InvariantCultureIgnoreCase) == -1)
                {
                    razor.ToEmail = o.FromEmail;
                    razor.ToFullname = o.FromName;
                }
            }
            // The compiled template is cached under "canned-" plus the template id, and the model
            // is passed to it.
            return Solvalix.Foundation.Web.Mvc.Razor.RazorCacheManager.Instance.Generate(null,
                "canned-" + responseDto.Id,
                responseDto.Entity.Response, razor);
        }

        /// <summary>
        /// Returns the rendered canned response as plain content. It needs the EmailTemplates area
        /// permission on the project, which is taken from the issue when projectId is 0.
        /// </summary>
        public ActionResult GetTemplatedContent(int projectId, int templateId, int? issueId = 0)
        {
            if (projectId == 0 && issueId > 0)
            {
                projectId = IssueManager.Get(issueId.GetValueOrDefault()).Project.Id;
            }

            var project = ProjectManager.Get(projectId);

            if (UserContext.PermissionsManager.CanSeeArea(AreaVisibility.EmailTemplates, project))
            {
                var templatedContentResponse = TemplatedContentManager.Get(templateId);
                // A template id that does not load gives empty content rather than an error. The
                // rendering always uses the current issue and the current user.
                return Content(templatedContentResponse == null ? string.Empty :
                    GetCannedResponse(UserManager, GeminiContext.Enquiries, CurrentIssue, CurrentUser, templatedContentResponse));
            }
            return JsonNoPermissions();
        }

        /// <summary>
        /// Lists the templates for a project and area. A valid issueId overrides projectId with the
        /// issue's project.
        /// </summary>
        public ActionResult GetTemplatedContentList(int projectId, int? issueId, ETemplateAssociatedAreas area)
        {
            if (issueId.HasValue && issueId.Value > 0)
            {
                // Get the project id from the issue
                var issue = IssueManager.Get(issueId.Value);
                if (issue != null)
                {
                    projectId = issue.Project.Id;
                }
            }

            // With no project resolved, this throws instead of returning a JSON error.
            if (projectId == 0)
            {
                throw new ArgumentException("ProjectId is not valid", "projectId");
            }

            var templatedContentManager = new TemplatedContentManager(IssueManager);
            var templatedContent = templatedContentManager.GetByProjectAndArea(projectId, area);

            var items = templatedContent.Select(t => new { t.Name, t.Id }).ToList();

            // Global admins and project managers get an extra "New" entry. Its id is the area's
            // value negated, for example -2 for an area of 2, so the client can tell it apart from
            // real template ids.
            if (CurrentUser.IsGlobalAdmin || PermissionsManager.IsInRole(new ProjectManager(IssueManager).Get(projectId).Entity, Roles.Managers))
            {
                items.Add(new { Name = GetResource(ResourceKeys.New), Id = -(int)area });
            }

            return JsonSuccess(items);
        }

        #endregion

    }
}
