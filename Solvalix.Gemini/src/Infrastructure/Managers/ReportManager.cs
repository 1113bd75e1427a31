using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// The choice lists of the reports page for the given projects: their time types and their
    /// resources, with the given values selected.
    /// </summary>
    public class ReportManager : BaseManager
    {
        public ReportManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
        }

        /// <summary>
        /// The time types of the projects' templates, by label; a value is a time type id.
        /// </summary>
        public IEnumerable<SelectListItem> GetTimeFilter(string[] selected, int[] projectIds)
        {
            var metaManager = new MetaManager(this);
            var templateIds = new ProjectManager(this).Get((projectIds ?? new int[0]).ToList()).Select(p => p.Entity.TemplateId).Distinct();

            return templateIds.SelectMany(id => metaManager.TimeTypeGetAll(id))
                .OrderBy(t => t.Label)
                .Select(t => new SelectListItem { Value = t.Id.ToString(), Text = t.Label, Selected = selected != null && selected.Contains(t.Id.ToString()) })
                .ToList();
        }

        /// <summary>
        /// The resources of the projects, by full name; a value is a user id.
        /// </summary>
        public IEnumerable<SelectListItem> GetReourceFilter(int[] selected, int[] projectIds)
        {
            return new UserManager(this).GetProjectResources((projectIds ?? new int[0]).ToList())
                .Select(r => new SelectListItem { Value = r.Entity.Id.ToString(), Text = r.User.Fullname, Selected = selected != null && selected.Contains(r.Entity.Id) })
                .ToList();
        }
    }
}
