/*
 * Filters templated content by associated area, loading every item through the base class and
 * narrowing the list in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Business
{
    public class TemplatedContents : BaseBusiness<TemplatedContent, ITemplatedContentRepository, UserContext>, ITemplatedContent
    {
        public TemplatedContents(ITemplatedContentRepository repository, UserContext userContext)
            : base(repository, userContext)
        {

        }

        public List<TemplatedContent> GetByArea(params ETemplateAssociatedAreas[] areas)
        {
            var items = GetAll();

            // Calling with no areas returns the full list unfiltered rather than an empty one.
            if (areas.Length == 0)
                return items;

            // Each item's AssociatedArea is cast to the enum, and the item is kept if any
            // requested area matches.
            return items.Where(at => areas.Contains((ETemplateAssociatedAreas)at.AssociatedArea)).ToList();
        }
    }
}
