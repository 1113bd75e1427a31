/*
 * Builds the admin plugin list and switches plugins on or off by GUID. GetModel merges three
 * sources (event-dispatcher plugins, Breeze pre-process apps and Breeze post-process apps) into
 * one title-sorted list, reading each one's on/off state from the shared GeminiApp.Config.Plugins
 * map. GetProperty and SaveProperty read and write that same map. SaveProperty then writes the
 * whole map back through IConfiguration.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using System.Linq;
using System;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Commons.Dto;
using Unity;

#pragma warning disable 1591

namespace Solvalix.Gemini.Models.Admin
{
    public class AppsPluginsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new AppsPluginsModel();

            foreach (var pair in Infrastructure.Managers.GeminiEventDispatcher.Instance.LoadedPlugins)
            {
                var plugin = new PluginModel();

                plugin.GUID = pair.Key;
                plugin.Title = pair.Value.Name;
                plugin.Description = pair.Value.Description;
                // A GUID missing from the map counts as disabled, so newly loaded plugins show as
                // off until they are saved.
                plugin.Enabled = GeminiApp.Config.Plugins.ContainsKey(pair.Key) && GeminiApp.Config.Plugins[pair.Key];

                model.Plugins.Add(plugin);
            }

            foreach (var breezePreProcessPlugin in AppManager.Instance.GetAllBreezePreProcessPlugins())
            {
                var plugin = new PluginModel();

                plugin.GUID = breezePreProcessPlugin.AppGuid;
                plugin.Title = breezePreProcessPlugin.Name;
                plugin.Description = breezePreProcessPlugin.Description;
                plugin.Enabled = GeminiApp.Config.Plugins.ContainsKey(breezePreProcessPlugin.AppGuid) && GeminiApp.Config.Plugins[breezePreProcessPlugin.AppGuid];

                model.Plugins.Add(plugin);
            }

            foreach (var breezePostProcessPlugin in AppManager.Instance.GetAllBreezePostProcessPlugins())
            {
                var plugin = new PluginModel();

                plugin.GUID = breezePostProcessPlugin.AppGuid;
                plugin.Title = breezePostProcessPlugin.Name;
                plugin.Description = breezePostProcessPlugin.Description;
                plugin.Enabled = GeminiApp.Config.Plugins.ContainsKey(breezePostProcessPlugin.AppGuid) && GeminiApp.Config.Plugins[breezePostProcessPlugin.AppGuid];

                model.Plugins.Add(plugin);
            }

            // Sorting happens once, after all three sources are added, so the three kinds are
            // interleaved by title and not grouped by source.
            model.Plugins.Sort((x, y)=>x.Title.CompareTo(y.Title));

            return model;
        }

        public override string GetProperty(int id, string property)
        {
            // The GUID comes from the request's "id" value; the integer id parameter is not used.
            var guid = Controller.Request["id"];
            // A GUID that has never been saved into the switch map reports as disabled.
            return  (GeminiApp.Config.Plugins.ContainsKey(guid) && GeminiApp.Config.Plugins[guid]).ToString();
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var guid = Controller.Request["id"];
            // On a trial licence whose user URL contains the hosted domain, nothing is changed or
            // saved; the call just reports the current state.
            if (GeminiApp.GeminiLicense.LicenseType == Rhino.Licensing.LicenseType.Trial && Controller.UserContext.Url.Contains(".hosted-app.example", StringComparison.InvariantCultureIgnoreCase))
            {
                if (GeminiApp.Config.Plugins[guid] == false)
                    return "No";

                return "Yes";
            }
            // The in-memory map is updated first, and then the whole map is serialised to JSON and
            // stored as the single Plugins setting.
            GeminiApp.Config.Plugins[guid] = value.ToBool();
            var config = new Gemini.Commons.System.ConfigurationItem()
            {
                SettingId = Gemini.Commons.GeminiConfigurationOption.Plugins.ToString(),
                SettingValue = GeminiApp.Config.Plugins.ToJson()
            };

            var configuration = GeminiApp.Container.Resolve<Gemini.Contracts.IConfiguration>();

            configuration.Update(config);

            // The reply is "Yes" or "No", read back from the map after the update.
            if (GeminiApp.Config.Plugins[guid] == false)
                return "No";

            return "Yes";
        }
    }
}
