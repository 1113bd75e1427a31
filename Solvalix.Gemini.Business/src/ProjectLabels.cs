/*
 * Declares the project label business service. It has no members of its own and only binds the
 * generic base to the label entity, its repository and the user context.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
    public class ProjectLabels : BaseBusiness<ProjectLabel, IProjectLabelRepository, UserContext>, IProjectLabels
    {
		//==============================================================================================================
		// CONSTRUCTORS

		public ProjectLabels(IProjectLabelRepository repository, UserContext userContext) : base(repository, userContext) { }
	}
}
