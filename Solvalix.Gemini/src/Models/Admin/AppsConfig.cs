/*
 * View model for an app's configuration screen. It holds the config text, the app identifiers, a
 * permissions flag, and select lists of projects and of the groups that may view, create, edit and
 * delete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Builds the App Config Model from the App Descriptor to render our generic control on the front end...
    /// </summary>
    public class AppsConfig
    {
        public string AppConfig { get; set; }
        public bool RequiresPermissions { get; set; }
        public object  AppName { get; set; }
        public string AppGuid { get; set; }
        public string AppControlGuid { get; set; }
        public IEnumerable<SelectListItem> AllProjects { get; set; }
        public IEnumerable<SelectListItem> CanViewGroups { get; set; }
        public IEnumerable<SelectListItem> CanCreateGroups { get; set; }
        public IEnumerable<SelectListItem> CanEditGroups { get; set; }
        public IEnumerable<SelectListItem> CanDeleteGroups { get; set; }

        public AppsConfig()
        {
            // AppConfig starts empty rather than null; the other properties stay null until set.
            AppConfig = string.Empty;
        }

    }
}
