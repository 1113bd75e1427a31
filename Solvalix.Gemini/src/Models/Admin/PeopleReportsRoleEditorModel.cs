/*
 * Admin model for a labelled role editor, holding a Roles value and multi-select lists of global
 * and project groups.
 */
using Solvalix.Gemini.Commons.Permissions;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleReportsRoleEditorModel : BaseAdminModel
    {
        public string Label { get; set; }
        public Roles Role { get; set; }
        public MultiSelectList SelectedGlobalGroups { get; set; }
        public MultiSelectList SelectedProjectGroups { get; set; }
    }
}
