/*
 * Extends the generic user repository with lookups by username, email, OpenId and ADFS username
 * plus SID, an email existence check, deletion of related data, and merging of one user account
 * into another.
 */
using System.Collections.Generic;

using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    public interface IUserRepository : IRepository<User, UserContext>
    {
        User Get(string username);

        /// <summary>
        /// activeOnly defaults to true when left out.
        /// </summary>
        User GetByEmail(string email, bool activeOnly = true);

        bool EmailExists(string email);

        User GetOpenIdUser(string openId);

        List<User> GetActive();

        void DeleteRelated(User entity);

        /// <summary>
        /// Each bool flag separately controls one part of the merge of mergedUserId into id.
        /// </summary>
        void Merge(int id, int mergedUserId, bool mergeNotifications, bool mergeOrganizations, bool mergeWorkspaces, bool disableMergedUser);

        User GetByADFS(string username, string sid);
    }
}
