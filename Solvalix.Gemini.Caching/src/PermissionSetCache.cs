/*
 * Caches PermissionSet entities under "PERMISSIONS_" through the base class and keeps a second,
 * separate list of AppPermissions under the fixed key "APPPERMISSIONS_". The second list follows
 * the base GetAll pattern: the per-instance copy is checked first, then the cache manager, then
 * the business layer. Every write clears the copy.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class PermissionSetCache : BaseCache<PermissionSet, IPermissions>, IPermissionsCache
    {
        /// <summary>
        /// Per-instance copy of the app permissions; null sends the next read back to the cache
        /// manager.
        /// </summary>
        private List<AppPermissions> _appPermissions = null;        
        public PermissionSetCache(ICacheManager cacheManager, IPermissions business) : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "PERMISSIONS_"; }
        }

        public string AppPermissionsCacheKey
        {
            get { return "APPPERMISSIONS_"; }
        }

        public virtual bool AddAppPermissions(List<AppPermissions> entities)
        {
            _appPermissions = null;
            // This key has no "All" suffix and no id; the whole list sits under the bare key.
            return _cacheManager.Set<List<AppPermissions>>(AppPermissionsCacheKey, entities);
        }

        public List<AppPermissions> GetAppPermissions()
        {
            if (_appPermissions != null)
                return new List<AppPermissions>(_appPermissions);

            var entities = _cacheManager.Get<List<AppPermissions>>(AppPermissionsCacheKey);

            if (entities == null)
            {
                entities = _business.GetAppPermissions();

                AddAppPermissions(entities);

                // Shares the static refresh time with the PermissionSet list, so LastRefreshUTC
                // shows whichever of the two lists loaded last.
                _lastRefreshUTC = DateTime.UtcNow;
            }

            _appPermissions = entities;

            return new List<AppPermissions>(entities);
        }

        public AppPermissions GetAppPermissions(string appGuid)
        {
            // Case-insensitive match, so "ABC" and "abc" find the same entry; returns null when
            // nothing matches.
            return GetAppPermissions().Find(a => a.AppGuid.Equals(appGuid, StringComparison.InvariantCultureIgnoreCase));
        }

        public void InvalidateAppPermissions()
        {
            _appPermissions = null;

            // Reloads and stores at once; the per-instance copy stays null until the next
            // GetAppPermissions.
            AddAppPermissions(_business.GetAppPermissions());

            _lastRefreshUTC = DateTime.UtcNow;
        }
    }
}
