/*
 * Holds data for a project group report. ProjectUsers maps a string key to the users listed under
 * it. Each user entry carries four permission lists.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleProjectGroupReportModel
    {
        public ProjectGroup Group { get; set; }
        public Dictionary<string, List<PeopleProjectGroupReportUserEntity>> ProjectUsers { get; set; }

        /// <summary>
        /// The dictionary starts empty rather than null, so entries can be added without a null
        /// check.
        /// </summary>
        public PeopleProjectGroupReportModel()
        {
            ProjectUsers = new Dictionary<string, List<PeopleProjectGroupReportUserEntity>>();
        }
    }

    public class PeopleProjectGroupReportUserEntity
    {
        public UserDto User { get; set; }
        public List<string> CreateTypePermissions { get; set; }
        public List<string> EditTypePermissions { get; set; }
        public List<string> ViewTypePermissions { get; set; }
        public List<string> AdditionalPermissions { get; set; }

        /// <summary>
        /// All four permission lists start empty, so callers can add to them at once.
        /// </summary>
        public PeopleProjectGroupReportUserEntity()
        {
            CreateTypePermissions = new List<string>();
            EditTypePermissions = new List<string>();
            ViewTypePermissions = new List<string>();
            AdditionalPermissions = new List<string>();
        }
    }
}
