/*
 * Declares storage access for entities deriving from BaseEntity, tied to a settable Context of
 * type C. It offers listing, filtering and lookup by id, with writes split into Save and
 * SaveOrUpdate, plus delete by entity or by id.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Solvalix.Foundation.Contracts
{
    /// <summary>
    /// Stores and finds entities of one type for a caller's context
    /// </summary>
    public interface IRepository<T, C> where T : BaseEntity
    {
        C Context { get; set; }

        List<T> GetAll();

        List<T> GetLatest(int max);

        List<T> FindAll();

        List<T> FindWhere(Expression<Func<T, bool>> filter);

        List<T> FindWhere(Expression<Func<T, bool>> filter, Expression<Func<T, object>> order, SortDirection sortDirection);

        T Get(int id);

        T Save(T entity);

        T SaveOrUpdate(T entity);

        void Delete(T entity);

        void Delete(int id);
    }
}
