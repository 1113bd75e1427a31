/*
 * Declares permission set storage with role saving. App permissions can be listed, read by app
 * guid, created, updated, and deleted by numeric id or by app guid.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IPermissionRepository : IRepository<PermissionSet, UserContext>
	{
		void SaveRoles(PermissionSet permissions);
		List<AppPermissions> GetAppPermissions();
		AppPermissions GetAppPermissions(string appGuid);
		AppPermissions CreateAppPermissions(AppPermissions permissions);
		AppPermissions UpdateAppPermissions(AppPermissions permissions);
		void DeleteAppPermissions(int id);
		void DeleteAppPermissions(string appGuid);
	}      
}
