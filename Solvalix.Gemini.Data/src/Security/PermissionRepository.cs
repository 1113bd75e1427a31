/*
 * Persists permission sets together with their roles, and separately manages per-application
 * permission records, through NHibernate. Role rows are linked by the set's Id and are replaced as
 * a whole. Saving or deleting a set first removes every role row for that Id with a flushed HQL
 * delete. Only then does it insert the current roles or remove the set. Application permissions go
 * through a second helper repository and are looked up by their AppGuid value.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace Solvalix.Gemini.Data.Security
{
    public class PermissionRepository : Repository<PermissionSet, UserContext>, IPermissionRepository
    {
        /// <summary>
        /// Helper repositories for role rows and application permission rows, created once per
        /// instance and reused by every call.
        /// </summary>
        private readonly RepositoryImpl<PermissionRole, UserContext> _roles;
        private readonly RepositoryImpl<AppPermissions, UserContext> _appPermissions;

        public PermissionRepository()
        {
            _roles = new RepositoryImpl<PermissionRole, UserContext>();
            _appPermissions = new RepositoryImpl<AppPermissions, UserContext>();
        }

        /// <summary>
        /// Saving the set first gives a new set its Id. All old role rows for that Id are then
        /// deleted, so the roles stored afterwards are exactly those GetRoles returns.
        /// </summary>
        public void SaveRoles(PermissionSet permissions)
        {
            var session = Session;
            session.SaveOrUpdate(permissions);

            DeleteRoles(permissions.Id);

            foreach (var role in permissions.GetRoles())
            {
                _roles.Save(role);
            }
        }

        public override void Delete(int id)
        {
            Delete(Get(id));
        }

        public override void Delete(PermissionSet entity)
        {
            // Roles are removed first so that no role row still refers to the set when the set is
            // deleted.
            DeleteRoles(entity.Id);

            base.Delete(entity.Id);
        }

        protected override void EvictRelated(PermissionSet entity)
        {
            ISession session = Session;

            foreach (var r in entity.GetRoles())
            {
                session.Evict(r);
            }
        }

        private void DeleteRoles(int permissionSetId)
        {
            ISession session = Session;

            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.PermissionRole r where r.PermissionSetId= ?", permissionSetId, NHibernateUtil.Int32);
            // The flush sends the delete at once, before the caller saves the new roles or deletes
            // the set.
            session.Flush();
        }

        #region App Permissions

        public List<AppPermissions> GetAppPermissions()
        {
            return _appPermissions.GetAll();
        }

        public AppPermissions GetAppPermissions(string appGuid)
        {
            return _appPermissions.FindOne(Expression.Eq("AppGuid", appGuid));
        }

        public AppPermissions CreateAppPermissions(AppPermissions permissions)
        {
            return _appPermissions.Save(permissions);
        }

        public AppPermissions UpdateAppPermissions(AppPermissions permissions)
        {
            return _appPermissions.SaveOrUpdate(permissions);
        }

        public void DeleteAppPermissions(int id)
        {
            _appPermissions.Delete(id);
        }

        public void DeleteAppPermissions(string appGuid)
        {
            // An unknown appGuid gives null, and the delete is skipped.
            var permissions = GetAppPermissions(appGuid);

            if (permissions != null)
            {
                DeleteAppPermissions(permissions.Id);
            }
        }

        #endregion
    }
}
