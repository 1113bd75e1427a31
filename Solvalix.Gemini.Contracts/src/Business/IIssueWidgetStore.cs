using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// IIssueWidgetStore Business Layer Definition
    /// </summary>
    public interface IIssueWidgetStore : IBusiness<IssueWidgetData, Commons.UserContext>
    {
        #region Interface Members

        /// <summary>
        /// Get string data
        /// </summary>
        /// <param name="issueId">The issue id</param>
        /// <param name="appId">The application id</param>
        /// <param name="controlId">The app control id</param>
        /// <returns>The data values</returns>
        IssueWidgetData Get(int issueId, string appId, string controlId);

        /// <summary>
        /// Save string data
        /// </summary>
        /// <param name="issueId">The issue id</param>
        /// <param name="appId">The application id</param>
        /// <param name="controlId">The app control id</param>
        /// <param name="value">The data values</param>
        IssueWidgetData Save(int issueId, string appId, string controlId, string value);

        /// <summary>
        /// Get object data
        /// </summary>
        /// <param name="issueId">The issue id</param>
        /// <param name="appId">The application id</param>
        /// <param name="controlId">The app control id</param>
        /// <returns>The data values</returns>
        IssueWidgetData<T> Get<T>(int issueId, string appId, string controlId);

        /// <summary>
        /// Save object data
        /// </summary>
        /// <param name="issueId">The issue id</param>
        /// <param name="appId">The application id</param>
        /// <param name="controlId">The app control id</param>
        /// <param name="value">The data values</param>
        IssueWidgetData<T> Save<T>(int issueId, string appId, string controlId, T value);

        /// <summary>
        /// Save object data
        /// </summary>
        /// <param name="data">The widget data, generic to get any type</param>
        IssueWidgetData<T> Save<T>(IssueWidgetData<T> data);

        #endregion
    }
}
