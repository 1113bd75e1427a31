/*
 * Resolves default values for a project, preferring a record for the given type and otherwise
 * using the project-wide record stored with a null type.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class ProjectDefaultVals : BaseBusiness<ProjectDefaultValues, IProjectDefaultValueRepository, UserContext>, IProjectDefaultValues
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public ProjectDefaultVals(IProjectDefaultValueRepository repository, UserContext userContext) : base(repository, userContext) { }
        public ProjectDefaultValues Get(int projectId, int? typeId)
		{
			// Treats a type id of 0 the same as no type.
			if (typeId.HasValue && typeId == 0 && typeId.HasValue)
			{
				typeId = null;
			}

			ProjectDefaultValues projectDefaultValues = Repository.Get(projectId, typeId);
			// The fallback runs only when a type was requested. For example, Get(5, 3) with no row
			// for type 3 returns Repository.Get(5, null), which may itself be null.
			if (projectDefaultValues == null && typeId.HasValue)
			{
				projectDefaultValues = Repository.Get(projectId, null);
			}
			return projectDefaultValues;
		}
	}
}
