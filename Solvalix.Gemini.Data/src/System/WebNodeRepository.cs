/*
 * Tracks web nodes by GUID and keeps per-node key/value data rows through a second repository, so
 * one node can add data for all the others. GetWebNodeData returns a node's rows in ascending id
 * order, and DeleteWebNodeData removes rows by id. DeleteOldData purges data rows after two
 * minutes and node rows after two days.
 */
using NHibernate;
using NHibernate.Criterion;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class WebNodeRepository : Repository<WebNode, UserContext>, IWebNodeRepository
    {
        /// <summary>
        /// A separate repository over WebNodeData with the same UserContext type, used for every
        /// read and write of data rows.
        /// </summary>
        private RepositoryImpl<WebNodeData, UserContext> _webNodeData;
        
        public WebNodeRepository()
        {
            _webNodeData = new RepositoryImpl<WebNodeData, UserContext>();
        }

        /// <summary>
        /// An empty GUID creates no node and returns null instead of saving a row.
        /// </summary>
        public WebNode Create(string nodeGuid)
        {
            if(nodeGuid.IsEmpty())
            {
                return null;
            }

            return Save(new WebNode { NodeGuid = nodeGuid });
        }

        public override global::System.Collections.Generic.List<WebNode> GetAll()
        {
            return base.FindAll(Order.Desc("Id"));
        }

        public WebNode Get(string nodeGuid)
        {
            return base.FindOne(Restrictions.Eq("NodeGuid", nodeGuid));
        }

        public void Delete(string nodeGuid)
        {
            if(nodeGuid.IsEmpty())
            {
                return;
            }

            WebNode node = Get(nodeGuid);

            if(node != null)
            {
                Delete(node);
            }
        }
        
        public void AddData(string nodeGuid, string key, string value)
        {
            WebNodeData data = new WebNodeData();
            data.Id = 0;
            data.NodeGuid = nodeGuid;
            data.Key = key;
            data.Value = value;
            _webNodeData.Save(data);
        }

        /// <summary>
        /// The same data object is reused for every node. Id is reset to 0 before each Save, as in
        /// AddData, so each target node gets its own row. The sender is matched case-insensitively
        /// and skipped. Example: with nodes A, B and C and data from B, two rows are saved, one for
        /// A and one for C. Afterwards data.NodeGuid holds the last target's GUID.
        /// </summary>
        public void AddDataOnAllNodesButMe(WebNodeData data)
        {
            global::System.Collections.Generic.List<WebNode> nodes = GetAll();
            nodes.RemoveAll(n => n.NodeGuid.Equals(data.NodeGuid,  global::System.StringComparison.InvariantCultureIgnoreCase));

            foreach(WebNode node in nodes)
            {
                data.Id = 0;
                data.NodeGuid = node.NodeGuid;
                _webNodeData.Save(data);
            }
        }

        public global::System.Collections.Generic.List<WebNodeData> GetWebNodeData(string nodeGuid)
        {
            if(nodeGuid.IsEmpty())
            {
                return new global::System.Collections.Generic.List<WebNodeData>();
            }

            return _webNodeData.FindAll(Order.Asc("Id"), Restrictions.Eq("NodeGuid", nodeGuid));
        }

        public void DeleteWebNodeData(global::System.Collections.Generic.List<int> ids)
        {
            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.WebNodeData WHERE id IN (:ids)").SetParameterList("ids", ids).ExecuteUpdate();
        }

        public void DeleteOldData()
        {            
            // Both cutoffs are measured from UTC now, and the rows are deleted in bulk without
            // being loaded.
            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.WebNodeData WHERE Created < (:date)").SetDateTime("date", global::System.DateTime.UtcNow.AddMinutes(-2)).ExecuteUpdate();
            Session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.WebNode WHERE Created < (:date)").SetDateTime("date", global::System.DateTime.UtcNow.AddDays(-2)).ExecuteUpdate();
        }

        protected override void EvictRelated(WebNode entity)
        {
        }
    }
}
