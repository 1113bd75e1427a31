/*
 * Cache of report permissions, on the shared base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface IReportPermissionsCache : IBaseCache<ReportPermission>, IDisposable
    {
    }
}
