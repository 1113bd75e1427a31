/*
 * Renders the planner page for the current card. Planner() opens a transaction and builds the
 * header model. Inside profiler steps, it sets up a PlannerManager from the card's filter mode and
 * stored view option, then loads the shared view. Next it stores the manager's filter in the
 * session for the card and sets the current project from the transformed filter. A PlannerHelper
 * then fills lists, item values, filter fields and styles into the model. At the end, the selected
 * view is written back to the card options and a view audit entry is logged.
 */
using System.Web.Mvc;
using System.Web.UI;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using MvcMiniProfiler;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Controllers
{
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class PlannerController : BaseViewController
    {
        /// <summary>
        /// Captured when the controller is created and used to time the render and model-building
        /// steps.
        /// </summary>
        MiniProfiler profiler = MiniProfilerHelper.Current;

        PlannerManager _plannerManager;

        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [CompressFilter]
        public ActionResult Planner()
        {
            BeginTransaction();

            var model = GetModel<PlannerModel>(new HeaderTextItem(GetResourceTemplate(ResourceKeys.Planner, Resourcing.Lowercase),
                GetCurrentProjectAuthorityUrl(ProjectTemplatePageType.Planner)));

            PlannerHelper helper;

            #region Render
            using (profiler.Step("Render View"))
            {
                _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext, (PlannerModel)null);

                if (_plannerManager != null)
                {
                    // The card's own filter applies only when no session filter exists and the
                    // current card is a planner card.
                    _plannerManager.IsCardFilter = !IsSessionFilter() && CurrentCard.CardType == ProjectTemplatePageType.Planner;
                    // The stored view option is keyed by the page type's name, and a missing key
                    // gives 0.
                    _plannerManager.NavigationCardView = CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) ? CurrentCard.Options[ProjectTemplatePageType.Planner.ToString()].ToInt() : 0;

                    // Runs before Filter and TransformedFilter are read below.
                    _plannerManager.LoadSharedViewForPlanner();

                    using (profiler.Step("Build Model Data (HTML)"))
                    {
                        helper = new PlannerHelper(_plannerManager);

                        // The filter is stored in the session under the card id.
                        HttpSessionManager.SetFilter(CurrentCard.Id, _plannerManager.Filter);

                        // The project is set before the lists and viewable fields are built from
                        // the same transformed filter.
                        SetCurrentProjectFromFilter(_plannerManager.TransformedFilter);

                        helper.BuildListValues(model);

                        helper.SetItemValues(model);

                        helper.AddFilterToModel(model, IssueFilterHelper.GetViewableFields(_plannerManager.TransformedFilter, ProjectManager, MetaManager));

                        model.Styles = helper.InjectStyles();
                    }
                }
            }
            #endregion

            // Writes the selected view back under the same key read for NavigationCardView.
            CurrentCard.Options[ProjectTemplatePageType.Planner.ToString()] = model.SaveViewSelected;

            LogProjectAudit(AreaVisibility.Planner, UserAction.View);

            return View("Planner", model);
        }
    }
}
