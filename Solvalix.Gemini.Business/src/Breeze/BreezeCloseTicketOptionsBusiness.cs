/*
 * Gives the business layer access to close-ticket option records by handing a repository and user
 * context to the shared base class, which supplies every operation, since no members are added
 * here.
 */
using Solvalix.Foundation.Business;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Business.Breeze
{
    public class BreezeCloseTicketOptionsBusiness : BaseBusiness<BreezeCloseTicketOptions, IBreezeCloseTicketOptionsRepository, UserContext>, IBreezeCloseTicketOptionsBusiness
    {
        public BreezeCloseTicketOptionsBusiness(IBreezeCloseTicketOptionsRepository repository, UserContext context)
            : base(repository, context)
        {
        }
    }
}
