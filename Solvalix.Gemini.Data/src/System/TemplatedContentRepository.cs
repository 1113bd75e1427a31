/*
 * Serves templated content through the generic repository, with GetAll returning every item sorted
 * by Name.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Solvalix.Gemini.Contracts;

namespace Solvalix.Gemini.Data.System
{
    public class TemplatedContentRepository : Foundation.Data.Repository<TemplatedContent, UserContext>, ITemplatedContentRepository
    {
        public override List<TemplatedContent> GetAll()
        {
            var list = base.GetAll();
            // Sorts in memory after loading, using culture-sensitive string.CompareTo; a null Name
            // on the left-hand item throws a NullReferenceException.
            list.Sort((a, b) => a.Name.CompareTo(b.Name));
            return list;
        }

        protected override void EvictRelated(TemplatedContent entity)
        {
        }
    }
}
