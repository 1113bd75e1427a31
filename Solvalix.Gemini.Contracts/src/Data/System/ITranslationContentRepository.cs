using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Data.System
{
    /// <summary>
    /// ITranslationContentRepository Basic Repository Definition
    /// </summary>
    public interface ITranslationContentRepository : IRepository<TranslationContent, UserContext>
    {
    }
}
