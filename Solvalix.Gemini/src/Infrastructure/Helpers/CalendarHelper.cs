/*
 * Supplies the activity calendar's "colour by" options, with texts localized for the given user
 * context, and the style block holding the colour rules.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Enums;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class CalendarHelper
    {
        readonly UserContext _context;

        public CalendarHelper(UserContext context)
        {
            this._context = context;
        }

        /// <summary>
        /// The model's list is created if it is null, then eight fixed options are appended.
        /// Calling this twice on the same model therefore duplicates them.
        /// </summary>
        public void BuildListValues(ActivityCalendarModel activityCalendarModel)
        {
            activityCalendarModel.ColorByValues = activityCalendarModel.ColorByValues ?? new List<ValueTextPair>();;

            // The value is a fixed key; only the display text comes from localization.
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("DateRanges", GetResource(ResourceKeys.DateRanges)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Priority", GetResource(ResourceKeys.Priority)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Project", GetResource(ResourceKeys.Project)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Resource", GetResource(ResourceKeys.Resource)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Component", GetResource(ResourceKeys.Component)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Severity", GetResource(ResourceKeys.Severity)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Status", GetResource(ResourceKeys.Status)));
            activityCalendarModel.ColorByValues.Add(new ValueTextPair("Type", GetResource(ResourceKeys.Type)));
        }

        /// <summary>
        /// The method resolves the text through LocalizationHelper for this helper's user context,
        /// with Resourcing 0 unless options are given.
        /// </summary>
        string GetResource(string id, Resourcing options = 0)
        {
            return LocalizationHelper.GetResourceTemplate(_context, id, options);
        }

        public string InjectStyles()
        {
            // The colour styles are fetched for border-left-color and wrapped in a style element,
            // followed by a trailing semicolon.
            return string.Format("<style>{0};</style>", Singleton<ScriptManager>.Instance.GetAllColorStyles("border-left-color"));
        }
    }
}
