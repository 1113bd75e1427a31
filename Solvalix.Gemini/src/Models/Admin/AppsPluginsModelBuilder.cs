/*
 * Holds the data for an admin page that lists plugins. Each PluginModel carries an identifier,
 * title, description and enabled flag, and AppsPluginsModel starts with an empty list.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Models.Admin
{
    public class PluginModel
    {
        public string GUID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }

    }

    public class AppsPluginsModel : BaseAdminModel
    {
        public List<PluginModel> Plugins { get; set; }

        public AppsPluginsModel()
        {
            Plugins = new List<PluginModel>();
        }
    }
}
