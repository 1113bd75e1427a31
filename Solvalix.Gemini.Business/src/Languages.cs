/*
 * Exposes Language records through the shared BaseBusiness layer; the constructor hands the
 * repository and user context to the base, and nothing else is added.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Contracts.Data.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Business
{
    public class Languages : BaseBusiness<Language, ILanguageRepository, UserContext>, ILanguages
    {
        public Languages(ILanguageRepository repository, UserContext context): base(repository, context) {}
    }
}
