/*
 * Business layer for Component entities, built on BaseBusiness with IComponentRepository and
 * UserContext. Its one addition is a per-project lookup that goes straight to the repository.
 */
namespace Solvalix.Gemini.Business
{
    using System.Collections.Generic;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Business;    
    using Solvalix.Gemini.Commons;
    using Commons.Entity;
    using Contracts.Business;
    using Contracts.Data;

    #region Class: Components

    public class Components : BaseBusiness<Component, IComponentRepository, UserContext>, IComponents
    {
        #region Constructors

        public Components(IComponentRepository repository, UserContext userContext)
			: base(repository, userContext)
		{
        }

        #endregion

        #region Implementation of IComponents

        /// <summary>
        /// Returns the repository's components for projectId unchanged, and makes no check on the
        /// ID.
        /// </summary>
        public List<Component> GetForProject(int projectId)
        {
           return Repository.GetForProject(projectId);
        }

        #endregion
    }

    #endregion
}
