/*
 * Reads and saves the ADFS sign-in settings for the admin screen. GetModel copies four values from
 * the controller's current configuration into SystemAuthenticationsModel. SaveData checks the
 * posted form and rejects plain-HTTP requests. It then writes three settings through the resolved
 * IConfiguration, raises the before and after update events around the save, and refreshes the
 * running configuration. It returns an error code string on rejection and an empty string on
 * success.
 */
using Unity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Configuration;
using System.Xml;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemAuthenticationsModel : BaseAdminModel
    {
        public bool ADFSEnabled { get; set; }

        public bool ADFSEnabledByAdmin { get; set; }

        public string ADFSFederationMetadata { get; set; }

        public bool ADFSLog { get; set; }
    }

    public class SystemAuthenticationsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            SystemAuthenticationsModel model = new SystemAuthenticationsModel();

            GeminiConfiguration config = Controller.Config;

            model.ADFSEnabled = config.ADFSEnabled;
            model.ADFSEnabledByAdmin = config.ADFSEnabledByAdmin;
            model.ADFSFederationMetadata = config.ADFSFederationMetadata;
            model.ADFSLog = config.ADFSLog;

            return model;
        }

        /// <summary>
        /// "FMDERROR" and "SSLERROR" are both returned before anything is written, so a rejected
        /// post leaves the stored settings untouched.
        /// </summary>
        public override object SaveData()
        {
            var federationMetadata = Controller.Request.Form["ADFSFederationMetadata"];

            //If enabled, validate
            bool enabled = Controller.Request.Form["ADFSEnabled"].ToBool();
            if (enabled)
            {
                // An empty metadata value is rejected only while ADFS is being enabled; a post
                // that disables ADFS may leave it blank.
                if (federationMetadata == "")
                {
                    return String.Format("FMDERROR");
                }

                // XmlReader.Create treats the value as a URI; any exception thrown while creating
                // the reader becomes FMDERROR.
                try
                {
                    XmlReader.Create(federationMetadata);
                }
                catch (Exception)
                {
                    return String.Format("FMDERROR");
                }
            }

            // This runs after the metadata check and whatever the enabled flag, so nothing is
            // saved over plain HTTP, even when ADFS is being turned off.
            if (Controller.Request.Url.Scheme == Uri.UriSchemeHttp)
            {
                return String.Format("SSLERROR");
            }


            IConfiguration implementation = GeminiApp.Container.Resolve<Contracts.IConfiguration>();
            GeminiConfiguration config = implementation.Get();
            // config is edited and saved, while oldConfig goes to both events as the previous
            // state. Example: a ticked ADFSEnabled box with the gemini.adfsenabled app setting
            // true gives ADFSEnabled true; with that app setting not true, only ADFSEnabledByAdmin
            // becomes true.
            GeminiConfiguration oldConfig = implementation.Get();
            //only set this if we can... can't do it out of the box, need the item in the app settings
            config.ADFSEnabled = Controller.Request.Form["ADFSEnabled"].ToBool() && ConfigurationManager.AppSettings["gemini.adfsenabled"].ToBool();

            //still save this 
            config.ADFSEnabledByAdmin = Controller.Request.Form["ADFSEnabled"].ToBool();

            // A null field means the field was not posted, so the stored metadata is kept; an
            // empty posted value still overwrites it when ADFS is disabled.
            if (federationMetadata != null)
            {
                config.ADFSFederationMetadata = Controller.Request.Form["ADFSFederationMetadata"];
            }
            // ADFSLog changes only when its box is ticked or ADFS is enabled; with ADFS disabled
            // and the box clear, the previous value stays.
            if (Controller.Request.Form["ADFSLog"].ToBool() || enabled)
            {
                config.ADFSLog = Controller.Request.Form["ADFSLog"].ToBool();
            }

            // Raise BeforeUpdate Event
            config = Infrastructure.Managers.GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, config, oldConfig);

            // The config returned by BeforeUpdated is what gets saved. Only ADFSEnabledByAdmin,
            // ADFSFederationMetadata and ADFSLog are persisted; the combined ADFSEnabled reaches
            // the running application only through RefreshConfig.
            ConfigurationItem ADFSEnabled = new ConfigurationItem();
            ADFSEnabled.SettingId = GeminiConfigurationOption.ADFSEnabledByAdmin.ToString();
            ADFSEnabled.SettingValue = config.ADFSEnabledByAdmin.ToString();
            implementation.Update(ADFSEnabled);

            ConfigurationItem ADFSFederationMetadata = new ConfigurationItem();
            ADFSFederationMetadata.SettingId = GeminiConfigurationOption.ADFSFederationMetadata.ToString();
            ADFSFederationMetadata.SettingValue = config.ADFSFederationMetadata;
            implementation.Update(ADFSFederationMetadata);

            ConfigurationItem ADFSLog = new ConfigurationItem();
            ADFSLog.SettingId = GeminiConfigurationOption.ADFSLog.ToString();
            ADFSLog.SettingValue = config.ADFSLog.ToString();
            implementation.Update(ADFSLog);

            // The edited configuration is pushed to the running application before the
            // after-update event fires.
            GeminiApp.RefreshConfig(config);

            // Raise After Event
            Infrastructure.Managers.GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, config, oldConfig);

            // An empty string signals success to the caller.
            return string.Empty;
        }
    }
}
