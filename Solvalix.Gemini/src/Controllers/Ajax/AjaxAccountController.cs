/*
 * Two AJAX controllers serve JSON to the web client. AjaxAccountController works on the signed-in
 * user's own account: it issues a new API key, lists users for pickers, renders the profile form
 * from GetProfileModel, and saves that form back, and it also renders the project list for a
 * dashboard label. The profile save applies the posted fields to a freshly loaded copy of the
 * user, writes the entity, runs the password and two-factor checks, and then stores the settings
 * separately. AjaxProgressController builds a burndown model from an issue filter plus
 * query-string options and keeps those options on the current card.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Encryption;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Models;
using Google.Authenticator;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Deserializers;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Duration 0 with location None keeps these responses out of the output cache, and disabled
    /// input validation lets posted fields that contain markup reach the actions.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class AjaxAccountController : BaseAjaxController
    {
        /// <summary>
        /// The user is loaded by the current id rather than taken from CurrentUser, so the key is
        /// set and saved on a fresh copy; the previous key is overwritten and the new one is
        /// returned to the client.
        /// </summary>
        public ActionResult GenerateApiKey()
        {
            BeginTransaction();

            var user = GeminiContext.Users.Get(CurrentUser.Entity.Id);

            user.ApiKey = Solvalix.Foundation.Utility.Encryption.Password.GenerateApiKey();
            UserManager.Update(user);
            
            return JsonSuccess(user.ApiKey);
        }

        [HttpGet]
        public ActionResult GetUsersDropdown(string term = "", string returnValue = "Fullname")
        {
            var users = UserManager.GetUsers(term);

            // The comparison ignores case, so "fullname" or "FULLNAME" also picks this branch, and
            // any unknown returnValue falls through to the username branch at the end.
            if (String.Compare(returnValue, "Fullname", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Types, permission sets and organizations are loaded once and shared by every
                // per-user PermissionsManager built in the loop, instead of being fetched again
                // for each user.
                var types = MetaManager.TypeGetAll();
                var sets = PermissionSetManager.GetAll();
                var organizations = OrganizationManager.GetAll();

                List<UserDto> finalUsers = new List<UserDto>();

                foreach (var user in users)
                {
                    var userDto = UserManager.Convert(user);
                    PermissionsManager checker = new PermissionsManager(userDto, types, sets, organizations, Config.HelpDeskModeGroup, false, false);

                    // A user is kept only if their own permissions let them see the current
                    // project, so the list offers only people who can access it.
                    if (checker.CanViewProject(CurrentProject.Entity))
                    {
                        finalUsers.Add(userDto);
                    }
                }

                // From here users holds just the entities that passed the project check.
                users = finalUsers.Select(d => d.Entity);

                // Id -1 and inactive users are dropped after projection; for example a user with
                // Id 42 named Ann Lee yields name "Ann Lee" and value 42.
                return JsonSuccess(users.Select(u => new { name = u.Firstname + " " + u.Surname, value = u.Id, active = u.Active }).Where(u=> u.value!=-1 && u.active));
            }
            else if (String.Compare(returnValue, "FullnameRUsername", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // This shape returns the username as the value rather than the id, with the same
                // filter on id -1 and inactive users.
                return JsonSuccess(users.Where(u => u.Id != -1 && u.Active).Select(u => new { name = u.Firstname + " " + u.Surname, value = u.Username }));
            }
            else
            {
                return JsonSuccess(users.Select(u => new { name = u.Username, value = u.Id, active = u.Active }).Where(u => u.value != -1 && u.active));
            }
        }

        [HttpGet]
        public ActionResult UserProfile()
        {
            // Anonymous callers get the no-permissions response before any user lookup happens.
            if (!IsAuthenticated) { return JsonNoPermissions(); }

            var model = GetProfileModel();

            return JsonSuccess(new { modal = RenderPartialViewToString("~/Views/Account/Profile/UserProfile.cshtml", model) });
        }

        [HttpPost]
        public ActionResult UserProfile(User user)
        {
            if (!IsAuthenticated) { return JsonNoPermissions(); }

            BeginTransaction();
            // The user is reloaded and converted so the changes below go onto a fresh copy, and
            // CurrentUser is only replaced once the update at the end has been saved.
            var currentUser = UserManager.Convert(GeminiContext.Users.Get(CurrentUser.Entity.Id));
            bool cultureChange = false;
            bool reload = false;
            
            // A blank first name or surname leaves the stored value untouched, so names cannot be
            // cleared through this form; reload is raised only when a posted name differs from the
            // stored one.
            if (user.Firstname.HasValue())
            {
                if (currentUser.Entity.Firstname != user.Firstname)
                    reload = true;
                currentUser.Entity.Firstname = user.Firstname;
            }

            if (user.Surname.HasValue())
            {
                if (currentUser.Entity.Surname != user.Surname)
                    reload = true;
                currentUser.Entity.Surname = user.Surname;
            }

            // Built after both name updates, so the returned fullname reflects what was just
            // posted.
            var fullname = String.Format("{0} {1}", currentUser.Entity.Firstname, currentUser.Entity.Surname);

            if (user.Email.HasValue()) { currentUser.Entity.Email = user.Email; }

            // Any difference in culture, timezone or language flags a culture change for the
            // client; the three values are then copied over as posted, even when they are empty.
            if (currentUser.Entity.Culture != user.Culture
                || currentUser.Entity.Timezone != user.Timezone
                || currentUser.Entity.Language != user.Language)
            {
                cultureChange = true;
            }

            currentUser.Entity.Timezone = user.Timezone;
            currentUser.Entity.Culture = user.Culture;
            currentUser.Entity.Language = user.Language;
            currentUser.Entity.EmailMe = Request["EmailMe"].ToBool();
            currentUser.Entity.EmailMeMyChanges = Request["EmailMeMyChanges"].ToBool();
            // A missing field gives null, and the next step then falls back to the user's first
            // organization if they belong to any.
            currentUser.Entity.DefaultOrganizationId = Request["DefaultOrganizationId"] == null ? (int?) null : Request["DefaultOrganizationId"].ToInt();

            if (!currentUser.Entity.DefaultOrganizationId.HasValue && currentUser.Organizations.Count > 0)
            {
                currentUser.Entity.DefaultOrganizationId = currentUser.Organizations.First().Id;
            }

            var settings = currentUser.GetSettings();
            settings.IndividualFollowerAlerts = Request["IndividualFollowerAlerts"].ToBool();
            var alerts = NavigationCardsManager.GetOptOutSettings(CurrentUser);
            // Both fields hold the card ids the user keeps subscribed to, comma separated; for
            // example "12,40" keeps cards 12 and 40, and a card 7 with an email alert that is not
            // opted out gets a new opt-out because "7" is absent.
            var updatedAlerts = Request["alerts"].HasValue() ? Request["alerts"].Split(',') : new string[0];
            var updatedReports = Request["reports"].HasValue() ? Request["reports"].Split(',') : new string[0];

            // Each card is matched against the posted ids as strings: it gains an opt-out when it
            // is missing from the list and loses an existing one when it is listed again, and this
            // is done separately for alerts and reports.
            foreach(var alert in alerts)
            {
                if (alert.HasEmailAlert && !alert.OptedOutFromAlerts)
                {
                    if(!updatedAlerts.Contains(alert.Card.Id.ToString()))
                    {
                        NavigationCardsManager.CreateOptOut(new OptOutEmails
                        {
                            UserId = CurrentUser.Entity.Id,
                            CardId = alert.Card.Id,
                            OptOutType = OptOutEmails.OptOutTypes.Alert
                        });
                    }
                }

                if (alert.HasEmailAlert && alert.OptedOutFromAlerts)
                {
                    if(updatedAlerts.Contains(alert.Card.Id.ToString()))
                    {
                        // The opt-out record of the matching type is looked up among the card's
                        // opt-out ids, and its id is the one deleted.
                        NavigationCardsManager.DeleteOptOut(
                            alert.OptOutIds.Find(s => s.Key == OptOutEmails.OptOutTypes.Alert).Value);
                    }
                }

                if (alert.HasReportAlert && !alert.OptedOutFromReports)
                {
                    if(!updatedReports.Contains(alert.Card.Id.ToString()))
                    {
                        NavigationCardsManager.CreateOptOut(new OptOutEmails
                        {
                            UserId = CurrentUser.Entity.Id,
                            CardId = alert.Card.Id,
                            OptOutType = OptOutEmails.OptOutTypes.Report
                        });
                        continue;
                    }
                }

                if (alert.HasReportAlert && alert.OptedOutFromReports)
                {
                    if(updatedReports.Contains(alert.Card.Id.ToString()))
                    {
                        NavigationCardsManager.DeleteOptOut(
                            alert.OptOutIds.Find(s => s.Key == OptOutEmails.OptOutTypes.Report).Value);
                        continue;
                    }
                }
            }

            // The cached output of the user's picture URL is evicted so a new picture shows at
            // once; any failure here is ignored and the save carries on.
            try
            {
                // remove gravatar cache by user
                Response.RemoveOutputCacheItem(Request.ApplicationPath + "/account/picture/" + CurrentUser.Entity.Id);
            }
            catch
            {
            }

            // Only the value "2" turns gravatar off; any other value, including a missing field,
            // turns it on.
            settings.UseGravatar = Request["gravatar"] == "2" ? false : true;

            if (settings.UseGravatar)
            {
                try
                {
                    // The email comes from CurrentUser, so it is the address stored before this
                    // request, trimmed and lower-cased. A null result or an exception keeps the
                    // previous picture.
                    var gravatarData = Solvalix.Gemini.Infrastructure.Helpers.ImageHelper.GetGravatar(CurrentUser.Entity.Email.Trim().ToLowerInvariant(), 64);
                    if (gravatarData != null)
                        settings.Picture = gravatarData;
                }
                catch { }
            }

            // An uploaded avatar is applied after the gravatar step, so it replaces any gravatar
            // image fetched above.
            if (Request.Files["avatar"] != null && Request.Files["avatar"].ContentLength > 0)
            {
                byte[] imageBytes = null;

                using (BinaryReader reader = new BinaryReader(Request.Files["avatar"].InputStream))
                {
                    imageBytes = reader.ReadBytes(Request.Files[0].ContentLength);
                }
                
                settings.Picture = imageBytes;
                // if new picture, then don't use gravatar anymore
                settings.UseGravatar = false;
            }

            var existingPassword = Request["current-password"];
            var newPassword = Request["the-password"];
            var confirmPassword = Request["confirm-password"];
            
            // The settings are serialized into the entity before the update below, so the picture
            // and alert flags are saved along with the other profile fields.
            currentUser.Entity.Settings = settings.ToJson();
            
            var passwordError = string.Empty;

            // The password check runs only when one of the three fields is filled; it may return a
            // changed user and sets passwordError when the check fails.
            if (existingPassword.HasValue() || newPassword.HasValue() || confirmPassword.HasValue())
            {
                currentUser = UserManager.CheckUpdatePassword(existingPassword, newPassword, confirmPassword, currentUser, out passwordError, true);
            }

            // The entity is written before either error is returned, so the other profile changes
            // are already stored when an error goes back to the client.
            CurrentUser.Entity = UserManager.Update(currentUser.Entity).Entity; 

            if(passwordError.HasValue())
                return JsonError(passwordError);

            // When no secret is stored yet, the one offered on the profile page
            // (customerSecretKey) is taken, and the posted code is checked against it; with 2FA
            // off the secret is cleared.
            if (Config.Enable2FA)
            {
                var validationKey = Request["validationKey"];
                
                if (!settings.MFASecret.HasValue())
                    settings.MFASecret = Request["customerSecretKey"];

                UserManager.CheckOnetimePasswordCode(settings.MFASecret, validationKey, out passwordError);
            }
            else
            {
                settings.MFASecret = string.Empty;
            }

            if (passwordError.HasValue())
                return JsonError(passwordError);
            
            // The settings are stored on their own after both checks, so a newly adopted MFA
            // secret is kept only when no error was returned.
            UserManager.UpdateSettings(CurrentUser.Entity.Id, settings);

            return JsonSuccess(new { cultureChange = cultureChange, reload = reload, fullname = fullname, key = ResourceKeys.Saved });
        }

        /// <summary>
        /// The model collects the user, header text, alert opt-outs, sorted timezone, culture,
        /// language and theme lists, organizations and, when 2FA is on, the authenticator setup
        /// data.
        /// </summary>
        private UserProfileModel GetProfileModel()
        {
            var user = UserManager.Convert(GeminiContext.Users.Get(CurrentUser.Entity.Id));
            
            UserProfileModel model = new UserProfileModel();

            model.PasswordRules = UserManager.GetGeminiPasswordPolicy(string.Empty, true);

            // The header falls back to the email address when the user has no full name.
            model.HeaderText.Add(new HeaderTextItem(
                user.Fullname.IsEmpty() ? user.Entity.Email : user.Fullname));

            model.HeaderText.Add(new HeaderTextItem(GetResourceTemplate(ResourceKeys.Preferences)));
            
            model.CurrentUrl = UserContext.Url;

            model.User = user;

            model.Alerts = NavigationCardsManager.GetOptOutSettings(CurrentUser);

            var timezones = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());

            // Sorting by base offset first puts UTC-05:00 zones before UTC+01:00 ones, and zones
            // with equal offsets are then ordered by display name.
            timezones.Sort((TimeZoneInfo left, TimeZoneInfo right) =>
            {
                // First sort by offset
                int first = left.BaseUtcOffset.CompareTo(right.BaseUtcOffset);

                // Then sort by display name.
                if (first == 0)
                {
                    return string.CompareOrdinal(left.DisplayName, right.DisplayName);
                }

                return first;
            });

            model.Timezones = new SelectList(timezones, "Id", "DisplayName", user.Entity.Timezone);

            Dictionary<string, string> cultures = new Dictionary<string, string>();

            List<CultureInfo> ddlCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).ToList();

            ddlCultures.Sort((CultureInfo x, CultureInfo y) =>
            {
                return x.EnglishName.CompareTo(y.EnglishName);
            });

            // Show only valid culture ids.
            foreach (var cultureCode in ddlCultures)
            {
                // Certain .NET system cultures probably don't even have ability to display supported dates. Their min and max dates are out of range and throw exceptions.
                if (cultureCode.Calendar.MinSupportedDateTime > DateTime.MinValue ||
                    cultureCode.Calendar.MaxSupportedDateTime < DateTime.MaxValue)
                    continue;

                // Need to try-catch since .NET CreateSpecificCulture doesn't handle neutral system cultures nicely.
                string cultureName = null;
                try
                {
                    // For a neutral culture such as "fr" this gives a specific name like "fr-FR";
                    // when it throws, the culture's own name is used.
                    cultureName = CultureInfo.CreateSpecificCulture(cultureCode.Name).Name;
                }
                catch
                {
                }

                var code = cultureName ?? cultureCode.Name;

                var name = cultureCode.EnglishName;
                // Sorting by English name first means the first name seen wins for a code;
                // "French" comes before "French (France)", so "fr-FR" is shown as "French".
                if (!cultures.ContainsKey(code))
                    cultures.Add(code, name);
            }

            // The UI culture only picks the preselected entry here and is not saved to the user.
            if (user.Entity.Culture.IsEmpty())
            {
                user.Entity.Culture = CultureInfo.CurrentUICulture.Name;
            }

            model.Cultures = new SelectList(cultures, "Key", "Value", user.Entity.Culture);

            Dictionary<string, string> languages = new Dictionary<string, string>();
            LanguageManager mgr = new LanguageManager(IssueManager);

            // Only active installed languages whose code is also in the culture list are offered,
            // labelled with that culture's English name.
            foreach (LanguageDto l in mgr.GetInstalled().Where(l => l.Entity.Active))
            {
                if (cultures.ContainsKey(l.Code))
                {
                    languages.Add(l.Code, cultures[l.Code] ?? l.Code);
                }
            }

            model.Languages = new SelectList(languages, "Key", "Value", user.Entity.Language);

            Dictionary<string, string> themes = new Dictionary<string, string>();

            List<string> installedThemes = ThemeHelper.GetInstalledThemes();

            foreach(string t in installedThemes)
            {
                themes.Add(t, t);
            }

            model.Themes = new SelectList(themes, "Key", "Value", user.Entity.Theme);

            model.ReturnUrl = UrlHelpers.GetReferrer(Url, Request.UrlReferrer);

            // Organizations stays unset when the user belongs to none, and the POST then receives
            // no DefaultOrganizationId.
            if (user.Organizations.Count > 0)
            {
                model.Organizations = new SelectList(user.Organizations, "Id", "Name", user.Entity.DefaultOrganizationId);
            }

            if (Config.Enable2FA)
            {
                model.RequireMFA = true;
                var authenticator = new TwoFactorAuthenticator();
                // A stored secret is reused; otherwise a new GUID string is offered, and the POST
                // adopts it through customerSecretKey once a code for it has been checked.
                model.customerSecretKey = user.GetSettings().MFASecret.HasValue() ? user.GetSettings().MFASecret : Guid.NewGuid().ToString();
                var authenticatorSetup = authenticator.GenerateSetupCode("Gemini", user.Entity.Email, model.customerSecretKey, false, 2);
                model.TwoFactorSetupKey = authenticatorSetup.ManualEntryKey;
                model.QrCodeImageData = authenticatorSetup.QrCodeSetupImageUrl;
            }

            return model;
        }

        /// <summary>
        /// labelId 0 returns every active project, -3 returns those with no label, and any other
        /// value returns projects with exactly that label, for example 5.
        /// </summary>
        public ActionResult GetProjectViewForLabel(int labelId)
        {
            var projects = ProjectManager.GetActive();

            var parms = new PersonalDashboardModel();

            if (labelId == 0)
            {
                parms.AllProjects = projects;
            }
            else if (labelId == -3) //no label
            {
                parms.AllProjects = projects.FindAll(l => !l.Entity.LabelId.HasValue);
            }
            else
            {
                parms.AllProjects = projects.FindAll(l => l.Entity.LabelId == labelId && l.Entity.LabelId.HasValue);
            }

            return Json(new JsonResponse { Success = true, Result = new { content = RenderPartialViewToString("~/Views/Account/Dashboard/_Projects.cshtml", parms) } });
        }
    }

    /// <summary>
    /// Read-only session state lets this controller read the session without writing to it.
    /// </summary>
    [ValidateInput(false)]
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class AjaxProgressController : BaseAjaxController
    {
        /// <summary>
        /// progressFilter is parsed as a query string; with no days or itemhour given, the defaults
        /// are 7 days and counting by issue.
        /// </summary>
        public ActionResult Filter(string filterForm, string progressFilter)
        {
            var filter = IssueFilterHelper.GetFilter(filterForm, UserContext);

            filter.IncludeClosed = true;
            var nameCollection = HttpUtility.ParseQueryString(progressFilter);

            int days = nameCollection["days"].IsEmpty() ? 7 : nameCollection["days"].ToInt();
            string itemHour = nameCollection["itemhour"].IsEmpty() ? "Issue" : nameCollection["itemhour"];
            string statusesAsClosed = nameCollection["TreatStatusesAsClosed"] ?? string.Empty;
            CountTypes countType = CountTypes.Issue;

            try
            {
                // Enum.Parse is case-sensitive, and any value it cannot parse leaves the count
                // type at Issue.
                countType = (CountTypes)Enum.Parse(typeof(CountTypes), itemHour);
            }
            catch (Exception)
            {
            }

            var statusClosed = new List<string>();

            if (!statusesAsClosed.IsEmpty())
            {
                // For the burndown both '|' and ',' act as separators, so "3|5,7" becomes "3", "5"
                // and "7".
                statusClosed = statusesAsClosed.Replace('|', ',').Split(',').ToList();
            }

            var burndownModel = VersionManager.GetBurndownModel(filter, days, countType, IssueManager, null, statusClosed);

            if (!statusesAsClosed.IsEmpty())
            {
                // The list saved to the card is split on commas only, so the same input is stored
                // as "3|5" and "7".
                statusClosed = statusesAsClosed.Split(',').ToList();
            }

            // A new card, or a card with no burndown options yet, gets fresh options; otherwise
            // the stored options are loaded, these four fields are overwritten, and the rest of
            // the stored object is kept.
            if (CurrentCard.IsNew || !CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Burndown.ToString()))
            {
                CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()] = new BurndownCardModel()
                {
                    Days = days.ToString(),
                    ItemHour = countType,
                    Filter = filter,
                    StatusesAsClosed = statusClosed
                }.ToJson();
            }
            else
            {
                var settings = CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()].FromJson<BurndownCardModel>();
                settings.Filter = filter;
                settings.Days = days.ToString();
                settings.ItemHour = countType;
                settings.StatusesAsClosed = statusClosed;
                CurrentCard.Options[ProjectTemplatePageType.Burndown.ToString()] = settings.ToJson();
            }

            // The statuses passed to the view are recomputed from the filter and the card,
            // replacing whatever the burndown model held.
            burndownModel.StatusAsClosed = VersionManager.GetOpenStatuses(filter, CurrentCard, ProjectManager, MetaManager);

            // The card is returned with the HTML so the client holds the updated burndown options.
            return JsonSuccess(new { html = RenderPartialViewToString("~/Views/Progress/_Burndown.cshtml", burndownModel), card = CurrentCard });
        }
    }
}
