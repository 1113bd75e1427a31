/*
 * Caches permission sets through IBaseCache and keeps app permissions in a separate list, which
 * can be read whole or by app guid string and invalidated on its own.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Caching
{
	public interface IPermissionsCache : IBaseCache<PermissionSet>, IDisposable
	{
		bool AddAppPermissions(List<AppPermissions> entities);

		List<AppPermissions> GetAppPermissions();

		AppPermissions GetAppPermissions(string appGuid);

		void InvalidateAppPermissions();
	}
}
