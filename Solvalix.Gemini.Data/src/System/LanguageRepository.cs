/*
 * Stores languages through the generic base repository with no extra queries; EvictRelated is
 * empty, so nothing related is detached.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Data.System;

namespace Solvalix.Gemini.Data.System
{
    public class LanguageRepository : Repository<Language, UserContext>, ILanguageRepository
    {
        protected override void EvictRelated(Language entity)
        {
        }
    }
}
