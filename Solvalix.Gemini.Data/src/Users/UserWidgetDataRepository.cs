/*
 * Reads per-user widget data. Get finds the record matching a user, app id and control id
 * together, and the remaining persistence comes from the base Repository.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Data.Users
{
    public class UserWidgetDataRepository : Repository<UserWidgetData, UserContext>, IUserWidgetDataRepository
    {
        public UserWidgetData Get(int userId, string appId, string controlId)
        {
            // All three restrictions must hold, so a row for the same control under another app is
            // not returned.
            return this.FindOne(Restrictions.Eq("UserId", userId),Restrictions.Eq("AppId", appId), Restrictions.Eq("ControlId", controlId));
        }


        protected override void EvictRelated(UserWidgetData entity)
        {
        
        }
    }
}
