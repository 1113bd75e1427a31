/*
 * Business layer for ActiveDirectoryGroup entities. It ties the entity to
 * IActiveDirectoryGroupRepository and the caller's UserContext through BaseBusiness and adds no
 * members of its own, so every operation it offers is inherited.
 */
namespace Solvalix.Gemini.Business
{
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Business;    
    using Solvalix.Gemini.Commons;
    using Commons.Entity;
    using Commons.Entity.Security;
    using Contracts.Business;
    using Contracts.Data;

    #region Class: ActiveDirectoryGroups

    public class ActiveDirectoryGroups : BaseBusiness<ActiveDirectoryGroup, IActiveDirectoryGroupRepository, UserContext>, IActiveDirectoryGroups
    {
        #region Constructors

        /// <summary>
        /// Passes both dependencies to BaseBusiness without checking them.
        /// </summary>
        public ActiveDirectoryGroups(IActiveDirectoryGroupRepository repository, UserContext userContext)
			: base(repository, userContext)
		{
        }

        #endregion
    }

    #endregion
}
