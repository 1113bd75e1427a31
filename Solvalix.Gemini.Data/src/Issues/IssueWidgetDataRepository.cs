/*
 * Fetches the widget data stored for one issue under one app id and one control id.
 */
namespace Solvalix.Gemini.Data.Issues
{
    using Solvalix.Foundation.Data;
    using Solvalix.Gemini.Commons;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Contracts.Data;
    using NHibernate.Criterion;

    public class IssueWidgetDataRepository : Repository<IssueWidgetData, UserContext>, IIssueWidgetDataRepository
    {
        public IssueWidgetData Get(int issueId, string appId, string controlId)
        {
            // Each of the three keys is an equality restriction, so a row must match the issue,
            // the app and the control to be returned.
            return FindOne(Restrictions.Eq("IssueId", issueId), Restrictions.Eq("AppId", appId), Restrictions.Eq("ControlId", controlId));
        }

        protected override void EvictRelated(IssueWidgetData entity)
        { }
    }
}
