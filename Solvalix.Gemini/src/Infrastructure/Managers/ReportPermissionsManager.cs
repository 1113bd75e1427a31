/*
 * Manages report permission records, looks them up by report file name, and decides whether a user
 * may view a report. Entities serve as their own DTOs. Create and Update invalidate the report
 * permissions cache after the base write. CanViewReport grants access when no record exists, when
 * certain fixed group ids are listed, or when the user is in any listed group for any of the given
 * projects.
 */
using System;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ReportPermissionsManager : BaseManager<ReportPermission, ReportPermission, IReportPermissions, IReportPermissionsCache>
    {
        public ReportPermissionsManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public ReportPermissionsManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.ReportPermissions, cache.ReportPermissions)
        {
        }

        public ReportPermission Get(string filename)
        {
            // Scans all records with a case-insensitive, culture-invariant compare and returns
            // null when none matches.
            return GetAll().Find(r => r.Filename.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
        }

        protected override ReportPermission ConvertInternal(ReportPermission entity)
        {
            return entity;
        }

        public override ReportPermission Update(ReportPermission entity)
        {
            var result = base.Update(entity);

            Cache.ReportPermissions.Invalidate();

            return result;
        }

        public override ReportPermission Create(ReportPermission entity)
        {
            var result = base.Create(entity);

            Cache.ReportPermissions.Invalidate();

            return result;
        }

        public bool CanViewReport(PermissionsManager permissionManager, UserDto user, ReportPermission permission, List<int> projects)
        {
            // A report with no permission record is open to everyone.
            if (permission == null)
            {
                return true;
            }

            if (permission.Groups.Contains(1))
            {
                return true;
            }

            // Group 3 admits only users whose id is above 0.
            if (permission.Groups.Contains(3) && user.Entity.Id > 0)
            {
                return true;
            }

            var projectGroupManager = new ProjectGroupManager(this);

            // Checks each project against each group and stops at the first match. An empty
            // project list or an empty group list ends in false.
            foreach (var projectId in projects)
            {
                foreach (var groupId in permission.Groups)
                {
                    if(permissionManager.IsInGroup(groupId, projectId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
