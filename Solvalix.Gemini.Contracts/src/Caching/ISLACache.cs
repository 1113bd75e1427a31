/*
 * Cache of service level agreements, on the base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface ISLACache : IBaseCache<SLAData>, IDisposable
    {
    }
}
