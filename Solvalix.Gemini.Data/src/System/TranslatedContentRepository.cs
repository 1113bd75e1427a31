/*
 * Gives TranslationContent the base repository's behaviour unchanged, with no related entities
 * evicted.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Data.System;

namespace Solvalix.Gemini.Data.System
{
    public class TranslatedContentRepository : Repository<TranslationContent, UserContext>, ITranslationContentRepository
    {
        protected override void EvictRelated(TranslationContent entity)
        {
        }
    }
}
