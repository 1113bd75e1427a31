/*
 * Cache of translated texts, on the shared base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface ITranslationContentCache : IBaseCache<TranslationContent>, IDisposable
    {
    }
}
