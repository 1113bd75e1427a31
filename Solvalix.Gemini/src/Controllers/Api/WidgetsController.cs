/*
 * Web API endpoints that read and store per-app widget data. The data is either global
 * configuration, optionally scoped to one project, or data tied to one issue and control. Reads
 * need only API authorization. The two writes are transactional, check for a global admin, and
 * upsert: they look the record up by its key, then update it under the existing id or create it.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;

using Solvalix.Gemini.Infrastructure.Api;

using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers.Api
{
    [OutputCache(NoStore = false, Duration = 0, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    [ExceptionHandling]
    public class WidgetsController : BaseApiController
    {
        // Global Config Widget Data
        [AuthorizeApi]
        public GlobalConfigurationWidgetData Get(string appId)
        {
            var item = GeminiContext.GlobalConfigurationWidgetStore.Get(appId);

            return item;
        }

        [AuthorizeApi]
        public GlobalConfigurationWidgetData Get(string appId, int projectId)
        {
            var item = GeminiContext.GlobalConfigurationWidgetStore.Get(appId, projectId);

            return item;
        }

        [AuthorizeApi, Transactionable]
        public GlobalConfigurationWidgetData Put(GlobalConfigurationWidgetData data)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            GlobalConfigurationWidgetData existingItem;

            // ProjectId is nullable, and a null or non-positive value fails the > 0 test, so the
            // data is treated as app-wide. For example, ProjectId 5 looks up the app plus project
            // 5, while null looks up the app alone.
            if (data.ProjectId > 0)
                existingItem = GeminiContext.GlobalConfigurationWidgetStore.Get(data.AppId, data.ProjectId.Value);
            else
                existingItem = GeminiContext.GlobalConfigurationWidgetStore.Get(data.AppId);

            if (existingItem != null)
            {
                // Copying the stored id onto the incoming object makes Update target the existing
                // record instead of adding a second record for the same key.
                data.Id = existingItem.Id;
                GeminiContext.GlobalConfigurationWidgetStore.Update(data);
            }
            else
                GeminiContext.GlobalConfigurationWidgetStore.Create(data);

            return data;
        }

        // Issue Widget Data
        [AuthorizeApi]
        public IssueWidgetData Get(string appId, string controlId, int itemId)
        {
            var item = GeminiContext.IssueWidgetStore.Get(itemId, appId, controlId);

            return item;
        }

        [AuthorizeApi, Transactionable]
        public IssueWidgetData PutIssueWidgetData(IssueWidgetData data)
        {
            if (!CurrentUser.IsGlobalAdmin)
                NotifyUnauthorized("Unauthorized");

            // Issue widget data is keyed by issue id, app id and control id, so one issue can hold
            // separate data for each control.
            var existingItem = GeminiContext.IssueWidgetStore.Get(data.IssueId, data.AppId, data.ControlId);

            if (existingItem != null)
            {
                data.Id = existingItem.Id;
                GeminiContext.IssueWidgetStore.Update(data);
            }
            else
                GeminiContext.IssueWidgetStore.Create(data);


            return data;
        }
    }
}
