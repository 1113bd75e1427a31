/*
 * Stores and loads CustomFieldUsage entities through the shared generic repository for
 * UserContext, adding no queries of its own.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Entity;
namespace Solvalix.Gemini.Data.CustomFields
{
    public class CustomFieldUsageRepository : Repository<CustomFieldUsage, UserContext>, ICustomFieldUsageRepository
    {
        /// <summary>
        /// Left empty, so nothing related to a usage is evicted along with it.
        /// </summary>
        protected override void EvictRelated(CustomFieldUsage entity)
        {
            
        }
    }
}
