using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// IGlobalConfigurationWidgetStore Business Layer Definition
    /// </summary>
    public interface IGlobalConfigurationWidgetStore : IBusiness<GlobalConfigurationWidgetData, UserContext>
    {
        /// <summary>
        /// Get string data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData Get(String appId);

        /// <summary>
        /// Save string data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="value">The data values</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData Save(String appId, String value);

        /// <summary>
        /// Get string data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="projectId">The project id</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData Get(String appId, int projectId);

        /// <summary>
        /// Save string data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="projectId">The project Id</param>
        /// <param name="value">The data values</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData Save(String appId, int projectId, String value);

        /// <summary>
        /// Get object data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData<T> Get<T>(String appId);

        /// <summary>
        /// Save object data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="value">The data values</param>
        GlobalConfigurationWidgetData<T> Save<T>(string appId, T value);

        /// <summary>
        /// Get object data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="projectId">The project id</param>
        /// <returns>The data values</returns>
        GlobalConfigurationWidgetData<T> Get<T>(String appId, int projectId);

        /// <summary>
        /// Save object data
        /// </summary>
        /// <param name="appId">The app id</param>
        /// <param name="projectId">The project Id</param>
        /// <param name="value">The data values</param>
        GlobalConfigurationWidgetData<T> Save<T>(string appId, int projectId, T value);


        /// <summary>
        /// Returns a simple list of project ids associated with the application data.
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        List<int> ProjectsWithData(String appId);
    }
}
