/*
 * Declares reads of an issue's links, either now or as of a given time. MoveType takes a meta
 * entity and a new link type id.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueLinkRepository : IRepository<IssueLink, UserContext>
	{
		List<IssueLink> GetByIssueId(int issueId);
		List<IssueLink> GetByIssueId(int issueId, DateTime asOf);
		void MoveType(BaseMetaEntity relation, int newLinkTypeId);
	}        
}
