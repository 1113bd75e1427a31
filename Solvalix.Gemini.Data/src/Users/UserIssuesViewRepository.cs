/*
 * Stores per-user column layouts for issue views, keyed by user, optional project and view type.
 * Save replaces a whole layout: it removes the rows already stored for that key with raw SQL, then
 * saves each supplied column through the base repository, so callers must pass the complete column
 * list every time.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Data.Users
{
    public class UserIssuesViewRepository : Repository<UserIssuesView, UserContext>, IUserIssuesViewRepository
    {
        public override List<UserIssuesView> GetAll()
        {
            return this.FindAll(Order.Desc("Id"));
        }

        public List<UserIssuesView> Get(int userId, int? projectId, ProjectTemplatePageType viewType)
        {
            // Rows come back in ascending Sequence order, which gives the column order of the
            // view.
            return this.ToList(Session.QueryOver<UserIssuesView>().Where(u => u.UserId == userId && u.ProjectId == projectId && u.ViewType == viewType).OrderBy(u => u.Sequence).Asc);
        }

        public void Save(int userId, int? projectId, ProjectTemplatePageType viewType, List<UserIssuesView> viewColumns)
        {
            // A null project needs its own statement because in SQL "projectid = NULL" matches no
            // row, so IS NULL is the only way to clear the project-less layout.
            if (!projectId.HasValue)
            {
                Session.CreateSQLQuery("DELETE FROM gemini_userissuesviews WHERE userid = :userid AND projectid IS NULL AND viewtype = :viewtype").SetParameter("userid", userId).SetParameter("viewtype", (int)viewType).UniqueResult();
              
            }
            else
            {
                Session.CreateSQLQuery("DELETE FROM gemini_userissuesviews WHERE userid = :userid AND projectid = :projectid AND viewtype = :viewtype").SetParameter("userid", userId).SetParameter("projectid", projectId.Value).SetParameter("viewtype", (int)viewType).UniqueResult();
            }
            foreach (UserIssuesView userIssueView in viewColumns)
            {
                // Each column is stamped with the caller's project so the saved rows carry the
                // same project as the key just cleared.
                userIssueView.ProjectId = projectId;
                this.Save(userIssueView);
            }
        }
               
        protected override void EvictRelated(UserIssuesView entity)
        {
        
        }


    }
}
