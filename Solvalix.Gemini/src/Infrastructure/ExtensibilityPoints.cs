/*
 * Wires issue and project-document events from the global dispatcher to side effects: queued badge
 * refreshes, cleanup after deletions, navigation-card updates for documents, and email alerts.
 * RegisterHandlers has to run before any event fires, and every handler is static. The handlers
 * share only the app configuration, the application services and one lock object. Issue creation
 * and update both queue a badge job first, then build managers under the acting user's context
 * and, if the config switches allow, render templates and email resources or the reporter.
 * Document events go through a single handler that is serialized by the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Unity;
using Solvalix.Gemini.Infrastructure.Apps.Jobs;

namespace Solvalix.Gemini.Infrastructure
{
    public class ExtensibilityPoints
    {
        /// <summary>
        /// Subscribes with +=, so each extra call attaches every handler again, and one event would
        /// then run duplicate work and send duplicate emails. Document creation and document update
        /// share one handler.
        /// </summary>
        public static void RegisterHandlers()
        {
            GeminiEventDispatcher.Instance.AfterIssueDtoCreatedEvent += OnIssueCreated;
            GeminiEventDispatcher.Instance.AfterIssueDtoUpdatedEvent += OnIssueUpdated;
            GeminiEventDispatcher.Instance.AfterProjectDocumentCreatedEvent += OnProjectDocumentUpdated;
            GeminiEventDispatcher.Instance.AfterProjectDocumentUpdatedEvent += OnProjectDocumentUpdated;

            GeminiEventDispatcher.Instance.AfterIssueDeletedEvent += AfterIssueDeleted;
        }

        /// <summary>
        /// Runs with system-account managers instead of the acting user's context. It removes the
        /// deleted issue's card badge items, then the pins and recent entries that point at its id.
        /// </summary>
        public static void AfterIssueDeleted(IssueEventArgs issue)
        {
            var cardManager = GeminiApp.GetManager<NavigationCardsManager>(GeminiApp.GetSystemAccount());
            cardManager.DeleteCardBadgeItem(issue.Entity);

            var userManager = GeminiApp.GetManager<UserManager>(GeminiApp.GetSystemAccount());
            userManager.RemovePinsAndRecentFromDeleted(issue.Entity.Id);
        }

        public static string GetUrl(IssueDtoEventArgs issue)
        {
            if (GeminiApp.Config.Url.HasValue() && !GeminiApp.Config.Url.Contains("localhost", StringComparison.InvariantCultureIgnoreCase))
            {
                return GeminiApp.Config.Url;
            }

            return issue.GeminiUrls[0].Key;
        }

        /// <summary>
        /// Lock shared by OnProjectDocumentUpdated so that concurrent document events update
        /// navigation cards one at a time.
        /// </summary>
        internal static object _synchObject = new object();

        public static void OnIssueCreated(IssueDtoEventArgs issue)
        {
            var cardManager = new NavigationCardsManager(GeminiApp.Cache(), GeminiApp.UserContext(), GeminiApp.GeminiContext());
            AddIssueCardNotification(cardManager, issue);

            // Managers run under a context built for the event's user rather than the ambient
            // request context.
            var newUserContext = GeminiApp.BuildUserContext(issue.User);
            var userManager = new UserManager(GeminiApp.Cache(), newUserContext, GeminiApp.GeminiContext());
            var issueManager = new IssueManager(GeminiApp.Cache(), newUserContext, GeminiApp.GeminiContext());
            var languageManager = new LanguageManager(issueManager);

            //wait for a few. email client issue.
            if (issue.Issue.Entity.OriginatorType == IssueOriginatorType.EmailClient)
                System.Threading.Thread.Sleep(5000);

            // This is the issue's reporter, who may not be the user who raised the event.
            var user = userManager.Get(issue.Issue.Entity.ReportedBy);

            // True only when the issue has at least one resource and both resource alerts and
            // email alerts are enabled.
            var shouldSendEmailToResources = issue.Issue.Entity.GetResources().Count > 0 && GeminiApp.Config.AutoAlertForIssueResource && GeminiApp.Config.EmailAlertsEnabled;

            // Returns early when neither creator nor resource alerts apply, when email is off, or
            // under MediumTrust. For example, creator alerts off and no resources means nothing is
            // sent.
            if ((!GeminiApp.Config.AutoAlertForIssueCreator && !shouldSendEmailToResources) || !GeminiApp.Config.EmailAlertsEnabled || GeminiApp.Config.MediumTrust)
                return;

            var templateHelper = new AlertsTemplateHelper(GeminiApp.Container.Resolve<IAlertTemplates>().GetAll(), GetUrl(issue), languageManager.GetActive());
            // Reloads the issue by id so the Resources list is populated for the loop below.
            var issueDto = issueManager.Get(issue.Issue.Id, false, null);

            if(shouldSendEmailToResources)
            {
                foreach (var resource in issueDto.Resources)
                {
                    // A resource gets mail only if it opted in and has an address. The reporter,
                    // when listed as a resource, also needs EmailMeMyChanges.
                    if (resource.Entity.EmailMe && !resource.Entity.Email.IsEmpty())
                    {
                        if (resource.Entity.EmailMeMyChanges || resource.Entity.Id != user.Entity.Id)
                        {
                            var resourceUserDto = userManager.Convert(resource.Entity);
                            var emailInfo = templateHelper.Build(AlertTemplateType.IssueResource, issueDto, resourceUserDto);

                            // Free licenses append a signature to every alert body.
                            if (GeminiApp.GeminiLicense.IsFree)
                            {
                                emailInfo.Value = templateHelper.AddSignature(emailInfo.Value);
                            }

                            string sendError;

                            // When the template gives no subject, the fallback is "[IssueKey]
                            // Title".
                            EmailHelper.Send(GeminiApp.Config, emailInfo.Key.HasValue() ? emailInfo.Key : string.Format("[{0}] {1}", issueDto.IssueKey, issueDto.Title), emailInfo.Value, resourceUserDto.Entity.Email, resourceUserDto.Entity.Fullname, true, out sendError);
                        }
                    }
                }
            }
            
            if(user.Entity.EmailMeMyChanges && GeminiApp.Config.AutoAlertForIssueCreator)//If I am a resource i would've already received an email above
            {
                // Skipped when the resource pass ran and the reporter is one of the resources,
                // even if that resource pass sent them nothing.
                if (!shouldSendEmailToResources || !issueDto.Entity.GetResources().Contains(user.Entity.Id))
                {
                    var emailInfo = templateHelper.Build(AlertTemplateType.IssueCreated, issueDto, user);

                    if (GeminiApp.GeminiLicense.IsFree)
                    {
                        emailInfo.Value = templateHelper.AddSignature(emailInfo.Value);
                    }

                    string sendError;

                    EmailHelper.Send(GeminiApp.Config, emailInfo.Key.HasValue() ? emailInfo.Key : string.Format("[{0}] {1}", issueDto.IssueKey, issueDto.Title), emailInfo.Value, user.Entity.Email, user.Entity.Fullname, true, out sendError);
                }
            }
            
        }

        /// <summary>
        /// Queues the data against this app's GUID and the CheckBadges type name instead of
        /// refreshing badges here.
        /// </summary>
        private static void AddIssueCardNotification(NavigationCardsManager cardManager, IssueDtoEventArgs issue)
        {
            var app = GeminiApp.GetWebNode();
            // Badge refresh is queued as data for the CheckBadges job on this web node, carrying
            // the issue id and the acting user's id (CheckBadges reads them as IssueId and UserId), rather than done inline.
            app.AddData(GeminiApp.GUID, typeof(CheckBadges).FullName, new { issueId = issue.Issue.Id, userId = issue.User.Id }.ToJson());
        }

        /// <summary>
        /// Unlike creation, emails go only to resources newly added by this update, and each email
        /// hides comments the recipient may not see.
        /// </summary>
        public static void OnIssueUpdated(IssueDtoEventArgs issue)
        {
            var cardManager = new NavigationCardsManager(GeminiApp.Cache(), GeminiApp.UserContext(), GeminiApp.GeminiContext());
            AddIssueCardNotification(cardManager, issue);

            // The badge job above is queued even when email alerts are off.
            if (!GeminiApp.Config.EmailAlertsEnabled || GeminiApp.Config.MediumTrust)
                return;

            var newUserContext = GeminiApp.BuildUserContext(issue.User);
            var userManager = new UserManager(GeminiApp.Cache(), newUserContext, GeminiApp.GeminiContext());
            var issueManager = new IssueManager(GeminiApp.Cache(), newUserContext, GeminiApp.GeminiContext());
            var metaManager = new MetaManager(issueManager);
            var languageManager = new LanguageManager(issueManager);
            var permissionSetManager = new PermissionSetManager(issueManager);

            var types = metaManager.TypeGetAll();
            var permissionSets = permissionSetManager.GetAll();
            var organizations = new OrganizationManager(issueManager).GetAll();
            // Gives the acting user's context a permissions manager built from all issue types,
            // permission sets, organizations and the help desk group.
            newUserContext.PermissionsManager = new Commons.Permissions.PermissionsManager(newUserContext.User, types, permissionSets, organizations, issue.Context.Config.HelpDeskModeGroup);

            //send to resources
            if (GeminiApp.Config.AutoAlertForIssueResource && issue.Previous.Entity.Resources != issue.Issue.Entity.Resources)
            {
                // Templates are built only when resource alerts apply and the resources value
                // differs from the previous one.
                var templateHelper = new AlertsTemplateHelper(GeminiApp.Container.Resolve<IAlertTemplates>().GetAll(), GetUrl(issue), languageManager.GetActive());
                var issueDto = issueManager.Convert(issue.Issue.Entity);
                issueDto.History = issueManager.GetHistory(issueDto);
                
                // Ids present now but not before. For example, previous {3,5} and current {5,7}
                // gives {7}, so removed or unchanged resources get no mail.
                var resourcesAdded = issue.Issue.Entity.GetResources().Except(issue.Previous.Entity.GetResources()).ToList();
                foreach (IssueResourceDto resource in issueDto.Resources)
                {
                    if (resourcesAdded.Exists(r => r == resource.Entity.Id))
                    {
                        // When the added resource is the reporter, they are mailed only if
                        // EmailMeMyChanges is set. Unlike creation, no empty-address check is
                        // made.
                        var ignoreReportedByChanges = issueDto.Entity.ReportedBy == resource.Entity.Id;
                        if (resource.Entity.EmailMe && (resource.Entity.EmailMeMyChanges || !ignoreReportedByChanges))
                        {
                            var userDto = userManager.Convert(resource.Entity);

                            // The change log since one minute ago, converted to the acting user's
                            // time zone, is written onto the shared dto and overwritten for each
                            // recipient.
                            issueDto.ChangeLog = issueManager.GetChangeLog(issueDto, issueManager.UserContext.User, userDto, System.DateTime.UtcNow.AddMinutes(-1).ToLocal(issueManager.UserContext.User.TimeZone));

                            var emailInfo = templateHelper.Build(AlertTemplateType.IssueResource, issueDto, userDto);

                            // Permissions are evaluated for the recipient, not for the user who
                            // made the change.
                            var permissionManager = new Commons.Permissions.PermissionsManager(userDto, types, permissionSets, organizations, issue.Context.Config.HelpDeskModeGroup);

                            //prevent comments from being shown in case they cant see
                            foreach (IssueCommentDto comment in issueDto.Comments)
                            {
                                // At the first hidden comment, the email is rebuilt from a
                                // filtered copy and the full list is restored for later
                                // recipients. One rebuild covers every hidden comment, hence the
                                // break.
                                if (!permissionManager.CanSeeComment(issueDto, comment))
                                {
                                    var originalComments = issueDto.Comments;
                                    var comments = new List<IssueCommentDto>(issueDto.Comments);
                                    comments.RemoveAll(c => !permissionManager.CanSeeComment(issueDto, c));
                                    issueDto.Comments = comments;
                                    emailInfo = templateHelper.Build(AlertTemplateType.IssueResource, issueDto, userDto);
                                    issueDto.Comments = originalComments;
                                    break;
                                }
                            }

                            if (GeminiApp.GeminiLicense.IsFree)
                            {
                                emailInfo.Value = templateHelper.AddSignature(emailInfo.Value);
                            }

                            string sendError;

                            EmailHelper.Send(GeminiApp.Config, emailInfo.Key.HasValue() ? emailInfo.Key : string.Format("[{0}] {1}", issueDto.IssueKey, issueDto.Title), emailInfo.Value, userDto.Entity.Email, userDto.Entity.Fullname, true, out sendError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles both created and updated documents. The manager is built outside the lock with
        /// the ambient context, and only DocumentUpdated calls are serialized.
        /// </summary>
        public static void OnProjectDocumentUpdated(ProjectDocumentEventArgs document)
        {
            var cardManager = new NavigationCardsManager(GeminiApp.Cache(), GeminiApp.UserContext(), GeminiApp.GeminiContext());

            lock (_synchObject)
            {
                cardManager.DocumentUpdated(document);
            }
        }

    }
}
