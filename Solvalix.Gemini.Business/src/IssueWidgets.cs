/*
 * Stores widget values for an issue, keyed by the triple of issue id, app id and control id, and
 * exposes them through IIssueWidgetStore. Save looks up the row for the triple and either creates
 * a new row or updates that row's Value, so repeated saves for the same key modify the existing
 * record instead of adding another. The generic overloads wrap the row in IssueWidgetData<T> and
 * store the value as the text that ToJson produces.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Foundation.Commons.Extensions;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using Newtonsoft.Json;

    public class IssueWidgets : BaseBusiness<IssueWidgetData, IIssueWidgetDataRepository, UserContext>, IIssueWidgetStore
    {
        public IssueWidgets(IIssueWidgetDataRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public IssueWidgetData Get(int issueId, string appId, string controlId)
        {
            /// Load the data associated with the issue for the app 
            return Repository.Get(issueId, appId, controlId);
        }

        /// <summary>
        /// Save the data in the store
        /// </summary>
        public IssueWidgetData Save(int issueId, string appId, string controlId, string value)
        {
            /// Is there existing data for this key pair.
            var existingData = Get(issueId, appId, controlId);         
            // A missing row, or one the repository returns with IsNew set, counts as absent, so a
            // fresh entity is created instead of updating an unsaved one.
            if (existingData == null || existingData.IsNew)
            {
                var newData = new IssueWidgetData { IssueId = issueId, AppId = appId, ControlId = controlId, Value = value };     
                return this.Create(newData);
            }
            else
            {
                // Only Value changes here. The issue, app and control ids of the existing row stay
                // the same.
                existingData.Value = value;
                return this.Update(existingData);
            }
        }

        public IssueWidgetData<T> Get<T>(int issueId, string appId, string controlId)
        {
            // Returns null when nothing is stored for the triple. Otherwise the raw row is wrapped
            // in IssueWidgetData<T>.
            var dataValue = Repository.Get(issueId, appId, controlId);

            if (dataValue == null)
                return null;

            return new IssueWidgetData<T>(dataValue);
        }

        public IssueWidgetData<T> Save<T>(IssueWidgetData<T> data)
        {
            // Unpacks the typed wrapper and forwards to the field-based Save<T>.
            return this.Save<T>(data.IssueId, data.AppId, data.ControlId, data.Value);
        }

        public IssueWidgetData<T> Save<T>(int issueId, string appId, string controlId, T value)
        {
            /// Is there existing data for this key pair.
            var existingData = Get(issueId, appId, controlId);        
            if (existingData == null || existingData.IsNew)
            {
                // The typed value is serialized with ToJson before it is stored, so Value always
                // holds text.
                var newData = new IssueWidgetData { IssueId = issueId, AppId = appId, ControlId = controlId, Value = value.ToJson() };     
                return new IssueWidgetData<T>(this.Create(newData));
            }
            else
            {
                existingData.Value = value.ToJson();
                // The updated row is wrapped again so the caller receives the typed form in both
                // branches.
                return new IssueWidgetData<T>(this.Update(existingData));
            }
        }
    }
}
