/*
 * Manages permission sets and per-app permissions, and supplies a built-in default permission set.
 * After each write to the store it invalidates the permissions cache. Role saves and
 * app-permission changes also post the cache key to the other web nodes. A static constructor
 * builds the default set once per process, and GetDefaults hands out that same shared instance.
 * CanSeeApp reads app permissions through the cache to decide whether the current user may view an
 * app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class PermissionSetManager : BaseManager<PermissionSet, PermissionSetDto, IPermissions, IPermissionsCache>
    {
        /// <summary>
        /// Built once in the static constructor and returned by reference from GetDefaults, so
        /// every caller gets the same object.
        /// </summary>
        private static PermissionSetDto _defaultPermissions;

        public PermissionSetManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public PermissionSetManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Permissions, cache.Permissions)
        {
        }

        static PermissionSetManager()
        {
            _defaultPermissions = new PermissionSetDto();
            _defaultPermissions.Entity.Id = 0;
            _defaultPermissions.Entity.Name = "System Default Permissions";
            _defaultPermissions.Entity.Description = "Automatically assigned system default permissions";

            // Roles are cleared before the loop, so the default set holds only the roles added
            // below.
            _defaultPermissions.Entity.RemoveRoles();

            foreach (Roles role in Enum.GetValues(typeof(Roles)))
            {
                var permissionRole = new PermissionRole();
                permissionRole.PermissionSetId = 0;
                permissionRole.Role = (int) role;

                // Every Roles value except the four listed gets one entry with MemberId 1 and
                // MemberType Project. The four listed get no entry in the default set.
                switch (role)
                {
                    case Roles.Administrators:
                    case Roles.NewWorkAccounts:
                    case Roles.AnyWorkAccount:
                    case Roles.EveryIssue:
                        break;
                    default:
                        permissionRole.MemberId = 1;
                        permissionRole.MemberType = MemberType.Project;
                        _defaultPermissions.Entity.AddRole(permissionRole);
                        break;
                }                
            }
        }

        protected override PermissionSetDto ConvertInternal(PermissionSet entity)
        {
            var dto = new PermissionSetDto(entity);
            return dto;
        }

        public override PermissionSetDto Update(PermissionSet entity)
        {
            var result = base.Update(entity);

            // Drops the cached permission sets after the write, so later reads through the cache
            // do not return the old set.
            Cache.Permissions.Invalidate();

            return result;
        }

        public override PermissionSetDto Create(PermissionSet entity)
        {
            var result = base.Create(entity);

            Cache.Permissions.Invalidate();

            return result;
        }

        public void SaveRoles(PermissionSet permissions)
        {
            // Loaded before the save, so both event calls receive the roles as they were.
            var oldPermissions = MyBusiness.Get(permissions.Id);

            permissions = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, permissions, oldPermissions);
            MyBusiness.SaveRoles(permissions);
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, permissions, oldPermissions);
            Cache.Permissions.Invalidate();
            // Posts a "cache" entry carrying the permissions cache key to every web node except
            // this one, tagged with this node's GUID.
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Permissions.CacheKey});
        }

        public PermissionSetDto GetDefaults()
        {
            return _defaultPermissions;
        }

        public List<AppPermissions> GetAppPermissions()
        {
           return Cache.Permissions.GetAppPermissions();
        }

        public AppPermissions GetAppPermissions(string appGuid)
        {
            return Cache.Permissions.GetAppPermissions(appGuid);
        }

        public AppPermissions CreateAppPermissions(AppPermissions permissions)
        { 
            var result = MyBusiness.CreateAppPermissions(permissions);
            // App permissions have their own invalidation, separate from the permission-set
            // invalidation used by Create and Update.
            Cache.Permissions.InvalidateAppPermissions();
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Permissions.CacheKey});

            return result;
        }

        public AppPermissions UpdateAppPermissions(AppPermissions permissions)
        {
            var result = MyBusiness.UpdateAppPermissions(permissions);
            Cache.Permissions.InvalidateAppPermissions();
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Permissions.CacheKey});

            return result;
        }

        public void DeleteAppPermissions(string appGuid)
        {
            MyBusiness.DeleteAppPermissions(appGuid);
            Cache.Permissions.InvalidateAppPermissions();
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Permissions.CacheKey});
        }
        
        public void DeleteAppPermissions(int id)
        {
            MyBusiness.DeleteAppPermissions(id);
            Cache.Permissions.InvalidateAppPermissions();
            GeminiApp.GetWebNode().AddDataOnAllNodesButMe(new WebNodeData { NodeGuid = GeminiApp.GUID, Key = "cache", Value = Cache.Permissions.CacheKey});
        }
        
        public bool CanSeeApp(BaseAppController app)
        {
            var permissions = GetAppPermissions(app.AppGuid);

            // With no permission record, no projects or no view groups, the app is hidden.
            if (permissions == null || permissions.Projects.Count == 0 || permissions.ViewGroups.Count == 0)
            {
                return false;
            }

            // View group 1 or 3 admits every user without a membership check. Otherwise the user
            // needs at least one project group whose id is in ViewGroups. Example: ViewGroups {7}
            // with the user in group 7 gives true, and with the user only in group 8 gives false.
            if (permissions.ViewGroups.Contains(1) || permissions.ViewGroups.Contains(3))
            {
                return true;
            }

            return UserContext.User.ProjectGroups.Find(p => permissions.ViewGroups.Contains(p.Id)) != null;
        }
    }
}
