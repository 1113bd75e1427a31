/*
 * Stores a page a user can return to as a project id, a page path and a query string. It converts
 * that page to and from the pipe-separated text ProjectId|Page|Parameters and builds an
 * app-relative URL from it.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;

namespace Solvalix.Gemini.Commons.Entity
{
    public class UserPreferences
    {
        public int ProjectId { get; set; }

        public string Page { get; set; }

        public string Parameters { get; set; }

        public UserPreferences()
        {
            ProjectId = 0;

            Page = string.Empty;

            Parameters = string.Empty;
        }

        /// <summary>
        /// Split always returns at least one element, so ProjectId is always parsed from non-empty
        /// input. Missing trailing columns keep their constructor defaults, and any columns after
        /// the third are ignored.
        /// </summary>
        public static UserPreferences FromString(string preferences)
        {
            var preference = new UserPreferences();

            if (preferences.HasValue())
            {
                // ProjectId|Page|Parameters
                var columns = preferences.Split('|');

                if (columns.Length >= 1)
                    preference.ProjectId = columns[0].ToInt();

                if (columns.Length >= 2)
                    preference.Page = columns[1];

                if (columns.Length >= 3)
                    preference.Parameters = columns[2];
            }
            return preference;
        }

        public override string ToString()
        {
            return String.Format("{0}|{1}|{2}", ProjectId, Page, Parameters);
        }

        /// <summary>
        /// Chooses the first matching shape. ProjectId 0 with an empty Page gives "~/". ProjectId 5
        /// with Page "items" and no Parameters gives "~/projects/5/items". ProjectId 5 with an
        /// empty Page and Parameters "a=1" falls through to the last line and gives
        /// "~/projects/5/?a=1".
        /// </summary>
        public string Url()
        {
            if (ProjectId == 0 && !Page.HasValue())                               return "~/";
            if (ProjectId == 0 && !Parameters.HasValue())                         return String.Format("~/{0}", Page);
            if (ProjectId == 0)                                                   return String.Format("~/{0}?{1}", Page, Parameters);
            if (!Page.HasValue() && !Parameters.HasValue())                       return String.Format("~/projects/{0}", ProjectId);
            if (Page.HasValue() && !Parameters.HasValue())                        return String.Format("~/projects/{0}/{1}", ProjectId, Page);
                                                                                  return String.Format("~/projects/{0}/{1}?{2}", ProjectId, Page, Parameters);
        }
    }
}
