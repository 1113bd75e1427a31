/*
 * Extends the base admin model with a list of rule/action sets to display.
 */
using Solvalix.Gemini.Commons.Entity.SLA;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models.Admin
{
    public class RulesActionsAdminModel : BaseAdminModel
    {
        public List<RulesActions> RulesActions { get; set; }
    }
}
