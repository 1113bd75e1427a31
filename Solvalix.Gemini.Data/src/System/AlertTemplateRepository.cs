/*
 * Stores alert templates through the generic base repository; its EvictRelated override is empty,
 * so no related objects are evicted.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class AlertTemplateRepository : Repository<AlertTemplate, UserContext>, IAlertTemplateRepository
    {
        protected override void EvictRelated(AlertTemplate entity)
        {
        }
    }
}
