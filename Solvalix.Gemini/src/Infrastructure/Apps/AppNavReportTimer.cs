/*
 * Quartz job that emails a navigation card's scheduled Excel reports to the card owner, its chosen
 * groups and its chosen users. The card id and an optional "kick" flag come from the merged job
 * data map. A kicked run skips the send-report and interval check, the two-minute resend guard,
 * the card lock and the last-sent update. Otherwise a lock on the card must be obtained first, and
 * afterwards it is handed to TimeOutLock. Any exception is logged and the card's lock expired, and
 * the repository's log lines are written to the debug log in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Data.System;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Business;
using System.Threading.Tasks;
using Quartz;
using System.Threading;

namespace Solvalix.Gemini.Infrastructure.Apps
{
    public class AppNavReportTimer : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            var repository = new LockingRepository();
            // Prefix for every debug line in the form "machine-processid", e.g. "WEB01-4312", so
            // runs on different nodes can be told apart.
            var log = string.Format("{0}-{1}", Environment.MachineName, System.Diagnostics.Process.GetCurrentProcess().Id);
            // Declared outside the try so the catch can expire the lock for this card; it is still
            // 0 if the failure happens before the id is read.
            var cardId = 0;

            try
            {
                if (!GeminiApp.Config.EmailAlertsEnabled)
                    return Task.CompletedTask;

                // The cast throws if "id" is missing or not a boxed int, and that exception lands
                // in the catch below.
                cardId = (int)context.MergedJobDataMap["id"];

                if (cardId == 0)
                     return Task.CompletedTask;

                var cardsManager = GeminiApp.GetManager<NavigationCardsManager>(GeminiApp.GetSystemAccount());
                cardsManager.UserContext.Url = GeminiApp.Config.Url;

                var card = cardsManager.Get(cardId);

                // The owner is required because the owner's identity drives permissions and
                // culture, and the owner is always the first recipient.
                if (card == null || !card.UserId.HasValue)
                    return Task.CompletedTask;

				// Only the string "1" under "kick" marks a manual run; a missing key or any other
				// value means a scheduled run.
				var manualkick = context.MergedJobDataMap.ContainsKey("kick") && (string)context.MergedJobDataMap["kick"] == "1";

				if (!manualkick)
				{
					if (!card.CardData.Reports.SendReport || card.CardData.Reports.Interval.IsEmpty())
						return Task.CompletedTask;
				}

                var cardUser = cardsManager.Cache.Users.Get(card.UserId.Value);

                if (cardUser == null)
                    return Task.CompletedTask;

				// A scheduled run within two minutes of the last send is dropped: at 10:02:00 UTC
				// the cutoff is 10:00:00, so a last send at 10:00:30 stops the run, while at
				// 10:03:00 the cutoff 10:01:00 lets it proceed.
				if(!manualkick)
				{
					//check threshold to make sure is last sent is after threshold
					if (card.CardData.Reports.ReportLastSent.HasValue && card.CardData.Reports.ReportLastSent >= DateTime.UtcNow.AddMinutes(-2))
						return Task.CompletedTask;
				}

				var cardUserDto = new UserManager(cardsManager).Convert(cardUser);

                // Culture-dependent work on this thread, including the case-insensitive
                // report-name compare below, now follows the card owner's culture.
                Thread.CurrentThread.CurrentCulture = cardUserDto.CultureInfo;
                Thread.CurrentThread.CurrentUICulture = cardUserDto.CultureInfo;

                // Only when the current request URL ends with "dummy?dummy" (case-insensitive) is
                // a UserContext for the owner stored in the request items, keyed by UserContext's
                // assembly-qualified type name.
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Url != null && HttpContext.Current.Request.Url.ToString().EndsWith("dummy?dummy", StringComparison.InvariantCultureIgnoreCase))
                {
                    HttpContext.Current.Items[typeof (UserContext).AssemblyQualifiedName] = new UserContext()
                    {
                        User = new UserDto(cardUser),
                        ResourceManager = ResourceManager.Instance,
                        Config = GeminiApp.Config,
                        Url = GeminiApp.Config.Url,
                        AssetsUrl = GeminiApp.Config.CDN.HasValue() ? GeminiApp.Config.CDN : string.Empty
                    };
                }

				LockingRecord lockingRecord = null;

				if (!manualkick)
				{
					// The lock expiry is set 30 minutes ahead, so a run that dies without
					// releasing leaves the card locked until then.
					lockingRecord = repository.ObtainLock(LockEntityTypes.Card, card.Id, 0, DateTime.UtcNow.AddMinutes(30)); //makes it easier if this gets storm its not much out by a few mins

					// A null record means the lock is held elsewhere, so this run sends nothing.
					if (lockingRecord == null && !manualkick)
					{
						GeminiApp.LogManager().LogDebug("Report Generation", log + " Unable to obtain lock workspace " + cardId);
						return Task.CompletedTask;
					}
					GeminiApp.LogManager().LogDebug("Report Generation", log + " Obtained lock for workspace " + cardId);
				}
				else
				{
					GeminiApp.LogManager().LogDebug("Report Generation", log + " manually started report runner for workspace " + cardId);
				}

				var filter = card.Filter;

                var issueManager = GeminiApp.GetManager<IssueManager>(cardUser);
                issueManager.UserContext.Url = GeminiApp.Config.Url;
                // The issue manager runs as the card owner with a permissions manager built from
                // all types, permission sets and organizations, so the exports use the owner's
                // permissions rather than the system account's.
                issueManager.UserContext.PermissionsManager = new PermissionsManager(cardUserDto, new MetaManager(cardsManager).TypeGetAll(), new PermissionSetManager(cardsManager).GetAll(), new OrganizationManager(cardsManager).GetAll(),
                                                            cardsManager.UserContext.Config.HelpDeskModeGroup);

                var projectManager = new ProjectManager(issueManager);
                issueManager.UserContext.Project = projectManager.Get(card.ProjectId);
                issueManager.UserContext.Card = card;
                
                //attachment(s)
                var attachments = new List<BaseAttachment>();
                // ExportToExcelXlsx sets fileExtension by ref; it is then used as the export
                // format and in the attachment name, and it carries over between loop iterations.
                string fileExtension = string.Empty, contentType, fileName;

                if (card.CardData.Reports.ExcelReports != null)
                {
                    foreach (var report in card.CardData.Reports.ExcelReports.ToList())
                    {
                        // The "##summary##" entry yields "Summary.xlsx". Any other entry is
                        // exported by report name, e.g. "Open Bugs" with extension "xlsx" becomes
                        // "Open Bugs.xlsx".
                        if (string.Compare(report, "##summary##", StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            var attachment = new BaseAttachment();

                            attachment.Content = ExcelHelper.ExportExcelFile(
                                                ExcelHelper.CreateSummaryReport(new GridManager(issueManager), projectManager, new MetaManager(issueManager), issueManager, filter, ProjectTemplatePageType.IssueGrid, card),
                                                "xlsx",
                                                out contentType, out fileName
                            );
                            attachment.ContentType = contentType;
                            attachment.ContentLength = attachment.Content.Length;
                            attachment.Name = "Summary.xlsx";

                            attachments.Add(attachment);
                        }
                        else
                        {
                            var attachment = new BaseAttachment();

                            attachment.Content = ExcelHelper.ExportExcelFile(
                                                    ExcelHelper.ExportToExcelXlsx(
                                                            new GridManager(issueManager), projectManager, new MetaManager(issueManager), issueManager, new CustomFieldManager(issueManager), card.ProjectId,
                                                            card, filter, ProjectTemplatePageType.IssueGrid, report, ref fileExtension),
                                                    fileExtension,
                                                    out contentType, out fileName
                            );
                            attachment.ContentType = contentType;
                            attachment.ContentLength = attachment.Content.Length;
                            attachment.Name = report + "." + fileExtension;

                            attachments.Add(attachment);
                        }
                    }
                }

                // get recipients

                var recipients = new Dictionary<int, User>();

                // Active users are fetched once to resolve the EmailUsers ids; an id not among
                // them gets no email.
                var users = GeminiApp.GetManager<UserManager>(GeminiApp.GetSystemAccount()).GetActiveUsers(false);
                // The dictionary is keyed by user id, so the owner, group members and listed users
                // each receive at most one email.
                recipients.Add(cardUserDto.Entity.Id, cardUserDto.Entity);
                
                if (card.CardData.Reports.EmailGroups.Count > 0)
                {
                    var groupUsers = cardsManager.GetUsersFromGroups(card, card.CardData.Reports.EmailGroups, false);

                    foreach (var groupUser in groupUsers)
                    {
                        if (!recipients.ContainsKey(groupUser.Entity.Id))
                        {
                            recipients.Add(groupUser.Entity.Id, groupUser.Entity);
                        }
                    }
                }

                if (card.CardData.Reports.EmailUsers.Count > 0)
                {
                    foreach (var userId in card.CardData.Reports.EmailUsers)
                    {
                        var user = users.Find(u => u.Entity.Id == userId);

                        if (user != null)
                        {
                            if (!recipients.ContainsKey(user.Entity.Id))
                            {
                                recipients.Add(user.Entity.Id, user.Entity);
                            }
                        }
                    }
                }

                // Opt-outs are read once for the card; any recipient, owner included, with a
                // ScheduledReports opt-out for this card is skipped.
                var optOuts = cardsManager.GetOptOutsByCard(card.Id);

                foreach (var localUser in recipients.Values)
                {
                    if (!optOuts.Any(s => s.UserId == localUser.Id && s.CardId == card.Id && s.OptOutType == OptOutEmails.OptOutTypes.ScheduledReports))
                    {
                        string bg;

                        // Every recipient gets the same attachment list. The subject is the card
                        // title followed by the localized scheduled-reports text.
                        EmailHelper.Send(cardsManager.GeminiContext.Config, $"{card.Title} - {issueManager.UserContext.GetResource(ResourceKeys.SchedulesReports)}",
                            issueManager.UserContext.GetResource(ResourceKeys.ReportsAttached), localUser.Email, localUser.Fullname, true, out bg, attachments);
                    }
                }

				if (!manualkick)
				{
					// Stamped after sending and saved, so the two-minute guard above sees it on
					// the next scheduled run.
					card.CardData.Reports.ReportLastSent = DateTime.UtcNow;
					cardsManager.Update(card, true, true);
				}

				if (lockingRecord != null)
				{
					// The lock is not expired outright here; it is passed to TimeOutLock with 3.
					repository.TimeOutLock(lockingRecord, 3);
				}
                
                // The data session is closed and the card manager's cache disposed only on this
                // success path.
                new Foundation.Data.SessionManager().CloseSession();
                cardsManager.Cache.Dispose();
            }
            catch (Exception e)
            {
                GeminiApp.LogException(e);
                // Clears the card lock so a later scheduled run is not blocked by this failed one.
                repository.ExpireLock(LockEntityTypes.Card, cardId);
            }
            finally
            {
                var entries = string.Empty;

                if (repository.Logs.Any())
                {
                    // The log lines are joined with "<br/>", e.g. ["a","b"] gives "a<br/>b", and
                    // appended directly after the prefix.
                    entries = repository.Logs.Aggregate((s, t) => s = s + "<br/>" +t);
                }

                GeminiApp.LogManager().LogDebug("Report Generation", log + entries);
            }

            return Task.CompletedTask;
        }
    }
}
