using System;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Caching
{
    /// <summary>
    /// Directory groups; no cache of this kind is registered, the manager reads them through the business layer.
    /// </summary>
    public interface IADGroupCache : IBaseCache<ActiveDirectoryGroup>, IDisposable
    {
    }
}
