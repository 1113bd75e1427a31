/*
 * Serves an item's detail page and a partial HTML rendering of the same item view. Item() first
 * redirects to the issue's own page URL when an issue is resolved without a matching project. It
 * then sends users without project-area or item access away, fills a ViewIssueModel through
 * IssueHelper, logs a view audit entry and renders the page. GridView() applies the same access
 * checks but answers failures with a 403 redirect, and returns the rendered view as a string.
 */
using System.Web.Mvc;
using System.Web.UI;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Controllers
{
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class ItemController : BaseViewController
    {
        [GeminiPageType(ProjectTemplatePageType.ItemDetails)]
        public ActionResult Item()
        {
            // An issue id of 0 means no issue was resolved, so the project-correction redirect is
            // skipped.
            if (CurrentIssue.Entity.Id != 0)
            {
                if (CurrentProject == null || CurrentProject.Entity.Id == 0)
                {
                    // Any query string is carried over so that parameters survive the redirect.
                    if (this.Request.Url != null && Request.Url.Query.HasValue())
                        return Redirect("~/" + GetIssuePageUrl(CurrentIssue) + Request.Url.Query); 
                    
                    return Redirect("~/" + GetIssuePageUrl(CurrentIssue));
                }
            }

            // Project-area visibility and a resolved issue are both required before any item data
            // is read.
            if (!CanSeeProjectArea(AreaVisibility.Project) || CurrentIssue.Entity.Id == 0)
                return GoAway();

            // An issue that belongs to a different project than the current context is redirected
            // to its own page.
            if (UserContext.Issue.Project.Id != UserContext.Project.Entity.Id)
                return Redirect("~/" + GetIssuePageUrl(CurrentIssue) + Request.Url.Query);

            if (!CanSeeItem())
                return GoAway();

            var issue = UserContext.Issue;

            // The header title stays empty when the user may not see the title attribute.
            var headerTitle = CanSeeItemAttribute(ItemAction.Instance, ItemAttributeVisibility.Title) ? issue.Title : string.Empty;

            var model = GetModel<ViewIssueModel>(new HeaderTextItem(headerTitle, string.Empty));

            // IssueHelper fills the model passed in, not a new one.
            IssueHelper.GetModel(issue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, model);

            LogProjectAudit(AreaVisibility.Project, UserAction.View, issue.Entity.Id.ToString());

            return View(model);
        }

        public ActionResult GridView()
        {
            if (!CanSeeProjectArea(AreaVisibility.Project) || CurrentIssue.Entity.Id == 0)
                return Redirect("~/403");

            if (!CanSeeItem())
                return Redirect("~/403");

            var model = GetModel<ViewIssueModel>(new HeaderTextItem(CanSeeItemAttribute(ItemAction.Instance, ItemAttributeVisibility.Title)  ? CurrentIssue.Title : string.Empty, string.Empty));

            IssueHelper.GetModel(CurrentIssue, Cache, UserContext, GeminiContext, IssueManager, MetaManager, this, model);

            model.RunJS = true;

            // The partial view is rendered to a string and returned as plain content rather than
            // as a full page.
            return Content(RenderPartialViewToString(this, "~/Views/Item/ViewItem.cshtml", model));
        }
    }
}
