/*
 * Admin view model holding the single user DTO that the user edit page works with.
 */
using Solvalix.Foundation.Commons.Entity;

using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleUsersEditModel : BaseAdminModel
    {
        public UserDto User { get; set; }   
        
    }
}
