/*
 * Serves the global administrator's configuration page and completes OAuth sign-in for mail
 * connections. AuthorizeOAuth receives an authorization code and a state of the form TYPE|id. It
 * loads the SMTP server, enquiry mailbox or global configuration that the state names, exchanges
 * the code for a token, and saves the entity when the token changed. It then sends a test message
 * or tests the mailbox, and passes a result message through TempData to a redirect back to
 * Configure, which shows that message once. Users who are not global admins are sent to GoAway by
 * both actions.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;
using System.IO;
using System.Timers;
using System;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;
using Solvalix.Gemini;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Extensibility.Apps;
using Newtonsoft.Json;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Mailer.OAuth;
using Solvalix.Gemini.Contracts;
using System.Web.UI;
using Unity;

namespace Solvalix.Gemini.Controllers
{
    [OutputCache(NoStore = false, Duration = 0, Location = OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class AdminController : BaseViewController
    {
        public ActionResult Configure()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return GoAway(null);
            }
            
            AdminModel model = GetModel<AdminModel>(new HeaderTextItem(GetResource(ResourceKeys.Configure) + " Gemini"));

            model.Groups = new MultiSelectList(ProjectGroupManager.GetAll(), "Id", "Name");

            model.DisplayPageActions = false;
            
            // The message left in TempData by AuthorizeOAuth is shown here, then blanked so a
            // later visit to this page does not show it again.
            model.Message = TempData["message"] as string;
            
            TempData["message"] = "";

            // First throws InvalidOperationException when no project templates exist, so at least
            // one template must be present for this page to render.
            ViewBag.Template = ProjectTemplateManager.GetAll().First().Id;

            return View(model);
        }
        public ActionResult AuthorizeOAuth(string code, string state)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return GoAway(null);
            }

            // The state must split on '|' into exactly two parts. For example, "SMTP|4" gives type
            // SMTP and entity id 4, and "CONFIG|0" is also accepted.
            var stateParts = state.Split('|');

            if (stateParts.Length != 2)
                throw new ArgumentException("OAuth State returned from authentication request is invalid");

            var stateType = stateParts[0];
            int entityId = stateParts[1].ToInt();

            // An id that converts to 0 is rejected for every type except CONFIG, because the
            // global configuration is not loaded by id.
            if (stateType != "CONFIG" && entityId == 0)
                throw new ArgumentException("Entity ID not specified in OAuth result");

            OAuthTokenManager tokenManager = new OAuthTokenManager(GeminiApp.Config.Url);

            Mailer.OAuth.ITokenProvider tokenProvider = null;

            var configurationManager = GeminiApp.Container.Resolve<IConfiguration>();

            var configuration = configurationManager.Get();

            var message = string.Empty;

            switch (stateType)
            {
                case "SMTP":

                    var smtpServer = SmtpServerManager.Get(entityId);

                    tokenProvider = tokenManager.Create(smtpServer, null);

                    // Each case initializes the token store before exchanging the authorization
                    // code, and persists its entity only when the provider reports an updated
                    // token.
                    tokenProvider.InitializeStore();
                    tokenProvider.AcquireTokenByAuthorizationCode(code);

                    if (tokenProvider.HasUpdatedToken)
                        SmtpServerManager.Update(smtpServer);

                    var smptOk = BreezeHelper.SendVerbose(configuration, smtpServer, "Test Message From Breeze", "This is a test message from Breeze SMTP Server: " + smtpServer.Name, UserContext.User.Entity.Email, UserContext.User.Entity.Fullname, false, out message);

                    // A failed test send redirects with the send error instead of the success
                    // message, with CRLF pairs removed so the message reads as one line.
                    if (!smptOk)
                    {
                        var tempMessage = (message.Replace("\r\n", ""));
                        TempData["message"] = tempMessage;
                        return RedirectToAction("Configure");
                    }

                    break;

                case "Mailbox":

                    var mailboxManager = new Solvalix.Gemini.Infrastructure.Managers.Breeze.EnquiryMailboxManager(SmtpServerManager);
                    var mailbox = mailboxManager.Get(entityId);

                    tokenProvider = tokenManager.Create(mailbox, null);
                    tokenProvider.InitializeStore();
                    tokenProvider.AcquireTokenByAuthorizationCode(code);

                    if (tokenProvider.HasUpdatedToken)
                        mailboxManager.Update(mailbox);

                    if (!BreezeHelper.Test(mailbox, out message))
                    {
                        TempData["message"] = "There was an error. " + message.Replace(Environment.NewLine, "");
                        return RedirectToAction("Configure");
                    }
                    
                    break;

                case "CONFIG":

                    tokenProvider = tokenManager.Create(configuration, null);

                    tokenProvider.InitializeStore();
                    tokenProvider.AcquireTokenByAuthorizationCode(code);

                    // The global token is saved through the configuration manager, and the updated
                    // configuration is passed to GeminiApp.RefreshConfig before the test email is
                    // sent with it.
                    if (tokenProvider.HasUpdatedToken)
                    {
                        configurationManager.SaveOAuthToken(configuration.SmtpTokenStore);
                        GeminiApp.RefreshConfig(configuration);
                    }

                    var ok = EmailHelper.SendVerbose(configuration, "Test Message From Gemini", "This is a test message from Gemini.", UserContext.User.Entity.Email, UserContext.User.Entity.Fullname, false, out message);

                    break;

            }

            // Reached only when no case returned early, so a test failure message set above is
            // never overwritten by this one.
            TempData["message"] = "OAuth Connection Successful";

            return RedirectToAction("Configure");
        }
    }
}
