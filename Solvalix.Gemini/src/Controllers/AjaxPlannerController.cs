/*
 * Serves the planner board's AJAX POST requests and returns HTML fragments or small text payloads.
 * Most actions check planner visibility, start a transaction, and build a fresh PlannerManager
 * sized to the client viewport. That manager loads, pages, moves, adds or deletes issues, and the
 * private builders then write the markup into the shared _builder through nested Open/Close
 * helpers. The nesting is planner div, then one axis divider per row, then one swimlane list per
 * cell with a pager header item, then one item per card. Cells are numbered row-major, so cell =
 * row * NumberOfSwimlanes + column. _text must be filled by GetResourceTextStrings before any
 * totals header is written.
 */
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Newtonsoft.Json;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using MvcMiniProfiler;
using System;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Foundation.Web.Mvc.Razor;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Controllers
{
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class AjaxPlannerController : BaseAjaxController
    {
        /// <summary>
        /// Holds the HTML of the current response; every Open/Close/Add helper appends here and the
        /// two builders clear it first, so it holds either one cell or the whole board.
        /// </summary>
        StringBuilder _builder = new StringBuilder();
        MiniProfiler _profiler = MiniProfilerHelper.Current;
        /// <summary>
        /// Stays null until an action assigns it; all private builder methods read it, so they may
        /// only run after an action has created the manager.
        /// </summary>
        PlannerManager _plannerManager = null;
        /// <summary>
        /// Set from configuration at the start of each action; AddPlanItem uses it to choose
        /// between rendering a partial view and generating through the Razor cache.
        /// </summary>
        bool _mediumTrust;

        /// <summary>
        /// Maps resource keys to localized labels used in the totals tooltips of axis and pager
        /// headers; rebuilt by GetResourceTextStrings.
        /// </summary>
        Dictionary<string, string> _text = new Dictionary<string, string>();

        /// <summary>
        /// Renders the whole planner; changes is the client's planner model as JSON, and an empty
        /// value builds the default view.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult Update(string changes, int height, int width, int viewId)
        {
            // Read before rendering because card markup depends on it in AddPlanItem.
            _mediumTrust = GeminiApp.Config.MediumTrust;
            if (!CanSeeProjectArea(AreaVisibility.Planner))
                return GoAway();

            // The transaction starts only after the visibility check, so refused requests do no
            // data work.
            BeginTransaction();
            MarkupModel model = null;

            if (!string.IsNullOrEmpty(changes))
            {
                // The posted model carries the client's current view settings into the manager
                // through ProcessRequest.
                PlannerModel existingModel = JsonConvert.DeserializeObject<PlannerModel>(changes);
                model = ProcessRequest(existingModel, height, width);
            }
            else
                model = ProcessRequest(null, height, width);
           
            // Both branches end here with the full board markup in the shared Markup partial.
            return PartialView("~/Views/Shared/Markup.cshtml", model);
        }

        /// <summary>
        /// Moves one cell's paging window up or down and returns only that cell's markup.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult PageCell(int cell, bool pageUp, int height, int width, int viewId)
        {
            _mediumTrust = GeminiApp.Config.MediumTrust;
           
            if (!CanSeeProjectArea(AreaVisibility.Planner))
                return GoAway();

            BeginTransaction();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext);
            _plannerManager.ViewPortHeight = height;
            _plannerManager.ViewPortWidth = width;
            // PageCellContents changes the cell's page offset and loads its issues;
            // BuildModelDataForCell then reads SequencedIssues and PageOffset for the same cell.
            _plannerManager.PageCellContents(cell, pageUp, viewId);

            var model = BuildModelDataForCell(cell);
            return PartialView("~/Views/Shared/Markup.cshtml", model);
        }

        /// <summary>
        /// Reloads one cell with its current paging and returns its markup.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult RefreshCell(int cell, int height, int width, int viewId)
        {
            _mediumTrust = GeminiApp.Config.MediumTrust;
           
            if (!CanSeeProjectArea(AreaVisibility.Planner))
                return GoAway();

            BeginTransaction();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext);
            _plannerManager.ViewPortHeight = height;
            _plannerManager.ViewPortWidth = width;
            _plannerManager.GetCellContents(cell, viewId);

            var model = BuildModelDataForCell(cell);
            return PartialView("~/Views/Shared/Markup.cshtml", model);
        }

        /// <summary>
        /// Handles a card drag between or within cells and returns the markup of every affected
        /// cell joined by tab characters, or the literal markup "error" when the move is refused.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult Resequence(int id, int oldCellId, int newCellId, int index, bool clone, bool shift, int height, int width, int viewId)
        {
            try
            {
                var markup = new MarkupModel();
                var issue = IssueManager.Get(id);

                // Refused when the issue is not found, when the current card is locked and the
                // card stays in the same cell, or when the user is read-only in the issue's
                // project; these checks run before the visibility check and the transaction.
                if (issue == null || (CurrentCard != null && CurrentCard.Locked && oldCellId == newCellId) ||
                    PermissionsManager.IsInRole(issue.Project, Roles.ReadOnly))
                {
                    markup.Markup = "error";
                    return PartialView("~/Views/Shared/Markup.cshtml", markup); 
                }

                _mediumTrust = GeminiApp.Config.MediumTrust;
               
                if (!CanSeeProjectArea(AreaVisibility.Planner))
                    return GoAway();

                BeginTransaction();

                // Cloning takes precedence: when both clone and shift are set, shift is cleared
                // before both go to the manager as CtrlHeld and ShiftHeld.
                if (clone)
                    shift = false;

                _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext);
                _plannerManager.CtrlHeld = clone;
                _plannerManager.ShiftHeld = shift;
                _plannerManager.ViewPortHeight = height;
                _plannerManager.ViewPortWidth = width;

                // Resequence both changes the order and records which cells must be redrawn, read
                // back through CellsToBeUpdated.
                _plannerManager.Resequence(id, oldCellId, newCellId, index, viewId);

                GetResourceTextStrings();

                foreach (int cell in _plannerManager.CellsToBeUpdated())
                {
                    // Each affected cell is rebuilt from an empty builder so its markup stands
                    // alone.
                    _builder.Clear();
                    _plannerManager.GetCellContents(cell, viewId);
                    MarkupModel model = BuildModelDataForCell(cell);

                    // The first cell's markup is taken as-is and each later one is prefixed with a
                    // tab, e.g. cells A and B give "A\tB", so the client can split the result per
                    // cell.
                    if (markup.Markup == null)
                    {
                        markup.Markup = model.Markup;
                    }
                    else
                    {
                        markup.Markup += string.Format("\t{0}", model.Markup);
                    }
                }

                return PartialView("~/Views/Shared/Markup.cshtml", markup);
            }
            catch(OperationCanceledException e)
            {
                return Content("ERROR-PLANNER: " + e.Message);
            }
        }

        /// <summary>
        /// Adds a card to a cell, either by placing an existing issue or by creating a new one from
        /// the title.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult AddCard(int cell, string title, int index, int height, int width, int viewId, int? issueid)
        {
            _mediumTrust = GeminiApp.Config.MediumTrust;
           
            if (!CanSeeProjectArea(AreaVisibility.Planner))
                return GoAway();

            BeginTransaction();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext);
            _plannerManager.ViewPortHeight = height;
            _plannerManager.ViewPortWidth = width;

            // A lifted comparison: a null issueid makes issueid > 0 false, so a new issue is
            // created; only a positive id loads an existing issue.
            Issue issue = issueid > 0 ? IssueManager.Get(issueid.Value).Entity : _plannerManager.CreateIssue(cell, viewId, title, index);

            // With an issue, ResequenceCell puts it at index and loads the cell; without one
            // (creation returned null), the cell is just reloaded.
            if (issue != null)
                _plannerManager.ResequenceCell(issue.Id, cell, index, viewId);
            else
                _plannerManager.GetCellContents(cell, viewId);

            var model = BuildModelDataForCell(cell);
            return PartialView("~/Views/Shared/Markup.cshtml", model);
        }

        /// <summary>
        /// Deletes an issue and returns the tab-joined markup of every cell the deletion affects,
        /// in the same format as Resequence.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Planner)]
        [HttpPost]
        [CompressFilter]
        public ActionResult DeleteCard(int issueId, int height, int width, int viewId)
        {
            _mediumTrust = GeminiApp.Config.MediumTrust;

            // Besides planner visibility, the user needs delete permission on the issue as loaded
            // by IssueManager.Get(issueId, true).
            if (!CanSeeProjectArea(AreaVisibility.Planner) || !PermissionsManager.CanDeleteItem(IssueManager.Get(issueId, true)) )
                return GoAway();

            BeginTransaction();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext);
            _plannerManager.ViewPortHeight = height;
            _plannerManager.ViewPortWidth = width;

            _plannerManager.DeleteIssue(issueId, viewId);

            var markup = new MarkupModel();

            GetResourceTextStrings();
            foreach (int cell in _plannerManager.CellsToBeUpdated())
            {
                _builder.Clear();
                _plannerManager.GetCellContents(cell, viewId);
                MarkupModel model = BuildModelDataForCell(cell);

                if (markup.Markup == null)
                {
                    markup.Markup = model.Markup;
                }
                else
                {
                    markup.Markup += string.Format("\t{0}", model.Markup);
                }
            }

            return PartialView("~/Views/Shared/Markup.cshtml", markup);
        }

        /// <summary>
        /// Renders the planner options panel from the posted model, or from a new PlannerModel when
        /// nothing was posted.
        /// </summary>
        [HttpPost]
        [CompressFilter]
        public ActionResult Options(String changes)
        {
            PlannerModel existingModel;

            if (changes.HasValue())
            {
                existingModel = JsonConvert.DeserializeObject<PlannerModel>(changes);
            }
            else
                existingModel = new PlannerModel();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext, existingModel);

            // Uses the current card's option stored under the planner page type name as the
            // navigation view, or 0 when that option is absent.
            _plannerManager.NavigationCardView = CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) ? CurrentCard.Options[ProjectTemplatePageType.Planner.ToString()].ToInt() : 0;
            _plannerManager.LoadSharedViewForPlanner();

            // The filter comes from session state keyed by the current card id; its transformed
            // form picks the current project.
            _plannerManager.Filter = HttpSessionManager.GetFilter(CurrentCard.Id);
            _plannerManager.TransformedFilter = ItemFilterManager.TransformFilter(_plannerManager.Filter);

            SetCurrentProjectFromFilter(_plannerManager.TransformedFilter);
            var helper = new PlannerHelper(_plannerManager);
            // List values are built before item values are set, both on the same model the view
            // receives.
            helper.BuildListValues(existingModel);
            helper.SetItemValues(existingModel);

            return PartialView("~/Views/Planner/_Options.cshtml", existingModel);
        }

        /// <summary>
        /// Returns cell details as a JSON text built by hand: a "ProjectName" entry from
        /// details[0], one key/value from details[1], and a third pair only when details has more
        /// than two entries, e.g. {"ProjectName": "12", "K": "V"}.
        /// </summary>
        [HttpPost]
        [CompressFilter]
        public ActionResult CellDetails(String changes, int cellId, int issueId, string filter)
        {
            PlannerModel existingModel;

            if (changes.HasValue())
            {
                existingModel = JsonConvert.DeserializeObject<PlannerModel>(changes);
            }
            else
                existingModel = new PlannerModel();

            _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext, existingModel);

            _plannerManager.NavigationCardView = CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) ? CurrentCard.Options[ProjectTemplatePageType.Planner.ToString()].ToInt() : 0;
            _plannerManager.LoadSharedViewForPlanner();

            var details = _plannerManager.GetCellDetails(IssueFilterHelper.GetFilter(filter, UserContext), cellId);

            //Not a type of planner which has a project column was used
            if (details[0].Value == "0")
            {
                // When the cell reports project "0", the issue's own project id is used instead;
                // if the issue is not found the value stays "0".
                var issue = IssueManager.Get(issueId);

                if (issue != null)
                    details[0].Value = issue.Entity.ProjectId.ToString();
            }

            var builder = new StringBuilder();

            builder.AppendFormat("{{\"ProjectName\": \"{0}\", \"{1}\": \"{2}\"", details[0].Value, details[1].Key, details[1].Value);

            if (details.Count > 2)
            {
                builder.AppendFormat(",\"{0}\": \"{1}\"", details[2].Key, details[2].Value);
            }

            builder.Append("}");

            return Content(builder.ToString());
        }

        /// <summary>
        /// Builds a manager from the posted model (or null), loads the sequenced issue data, then
        /// renders the whole board; each stage is timed as a profiler step.
        /// </summary>
        private MarkupModel ProcessRequest(PlannerModel existingModel, int height, int width)
        {
            using (_profiler.Step("Render View"))
            {
                _plannerManager = new PlannerManager(Cache, UserContext, GeminiContext, existingModel);
                _plannerManager.ViewPortHeight = height;
                _plannerManager.ViewPortWidth = width;

                // Without a posted model the navigation view is reset to 0.
                if (existingModel == null)
                    _plannerManager.NavigationCardView = 0;

                using (_profiler.Step("Get Sequenced Issue Data"))
                {
                    // Must run before BuildModelData, which reads SequencedIssues, row counts and
                    // axis labels from the loaded data.
                    _plannerManager.GetSequencedIssueData();
                }

                var markup = new MarkupModel();

                using (_profiler.Step("Build Model Data (HTML)"))
                {
                    markup = BuildModelData();
                }
                return markup;
            }
        }

        /// <summary>
        /// Renders a single cell: row and column come from row-major numbering, e.g. with 4
        /// swimlanes cell 9 gives row 2 and column 1.
        /// </summary>
        private MarkupModel BuildModelDataForCell(int cellNumber)
        {
            SetCurrentProjectFromFilter(_plannerManager.TransformedFilter);

            var markup = new MarkupModel();
            int row = cellNumber / _plannerManager.NumberOfSwimlanes;
            int column = cellNumber % _plannerManager.NumberOfSwimlanes;

            // The card template is chosen by zoom level, e.g. zoom 2 loads the level2 card
            // template.
            string template = Cache.HtmlTemplates.Get(string.Format(@"\views\planner\cards\level{0}.cshtml", _plannerManager.PlannerView.ZoomLevel));
            int rowHeight = _plannerManager.GetRowHeight(row);
            int columnWidth = _plannerManager.ColumnWidth;

            _builder.Clear();

            // The list is indexed by column, so it needs an entry for each swimlane in the row.
            List<SwimLaneTotals> columnData = _plannerManager.ColumnInfoForRow(row);

            var issuesInCell = _plannerManager.SequencedIssues.Where(x => x.PlannerCell == cellNumber);

            GetResourceTextStrings();

            OpenSwimLane(cellNumber, columnData[column], rowHeight, columnWidth - 1);

            foreach (var item in issuesInCell)
            {
                // Parent issues whose hierarchy is still empty have it loaded before rendering so
                // the card template gets it.
                if (item.Entity.IsParent && item.Hierarchy.Count == 0)
                {
                    item.Hierarchy = IssueManager.GetHierarchy(item.Entity);
                }
                // Cards rendered for a single-cell update carry the 'future' class, unlike those
                // of the full board.
                _builder.Append("<li class='future'>");
                AddPlanItem(template, new PlanerTemplateItem()
                {
                    Color = _plannerManager.MapColor(item),
                    Project = IsPropertySelected("Project"),
                    Status = IsPropertySelected("Status"),
                    Votes = IsPropertySelected("Votes"),
                    Resource = IsPropertySelected("Resource"),
                    Version = IsPropertySelected("FixedInVersion"),
                    Priority = IsPropertySelected("Priority"),
                    Type = IsPropertySelected("Type"),
                    Sequenced = item.CellSequence < 0,
                    Issue = item
                });

                _builder.Append("</li>");
            }

            CloseSwimLane();
            markup.Markup = _builder.ToString();
            return markup;
        }

        /// <summary>
        /// Clears before adding because Dictionary.Add throws on a key that already exists, and
        /// this runs several times in one request, e.g. in Resequence and again in
        /// BuildModelDataForCell.
        /// </summary>
        private void GetResourceTextStrings()
        {
            _text.Clear();
            _text.Add(ResourceKeys.Items, GetResource(ResourceKeys.Items, Resourcing.Internal));
            _text.Add(ResourceKeys.Points, GetResource(ResourceKeys.Points, Resourcing.Internal));
            _text.Add(ResourceKeys.Estimated, GetResource(ResourceKeys.Estimated, Resourcing.Internal));
            _text.Add(ResourceKeys.Logged, GetResource(ResourceKeys.Logged, Resourcing.Internal));
            _text.Add(ResourceKeys.Complete, GetResource(ResourceKeys.Complete, Resourcing.Internal));
            _text.Add(ResourceKeys.Remaining, GetResource(ResourceKeys.Remaining, Resourcing.Internal));
            _text.Add(ResourceKeys.TimeExceeded, GetResource(ResourceKeys.TimeExceeded, Resourcing.Internal));
        }

        /// <summary>
        /// Renders the whole board row by row; currentCell keeps counting across rows, so with 3
        /// lanes row 1 holds cells 3, 4 and 5, matching the row-major numbering used by
        /// BuildModelDataForCell.
        /// </summary>
        private MarkupModel BuildModelData()
        {
            var markup = new MarkupModel();

            SetCurrentProjectFromFilter(_plannerManager.TransformedFilter);

            _builder.Clear();

            string template = Cache.HtmlTemplates.Get(string.Format(@"\views\planner\cards\level{0}.cshtml", _plannerManager.PlannerView.ZoomLevel));
            int currentCell = 0;
            int rowHeight = 0;
            int columnWidth = _plannerManager.ColumnWidth;
            // Each lane takes its column width plus 20 pixels, e.g. width 200 with 5 lanes gives a
            // planner width of 1100 and an axis width of 1091.
            int plannerWidth = (columnWidth + 20) * _plannerManager.NumberOfSwimlanes;

            GetResourceTextStrings();

            OpenPlanner(plannerWidth, _plannerManager.ViewPortHeight, _plannerManager.PlannerView.ZoomLevel);
            for (int rowIndex = 0; rowIndex < _plannerManager.NumberOfRows; rowIndex++)
            {
                rowHeight = _plannerManager.GetRowHeight(rowIndex);
                List<SwimLaneTotals> columnData = _plannerManager.ColumnInfoForRow(rowIndex);
                OpenAxis(rowIndex, plannerWidth - 9, columnData);
                for (int i = 0; i < _plannerManager.NumberOfSwimlanes; i++)
                {

                    var issuesInCell = _plannerManager.SequencedIssues.Where(x => x.PlannerCell == currentCell);
                    OpenSwimLane(currentCell, columnData[i], rowHeight, columnWidth - 1);
                    foreach (PlannerIssueDto item in issuesInCell)
                    {
                        if (item.Entity.IsParent && item.Hierarchy.Count == 0)
                        {
                            item.Hierarchy = IssueManager.GetHierarchy(item.Entity);
                        }
                        _builder.Append("<li>");
                        AddPlanItem(template, new PlanerTemplateItem()
                        {
                            Color = _plannerManager.MapColor(item),
                            Project = IsPropertySelected("Project"),
                            Status = IsPropertySelected("Status"),
                            Votes = IsPropertySelected("Votes"),
                            Resource = IsPropertySelected("Resource"),
                            Version = IsPropertySelected("FixedInVersion"),
                            Priority = IsPropertySelected("Priority"),
                            Type = IsPropertySelected("Type"),
                            Sequenced = item.CellSequence < 0,
                            Issue = item
                        });
                        _builder.Append("</li>");
                    }
                    CloseSwimLane();
                    currentCell++;
                }
                CloseAxis();
            }
            ClosePlaner();
            markup.Markup = _builder.ToString();
            return markup;
        }

        // Start planner markup: 
        private void OpenPlanner(int width, int height, int level)
        {
            // Writes the outer planner div with a level class for the zoom level and the computed
            // pixel width.
            _builder.Append("<div id='planner' class='level" + level + " clearfix' style='width:" + width + "px;height:" + _plannerManager.ViewPortHeight + "'>");
        }

        private void ClosePlaner()
        {
            _builder.Append("</div>");
        }

        /// <summary>
        /// Always opens the axis-divider div, and only when a second axis exists adds the row label
        /// and row totals summed over all columns of the row.
        /// </summary>
        private void OpenAxis(int row, int width, List<SwimLaneTotals> columnData)
        {
            bool hasAxis2 = _plannerManager.HasAxis2;

            _builder.Append("<div class='clearfix axis-divider'>");

            if (hasAxis2)
            {
                string label = System.Web.HttpUtility.HtmlEncode(_plannerManager.Axis2Labels[row].Label);
                _builder.AppendFormat("<div class='axis-label clearfix left' style='width:{1}px' >{0}</div>", label, width);
                // This info-tip div is closed by the </div> written at the end of the
                // complete-count line.
                _builder.AppendFormat("<div class='info-tip header'>");
                _builder.AppendFormat("<div class='total-count info-tip-text'>{0} {1}</div>", columnData.Sum(i => i.Count), _text[ResourceKeys.Items]);
                _builder.AppendFormat("<div class='total-points info-tip-text'>{0} {1}</div>", columnData.Sum(i => i.Points), _text[ResourceKeys.Points]);
                _builder.AppendFormat("<div class='total-estimate info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(columnData.Sum(i => i.Estimated)), _text[ResourceKeys.Estimated]);
                _builder.AppendFormat("<div class='total-logged info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(columnData.Sum(i => i.Logged)), _text[ResourceKeys.Logged]);
                var rem = columnData.Sum(i => i.Remaining);

                string remTxt = _text[ResourceKeys.Remaining];

                // A negative remaining total is shown as positive with the time-exceeded label,
                // e.g. -90 minutes is shown as 90 minutes, exceeded.
                if (rem < 0)
                {
                    rem = -1 * rem;
                    remTxt = _text[ResourceKeys.TimeExceeded];
                }

                _builder.AppendFormat("<div class='total-remaining info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(rem), remTxt);
                _builder.AppendFormat("<div class='total-complete info-tip-text'>{0} {1}</div></div>", columnData.Sum(i => i.Complete), _text[ResourceKeys.Complete]);
            }
        }

        private void CloseAxis()
        {
            _builder.Append("</div>");
        }

        /// <summary>
        /// Opens the cell's list and writes its pager header; paging is switched on only when a
        /// positive limit is set and the cell's total exceeds it.
        /// </summary>
        private void OpenSwimLane(int cell, SwimLaneTotals info, int height, int width, bool empty = false)
        {
            int limit = _plannerManager.PlannerView.SwimLaneLimit;

            //are swimlane limits exceeded?
            bool hasPaging = false;

            if (limit > 0)
            {
                // The measure follows the totalling mode; unknown modes fall back to Count, e.g.
                // limit 10 with 12 cards in Count mode marks the lane exceeded.
                switch (_plannerManager.PlannerView.TottingModeProperty)
                {
                    case "Count":
                    default:
                        hasPaging = info.Count > limit;
                        break;

                    case "Points":
                        hasPaging = info.Points > limit;
                        break;

                    case "EstimatedEffort":
                        hasPaging = info.Estimated > limit;
                        break;
                }
            }

            _builder.AppendFormat(@"<ul id='cell_{0}' class='swimlane{3} clearfix' style='min-height:{1}px;width:{2}px'>", cell, height, width, hasPaging ? " exceeded" : string.Empty);

            AddCardPager(cell, info, hasPaging);
        }

        private void CloseSwimLane()
        {
            _builder.Append("</ul>");
        }

        /// <summary>
        /// Writes the header item of a lane: totals tooltip, an optional add button, paging arrows
        /// and a label whose maximum width is estimated from the controls shown.
        /// </summary>
        private void AddCardPager(int cell, SwimLaneTotals info, bool hasPaging)
        {
            int offset = _plannerManager.PageOffset(cell);
            int limit = _plannerManager.PlannerView.SwimLaneLimit;
            int column = cell % _plannerManager.NumberOfSwimlanes;

            _builder.AppendFormat("<li class='paging page-{3} fixed axis-label-header clearfix {4}'>", offset, limit, cell, hasPaging ? "on" : "off", hasPaging ? "exceeded": string.Empty);

            _builder.AppendFormat("<div class='info-tip'>");
            _builder.AppendFormat("<div class='total-count info-tip-text'>{0} {1}</div>", info.Count, _text[ResourceKeys.Items]);
            _builder.AppendFormat("<div class='total-points info-tip-text'>{0} {1}</div>", info.Points, _text[ResourceKeys.Points]);
            _builder.AppendFormat("<div class='total-estimate info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(info.Estimated), _text[ResourceKeys.Estimated]);
            _builder.AppendFormat("<div class='total-logged info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(info.Logged), _text[ResourceKeys.Logged]);
            string remTxt = _text[ResourceKeys.Remaining];

            if (info.Remaining < 0)
            {
                // Writes the absolute value back into info.Remaining before formatting, and
                // switches the label to time exceeded.
                info.Remaining = -1 * info.Remaining;
                remTxt = _text[ResourceKeys.TimeExceeded];
            }
            _builder.AppendFormat("<div class='total-remaining info-tip-text'>{0} {1}</div>", TimeHelper.FormatMinutes(info.Remaining), remTxt);
            _builder.AppendFormat("<div class='total-complete info-tip-text'>{0} {1}</div></div>", info.Complete, _text[ResourceKeys.Complete]); ;

            IssueTypeDto type;
            // The add button is shown only when the cell has a project the user may create items
            // in and, if the cell has an issue type, the user may create that type.
            var cellProject = _plannerManager.GetCellProject(cell, out type);

            if(cellProject != null && PermissionsManager.CanCreateItem(cellProject.Entity))
            {
                if (type == null || PermissionsManager.CanDoItemTypeAction(ItemAction.Create, type, cellProject.Entity.Id))
                {
                    _builder.Append("<div class='add-to-swimlane right'><span class='fonticon-plus'></span></div>");
                }
            }

            int count = 0;

            // Uses the same measure as OpenSwimLane, so count is the value that was compared to
            // the limit.
            switch (_plannerManager.PlannerView.TottingModeProperty)
            {
                case "Count":
                default:
                    count = info.Count;
                    break;
                case "Points":
                    count = info.Points;
                    break;
                case "EstimatedEffort":
                    count = info.Estimated;
                    break;
            }

            if (hasPaging)
            {
                //limit is 0 indexed so we add 1 when testing the count
                if (offset + limit + 1 > count)
                {
                    _builder.Append(string.Format("<div class='paging-down-disable fonticon-space right' title='{0}'></div>", GetResource(ResourceKeys.Next)));
                }
                else
                    _builder.Append(string.Format("<div class='paging-down fonticon-arrow-down right' title='{0}'></div>", GetResource(ResourceKeys.Next)));

                _builder.AppendFormat("<div class='paging-total right'>");
                // Shows the first visible position and the total, e.g. offset 10 of 15 shows "11 /
                // 15".
                _builder.AppendFormat("<div class='total-offset info-tip-text'>{0} / {1}</div></div>", offset + 1, count);

                // The up arrow is disabled only on the first page, where offset is 0.
                if (offset == 0)
                    _builder.AppendFormat(string.Format("<div class='paging-up-disable fonticon-space right' title='{0}'></div>", GetResource(ResourceKeys.Prev)));
                else
                    _builder.AppendFormat(string.Format("<div class='paging-up fonticon-arrow-up right' title='{0}'></div>", GetResource(ResourceKeys.Prev)));
            }
            int headerWidth = 58; //fixed controls for lane count : top:58
            if (hasPaging)
            {
                headerWidth = headerWidth + 48;   //paging controls : top:106
            }
            // Adds 7 pixels per division by 10 while the value is above 10, e.g. count 150 adds 14
            // and count 10 adds nothing; the offset loop below does the same for offset + 1.
            for (int total = count; total > 10; total = total / 10)
            {
                headerWidth = headerWidth + 7;
            }
            for (int o = offset + 1; o > 10; o = o / 10)
            {
                headerWidth = headerWidth + 7;
            }

            // E.g. paging on, count 150 and offset 0 give 58 + 48 + 14 = 120, so the label may use
            // the column width minus 120.
            int maxAllowedWidth = _plannerManager.ColumnWidth - headerWidth;
            // The lane label comes from the first axis by column index and is HTML-encoded.
            string axis1Label = System.Web.HttpUtility.HtmlEncode(_plannerManager.Axis1Labels[column].Label);

            _builder.AppendFormat("<div class='plan-header left' style='max-width:{0}px'>{1}</div>", maxAllowedWidth, axis1Label);
            _builder.Append("</li>");
        }

        /// <summary>
        /// In medium trust the card is rendered as a partial view by path; otherwise it is
        /// generated from the cached template text under a key built from the current project's
        /// template id and the zoom level.
        /// </summary>
        private void AddPlanItem(string template, PlanerTemplateItem item)
        {
            if (_mediumTrust)
                _builder.Append(RenderPartialViewToString(string.Format("~/views/planner/cards/level{0}.cshtml", _plannerManager.PlannerView.ZoomLevel), item));
            else
                _builder.Append(RazorCacheManager.Instance.Generate(null, "PlannerLevel_" + CurrentProject.Template.Id + '_' + _plannerManager.PlannerView.ZoomLevel, template, item, UserContext, false));
        }

        //Check between both axis properties
        private bool IsPropertySelected(string property)
        {
            bool selected = false;

            if (_plannerManager.HasAxis1)
                selected = _plannerManager.PlannerView.Axis1Property == property;

            if (!selected && _plannerManager.HasAxis2)
                selected = _plannerManager.PlannerView.Axis2Property == property;

            return selected;
        }
    }
}
