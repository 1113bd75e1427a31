/*
 * Stores timer app records and coordinates which node runs each one. UpdateCheckStatus writes a
 * timer's whole state in one HQL update. Unless the update is forced, it only matches a row whose
 * stored status is the opposite of the one being written, which makes it a compare-and-set.
 * ResetNode sets every timer held by one node back to NA.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class TimerAppRepository : Repository<TimerApp, UserContext>, ITimerAppRepository
    {
        public override global::System.Collections.Generic.List<TimerApp> GetAll()
        {
            return base.FindAll(Order.Desc("Id"));
        }

        public TimerApp Get(string appId)
        {
            return base.FindOne(Restrictions.Eq("AppId", appId));
        }

        /// <summary>
        /// Returns true only when exactly one row changed. For example, writing Running with force
        /// false adds "runstatus = NA" to the WHERE clause. If another node has already marked that
        /// row Running, no row matches and the call returns false.
        /// </summary>
        public bool UpdateCheckStatus(TimerApp timerApp, bool force)
        {
            string statusTest = String.Empty;
            if(!force)
            {
                statusTest = String.Format(" AND runstatus = :statusTest");
            }
            IQuery query = Session.CreateQuery(String.Format("UPDATE Solvalix.Gemini.Commons.Entity.TimerApp SET AppId = :appId, NodeId = :nodeId, Status = :status, LastRunTime = :lastRunTime, NextRunTime = :nextRunTime, LastErrorMessage = :lastErrorMessage, LastDebugMessage = :lastDebugMessage  WHERE Id = :id {0}", statusTest));

            query.SetInt32("id", timerApp.Id);
            if(!force)
            {
                query.SetEnum("statusTest", timerApp.Status == TimerApp.RunStatus.Running ? TimerApp.RunStatus.NA : TimerApp.RunStatus.Running);
            }
            query.SetEnum("status", timerApp.Status);
            query.SetString("appId", timerApp.AppId);
            query.SetString("nodeId", timerApp.NodeId);
            query.SetParameter("lastRunTime", timerApp.LastRunTime);
            query.SetParameter("nextRunTime", timerApp.NextRunTime);
            query.SetString("lastErrorMessage", timerApp.LastErrorMessage);
            query.SetString("lastDebugMessage", timerApp.LastDebugMessage);

            return query.ExecuteUpdate() == 1;
        }

        /// <summary>
        /// There is no status check, so every timer on the node ends up NA whatever its current
        /// status.
        /// </summary>
        public void ResetNode(string nodeId)
        {
            IQuery query = Session.CreateQuery("UPDATE Solvalix.Gemini.Commons.Entity.TimerApp SET Status = :status WHERE NodeId = :nodeId");
            query.SetString("nodeId", nodeId);
            query.SetEnum("status", TimerApp.RunStatus.NA);
            query.ExecuteUpdate();
        }

        protected override void EvictRelated(TimerApp entity)
        {
        }
    }
}
