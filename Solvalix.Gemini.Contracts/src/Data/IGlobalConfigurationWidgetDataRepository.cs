/*
 * Declares lookups of widget configuration data either by app id alone or by app id and project
 * id. It also lists the project ids that hold data for an app.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IGlobalConfigurationWidgetDataRepository : IRepository<GlobalConfigurationWidgetData, UserContext>
	{
		GlobalConfigurationWidgetData Get(string appId);

		GlobalConfigurationWidgetData Get(string appId, int projectId);

		List<int> ProjectsWithData(string appId);
	}
}
