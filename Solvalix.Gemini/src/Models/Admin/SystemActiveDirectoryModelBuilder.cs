/*
 * Builds and saves the admin settings for Active Directory sync. GetModel reads the global
 * configuration and the widget-stored attribute mappings into a view model, offering single-select
 * combo custom fields as mapping targets. SaveData reads the posted form into a fresh
 * configuration and runs it through the before-update event. It then writes each setting, and
 * writes the password only when it changed. After that it refreshes the app configuration, stores
 * the mappings in the widget store, raises the update events and finally test-runs the Active
 * Directory timer app. Both methods key the widget store on the same app GUID constant.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;

using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemActiveDirectoryModelBuilder : BaseAdminModelBuilder
    {
        private const string ActiveDirectoryAppGuid = "A7B35450-6490-42FA-BC61-4DE9EEA65162";

        public override BaseAdminModel GetModel()
        {
            // Only combo fields that allow a single value qualify, since a mapped directory
            // attribute fills exactly one value.
            var fields = Controller.CustomFieldManager.GetAll().FindAll(c => c.Entity.IsCombo &&  ! c.Entity.CanMultiSelect);

            var comboFields = new List<CustomFieldDto>(fields.Count);

            // The first field seen for each name wins; e.g. "Priority" and a later "PRIORITY"
            // yield one entry.
            foreach (var cf in fields)
            {
                //custom fields in and out of projects are returned, this checks for and resolves duplicates
                if (comboFields.Find(c => c.Entity.Name.Equals(cf.Entity.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
                {
                    comboFields.Add(cf);
                }
            }

            var widget = Controller.GeminiContext.GlobalConfigurationWidgetStore.Get<ADWidgetData>(ActiveDirectoryAppGuid);

            var model = new SystemActiveDirectoryModel(widget, comboFields);

            var config = Controller.Config;

            model.SyncWithActiveDirectory = config.SyncWithActiveDirectory;
            model.AddNewUsers = config.ActiveDirectoryAddNewUsers;
            model.ConnectionString = config.ActiveDirectoryConnectionString;
            model.Username = config.ActiveDirectoryUserName;
            // The view gets the encrypted form of the password, and SaveData compares against that
            // same encrypted form to detect an unchanged field.
            model.Password = config.ActiveDirectoryPassword.Encrypt(SecretsHelper.EncryptionKey);
            model.Domain = config.ActiveDirectoryDomain;
            model.ValidateEmail = config.ActiveDirectoryValidateEmail;
            model.ValidateLogon = config.ActiveDirectoryValidateLogon;

            // The option value is the field's Entity.Name, which the posted mappings then refer
            // to, and the text shown is its ScreenLabel.
            model.CustomFields = new SelectList(model.AvailableCustomFields, "Entity.Name", "Entity.ScreenLabel");

            return model;
        }

        public override object SaveData()
        {
            var configService = GeminiApp.Container.Resolve<IConfiguration>();
            // config takes the posted values, while previousConfig stands for the state before the
            // save and is handed to both update events.
            GeminiConfiguration config = configService.Get(), previousConfig = configService.Get();
            GlobalConfigurationWidgetData<ADWidgetData> widget;

            widget = Controller.GeminiContext.GlobalConfigurationWidgetStore.Get<ADWidgetData>(ActiveDirectoryAppGuid);

            // The stored mapping is taken from the widget only when it has at least one entry, so
            // the events see the mapping that was actually in use.
            if (widget != null && widget.Value != null && widget.Value.Mappings != null && widget.Value.Mappings.Count > 0)
            {
                previousConfig.ActiveDirectoryMapping = widget.Value.Mappings.ToJson();
            }

            var password = config.ActiveDirectoryPassword;
            var submitedPassword = Controller.Request.Form["Password"];
            var submitedMapping = Controller.Request["mappings"].FromJson<List<MappingData>>();

            config.SyncWithActiveDirectory = Controller.Request.Form["SyncWithActiveDirectory"].ToBool();
            config.ActiveDirectoryAddNewUsers = Controller.Request.Form["AddNewUsers"].ToBool();
            config.ActiveDirectoryConnectionString = Controller.Request.Form["ConnectionString"];
            config.ActiveDirectoryUserName = Controller.Request.Form["Username"];
            // Unlike the other text fields, a missing Domain is stored as an empty string rather
            // than null.
            config.ActiveDirectoryDomain = Controller.Request.Form["Domain"] ?? string.Empty;
            config.ActiveDirectoryValidateEmail = Controller.Request.Form["ValidateEmail"].ToBool();
            config.ActiveDirectoryValidateLogon = Controller.Request.Form["ValidateLogon"].ToBool();
            config.ActiveDirectoryMapping = submitedMapping.ToJson();

            // From here on the returned configuration is used, so any change an event handler
            // makes is what gets persisted.
            config = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, config, previousConfig);

            // A single item is reused: its SettingId and SettingValue are reset before each Update
            // call.
            var item = new ConfigurationItem();
            item.SettingId = GeminiConfigurationOption.ActiveDirectorySync.ToString();
            item.SettingValue = config.SyncWithActiveDirectory.ToString();
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryAutomaticallyAddUsers.ToString();
            item.SettingValue = config.ActiveDirectoryAddNewUsers.ToString();
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryConnectionString.ToString();
            item.SettingValue = config.ActiveDirectoryConnectionString;
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryUsername.ToString();
            item.SettingValue = config.ActiveDirectoryUserName;
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryDomain.ToString();
            item.SettingValue = config.ActiveDirectoryDomain;
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryValidateEmail.ToString();
            item.SettingValue = config.ActiveDirectoryValidateEmail.ToString();
            configService.Update(item);

            item.SettingId = GeminiConfigurationOption.ActiveDirectoryValidateLogon.ToString();
            item.SettingValue = config.ActiveDirectoryValidateLogon.ToString();
            configService.Update(item);

            // An untouched field posts back the encrypted value from GetModel, so it matches and
            // nothing is written. New plain text differs, so the in-memory config gets the plain
            // value and the store gets it encrypted.
            if (submitedPassword != password.Encrypt(SecretsHelper.EncryptionKey))
            {
                config.ActiveDirectoryPassword = submitedPassword;
                item = new ConfigurationItem()
                {
                    SettingId = GeminiConfigurationOption.ActiveDirectoryPassword.ToString(),
                    SettingValue = submitedPassword.Encrypt(SecretsHelper.EncryptionKey)
                };
                configService.Update(item);
            }

            // The refresh happens after every setting has been written, so it takes in the final
            // values.
            GeminiApp.RefreshConfig(config);

            // A new widget object holding only the submitted mappings replaces whatever was stored
            // before.
            ADWidgetData adWidgetData = new ADWidgetData();
            adWidgetData.Mappings = submitedMapping;

            Controller.GeminiContext.GlobalConfigurationWidgetStore.Save(ActiveDirectoryAppGuid, adWidgetData);

            GeminiEventDispatcher.Instance.Publish(Controller.GeminiContext, "ADWidgetDataUpdated", null);

            GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, config, previousConfig);

            Controller.IssueManager.UserContext.Config = config; //fix reload issue with the testing Active Directory

            string message;
            // The test runs against the configuration just set on the issue manager. Its failure
            // message is returned to the caller, while an empty string means the save and the test
            // succeeded.
            if (!AppManager.Instance.TestTimerApp(ActiveDirectoryAppGuid, Controller.IssueManager, out message))
            {
                return message;
            }

            return string.Empty;
        }
    }
}
