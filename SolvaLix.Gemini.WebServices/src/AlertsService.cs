/*
 * Wraps the server's alerts endpoints: each method passes a relative path and HTTP verb to the
 * inherited GetResponse, which prefixes GeminiUrl and adds the configured authentication.
 */
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;

namespace SolvaLix.Gemini.WebServices
{
    public class AlertsService : BaseService
    {
        public AlertsService()
        {

        }

        public AlertsService(string url, string username, string password, string apiKey)
            : base(url, username, password, apiKey)
        {

        }

        public IssueAlertEN[] GetAlerts()
        {
            return base.GetResponse<IssueAlertEN[]>("/api/alerts.ashx/alerts", null, RestConstants.RequestType.Get);
        }
        public void DeleteAlert(int id)
        {
            // For a DELETE, the base class returns default(T) on HTTP 200 without reading the
            // body, so nothing comes back here.
            base.GetResponse<IssueAlertEN>("/api/alerts.ashx/alerts/" + id, null, RestConstants.RequestType.Delete);
        }
        public void DeleteAlert2(int id)
        {
            // This sends a GET, not a DELETE, to the alerts2 path, so any reply body is
            // deserialized as IssueAlertEN and then dropped.
            base.GetResponse<IssueAlertEN>("/api/alerts.ashx/alerts2/" + id, null, RestConstants.RequestType.Get);
        }
    }
}
