using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// IBreezeCloseTicketOptionsRepository Basic Repository Definition
    /// </summary>
    public interface IBreezeCloseTicketOptionsRepository : IRepository<BreezeCloseTicketOptions, UserContext>
    {
    }
}
