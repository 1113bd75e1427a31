/*
 * Adds a single lookup of stored widget data keyed by user id, app id and control id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface IUserWidgetDataRepository : IRepository<UserWidgetData, UserContext>
    {
        UserWidgetData Get(int userId, string appId, string controlId);
    }
}
