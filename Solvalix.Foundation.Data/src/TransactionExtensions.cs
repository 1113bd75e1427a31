using NHibernate;

namespace Solvalix.Foundation.Data
{
    public static class TransactionExtensions
    {
        /// <summary>
        /// Rolls back and swallows any error: used on paths that are already failing.
        /// </summary>
        public static void RollbackSafe(this ITransaction transaction)
        {
            try
            {
                if (transaction != null && transaction.IsActive)
                {
                    transaction.Rollback();
                }
            }
            catch
            {
            }
        }
    }
}
