/*
 * Manages web nodes identified by GUID strings and the key/value data held for them: data can be
 * added to one node, or to every node except the calling one, then read per node, deleted by a
 * list of ids, or cleared out by age.
 */
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface IWebNodeRepository : IRepository<WebNode, UserContext>
    {
        WebNode Get(string nodeGuid);

        void Delete(string nodeGuid);

        void AddDataOnAllNodesButMe(WebNodeData data);

        List<WebNodeData> GetWebNodeData(string nodeGuid);

        void DeleteWebNodeData(List<int> ids);

        WebNode Create(string nodeGuid);

        void AddData(string nodeGuid, string key, string value);

        void DeleteOldData();
    }
}
