/*
 * Declares business operations on entities of type T with a context type C: listing, filtering
 * with an optional order, lookup by id, create, update and delete. Because T derives from Base,
 * every entity carries an integer Id.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Solvalix.Foundation.Contracts
{
    /// <summary>
    /// Business operations on entities of one type, over a repository
    /// </summary>
    public interface IBusiness<T, C> where T : Base
    {
        List<T> GetAll();

        List<T> GetLatest(int max);

        List<T> FindWhere(Expression<Func<T, bool>> filter, Expression<Func<T, object>> order, SortDirection sortDirection);

        List<T> FindWhere(Expression<Func<T, bool>> filter);

        T Get(int id);

        T Create(T entity);

        void Delete(T entity);

        void Delete(int id);

        T Update(T entity);
    }
}
