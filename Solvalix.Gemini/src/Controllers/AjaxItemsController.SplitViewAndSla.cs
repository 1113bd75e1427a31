/*
 * Two AJAX endpoints: one saves a grid display mode on the current navigation card, the other
 * returns SLA time left and status as JSON for issues chosen by posted ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Controllers
{
    public partial class AjaxItemsController : BaseAjaxController
    {
        /// <summary>
        /// Tree node holding a label and its nested child nodes.
        /// </summary>
        public class Item
        {
            public string text { get; set; }
            public List<Item> children { get; set; }
        }

        /// <summary>
        /// True when no entry has a value, including for an empty list; the loop stops at the first
        /// non-blank entry.
        /// </summary>
        bool AllBlank(IList<string> columns)
        {
            bool found = true;

            foreach (string column in columns)
            {
                if (column.HasValue())
                {
                    found = false;
                    break;
                }
            }

            return found;
        }

        public ActionResult SplitViewChange(IssuesFilter.GridDisplayMode displayMode)
        {
            // An unsaved card is rejected before its filter is changed.
            if (CurrentCard.IsNew)
            {
                return JsonError();
            }
            
            CurrentCard.Filter.DisplayMode = displayMode;

            NavigationCardsManager.Update(CurrentCard, true, true);

            return JsonSuccess();
        }

        public ActionResult SLATime()
        {
            // Several posted values arrive comma-joined, e.g. ids[]=5&ids[]=9 gives "5,9", which
            // becomes the filter's issue list.
            string ids = Request["ids[]"];

            if (ids.IsEmpty())
                return JsonError();

            IssuesFilter issuesFilter = new IssuesFilter();
            issuesFilter.Issues = ids;

            List<IssueDto> issues = IssueManager.GetFiltered(issuesFilter, true);

            // Issues with no SLA status report code 3 instead of null.
            var results = issues.Select(i => new { i.Id, i.SLATimeLeft, i.SLATimeLeftMinutes, SlaStatusCode = i.SlaStatusCode.GetValueOrDefault(3), i.SLATimeLeftFull });

            return JsonSuccess(results, "");
        }
    }
}
