/*
 * Holds models for deleting and adding a workspace. The delete model offers owner choices as a
 * select list next to the card. The add model carries taxonomies and page apps, reusing
 * AppNavCardModel.MenuModel. Only PageApps is created empty.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class WorkspaceDeleteModel : BaseModel
    {
        public NavigationCard Card { get; set; }

        public IEnumerable<SelectListItem> Owner { get; set; }
    }

    public class WorkspaceAddModel : BaseModel
    {
        public IEnumerable<SelectListItem> Taxonomies { get; set; }
        
        public List<AppNavCardModel.MenuModel> PageApps { get; set; }

        public WorkspaceAddModel()
        {   
            PageApps = new List<AppNavCardModel.MenuModel>();
        }
    }
}
