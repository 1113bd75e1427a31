/*
 * Serves admin Web API actions that return the configuration, pending navigation card alerts,
 * permission sets, alert templates and the version string, and that update a navigation card. Most
 * actions first check CurrentUser.IsGlobalAdmin and call NotifyForbidden for other users, then
 * hand the work to a manager, the user context or the Unity container. GetPermissionSets and
 * GetVersion make no admin check. The class attributes set output caching to a zero duration with
 * no cache location, turn off input validation and attach the ExceptionHandling filter.
 */
using Solvalix.Gemini.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Utility.Mail;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Utility;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using MailBee.Mime;
using MailBee.SmtpMail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;
using Unity;

namespace Solvalix.Gemini.Controllers.Api
{
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ExceptionHandling]
    [ValidateInput(false)]
    public class AdminController : BaseApiController
    {
        [System.Web.Http.HttpGet]
        [AuthorizeApi]
        public GeminiConfiguration GetConfiguration()
        {
            // Users who are not global admins go to NotifyForbidden; the card and template actions
            // below use the same check.
            if (!CurrentUser.IsGlobalAdmin)
                NotifyForbidden();

            return UserContext.Config;
        }

        [AuthorizeApi]
        [System.Web.Http.HttpGet]
        public List<NavigationCard> GetPendingCardAlerts()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyForbidden();

            return NavigationCardsManager.GetPendingAlertCards();
        }

        [System.Web.Http.HttpPut]
        [AuthorizeApi]
        public NavigationCard UpdateAppNavCard(NavigationCard card)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyForbidden();

            // The card is passed to NavigationCardsManager.Update with the flags true and false,
            // and the result of that call is returned.
            return NavigationCardsManager.Update(card, true, false);
        }

        [System.Web.Http.HttpGet]
        [AuthorizeApi]
        public List<PermissionSetDto> GetPermissionSets()
        {
            return PermissionSetManager.GetAll();
        }


        [System.Web.Http.HttpGet]
        [AuthorizeApi]
        public List<AlertTemplate> GetAlertTemplates()
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyForbidden();

            // IAlertTemplates is resolved from the application's Unity container on each call
            // rather than held in a field.
            var alertTemplates = GeminiApp.Container.Resolve<Contracts.Business.IAlertTemplates>();

            // Templates of type ItemCard are filtered out, so only other alert types reach the
            // caller; if there are none, the list is empty.
            return alertTemplates.FindWhere(c => c.AlertType != AlertTemplateType.ItemCard).ToList();
        }


        public string GetVersion()
        {
            return GeminiVersion.Version;
        }
    }
}
