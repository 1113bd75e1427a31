/*
 * Looks up, merges and deletes users, along with the rows in other tables that refer to them.
 * Lookups build NHibernate criteria over User properties, while Merge and DeleteRelated issue
 * native SQL and HQL through the shared Session to repoint or remove rows that carry a user id.
 * Delete runs DeleteRelated before removing the user row itself. EvictRelated detaches the user's
 * project group memberships from the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Data.Users
{
    public class UserRepository : Repository<User, UserContext>, IUserRepository
    {
        public override List<User> GetAll()
        {
            // Users come back lowest Id first.
            return this.FindAll(NHibernate.Criterion.Order.Asc("Id"));
        }

        public User Get(string username)
        {
            return this.FindOne(NHibernate.Criterion.Restrictions.Eq("Username", username));
        }

        public User GetByADFS(string username, string sid)
        {
            // Both the username and the ADFS SID must match, so a user with the right name but a
            // different SID is not returned.
            return this.FindOne(NHibernate.Criterion.Restrictions.Eq("Username", username), NHibernate.Criterion.Restrictions.Eq("ADFSSID", sid));
        }

        public bool EmailExists(string email)
        {
            // No Active restriction is added, so deactivated accounts also count. The method only
            // asks whether at least one row has this email.
            DetachedCriteria criteria = DetachedCriteria.For<User>();
            criteria.Add(Restrictions.Eq("Email", email));
            return FindFirst(criteria, Order.Desc("Id")) != null;

        }

        public User GetByEmail(string email, bool activeOnly = true)
        {
            DetachedCriteria criteria = DetachedCriteria.For<User>();
            criteria = criteria.Add(Restrictions.Eq("Email", email));
            // With activeOnly false, a deactivated account with this email can be returned. When
            // several rows share the email, descending Id ordering makes FindFirst return the
            // highest Id; for example, ids 12 and 40 give 40.
            if (activeOnly)
            {
                criteria = criteria.Add(Restrictions.Eq("Active", true));
            }
            return FindFirst(criteria, Order.Desc("Id"));
        }


        public User GetOpenIdUser(string openId)
        {
            // Only active accounts qualify. Among several with the same OpenId, ordering by
            // Created descending picks the most recently created one.
            DetachedCriteria criteria = DetachedCriteria.For(typeof(User)).Add(Restrictions.Eq("OpenId", openId)).Add(Restrictions.Eq("Active", true));
            return FindFirst(criteria, Order.Desc("Created"));
        }

        public List<User> GetActive()
        {
            // Only active users are returned, sorted by first name.
            return FindAll(NHibernate.Criterion.Order.Asc("Firstname"), NHibernate.Criterion.Restrictions.Eq("Active", true));
        }

        /// <summary>
        /// Moves everything owned by mergedUserId to id by rewriting user id columns table by
        /// table. The flags gate workspace data (cards, chat, planner and shared views),
        /// organization memberships and email opt-outs; the other tables are always updated. Rows
        /// are repointed, not copied, and no statement here touches the user records themselves.
        /// </summary>
        public void Merge(int id,int mergedUserId,bool mergeNotifications,bool mergeOrganizations,bool mergeWorkspaces,bool disableMergedUser)
        {
            ISession session = Session;
            //update mailboxes
            ISQLQuery query = session.CreateSQLQuery("update breeze_mailbox set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //update issue watchers
            query = session.CreateSQLQuery("update gemini_watchissues set userid= :userId where userid = :mergedUserId and issueid not in (select issueid from gemini_watchissues where userid = :userId)");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //update issue audit
            query = session.CreateSQLQuery("update gemini_issueaudit set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //updating widgetdata
            query = session.CreateSQLQuery("update gemini_userwidgetdata set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //time tracking
            query = session.CreateSQLQuery("update gemini_timetracking set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //comments
            query = session.CreateSQLQuery("update gemini_issuecomments set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //votes
            query = session.CreateSQLQuery("update gemini_issuevotes set userid= :userId where userid = :mergedUserId and issueid not in (select issueid from gemini_issuevotes where userid = :userId)");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //queue
            query = session.CreateSQLQuery("update breeze_queue set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //userissuesviews
            query = session.CreateSQLQuery("update gemini_userissuesviews set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //reported by
            query = session.CreateSQLQuery("update gemini_issues set reportedby= :userId where reportedby = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //creator
            query = session.CreateSQLQuery("update gemini_issues set creator= :userId where creator = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();

            if (mergeWorkspaces)
            {
                //navigationcard
                query = session.CreateSQLQuery("update gemini_navigationcard set userid= :userId where userid = :mergedUserId");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
                //chat
                query = session.CreateSQLQuery("update gemini_chat set userid= :userId where userid = :mergedUserId");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
                //plannerviews
                query = session.CreateSQLQuery("update gemini_plannerviews set userid= :userId where userid = :mergedUserId");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
                //sharedviews
                query = session.CreateSQLQuery("update gemini_sharedviews set userid= :userId where userid = :mergedUserId");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            }

            //assignedto
            query = session.CreateSQLQuery("update gemini_issueresources set userid= :userId where userid = :mergedUserId and issueid not in (select issueid from gemini_issueresources where userid = :userId)");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //project audit
            query = session.CreateSQLQuery("update gemini_projectaudit set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //custom field data
            query = session.CreateSQLQuery("update gemini_customfielddata set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //projects
            query = session.CreateSQLQuery("update gemini_projects set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            //projects
            query = session.CreateSQLQuery("update gemini_projects set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();

            if (mergeOrganizations)
            {
                // A membership moves only for organizations the target does not already belong to.
                query = session.CreateSQLQuery("update gemini_organizationmembership set userid= :userId where userid = :mergedUserId and organizationid not in (select organizationid from gemini_organizationmembership where userid = :userId)");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            }

            if (mergeNotifications)
            {
                //email notifications
                query = session.CreateSQLQuery("update gemini_optoutemails set userid= :userId where userid = :mergedUserId and cardid not in (select cardid from gemini_optoutemails where userid = :userId)");
                query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
            }
            //components
            query = session.CreateSQLQuery("update gemini_components set userid= :userId where userid = :mergedUserId");
            query.SetInt32("userId", id).SetInt32("mergedUserId", mergedUserId).ExecuteUpdate();
        }
        /// <summary>
        /// Deletes records related to the sent user instance.
        /// Sub records created / modified by the user are deleted or reassigned.
        /// </summary>
        /// <param name="entity">User</param>
        public void DeleteRelated(User entity)
        {
            // The HQL form of Session.Delete loads each matching entity and deletes it through the
            // session. The native queries below run straight against the tables.
            ISession session = Session;
            //delete all resources
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueResource i where i.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete votes
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueVote i where i.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete all watchers
            session.Delete("from Solvalix.Gemini.Commons.Entity.IssueWatcher i where i.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete all planner views
            session.Delete("from Solvalix.Gemini.Commons.Entity.PlannerView x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete all shared views
            session.Delete("from Solvalix.Gemini.Commons.Entity.SharedView x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete all userissuesviews 
            session.Delete("from Solvalix.Gemini.Commons.Entity.UserIssuesView x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //delete all UserWidgetData 
            session.Delete("from Solvalix.Gemini.Commons.Entity.UserWidgetData x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //sequences
            ISQLQuery query = session.CreateSQLQuery("delete from gemini_cardissuesequence where cardid in (select cardid from gemini_navigationcard where userid = :deleteUserId)");
            query.SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            //cards (delete all versions)
            query = session.CreateSQLQuery("delete from gemini_navigationcard where originatorid in (select cardid from gemini_navigationcard where userid = :deleteUserId)");
            query.SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            //optout
            query = session.CreateSQLQuery("delete from gemini_optoutemails where cardid in (select cardid from gemini_navigationcard where userid = :deleteUserId)");
            query.SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            //chat
            query = session.CreateSQLQuery("delete from gemini_chat where userid = :deleteUserId or cardid in (select cardid from gemini_navigationcard where userid = :deleteUserId)");
            query.SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            //delete email notification options and navcards
            session.Delete("from Solvalix.Gemini.Commons.Entity.OptOutEmails x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Entity.Chat x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Entity.NavigationCard x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            // Group memberships, organization memberships and project audit rows for the user are
            // removed outright rather than reassigned.
            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.ProjectGroupMembership x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.OrganizationMembership x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            session.Delete("from Solvalix.Gemini.Commons.Entity.ProjectAudit x where x.UserId= ?", entity.Id, NHibernate.NHibernateUtil.Int32);
            //reassign components to the anonymous user
            query = session.CreateSQLQuery("update gemini_components set userid= :anonUserId where userid = :deleteUserId");
            // -1 is the id that the code's comment calls the anonymous user, so components survive
            // the delete and end up owned by it.
            query.SetInt32("anonUserId", -1).SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            //clear the user from issue audit and reassign custom field data to the anonymous user
            query = session.CreateSQLQuery("update gemini_issueaudit set userid= null where userid = :deleteUserId");
            // Issue audit rows are kept but lose their author: userid becomes null rather than the
            // anonymous id used for components and custom field data.
            query.SetInt32("deleteUserId", entity.Id).ExecuteUpdate();
            query = session.CreateSQLQuery("update gemini_customfielddata set userid= :anonuserid where userid = :deleteUserId");
            query.SetInt32("deleteUserId", entity.Id).SetInt32("anonuserid", -1).ExecuteUpdate();
            // Flush pushes the session's pending entity deletions to the database before the
            // caller goes on to remove the user row.
            session.Flush();
        }

        public override void Delete(int id)
        {
            // Id-based deletes are routed through the entity overload, so related rows are cleared
            // on this path too.
            Delete(Get(id));
        }
        public override void Delete(User entity)
        {
            // Related rows go first so that nothing in them still points at the user when
            // base.Delete removes the user row.
            this.DeleteRelated(entity);
            base.Delete(entity.Id);
        }

        protected override void EvictRelated(User entity)
        {
            ISession session = Session;
            // Each project group membership of the user is detached from the session, so the
            // session stops tracking it along with the user.
            foreach (ProjectGroupMembership membership in entity.ProjectGroups)
            {
                session.Evict(membership);
            }
        }
    }
}
