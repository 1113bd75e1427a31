/*
 * Stores SharedView entities through the generic Repository base and looks them up by user, page
 * type and project, optionally narrowed by value.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.System
{
    public class SharedViewRepository : Repository<SharedView, UserContext>, ISharedViewRepository
    {
        public override List<SharedView> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        public SharedView Get(int? projectId, int userId,ProjectTemplatePageType pageType, string value)
        {
            // A null projectId is matched with IsNull rather than an equality test, so views
            // without a project can be found.
            var projectCondition = projectId.HasValue ?
                                    Restrictions.Eq("ProjectId", projectId) :
                                    Restrictions.IsNull("ProjectId");

            return FindOne(Restrictions.Eq("UserId", userId),
                           Restrictions.Eq("PageType", pageType),
                           projectCondition,
                           Restrictions.Eq("Value", value)
                       );
        }

        /// <summary>
        /// Same project, user and page type filter as the single lookup, but without the value,
        /// returning every match in ascending Id order.
        /// </summary>
        public List<SharedView> Get(int? projectId, int userId, ProjectTemplatePageType pageType)
        {
            var projectCondition = projectId.HasValue ?
                                    Restrictions.Eq("ProjectId", projectId) :
                                    Restrictions.IsNull("ProjectId");

            return FindAll(Order.Asc("Id"),
                           Restrictions.Eq("UserId", userId),
                           Restrictions.Eq("PageType", pageType),
                           projectCondition);
        }

        protected override void EvictRelated(SharedView entity)
        {

        }
    }
}
