/*
 * Declares the generic cache contract for entities derived from Base: lookup by int id or by
 * predicate, add and set for one or many entities, removal, invalidation, and the cache key and
 * last UTC refresh time.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface IBaseCache<T> : IDisposable where T : Base
	{
		T Get(int id);

	    List<T> GetAll();

		List<T> FindAll(Predicate<T> condition);

        T Find(Predicate<T> condition);

		bool Exists(Predicate<T> condition);

		bool Add(T entity);

		bool Add(List<T> entity);

		bool Set(T entity);

        bool Set(List<T> entity);

		bool Remove(T entity);

		bool RemoveAll();

		void Invalidate();

		void Invalidate(T entity);

        string CacheKey { get; }

        DateTime LastRefreshUTC { get; }
	}
}
