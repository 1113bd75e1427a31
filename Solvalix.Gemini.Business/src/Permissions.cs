/*
 * Handles permission sets and per-app permission records. Every member passes its arguments
 * unchanged to the permission repository, so any validation or persistence rule lives there.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class Permissions : BaseBusiness<PermissionSet, IPermissionRepository, UserContext>, IPermissions
	{
		//==============================================================================================================
		// CONSTRUCTORS

		public Permissions(IPermissionRepository repository, UserContext userContext) : base(repository, userContext) { }
		/// <summary>
		/// Role assignments are saved through a dedicated repository call rather than through the
		/// inherited create or update path.
		/// </summary>
		public void SaveRoles(PermissionSet permissions)
		{
			Repository.SaveRoles(permissions);
		}

		public List<AppPermissions> GetAppPermissions()
		{
			return Repository.GetAppPermissions();
		}
		/// <summary>
		/// App permissions can be read all at once or singly by app GUID. They can be deleted
		/// either by numeric id or by the same GUID.
		/// </summary>
		public AppPermissions GetAppPermissions(string appGuid)
		{
			return Repository.GetAppPermissions(appGuid);
		}
		public AppPermissions CreateAppPermissions(AppPermissions permissions)
		{
			return Repository.CreateAppPermissions(permissions);
		}
		public AppPermissions UpdateAppPermissions(AppPermissions permissions)
		{
			return Repository.UpdateAppPermissions(permissions);
		}
		public void DeleteAppPermissions(int id)
		{
			Repository.DeleteAppPermissions(id);
		}
		public void DeleteAppPermissions(string appGuid)
		{
			Repository.DeleteAppPermissions(appGuid);
		}
	}
}
