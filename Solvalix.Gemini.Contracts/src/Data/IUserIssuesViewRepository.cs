using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface IUserIssuesViewRepository : IRepository<UserIssuesView, UserContext>
    {
        /// <summary>
        /// Retrive user columns configuration
        /// </summary>
        /// <param name="projectId">null, for all projects configuration or specific project id</param>
        List<UserIssuesView> Get(int userId, int? projectId, ProjectTemplatePageType viewType);

        /// <summary>
        /// Save user columns configuration
        /// </summary>
        /// <param name="projectId">null, for all projects configuration or specific project id</param>
        void Save(int userId, int? projectId, ProjectTemplatePageType viewType, List<UserIssuesView> viewColumns);
    }
}
