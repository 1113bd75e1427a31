/*
 * Exposes issue filters through the shared business base class, with a listing that reads the
 * filters from the repository.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;

namespace Solvalix.Gemini.Business
{
    public class IssuesFilters : BaseBusiness<IssuesFilter, IIssuesFilterRepository, UserContext>, IIssuesFilters
    {
        public IssuesFilters(IIssuesFilterRepository repository, UserContext userContext) : base(repository, userContext)
        {
        }

        /// <summary>
        /// Overrides the base GetAll and returns the repository's list as it comes, without using
        /// the user context.
        /// </summary>
        public override List<IssuesFilter> GetAll()
        {
            return Repository.GetAll();
        }        
    }
}
