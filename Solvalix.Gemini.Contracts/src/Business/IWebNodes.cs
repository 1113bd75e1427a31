/*
 * Declares the contract for web nodes, which are keyed by a string guid, and for the WebNodeData
 * entries attached to them. Those entries are read per node and deleted by a list of ids.
 */
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
	public interface IWebNodes : IBusiness<WebNode, UserContext>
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
