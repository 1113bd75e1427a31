/*
 * Turns an email enquiry into either a new issue or a comment on an existing issue. GenerateIssue
 * and GenerateComment both parse the enquiry's JSON data into EmailEnquiryData, record the sender
 * as originator and resolve the reporting user through GetReporter. They then create the record
 * through IssueManager and store each attachment, rewriting "cid:" references to inline images
 * into links to the stored attachment. GetReporter may find or create a user for the sender and
 * records on the mailbox options whether a user was added. When it yields no user, the current
 * context user becomes the reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure.Breeze;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System.Text;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure.Helpers;
using System.Net.Mail;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class EmailEnquiryManager : BaseEnquiryManager
    {
        /// <summary>
        /// Builds a second manager that shares the given manager's cache and both contexts.
        /// </summary>
        public EmailEnquiryManager(BaseEnquiryManager manager): this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public EmailEnquiryManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
		{
		}

        /// <summary>
        /// Returns the id of the user to report as, or 0 when none applies. Only mailboxes with
        /// UseSenderAsSubmitter look anyone up; all other enquiries get 0 at once.
        /// </summary>
        public int GetReporter(Enquiry enquiry, EmailEnquiryData email)
        {
            if (enquiry.EnquiryMailbox.UseSenderAsSubmitter)
            {
                UserManager userManager = new UserManager(IssueManager);

                // The From address is preferred; the To address is used only when From is null, so
                // an empty From string is kept as it is.
                string email_value = email.FromEmail ?? email.ToEmail;

                User user = GeminiContext.Users.GetByEmail(email_value, false);

                // When no user has that email, the same string is tried once more through
                // Users.Get.
                if (user == null && email_value.HasValue())
                {
                    user = GeminiContext.Users.Get(email_value);
                }

                if (user != null)
                {
                    //don't send email about b/c we didnt' create the user here
                    //not id the mailbox exists and its options are there... set those settings to blank so it doesn't send the email
                    if (enquiry.EnquiryMailbox != null && enquiry.EnquiryMailbox.Options != null)
                    {
                        // An existing user was matched, so the new-user credentials and the added
                        // flag are cleared on the mailbox options.
                        enquiry.EnquiryMailbox.Options.NewUserPassword = string.Empty;
                        enquiry.EnquiryMailbox.Options.NewUserName = string.Empty;
                        enquiry.EnquiryMailbox.Options.UserAdded = false;
                    }

                    return user.Id;
                }

                //guard for individual users, AddNewUsers will only work for org version
                if (enquiry.EnquiryMailbox.Options.AddNewUsers && !GeminiApp.LicenseSummary.IsGeminiPersonal())
                {
                    // A new user is always built from the From address, so an enquiry without one
                    // gets 0 even if a To address matched nothing.
                    if  (email.FromEmail.IsEmpty())
                    {
                        return 0;
                    }

                    // Creation is allowed while active users stay below the license limit, e.g.
                    // MaxUsers 10 with 10 active users gives false and moves on to the help-desk
                    // check.
                    bool allowCreation = GeminiApp.GeminiLicense.MaxUsers > userManager.GetActiveUserCount();

                    // check my global helpdesk permissions
                    if (!allowCreation && UserContext.Config.HelpDeskModeGroup != 0 && UserContext.Config.DefaultNewUserGlobalGroups.HasValue())
                    {
                        // The default groups are a '|' separated id list, e.g. "3|7" with
                        // HelpDeskModeGroup 7 gives true.
                        allowCreation = UserContext.Config.DefaultNewUserGlobalGroups.ToIntList('|', true).Contains(UserContext.Config.HelpDeskModeGroup);

                        if (allowCreation)
                        {
                            LicenseManager licenseManager = new LicenseManager();
                            List<ProductLicense> licenses = licenseManager.GetAppLicense(LicenseManager.PortalAppId, true);

                            if (licenses.Count > 0)
                            {
                                // Help-desk users are all active users minus the count taken with
                                // false, e.g. 25 - 20 = 5; creation goes ahead if any portal
                                // license allows more than 5 users.
                                int helpdeskCount = userManager.GetActiveUserCount() - userManager.GetActiveUserCount(false);
                                allowCreation = licenses.Find(l => l.Users > helpdeskCount) != null;
                            }
                            else
                            {
                                // No portal license at all means no help-desk user can be added.
                                allowCreation = false;
                            }
                        }
                    }

                    if (!allowCreation)
                    {
                        return 0;
                    }

                    // The generated password is written in plain form to the mailbox options and
                    // stored hashed on the user.
                    var password = SecretsHelper.GeneratePassword();

                    enquiry.EnquiryMailbox.Options.NewUserPassword = password;
                    enquiry.EnquiryMailbox.Options.NewUserName = email.FromEmail;
                    enquiry.EnquiryMailbox.Options.UserAdded = true;

                    var newUser = new User();
                    newUser.Username = email.FromEmail;
                    newUser.Email = email.FromEmail;
                    // Falls back to the email address when the sender gave no name.
                    newUser.Firstname = email.FromName ?? newUser.Email; ;
                    newUser.Password = BytesHelper.GetHashedBytes(password);
                    newUser.Culture = userManager.GeminiContext.Config.DefaultCulture;
                    newUser.Language = userManager.GeminiContext.Config.DefaultCultureName;

                    UserDto dtoUser = userManager.Create(newUser);

                    // The user cache is invalidated so later lookups by email find the new
                    // account.
                    GeminiApp.Cache().Users.Invalidate();
                    return dtoUser.Entity.Id;
                }
            }

            return 0;
        }

        public override IssueDto GenerateIssue(Enquiry enquiry)
        {
            Issue issue = new Issue();

            //attach to project
            issue.ProjectId = enquiry.ProjectId.Value;

            //use mailbox default issue type
            if (enquiry.EnquiryMailbox != null && enquiry.EnquiryMailbox.IssueTypeId != null && enquiry.EnquiryMailbox.IssueTypeId > 0)
            {
                // The mailbox's issue type is applied only when it is set and positive; otherwise
                // the type left on the new Issue goes to SetDefaultValues.
                issue.TypeId = enquiry.EnquiryMailbox.IssueTypeId.Value;
            }
            
            // Defaults are filled in for the chosen type; the default custom field values are kept
            // aside because the entity does not carry them.
            IssueDto issueDto = IssueManager.SetDefaultValues(new IssueDto() { Entity = issue }, issue.TypeId);
            List<CustomFieldDataDto> customFieldsData = issueDto.CustomFields;
            issue = issueDto.Entity;


            EmailEnquiryData email = enquiry.EnquiryData.FromJson<EmailEnquiryData>();

            if (enquiry.EnquiryMailbox != null)
            {
                issue.MailboxId = enquiry.EnquiryMailbox.Id;
            }

            // Stored as "name|address"; a missing name or address leaves that side of the bar
            // empty.
            issue.OriginatorData = email.FromName + "|" + email.FromEmail;
            issue.OriginatorType = IssueOriginatorType.Email;
            if (enquiry.EnquiryMailbox != null)
            {
                // Auto-replying is set only when the mailbox has both an SMTP server and an alert
                // template.
                if (enquiry.EnquiryMailbox.SmtpServerId != null && enquiry.EnquiryMailbox.AlertTemplateId != null)
                {
                    issue.OriginatorReply = IssueOriginatorReply.AutoReplying;
                }
                else
                {
                    issue.OriginatorReply = IssueOriginatorReply.None;
                }
            }
            
            issue.OriginatorProcessed = DateTime.Now;

            issue.Description = email.Body;
            issue.Title = email.SubjectLine;

            issue.ReportedBy = GetReporter(enquiry, email);

            // GetReporter returns 0 when no user was found or created, so the context user becomes
            // the reporter.
            if (issue.ReportedBy == 0)
            {
                issue.ReportedBy = UserContext.User.Entity.Id;
            }

            // A subject over 255 characters is kept whole at the start of the description and the
            // title is cut, e.g. a 300-character subject becomes a 255-character title and a
            // description of subject, two breaks, then body.
            if (issue.Title.Length > 255)
            {
                issue.Description = issue.Title + "<br/><br/>" + email.Body;
                issue.Title = issue.Title.Substring(0, 255);
            }

            var issueDto2 = IssueManager.Convert(issue);

            // Merges the kept default custom fields into the converted DTO: a field with the same
            // id takes the default's entity and formatted text, any other is added.
            foreach (var custom in customFieldsData)
            {
                var data = issueDto2.CustomFields.Find(c => c.Entity.CustomFieldId == custom.Entity.CustomFieldId);
                if (data == null)
                {
                    issueDto2.CustomFields.Add(custom);
                }
                else
                {
                    data.Entity = custom.Entity;
                    data.FormattedData = custom.FormattedData;
                }
            }

            // Extensions see the entity first and then the whole DTO; the result of both is taken
            // back, custom fields included.
            issueDto2.Entity = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, issueDto2.Entity, issueDto2.Entity);
            issueDto2 = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, issueDto2);
            issue = issueDto2.Entity;
            customFieldsData = issueDto2.CustomFields;

            issueDto = IssueManager.Create(issue, false);

            // Custom field values are written only after creation because they need the new issue
            // id; each is stored under the reporter's id.
            if (customFieldsData.Count > 0)
            {
                CustomFieldManager cfm = new CustomFieldManager(IssueManager);

                foreach (CustomFieldDataDto data in customFieldsData)
                {
                    data.Entity.IssueId = issueDto.Entity.Id;
                    data.Entity.ProjectId = issueDto.Entity.ProjectId;
                    data.Entity.UserId = issueDto.Entity.ReportedBy;
                    cfm.Update(data.Entity);
                }

                //Fixes hierarchy data like versions and milestones
                IssueManager.RemoveFromCache(issueDto.Entity.Id);
                // The issue is dropped from the cache and reloaded so the returned DTO reflects
                // the saved custom fields.
                issueDto = IssueManager.Get(issueDto.Entity.Id, false);
            }

            // The after-created event fires before any attachments are stored.
            GeminiEventDispatcher.Instance.AfterIssueCreatedDispatcher(UserContext, issueDto);

            if (!ReferenceEquals(email.Attachments, null))
            {
                foreach (EmailAttachment emailAttachment in email.Attachments)
                {
                    IssueAttachment issueAttachment = new IssueAttachment();
                    issueAttachment.IssueId = issueDto.Id;
                    // Attachment names are cut to at most 200 characters.
                    issueAttachment.Name = Solvalix.Gemini.Infrastructure.Helpers.FileHelper.GetRestrictedLengthFileName(emailAttachment.FileName, 200);
                    issueAttachment.ProjectId = issueDto.Entity.ProjectId;
                    issueAttachment.Content = emailAttachment.Data;
                    issueAttachment.ContentLength = emailAttachment.Data.Length;
                    issueAttachment.ContentType = emailAttachment.ContentType;

                    // A generic octet-stream type is replaced by one guessed from the file
                    // extension.
                    if(emailAttachment.ContentType.ToLower() == "application/octet-stream")
                    {
                        var extension = Solvalix.Foundation.Utility.Helpers.FileHelper.GetFileExtension(emailAttachment.FileName);
                        var type = ContentHelper.GetFileContentType(extension); // guess at content type using file name
                        issueAttachment.ContentType = type;                        
                    }

                    var attach = IssueManager.IssueAttachmentCreate(issueAttachment, true, true);

                    //for inline attachments, add the attachment to the issue description and replace the href to point to the new location
                    if (emailAttachment.Embedded && emailAttachment.ContentID.HasValue())
                    {
                        // Each cid reference becomes the link project/{escaped code}/{project
                        // id}/item/{issue id}/{attachment id} under the application URL.
                        issueDto.Entity.Description = issueDto.Entity.Description.Replace("cid:" + emailAttachment.ContentID, UserContext.Url + "project/" + issueDto.Project.EscapedCode + "/" + issueDto.Project.Id + "/item/" + issueDto.Id + "/" + attach.Entity.Id );
                    }
                }

                // One update after the loop saves the rewritten description; it runs only when the
                // email had an attachment list.
                issueDto = IssueManager.Update(issueDto.Entity, true);
            }
            
            return issueDto;
        }

        public override IssueCommentDto GenerateComment(Enquiry enquiry)
        {

            // A comment needs a target issue; without one the enquiry fails with an exception.
            if (ReferenceEquals(enquiry.IssueId, null))
            {
                throw new Exception("Unable to apply comment to issue");
            }

            IssueComment comment = new IssueComment();

            comment.IssueId = enquiry.IssueId ?? 0;
            // The comment takes its project from the stored issue.
            comment.ProjectId = IssueManager.Get(comment.IssueId).Entity.ProjectId;

            EmailEnquiryData email = enquiry.EnquiryData.FromJson<EmailEnquiryData>();
            comment.OriginatorData = email.FromName + "|" + email.FromEmail;
            comment.OriginatorType = IssueOriginatorType.Email;

            comment.UserId = this.GetReporter(enquiry, email);

            // Ids of 0 or below fall back to the context user; only a real sender user gets the
            // sender's trimmed name as Fullname.
            if (comment.UserId <= 0)
            {
                comment.UserId = UserContext.User.Entity.Id;
            }
            else
            {
                comment.Fullname = (email.FromName ?? string.Empty).Trim();
            }

            comment.Comment = email.Body;

            var dto = IssueManager.IssueCommentCreate(comment);

            // The project is loaded for its escaped code, which the attachment links need.
            var project = IssueManager.Get(enquiry.IssueId.Value).Project;
            
            if (!ReferenceEquals(email.Attachments, null))
            {
                foreach (EmailAttachment emailAttachment in email.Attachments)
                {
                    IssueAttachment issueAttachment = new IssueAttachment();
                    issueAttachment.IssueId = dto.Entity.IssueId;
                    issueAttachment.Name = Solvalix.Gemini.Infrastructure.Helpers.FileHelper.GetRestrictedLengthFileName(emailAttachment.FileName, 200);
                    issueAttachment.Content = emailAttachment.Data;
                    issueAttachment.ProjectId = dto.Entity.ProjectId;
                    issueAttachment.ContentLength = emailAttachment.Data.Length;
                    issueAttachment.ContentType = emailAttachment.ContentType;

                    if (emailAttachment.ContentType.ToLower() == "application/octet-stream")
                    {
                        var extension = Solvalix.Foundation.Utility.Helpers.FileHelper.GetFileExtension(emailAttachment.FileName);
                        var type = ContentHelper.GetFileContentType(extension); // guess at content type using file name
                        issueAttachment.ContentType = type;
                    }

                    issueAttachment.CommentId = comment.Id;

                    IssueManager.IssueAttachmentCreate(issueAttachment, true, true);

                    //for inline attachments, add the attachment to the issue description and replace the href to point to the new location
                    if (emailAttachment.Embedded && emailAttachment.ContentID.HasValue())
                    {
                        // Inline images get the same link shape as in GenerateIssue, built from
                        // the comment's project and issue ids.
                        dto.Entity.Comment = dto.Entity.Comment.Replace("cid:" + emailAttachment.ContentID, UserContext.Url + "project/" + project.EscapedCode + "/" + comment.ProjectId + "/item/" + comment.IssueId + "/" + issueAttachment.Id);
                    }
                }

                // need to update comment now with the doenload urls
                dto = IssueManager.IssueCommentUpdate(dto.Entity);
            }

            // Returns the comment as updated after attachments, or as first created when the email
            // had no attachment list.
            return dto;
        }
    }
}
