/*
 * Declares a lookup of project default values by project id and a nullable type id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IProjectDefaultValueRepository : IRepository<ProjectDefaultValues, UserContext>
	{
		ProjectDefaultValues Get(int projectId, int? typeId);
	}
}
