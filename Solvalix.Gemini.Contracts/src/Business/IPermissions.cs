/*
 * Declares the permission set contract on IBusiness. It adds role saving and create, read, update
 * and delete for AppPermissions entries.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IPermissions : IBusiness<PermissionSet, UserContext>
    {
        void SaveRoles(PermissionSet permissions);

        /// <summary>
        /// One overload returns every entry, and the other picks one by its appGuid string.
        /// </summary>
        List<AppPermissions> GetAppPermissions();

        AppPermissions GetAppPermissions(string appGuid);

        AppPermissions CreateAppPermissions(AppPermissions permissions);

        AppPermissions UpdateAppPermissions(AppPermissions permissions);

        void DeleteAppPermissions(int id);

        /// <summary>
        /// Deletion is offered by int id or by app GUID string.
        /// </summary>
        void DeleteAppPermissions(string appGuid);
    }
}
