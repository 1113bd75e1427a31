/*
 * View model pairing an organization id with a multi-select list of users and a Classes string.
 */
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class OrganizationPickerModel
    {
        public int OrganizationId { get; set; }
        public MultiSelectList Users { get; set; }
        public string Classes { get; set; }
    }
}
