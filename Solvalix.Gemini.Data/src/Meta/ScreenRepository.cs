/*
 * Persists Screen metadata entities through the generic repository, overriding only GetAll so
 * screens are listed by Id from highest to lowest.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using System.Collections.Generic;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Commons.Meta;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Meta
{
    public class ScreenRepository : Repository<Screen, UserContext>, IScreenRepository
    {
        public override List<Screen> GetAll()
        {
            // Ids 2, 9 and 4 come back as 9, 4, 2.
            return FindAll(Order.Desc("Id"));
        }

        /// <summary>
        /// Intentionally blank: evicting a screen evicts nothing related.
        /// </summary>
        protected override void EvictRelated(Screen entity)
        {
			
        }
    }
}
