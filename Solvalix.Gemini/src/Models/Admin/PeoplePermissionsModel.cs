/*
 * Plain view models for the admin people-permissions screens: one carries a list of permission
 * sets, and an editor model pairs a single permission set with multi-select lists of projects and
 * groups. Each role row has its own selected global and project groups.
 */
using System.Collections.Generic;
using System.Web.Mvc;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeoplePermissionsModel : BaseAdminModel
    {
        public List<PermissionSetDto> Permissions { get; set; }
    }

    public class PeoplePermissionsEditorModel : BaseAdminModel
    {
        public PermissionSetDto PermissionSet { get; set; }
        public MultiSelectList Projects { get; set; }
        public MultiSelectList GlobalGroups { get; set; }
        public MultiSelectList ProjectGroups { get; set; }
        /// <summary>
        /// One entry per role, each with its own label and group selections, separate from the
        /// editor-wide group lists above.
        /// </summary>
        public List<PeoplePermissionsRoleEditorModel> Roles { get; set; }
    }

    public class PeoplePermissionsRoleEditorModel : BaseAdminModel
    {
        public string Label { get; set; }
        public Roles Role { get; set; }
        public MultiSelectList SelectedGlobalGroups { get; set; }
        public MultiSelectList SelectedProjectGroups { get; set; }
    }
}
