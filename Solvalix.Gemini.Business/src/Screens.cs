/*
 * Gives screens a business layer whose behaviour comes wholly from the base class; the constructor
 * only hands the repository and user context to it.
 */
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Business
{
    public class Screens : BaseBusiness<Screen, IScreenRepository, UserContext>, IScreens
    {
        public Screens(IScreenRepository repository, UserContext userContext) : base(repository, userContext)
        {
        }
    }
}
