using System.Web.Mvc;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// The configuration page of a global administrator: the project groups to choose from and a
    /// message left for it by the OAuth callback.
    /// </summary>
    public class AdminModel : BaseModel
    {
        public MultiSelectList Groups { get; set; }

        public string Message { get; set; }
    }
}
