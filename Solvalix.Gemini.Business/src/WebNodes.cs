/*
 * Manages web nodes keyed by GUID strings and the key-value data attached to them, forwarding
 * every call unchanged to the web node repository. Nodes are created, fetched and deleted by GUID,
 * while node data is read per node, deleted by id list and purged through DeleteOldData.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Contracts.Data.System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
	public class WebNodes : BaseBusiness<WebNode, IWebNodeRepository, UserContext>, IWebNodes
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public WebNodes(IWebNodeRepository repository, UserContext userContext) : base(repository, userContext) { }
		public WebNode Get(string nodeGuid)
		{
			return Repository.Get(nodeGuid);
		}
		public void Delete(string nodeGuid)
		{
			Repository.Delete(nodeGuid);
		}
		/// <summary>
		/// Takes a prepared WebNodeData record, whereas AddData below builds an entry for one node
		/// from its GUID, key and value.
		/// </summary>
		public void AddDataOnAllNodesButMe(WebNodeData data)
		{
			Repository.AddDataOnAllNodesButMe(data);
		}
		public List<WebNodeData> GetWebNodeData(string nodeGuid)
		{
			return Repository.GetWebNodeData(nodeGuid);
		}
		public void DeleteWebNodeData(List<int> ids)
		{
			Repository.DeleteWebNodeData(ids);
		}
		/// <summary>
		/// This overload creates a node from its GUID alone through the repository rather than
		/// taking a prepared entity.
		/// </summary>
		public WebNode Create(string nodeGuid)
		{
			return Repository.Create(nodeGuid);
		}
		public void AddData(string nodeGuid, string key, string value)
		{
			Repository.AddData(nodeGuid, key, value);
		}
		public void DeleteOldData()
		{
			Repository.DeleteOldData();
		}
	}
}
