/*
 * Admin model for the report permissions list; the constructor creates an empty Permissions list
 * so a builder can add items to it directly.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleReportsModel : BaseAdminModel
    {
        public PeopleReportsModel()
        {
            Permissions = new List<ReportPermission>();
        }
        public List<ReportPermission> Permissions { get; set; }

    }
}
