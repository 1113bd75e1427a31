using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// A plain repository for entities that need no repository of their own (child rows kept by another
    /// repository).
    /// </summary>
    public class RepositoryImpl<T, TContext> : Repository<T, TContext> where T : BaseEntity
    {
        protected override void EvictRelated(T entity)
        {
        }
    }
}
