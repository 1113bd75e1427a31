using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// The administration page: the project groups to pick from and a one-off message.
    /// </summary>
    public class AdminModel : BaseModel
    {
        public MultiSelectList Groups { get; set; }

        public string Message { get; set; }
    }
}
