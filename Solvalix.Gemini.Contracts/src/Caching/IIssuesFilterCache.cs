/*
 * Cache of saved issue filters, on the base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IIssuesFilterCache : IBaseCache<IssuesFilter>, IDisposable
    {
    }
}
