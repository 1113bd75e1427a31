/*
 * Admin model for the report permission editor, holding the permission being edited and the
 * project groups offered with its groups preselected.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleReportsEditorModel : BaseAdminModel
    {
        public ReportPermission Permission { get; set; }

        public MultiSelectList ProjectGroups { get; set; }
    }
}
