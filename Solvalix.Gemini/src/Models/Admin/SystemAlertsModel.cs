/*
 * Builds the admin model for email alert settings from the running configuration and saves posted
 * form values back. GetModel copies five values from Controller.Config into a new
 * SystemAlertsModel. SaveData resolves IConfiguration from the container, overwrites the loaded
 * configuration from the request form, and stores each setting as a separate ConfigurationItem. It
 * then passes the changed object to GeminiApp.RefreshConfig so the running application picks up
 * the new values.
 */
using System.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Foundation.Commons.Extensions;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemAlertsModel : BaseAdminModel
    {
        public bool AlertsEnabled { get; set; }
        public bool EmailCreator { get; set; }
        public bool EmailResource { get; set; }
        public SelectList Engine { get; set; }
        public string DisplayName { get; set; }
        public string From { get; set; }
        public string Interval { get; set; }
    }

    public class SystemAlertsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new SystemAlertsModel();
            var config = Controller.Config;
            model.AlertsEnabled = config.EmailAlertsEnabled;
            model.EmailCreator = config.AutoAlertForIssueCreator;
            model.EmailResource = config.AutoAlertForIssueResource;
            model.DisplayName = config.SMTPFromDisplayName;
            model.From = config.SMTPFromEmailAddress;

            return model;
        }

        public override object SaveData()
        {
            var configManager = GeminiApp.Container.Resolve<IConfiguration>();

            var config = configManager.Get();

            // A checkbox that is left unchecked is not posted at all, so a missing AlertsEnabled
            // field is saved as false.
            if (Controller.Request.Form["AlertsEnabled"] != null)
            {
                config.EmailAlertsEnabled = Controller.Request.Form["AlertsEnabled"].ToBool();
            }
            else
            {
                config.EmailAlertsEnabled = false;
            }
            config.AutoAlertForIssueCreator = Controller.Request.Form["EmailCreator"].ToBool();
            config.AutoAlertForIssueResource = Controller.Request.Form["EmailResource"].ToBool();
            // The ?? keeps the stored display name and address only when the field is absent; a
            // posted empty string still replaces them.
            config.SMTPFromDisplayName = Controller.Request.Form["DisplayName"] ?? config.SMTPFromDisplayName;
            config.SMTPFromEmailAddress = Controller.Request.Form["From"] ?? config.SMTPFromEmailAddress;
            // The enabled alert types are cleared to 0 on every save and written out with the
            // other settings below.
            config.EnabledEmailAlertTypes = 0; //reset

            // Each setting is keyed by the name of its GeminiConfigurationOption value, and
            // boolean values are stored as text such as "True" or "False".
            var settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.EmailAlertsEnabled.ToString(), SettingValue = config.EmailAlertsEnabled.ToString() };
            configManager.Update(settingNews);

            settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.AutoAlertForIssueCreator.ToString(), SettingValue = config.AutoAlertForIssueCreator.ToString() };
            configManager.Update(settingNews);

            settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.AutoAlertForIssueResource.ToString(), SettingValue = config.AutoAlertForIssueResource.ToString() };
            configManager.Update(settingNews);

            settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.SMTPFromDisplayName.ToString(), SettingValue = config.SMTPFromDisplayName };
            configManager.Update(settingNews);

            settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.SMTPFromEmailAddress.ToString(), SettingValue = config.SMTPFromEmailAddress };
            configManager.Update(settingNews);

            settingNews = new ConfigurationItem { SettingId = GeminiConfigurationOption.EnabledEmailAlertTypes.ToString(), SettingValue = config.EnabledEmailAlertTypes.ToString() };
            configManager.Update(settingNews);

            // Without this refresh, the running application would keep its old settings even
            // though the stored values have changed.
            GeminiApp.RefreshConfig(config);

            return string.Empty;
        }

    }
}
