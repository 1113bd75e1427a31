using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Foundation.Data
{
    public static class RepositoryHelper<T>
    {
        /// <summary>
        /// A criteria query on T with the given restrictions and orders; null entries and null arrays are
        /// skipped.
        /// </summary>
        public static ICriteria CreateCriteriaFromArray(ISession session, ICriterion[] criteria, Order[] orders)
        {
            var query = session.CreateCriteria(typeof(T));

            foreach (var criterion in criteria ?? new ICriterion[0])
            {
                if (criterion != null)
                {
                    query.Add(criterion);
                }
            }

            foreach (var order in orders ?? new Order[0])
            {
                if (order != null)
                {
                    query.AddOrder(order);
                }
            }

            return query;
        }
    }
}
