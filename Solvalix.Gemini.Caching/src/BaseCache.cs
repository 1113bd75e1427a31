/*
 * Keeps read-through copies of one entity type in a shared cache manager and loads the full list
 * from the business layer when the manager holds none. GetAll is the single read path: Get, Find,
 * FindAll and Exists all filter what it returns. GetAll keeps a per-instance list on top of the
 * manager entry stored under the prefix plus "All". Every write, remove, invalidate and dispose
 * first clears that per-instance list, so the next read goes back to the manager. Derived classes
 * only supply the key prefix, which the constructor copies into a static field.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Caching
{
    /// <summary>
    /// T must expose an Id, which Get and the per-item keys use, and B must return the whole set of
    /// T from GetAll.
    /// </summary>
    public abstract class BaseCache<T, B> : Solvalix.Gemini.Contracts.Caching.IBaseCache<T>
        where T : Base
        where B : IBusiness<T, UserContext>
    {
        /// <summary>
        /// Cache key prefix
        /// </summary>
        protected static string _cacheKey = "P_";
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each derived cache (for
        /// example BaseCache&lt;Component, IComponents&gt;) has one prefix and one refresh time,
        /// shared by all its instances.
        /// </summary>
        protected static DateTime _lastRefreshUTC = DateTime.MinValue;

        protected ICacheManager _cacheManager;
        protected B _business;

        /// <summary>
        /// The constructor reads this before the derived constructor body runs, so an override must
        /// not depend on state that the derived constructor sets; the shown overrides return
        /// constants.
        /// </summary>
        public abstract string CacheKey {get;}

        public BaseCache(ICacheManager cacheManager, B business) 
        {
            _cacheManager = cacheManager;
            _business = business;

            _cacheKey = CacheKey;
        }

        /// <summary>
        /// Get by id
        /// </summary>
        public virtual T Get(int id)
        {
            // Linear search over a fresh copy of the full list; returns default(T) when no id
            // matches.
            List<T> items = GetAll();

            return items.Find(a => a.Id == id);
        }

        /// <summary>
        /// Find all
        /// </summary>
        public List<T> FindAll(Predicate<T> condition)
        {
            List<T> items = GetAll();

            // An empty match gives an empty list, not null.
            return items.FindAll(condition);
        }

        public T Find(Predicate<T> condition)
        {
            List<T> items = GetAll();

            return items.Find(condition);
        }

        public bool Exists(Predicate<T> condition)
        {
            // True when Find returns a non-null item for the condition.
            return Find(condition) != null;
        }

        /// <summary>
        /// Per-instance copy of the last list read; null means the next GetAll must ask the cache
        /// manager.
        /// </summary>
        private List<T> _entities = null;
        /// <summary>
        /// Get all
        /// </summary>
        public virtual List<T> GetAll()
        {
            // Returns a new list each call, so callers can add or remove items without touching
            // this copy; the items themselves are shared.
            if (_entities != null)
                return new List<T>(_entities);

            // With prefix "COMP_" this reads the key "COMP_All".
            var entities = _cacheManager.Get<List<T>>(_cacheKey + "All");

            if (entities == null)
            {                
                entities = _business.GetAll();               

                // Set clears _entities, so the assignment below has to come after it.
                Set(entities);

                // Stamped only on a load from the business layer, not when the manager already
                // held the list.
                _lastRefreshUTC = DateTime.UtcNow;
            }

            _entities = entities;

            return new List<T>(entities);            
        }

        /// <summary>
        /// Add
        /// </summary>
        public virtual bool Add(T entity)
        {
            _entities = null;

            // Writes under prefix plus id, e.g. "COMP_12"; this key is separate from the "All"
            // list that GetAll reads.
            return _cacheManager.Set<T>(_cacheKey + entity.Id, entity);
        }

        /// <summary>
        /// Add
        /// </summary>
        public virtual bool Add(List<T> entity)
        {
            _entities = null;

            return _cacheManager.Set<List<T>>(_cacheKey + "All", entity);
        }

        /// <summary>
        /// Set
        /// </summary>
        public virtual bool Set(T entity)
        {
            _entities = null;

            return _cacheManager.Set<T>(_cacheKey + entity.Id, entity);
        }

        /// <summary>
        /// Set
        /// </summary>
        public virtual bool Set(List<T> entity)
        {
            _entities = null;

            // Replaces the list that every later GetAll returns.
            return _cacheManager.Set<List<T>>(_cacheKey + "All", entity);
        }

        /// <summary>
        /// Remove
        /// </summary>
        public virtual bool Remove(T entity)
        {
            _entities = null;

            // Removes only the per-item key; the "All" list is left as it was.
            return _cacheManager.Remove(_cacheKey + entity.Id); 
        }

        /// <summary>
        /// Remove
        /// </summary>
        public virtual bool RemoveAll()
        {
            _entities = null;

            // Drops the shared list, so the next GetAll reloads from the business layer.
            return _cacheManager.Remove(_cacheKey + "All");
        }

        /// <summary>
        /// Invalidate
        /// </summary>
        public virtual void Invalidate()
        {
            _entities = null;

            // Reloads at once instead of waiting for a miss; _entities stays null, so the next
            // read takes the new list from the manager.
            Set(_business.GetAll());

            _lastRefreshUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// Invalidate
        /// </summary>
        public virtual void Invalidate(T entity)
        {
            _entities = null;

            // The entity is not used; any single change reloads the full list.
            Invalidate();
        }
       
        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {            
            _entities = null;            
            _cacheManager.Dispose();
        }

        /// <summary>
        /// DateTime.MinValue until this cache type first loads from the business layer.
        /// </summary>
        public DateTime LastRefreshUTC 
        {
            get { return _lastRefreshUTC; }
        }
    }
}
