/*
 * Declares the opt-out email contract on IBusiness, adding GetAll, which returns a single
 * OptOutEmails for a user id rather than a list.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IOptOutEmails : IBusiness<OptOutEmails, UserContext>
    {
        OptOutEmails GetAll(int userId);
    }
}
