/*
 * Declares shared view reads by nullable project id, user id and page type. Adding a string value
 * narrows the result from a list to a single view.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface ISharedViewRepository : IRepository<SharedView, UserContext>
	{
		List<SharedView> Get(int? projectId, int userId, ProjectTemplatePageType pageType);
		SharedView Get(int? projectId, int userId, ProjectTemplatePageType pageType, string value);
	} 
}
