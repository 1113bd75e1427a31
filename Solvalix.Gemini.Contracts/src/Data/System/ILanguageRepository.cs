using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Data.System
{
    /// <summary>
    /// ILanguageRepository Basic Repository Definition
    /// </summary>
    public interface ILanguageRepository : IRepository<Language, UserContext>
    {
    }
}
