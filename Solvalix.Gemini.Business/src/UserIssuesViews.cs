/*
 * Reads and saves a user's column layout for one issue view type through
 * IUserIssuesViewRepository. Both methods first apply the same adjustment: a project id of 0 is
 * replaced by null, so 0 and "no project" reach the repository the same way.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;
using System.Collections.Generic;


namespace Solvalix.Gemini.Business
{
    public class UserIssuesViews : BaseBusiness<UserIssuesView, IUserIssuesViewRepository, UserContext>, IUserIssuesViews
    {
        public UserIssuesViews(IUserIssuesViewRepository repository, UserContext userContext) : base(repository, userContext) { }

        
        public List<UserIssuesView> Get(int userId, int? projectId, ProjectTemplatePageType viewType)
        {
            // For example, projectId 0 becomes null, 7 stays 7 and null stays null. Save applies
            // the same mapping, so reads and writes line up.
            if (projectId.HasValue && (projectId == 0 || projectId == 0))
            {
                projectId = null;
            }

            return Repository.Get(userId, projectId, viewType);
        }


        
        public void Save(int userId, int? projectId, ProjectTemplatePageType viewType, List<UserIssuesView> viewColumns)
        {
            if ( projectId.HasValue && (projectId == 0 || projectId == 0))
            {
                projectId = null;
            }

            Repository.Save(userId, projectId, viewType, viewColumns);
        }

    }
}
