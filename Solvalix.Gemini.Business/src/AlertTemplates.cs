/*
 * Business layer for AlertTemplate entities. It binds the entity to IAlertTemplateRepository and
 * UserContext through BaseBusiness, so every operation it exposes comes from the base class.
 */
namespace Solvalix.Gemini.Business
{
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Business;    
    using Solvalix.Gemini.Commons;
    using Commons.Entity;
    using Contracts.Business;
    using Contracts.Data;

    #region Class: AlertTemplates

    public class AlertTemplates : BaseBusiness<AlertTemplate, IAlertTemplateRepository, UserContext>, IAlertTemplates
    {
        #region Constructors

        public AlertTemplates(IAlertTemplateRepository repository, UserContext userContext)
			: base(repository, userContext)
		{
        }

        #endregion
    }

    #endregion
}
