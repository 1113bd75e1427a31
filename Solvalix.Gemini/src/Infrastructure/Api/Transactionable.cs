/*
 * Action filter that wraps each API action in an NHibernate transaction: one is started before the
 * action runs, then committed if the action finished without an exception or rolled back if it
 * threw. Each step fetches the session anew through a new SessionManager, so the steps share a
 * transaction only through the session GetSession returns.
 */
using System;
using System.Security.Principal;
using System.Web;
using NHibernate;
using NHibernate.Linq;
using System.Net.Http;
using System.Web.Http.Filters;
using Solvalix.Foundation.Data;


namespace Solvalix.Gemini.Infrastructure.Api
{
    public class Transactionable : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            BeginTransaction();
            base.OnActionExecuting(actionContext);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Exception != null)
            {
                RollbackTransaction();
            }
            else
                CommitTransaction();

            base.OnActionExecuted(actionExecutedContext);
        }

        protected ITransaction BeginTransaction()
        {
            var manager = new Foundation.Data.SessionManager();
            var session = manager.GetSession();

            // An already active transaction is reused rather than begun again.
            if (session.Transaction == null || !session.Transaction.IsActive)
                session.BeginTransaction();

            return session.Transaction;
        }
        
        protected void CommitTransaction()
        {
            var manager = new Foundation.Data.SessionManager();
            var session = manager.GetSession();

            // Commit and rollback both skip a missing or inactive transaction.
            if (session.Transaction != null && session.Transaction.IsActive)
                session.Transaction.Commit();

        }

        protected void RollbackTransaction()
        {
            var manager = new Foundation.Data.SessionManager();
            var session = manager.GetSession();

            if (session.Transaction != null && session.Transaction.IsActive)
                session.Transaction.RollbackSafe();

            // Only the rollback path closes the session here, and any error while closing is
            // swallowed so it cannot throw out of the filter.
            try
            {
                manager.CloseSession();
            }catch {}
            
        }
    }
}
