/*
 * Declares the planner view business service. It adds no members of its own beyond binding the
 * generic base to the planner view entity, its repository and the user context.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class PlannerViews : BaseBusiness<PlannerView, IPlannerViewRepository, UserContext>, IPlannerViews
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public PlannerViews(IPlannerViewRepository repository, UserContext userContext) : base(repository, userContext) { }
	}
}
