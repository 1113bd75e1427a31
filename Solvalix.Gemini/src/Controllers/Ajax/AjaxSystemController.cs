/*
 * Serves AJAX endpoints for system tasks: looking up translated resources for a batch of keys,
 * rendering the translation editor and the coworker and sign-up panes, flagging the current user
 * as a newsletter subscriber, and inviting coworkers by email. Most actions wrap their result,
 * often an HTML fragment rendered from a partial view, in a JSON success or error envelope.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers.Ajax
{
    #pragma warning disable 1591

    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AjaxSystemController : BaseAjaxController
    {
        public ActionResult GetTranslation(string keys)
        {
            if (keys.IsEmpty())
            {
                return JsonError("Empy keys");
            }
            
            // The keys arrive as a JSON array string. For example, ["a","b"] yields a dictionary
            // mapping each key to its resource text. A key repeated in the array makes
            // ToDictionary throw.
            string[] keysArray = keys.FromJson<string[]>();
            var result = keysArray.ToDictionary(key => key, key => GetResource(key));
                       
            // The dictionary is sent as an array of key/value pairs, not as a JSON object.
            return JsonSuccess(result.ToArray(), "");
        }
        
        public ActionResult GetTranslationsEditorForKey(string key)
        {
            TranslationContentManager manager = new TranslationContentManager(IssueManager);
            var allPossibleContents = manager.GetAllByKey(key).ToList();
            var model = new TranslationsModel();
            LanguageManager languageManager = new LanguageManager(manager);            
            // Only active languages that have no content for this key yet are offered, so the
            // picker cannot add a second translation in the same language.
            var existingLangs = languageManager.GetActiveExcept(allPossibleContents.Select(t => t.Entity.LanguageId));
            model.TranslationContentDtos = allPossibleContents;
            model.TranslationKey = key;
            // Each option uses the language Code as its value and Entity.Name as its display text.
            model.Languages = new SelectList(existingLangs, "Code", "Entity.Name");
            return JsonSuccess(RenderPartialViewToString("~/Views/Shared/Translation/translation-list.cshtml", model), "");
        }

        public ActionResult SubscribedToNewsletter()
        {
            // Settings are stored as JSON on the user entity. They are changed here, serialized
            // back onto the entity, and only then persisted by Update.
            var settings = CurrentUser.GetSettings();
            settings.NewsletterSubscriber = true;
            this.CurrentUser.Entity.Settings = settings.ToJson();
            this.UserManager.Update(this.CurrentUser.Entity);
            return new EmptyResult();
        }

        public ActionResult ShowCoworkers()
        {
            return Json(new JsonResponse { Success = true, Message = "", Result = new { body = RenderPartialViewToString("~/Views/Shared/EmptyState/_Coworkers.cshtml", null) } });
        }

        public ActionResult AddCoworkers(string to, string subject, string message)
        {
            string error;
            User user;
            string bodyMessage;
            var users = new List<User>(Cache.Users.GetAll());
            var split = to.Split(',');
            foreach (var address in split)
            {
                // Skips blank entries, entries that fail IsEmail, and addresses already
                // registered, compared case-insensitively.
                if (!address.IsEmpty() && address.IsEmail() && users.Find(u => u.Email.Equals(address, StringComparison.InvariantCultureIgnoreCase)) == null)
                {
                    if (!Config.IsWindowsAuthentication)
                    {
                        user = new User();
                        user.Email = address;
                        user.Username = address;
                        // The plain password goes into the invitation email, while only its hashed
                        // bytes are stored on the user.
                        string password = SecretsHelper.GeneratePassword();
                        user.Password = BytesHelper.GetHashedBytes(password);
                        user.Language = UserManager.GeminiContext.Config.DefaultCultureName;
                        user.Culture = UserManager.GeminiContext.Config.DefaultCulture;
                        UserManager.Create(user);
                        users.Add(user);
                        // The {url} placeholder in the message becomes the site URL followed by
                        // the new credentials on separate lines.
                        bodyMessage = message.Replace("{url}", string.Format("{0}{1}Username: {2}{1}Password: {3}", UserContext.Url, Environment.NewLine, address, password));
                    }
                    else
                    {
                        // Under Windows authentication no account is created. The {url}
                        // placeholder becomes a registration link carrying the license id instead.
                        bodyMessage = message.Replace("{url}", string.Format("{0}account/register?id={1}", UserContext.Url, GeminiApp.GeminiLicense.Id));
                    }

                    // The send error is not checked, and the action returns success for every
                    // request.
                    EmailHelper.Send(Config, subject, bodyMessage, address, address, false, out error, null);
                }
            }

            return JsonSuccess();
        }

        public ActionResult GetSignUpPane()
        {
            return JsonSuccess(new { body = RenderPartialViewToString("~/Views/Workspace/Signup/Signup.cshtml", string.Empty) }, "");
        }
    }
    /// <summary>
    /// Holds a current type and a current step, both as strings.
    /// </summary>
    public class WizardData
    {
        public string CurrentType { get; set; }
        public string CurrentStep { get; set; }
    }
    #pragma warning restore 1591
}
