using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// Options offered when a ticket is closed.
    /// </summary>
    public interface IBreezeCloseTicketOptionsBusiness : IBusiness<BreezeCloseTicketOptions, UserContext>
    {
    }
}
