/*
 * Declares a single lookup of widget data keyed by issue id, app id and control id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueWidgetDataRepository : IRepository<IssueWidgetData, UserContext>
	{
		IssueWidgetData Get(int issueId, string appId, string controlId);
	}
}
