/*
 * Admin model pairing a user with a SelectList of users to merge with and an AutoCompleteClass
 * string.
 */
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleUsersMergeModel : BaseAdminModel
    {
        public UserDto User { get; set; }

        public System.Web.Mvc.SelectList MergeWith { get; set; }

        public string AutoCompleteClass { get; set; }
    }
}
