/*
 * Backs the admin page for general system settings: SystemOptionsModel carries the values and
 * drop-down lists, and SystemOptionsModelBuilder both fills it and writes posted changes back.
 * GetModel copies the scalar settings from the controller's current configuration and builds the
 * timezone, language and theme lists, each with its selected entry taken from that configuration.
 * SaveData reads the posted form into a configuration obtained from the stored settings and lets
 * BeforeUpdated replace it. It then persists each option with its own Update call, refreshes the
 * live configuration and raises AfterUpdated, returning an empty string.
 */
namespace Solvalix.Gemini.Models.Admin
{
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;

public class SystemOptionsModel : BaseAdminModel
{
    public string WelcomeTitle { get; set; }

    public string WelcomeMessage { get; set; }

    public string AdminEmail { get; set; }

    public string WorkingHours { get; set; }
    
    public SelectList Themes { get; set; }

    public SelectList Languages { get; set; }

    public SelectList Timezones { get; set; }

    /// <summary>
    /// SaveData never stores zero or a negative number here; such values become 100.
    /// </summary>
    public int MaxItemsPerPage { get; set; }
}

public class SystemOptionsModelBuilder : BaseAdminModelBuilder
{
    public override BaseAdminModel GetModel()
    {
        var model = new SystemOptionsModel();

        GeminiConfiguration config = this.Controller.Config;

        model.WelcomeTitle = config.WelcomeTitle;
        model.WelcomeMessage = config.WelcomeMessage;
        model.AdminEmail = config.GeminiAdmins;
        model.WorkingHours = config.TimeInWorkingDay;
        model.MaxItemsPerPage = config.MaxItemsPerPage;

        //culture - sort .net culture list by English name and remove dupes
        var cultures = new Dictionary<string, string>();
        // Takes every culture, neutral and specific, so the loop below can map neutral cultures
        // onto a specific culture name.
        var allCultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).ToList();

        // Sorting by English name decides which label wins a shared key: neutral "en" (English)
        // sorts before "en-US" (English (United States)), both map to key "en-US", and the label
        // stays "English".
        allCultures.Sort((x, y) => x.EnglishName.CompareTo(y.EnglishName));

        foreach (var info in allCultures)
        {
            string key = null;
            // CreateSpecificCulture can throw for some names; the key then falls back to the
            // culture's own name.
            try
            {
                key = System.Globalization.CultureInfo.CreateSpecificCulture(info.Name).Name;
            }
            catch
            {
                //ignore
            }

            string name = key ?? info.Name;
            string value = info.EnglishName;

            // Many cultures map to the same specific name, so duplicates are expected; only the
            // first one in English-name order is kept.
            if (!cultures.ContainsKey(name))
            {
                cultures.Add(name, value);
            }
        }

        //timezones
        var zones = new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
        // Zones are ordered by base UTC offset, then ordinally by display name, so all zones
        // sharing one offset sit together in a fixed order.
        zones.Sort((left, right) =>
        {
            var result = left.BaseUtcOffset.CompareTo(right.BaseUtcOffset);
            if (result == 0)
            {
                return string.CompareOrdinal(left.DisplayName, right.DisplayName);
            }

            return result;
        });
        // Items post back as TimeZoneInfo.Id, which SaveData resolves with FindSystemTimeZoneById.
        model.Timezones = new SelectList(zones, "Id", "DisplayName", config.DefaultTimeZoneId.Id);

        var items = new Dictionary<string, string>();
        var languages = LocalizationHelper.GetInstalledLanguages();

        foreach (var i in languages)
        {
            // An installed language with no matching key in the culture map is left out of the
            // list.
            if (cultures.ContainsKey(i))
            {
                items.Add(i, cultures[i] ?? i);
            }
        }

        // The selected entry is the configured default culture; the chosen key comes back to
        // SaveData as the Language field.
        model.Languages = new SelectList(items, "Key", "Value", config.DefaultCultureName);

        //themes
        items = new Dictionary<string, string>();

        var themes = ThemeHelper.GetInstalledThemes();

        foreach (var i in themes)
        {
            // Theme names serve as both value and label.
            items.Add(i, i);
        }

        model.Themes = new SelectList(items, "Key", "Value", config.Theme);

        return model;
    }

    public override object SaveData()
    {
        // Get is called twice: the first result is only passed to the event hooks, and the second
        // receives the posted values.
        var conf = GeminiApp.Container.Resolve<Solvalix.Gemini.Contracts.IConfiguration>();
        var oldConfig = conf.Get();
        var newConfig = conf.Get();

        //myinfo
        newConfig.WelcomeTitle = Controller.Request.Form["WelcomeTitle"];
        newConfig.WelcomeMessage = Controller.Request.Form["WelcomeMessage"];
        newConfig.GeminiAdmins = Controller.Request.Form["AdminEmail"];
        // FindSystemTimeZoneById throws when the posted id is missing or unknown, and because this
        // runs before any Update, nothing is saved in that case.
        newConfig.DefaultTimeZoneId = TimeZoneInfo.FindSystemTimeZoneById(Controller.Request.Form["Timezone"]);
        newConfig.Theme = Controller.Request.Form["Theme"];
        newConfig.DefaultCultureName = Controller.Request.Form["Language"];
        newConfig.TimeInWorkingDay = Controller.Request.Form["WorkingHours"];

        newConfig.MaxItemsPerPage = (Controller.Request.Form["MaxItemsPerPage"]).ToInt(100);

        // Page size must be positive: a posted "0" or "-5" is stored as 100.
        if (newConfig.MaxItemsPerPage <= 0)
        {
            newConfig.MaxItemsPerPage = 100;
        }

        // DebugMode is set on newConfig only, and no Update below writes it, so it reaches the
        // refreshed configuration and the event hooks but not the stored settings.
        newConfig.SchedulerDebugMode = (Controller.Request.Form["DebugMode"]).ToBool();

        // The hook may return a different configuration object, and every value saved below comes
        // from its result rather than straight from the form.
        newConfig = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, newConfig, oldConfig);

        //save
        var item = new ConfigurationItem() { SettingId = GeminiConfigurationOption.WelcomeTitle.ToString(), SettingValue = newConfig.WelcomeTitle };
        // One ConfigurationItem is reused, with SettingId and SettingValue overwritten before each
        // Update, so every option is written by a separate call.
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.WelcomeMessage.ToString();
        item.SettingValue = newConfig.WelcomeMessage;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.AdminEmail.ToString();
        item.SettingValue = newConfig.GeminiAdmins;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.TimeZone.ToString();
        // The zone is stored by its Id, the same key GetModel uses to preselect it.
        item.SettingValue = newConfig.DefaultTimeZoneId.Id;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.Theme.ToString();
        item.SettingValue = newConfig.Theme;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.Culture.ToString();
        item.SettingValue = newConfig.DefaultCultureName;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.WorkingHours.ToString();
        item.SettingValue = newConfig.TimeInWorkingDay;
        conf.Update(item);

        item.SettingId = GeminiConfigurationOption.MaxItemsPerPage.ToString();
        item.SettingValue = newConfig.MaxItemsPerPage.ToString();
        conf.Update(item);
        
        // The refresh comes before AfterUpdated, so the live configuration already holds newConfig
        // when that hook runs.
        GeminiApp.RefreshConfig(newConfig);
        GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, newConfig, oldConfig);

        return string.Empty;
    }
}
}
