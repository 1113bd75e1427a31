using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Contracts;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Solvalix.Foundation.Business
{
    /// <summary>
    /// Represents base class to implement BaseBusiness layer, can be inherited by specific business layer object
    /// </summary>
    public abstract class BaseBusiness<T,TR,C> : IBusiness<T,C> where T : Commons.Entity.BaseEntity where TR : IRepository<T,C>
    {
        /// <summary>
        /// Backing C context
        /// </summary>
        private C _context;
        /// <summary>
        /// Context of this business object, also passed to the underlying repository
        /// </summary>
        protected C Context
        {
            get
            {
                // Reads the local copy, which matches the repository only while nothing assigns
                // Repository.Context directly.
                return _context;
            }
            set
            {
                // The repository is assigned before the backing field, so it must already be set
                // whenever Context is assigned; the constructor keeps this by setting Repository
                // first.
                Repository.Context = value;
                _context = value;
            }
        }
        /// <summary>
        /// Underlying repository instance
        /// </summary>
        protected TR Repository;
        /// <summary>
        /// Initializes a new instance of BaseBusiness
        /// </summary>
        /// <param name="repository">Underlying repository</param>
        /// <param name="context">Context of this business object</param>
        protected BaseBusiness(TR repository,C context)
        {
            Repository = repository;
            // Goes through the property rather than the field so the repository receives the same
            // context from construction on; swapping these two lines would dereference an unset
            // repository.
            Context    = context;
        }
        /// <summary>
        /// Gets all entities by using an underlying repository
        /// </summary>
        /// <returns>Returns all entities</returns>
        public virtual List<T> GetAll()
        {
            return Repository.GetAll();
        }
        /// <summary>
        /// Passes max through unchanged; zero or negative values are left to the repository to
        /// handle.
        /// </summary>
        public virtual List<T> GetLatest(int max)
        {
            return Repository.GetLatest(max);
        }
        /// <summary>
        /// Finds entity by filter
        /// </summary>
        /// <param name="filter">Filter expression</param>
        /// <param name="order">Order expression</param>
        /// <returns>Returns entities according to criteria</returns>
        public virtual List<T> FindWhere(Expression<Func<T, bool>> filter, Expression<Func<T, object>> order, SortDirection sortDirection)
        {
            return Repository.FindWhere(filter, order, sortDirection);
        }
        /// <summary>
        /// Finds entity by filter
        /// </summary>
        /// <param name="filter">Filter expression</param>
        /// <returns>Returns entities according to criteria</returns>
        public virtual List<T> FindWhere(Expression<Func<T, bool>> filter)
        {
            return Repository.FindWhere(filter);
        }
        /// <summary>
        /// Gets entity by ID
        /// </summary>
        /// <param name="id">Unique Id of an object</param>
        /// <returns>Returns entity</returns>
        public virtual T Get(int id)
        {
            return Repository.Get(id);
        }
        /// <summary>
        /// Creates a new entity
        /// </summary>
        /// <param name="entity">Entity to create</param>
        /// <returns>Returns the entity</returns>
        public virtual T Create(T entity)
        {
            return Repository.Save(entity);
        }
        /// <summary>
        /// Deletes an entity
        /// </summary>
        /// <param name="entity">Entity to delete</param>
        public virtual void Delete(T entity)
        {
            Repository.Delete(entity);
        }
        /// <summary>
        /// Deletes entity by ID
        /// </summary>
        /// <param name="id">Unique Id of an object</param>
        public virtual void Delete(int id)
        {
            Repository.Delete(id);
        }
        /// <summary>
        /// Updates an entity
        /// </summary>
        /// <param name="entity">Entity to update</param>
        /// <returns>Returns the entity</returns>
        public virtual T Update(T entity)
        {
            // Stamps the revision time in UTC on the caller's entity before saving, so the passed
            // object is changed even if the save then fails. Create does not set it, so only
            // updated entities carry a revision time from this class.
            entity.Revised = DateTime.UtcNow;
            // Update saves through SaveOrUpdate while Create uses Save, so what happens to an
            // entity not yet stored depends on the repository.
            return Repository.SaveOrUpdate(entity);
        }
    }
}
