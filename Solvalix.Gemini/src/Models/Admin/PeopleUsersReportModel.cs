/*
 * Report model for one user that groups per-project permission entries under string keys. Each
 * entry names a project and lists the type names the user may create, edit and view, plus any
 * additional permissions. Both constructors start every collection empty, so a builder can add to
 * them without null checks.
 */
using System.Collections.Generic;

using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleUsersReportModel
    {
        public UserDto User { get; set; }
        public Dictionary<string, List<PeopleUsersReportUserEntity>> ProjectPermissions { get; set; }

        public PeopleUsersReportModel()
        {
            ProjectPermissions = new Dictionary<string, List<PeopleUsersReportUserEntity>>();
        }

    }

    public class PeopleUsersReportUserEntity
    {
        public ProjectDto Project { get; set; }
        public List<string> CreateTypePermissions { get; set; }
        public List<string> EditTypePermissions { get; set; }
        public List<string> ViewTypePermissions { get; set; }
        public List<string> AdditionalPermissions { get; set; }

        public PeopleUsersReportUserEntity()
        {
            CreateTypePermissions = new List<string>();
            EditTypePermissions = new List<string>();
            ViewTypePermissions = new List<string>();
            AdditionalPermissions = new List<string>();
        }
    }
}
