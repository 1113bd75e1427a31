/*
 * Declares per-user lists of issue view columns, keyed by user id, an optional project id and the
 * page type. Save takes the whole list for the same key that Get reads.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
	public interface IUserIssuesViews : IBusiness<UserIssuesView, UserContext>
	{
		List<UserIssuesView> Get(int userId, int? projectId, ProjectTemplatePageType viewType);
		void Save(int userId, int? projectId, ProjectTemplatePageType viewType, List<UserIssuesView> viewColumns);
	}
}
