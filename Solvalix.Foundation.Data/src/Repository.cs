using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// Base of every repository: finds and stores entities of one type through the current session.
    /// What it returns is detached from the session, so callers may change it freely; every write is
    /// flushed at once, so it reaches the database with or without a transaction.
    /// </summary>
    public abstract class Repository<T, TContext> : IRepository<T, TContext> where T : BaseEntity
    {
        public TContext Context { get; set; }

        /// <summary>
        /// The current session, asked for on every use: a repository lives longer than a session.
        /// </summary>
        protected ISession Session
        {
            get { return new SessionManager().GetSession(); }
        }

        /// <summary>
        /// Evicts what an entity holds that the session keeps apart from it (child collections).
        /// </summary>
        protected abstract void EvictRelated(T entity);

        public virtual List<T> GetAll()
        {
            return FindAll();
        }

        /// <summary>
        /// Newest first; max 0 or less means no limit.
        /// </summary>
        public List<T> GetLatest(int max)
        {
            var criteria = Session.CreateCriteria(typeof(T)).AddOrder(Order.Desc(Projections.Id()));

            if (max > 0)
            {
                criteria.SetMaxResults(max);
            }

            return Evict(ToList(criteria.List<T>()));
        }

        /// <summary>
        /// Null when there is no such row.
        /// </summary>
        public T Get(int id)
        {
            return Evict(Session.Get<T>(id));
        }

        /// <summary>
        /// Inserts the entity and returns it with its Id. Created (and Revised) are stamped when unset.
        /// </summary>
        public T Save(T entity)
        {
            Stamp(entity);

            var session = Session;
            session.Save(entity);
            session.Flush();

            return Evict(entity);
        }

        /// <summary>
        /// Inserts a new entity or updates a stored one. The entity may be a detached copy: any other
        /// instance of the same row that the session holds is evicted first.
        /// </summary>
        public T SaveOrUpdate(T entity)
        {
            Stamp(entity);

            var session = Session;
            EvictOtherInstance(session, entity);
            session.SaveOrUpdate(entity);
            session.Flush();

            return Evict(entity);
        }

        /// <summary>
        /// Deletes the stored row of the entity; null or a row that is gone does nothing.
        /// </summary>
        public virtual void Delete(T entity)
        {
            if (entity == null)
            {
                return;
            }

            var session = Session;
            var metadata = session.SessionFactory.GetClassMetadata(typeof(T));
            DeleteStored(session, metadata == null ? entity.Id : metadata.GetIdentifier(entity));
        }

        /// <summary>
        /// Deletes the row with this Id; an unknown Id does nothing.
        /// </summary>
        public virtual void Delete(int id)
        {
            DeleteStored(Session, id);
        }

        public List<T> FindAll()
        {
            return FindAll(new Order[0]);
        }

        public List<T> FindAll(Order order, params ICriterion[] criteria)
        {
            return FindAll(new[] { order }, criteria);
        }

        public List<T> FindAll(Order[] orders, params ICriterion[] criteria)
        {
            return Evict(ToList(RepositoryHelper<T>.CreateCriteriaFromArray(Session, criteria, orders).List<T>()));
        }

        public List<T> FindAll(DetachedCriteria criteria)
        {
            return Evict(ToList(criteria.GetExecutableCriteria(Session).List<T>()));
        }

        /// <summary>
        /// The first match, or null.
        /// </summary>
        public T FindOne(params ICriterion[] criteria)
        {
            var query = RepositoryHelper<T>.CreateCriteriaFromArray(Session, criteria, null).SetMaxResults(1);

            return Evict(query.List<T>().FirstOrDefault());
        }

        /// <summary>
        /// The first match in the given order, or null.
        /// </summary>
        public T FindFirst(DetachedCriteria criteria, params Order[] orders)
        {
            var query = criteria.GetExecutableCriteria(Session);

            foreach (var order in orders ?? new Order[0])
            {
                query.AddOrder(order);
            }

            return Evict(query.SetMaxResults(1).List<T>().FirstOrDefault());
        }

        /// <summary>
        /// A future query: it runs with the other pending futures when one of them is first read.
        /// Its entities are not evicted.
        /// </summary>
        public IEnumerable<T> FindAllLazy(Order order, params ICriterion[] criteria)
        {
            return FindAllLazy(new[] { order }, criteria);
        }

        public IEnumerable<T> FindAllLazy(Order[] orders, params ICriterion[] criteria)
        {
            return RepositoryHelper<T>.CreateCriteriaFromArray(Session, criteria, orders).Future<T>();
        }

        public List<T> FindWhere(Expression<Func<T, bool>> filter)
        {
            return Evict(Session.Query<T>().Where(filter).ToList());
        }

        public List<T> FindWhere(Expression<Func<T, bool>> filter, Expression<Func<T, object>> order, SortDirection sortDirection)
        {
            var query = Session.Query<T>().Where(filter);

            query = sortDirection == SortDirection.Descending ? query.OrderByDescending(order) : query.OrderBy(order);

            return Evict(query.ToList());
        }

        /// <summary>
        /// Runs an HQL query that selects entities of this repository.
        /// </summary>
        public List<T> Find(string hql)
        {
            return Evict(ToList(Session.CreateQuery(hql).List<T>()));
        }

        /// <summary>
        /// Detaches an entity (of any type) from the session; for this repository's type, its related
        /// objects too. Null is passed through.
        /// </summary>
        public TE Evict<TE>(TE entity)
        {
            if (entity == null)
            {
                return entity;
            }

            var session = Session;

            if (session.Contains(entity))
            {
                session.Evict(entity);
            }

            object item = entity;

            if (item is T)
            {
                EvictRelated((T)item);
            }

            return entity;
        }

        public List<TE> Evict<TE>(List<TE> entities)
        {
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    Evict(entity);
                }
            }

            return entities;
        }

        /// <summary>
        /// Copies query results into a list; nothing is evicted.
        /// </summary>
        public List<TE> ToList<TE>(IEnumerable<TE> items)
        {
            return items == null ? new List<TE>() : new List<TE>(items);
        }

        /// <summary>
        /// Runs a QueryOver and returns its results; nothing is evicted.
        /// </summary>
        public List<TE> ToList<TE>(IQueryOver<TE, TE> query)
        {
            return ToList(query.List());
        }

        /// <summary>
        /// Moves a row one place up or down among the rows of the same parent, by swapping its order
        /// value with that of its neighbour. A row already first (up) or last (down) stays.
        /// </summary>
        public void MoveItemUpDown(bool up, string table, string idColumn, int id, string parentColumn, int parentId, string orderColumn)
        {
            var session = Session;
            var rows = session.CreateSQLQuery(string.Format("SELECT {0}, {1} FROM {2} WHERE {3} = :parentId ORDER BY {1}, {0}", idColumn, orderColumn, table, parentColumn))
                .SetInt32("parentId", parentId)
                .List<object[]>();

            var index = rows.ToList().FindIndex(r => Convert.ToInt32(r[0]) == id);
            var other = up ? index - 1 : index + 1;

            if (index < 0 || other < 0 || other >= rows.Count)
            {
                return;
            }

            var update = string.Format("UPDATE {0} SET {1} = :sequence WHERE {2} = :id", table, orderColumn, idColumn);

            session.CreateSQLQuery(update).SetInt32("sequence", Convert.ToInt32(rows[other][1])).SetInt32("id", id).ExecuteUpdate();
            session.CreateSQLQuery(update).SetInt32("sequence", Convert.ToInt32(rows[index][1])).SetInt32("id", Convert.ToInt32(rows[other][0])).ExecuteUpdate();
        }

        /// <summary>
        /// "1,2,3", for an SQL IN (…) list.
        /// </summary>
        protected string GetInFromList(List<int> ids)
        {
            return string.Join(",", ids);
        }

        private static void Stamp(T entity)
        {
            if (entity.Created == default(DateTime))
            {
                entity.Created = DateTime.UtcNow;
            }

            if (entity.Revised == default(DateTime))
            {
                entity.Revised = entity.Created;
            }
        }

        private void DeleteStored(ISession session, object id)
        {
            var stored = id == null ? null : (T)session.Get(typeof(T), id);

            if (stored == null)
            {
                return;
            }

            session.Delete(stored);
            session.Flush();
            EvictRelated(stored);
        }

        /// <summary>
        /// A detached copy cannot join a session that already holds another instance of its row.
        /// </summary>
        private void EvictOtherInstance(ISession session, T entity)
        {
            var metadata = session.SessionFactory.GetClassMetadata(typeof(T));
            var id = metadata == null ? null : metadata.GetIdentifier(entity);

            if (id == null)
            {
                return;
            }

            var implementor = session.GetSessionImplementation();
            var key = implementor.GenerateEntityKey(id, implementor.Factory.GetEntityPersister(metadata.EntityName));
            var held = implementor.PersistenceContext.GetEntity(key);

            if (held != null && !ReferenceEquals(held, entity))
            {
                Evict(held);
            }
        }
    }
}
