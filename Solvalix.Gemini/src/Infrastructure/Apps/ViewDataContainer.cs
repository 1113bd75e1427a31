/*
 * Wraps an existing ViewDataDictionary so it can be passed where MVC expects an
 * IViewDataContainer.
 */
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Apps
{
    public class ViewDataContainer : IViewDataContainer
    {
        public ViewDataDictionary ViewData { get; set; }

        public ViewDataContainer(ViewDataDictionary viewData)
        {
            ViewData = viewData;
        }
    }
}
