/*
 * Builds the admin model for user and sign-in options from the current configuration, and writes
 * posted form values back to stored configuration. GetModel copies settings from Controller.Config
 * onto a PeopleUserOptionsModel and builds the select lists the view needs. SaveData reads the
 * form into a configuration object and lets the event dispatcher adjust it through BeforeUpdated.
 * It then stores each setting through IConfiguration.Update, refreshes the application
 * configuration and raises AfterUpdated. The form keys read in SaveData must match what the view
 * posts, and they do not always equal the model property names.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Mvc;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleUserOptionsModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Only reads configuration and writes nothing. Every property is copied as is, except the
        /// select lists and SessionTimeOutComesFromWebConfig.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            PeopleUserOptionsModel model = new PeopleUserOptionsModel();
            GeminiConfiguration config = Controller.Config;

            model.AllowRegistrations = config.ShowUserRegistrationLink;
            model.AllowAnonymousAccess = config.AllowAnonymousAccess;
            model.AllowOpenId = config.EnableOpenId;
            model.EnableFacebookIntegration = config.EnableFacebookIntegration;
            model.FacebookAppId = config.FacebookAppId;
            model.ResetPasswordEmailSubjectLine = config.ResetPasswordSubject;
            model.ResetPasswordEmailMessage = config.ResetPasswordMessage;
            model.SessionTimeOut = config.SessionTimeOut;
            model.ForceNewPasswordInDays = config.ForceNewPasswordInDays;
            model.PreventPasswordReuse = config.PreventPasswordReuse;
            model.AccountLockoutThreshold = config.AccountLockoutThreshold;
            model.EnforcePasswordPolicy = config.EnforcePasswordPolicy;
            model.MinimumLetters = config.MinimumLetters;
            model.NumberRequired = config.NumberRequired;
            model.UppercaseRequired = config.UppercaseRequired;
            model.LowercaseRequired = config.LowercaseRequired;
            model.SymbolRequired = config.SymbolRequired;

            // Keys are the enum member names and values are the labels shown. SaveData parses the
            // posted key back with ToEnum, giving Never as the default, so a key changed here
            // would no longer match an enum member.
            Dictionary<string, string> newUserPasswordOptions = new Dictionary<string, string>();
            newUserPasswordOptions.Add(GeminiConfigurationOptionNewUserResetPassword.Always.ToString(), "Always");
            newUserPasswordOptions.Add(GeminiConfigurationOptionNewUserResetPassword.Never.ToString(), "Never");
            newUserPasswordOptions.Add(GeminiConfigurationOptionNewUserResetPassword.Blank.ToString(), "Only when allocated BLANK password");
            // The current setting is passed as the selected value, so the saved option is
            // preselected.
            model.NewUserPasswordOptions = new SelectList(newUserPasswordOptions, "Key", "Value", config.NewUserResetPassword);


            // Default groups for new users are offered from the list returned by
            // GroupsHelper.RemoveEveryoneGroups. The stored value is a delimited string of group
            // ids; ToIntList turns it into ints here, and SaveData writes it back through
            // FormHelper.FormValueAsDelimitedOptions.
            List<ProjectGroup> groups = GroupsHelper.RemoveEveryoneGroups(Controller.ProjectGroupManager.GetAll());
            model.DefaultUserGroups = new MultiSelectList(groups, "Id", "Name", config.DefaultNewUserGlobalGroups.ToIntList());
            // This list comes from a second GetAll call, not from the filtered list above, with an
            // entry added by GroupsHelper.AddEmptyGroup. SaveData stores the chosen id from the
            // PortalGroup field as an int.
            model.PortalUserGroup = new SelectList(GroupsHelper.AddEmptyGroup(Controller.ProjectGroupManager.GetAll()), "Id", "Name", config.HelpDeskModeGroup);
            model.PortalWelcomeTitle = config.HelpDeskWelcomeTitle;
            model.PortalWelcomeMessage = config.HelpDeskWelcomeMessage;

            model.EnableGoogleIntegration = config.EnableGoogleIntegration;
            model.GoogleClientId = config.GoogleClientId;
            model.GoogleClientSecret = config.GoogleClientSecret;

            model.EnableAuth0Integration = config.EnableAuth0Integration;
            model.Auth0ClientId = config.Auth0ClientId;
            model.Auth0ClientSecretId = config.Auth0ClientSecret;
            model.Auth0Domain = config.Auth0Domain;

            // True when the gemini.sessiontimeout app setting is not empty. SaveData uses the same
            // test to decide whether the posted timeout is applied and stored, so the checks must
            // stay in step.
            model.SessionTimeOutComesFromWebConfig = !ConfigurationManager.AppSettings["gemini.sessiontimeout"].IsEmpty();
            model.NoPortalWorkspaceMgmt = config.NoPortalWorkspaceMgmt;
            model.Enable2FA = config.Enable2FA;

            return model;
        }

        /// <summary>
        /// Returns an empty string after saving and reports no validation result. The order
        /// matters: the form is read into config, and BeforeUpdated may return a different object,
        /// which is then the one stored. All settings are written before RefreshConfig and
        /// AfterUpdated run.
        /// </summary>
        public override object SaveData()
        {
            //Get a new config object - otherwise we have a reference bug
            var configBus = GeminiApp.Container.Resolve<IConfiguration>();

            // configOld is not edited here and is handed to BeforeUpdated and AfterUpdated as the
            // state before the change; config receives the form values.
            GeminiConfiguration configOld = configBus.Get();
            GeminiConfiguration config = configBus.Get();

            // Form keys differ from the setting names in places: AllowRegistrations sets
            // ShowUserRegistrationLink, and AllowOpenId sets EnableOpenId.
            config.AllowAnonymousAccess = Controller.Request.Form["AllowAnonymousAccess"].ToBool();
            config.ShowUserRegistrationLink = Controller.Request.Form["AllowRegistrations"].ToBool();
            config.EnableOpenId = Controller.Request.Form["AllowOpenId"].ToBool();
            config.EnableFacebookIntegration = Controller.Request.Form["EnableFacebookIntegration"].ToBool();
            config.FacebookAppId = Controller.Request.Form["FacebookAppId"];

            config.ResetPasswordSubject = Controller.Request.Form["ResetPasswordEmailSubjectLine"];
            config.ResetPasswordMessage = Controller.Request.Form["ResetPasswordEmailMessage"];
            // Never is passed to ToEnum as the default for the posted option.
            config.NewUserResetPassword = Controller.Request.Form["NewUserPasswordOption"].ToEnum(GeminiConfigurationOptionNewUserResetPassword.Never);

            // Turns the multi-select value into the delimited string that GetModel later reads
            // with ToIntList.
            config.DefaultNewUserGlobalGroups = FormHelper.FormValueAsDelimitedOptions(Controller.Request.Form["DefaultUserGroup"]);

            config.HelpDeskModeGroup = Controller.Request.Form["PortalGroup"].ToInt();
            config.HelpDeskWelcomeTitle = Controller.Request.Form["PortalWelcomeTitle"];
            config.HelpDeskWelcomeMessage = Controller.Request.Form["PortalWelcomeMessage"];

            //The session timeout is taken from the form only if it is not set in web.config; with Windows authentication it is cleared
            if (ConfigurationManager.AppSettings["gemini.sessiontimeout"].IsEmpty() || GeminiApp.Config.IsWindowsAuthentication)
            {
                // With Windows authentication the timeout is forced to 0 even when web.config sets
                // one. When web.config sets it and Windows authentication is off, the stored value
                // is kept and is not written back below.
                config.SessionTimeOut = GeminiApp.Config.IsWindowsAuthentication ? 0 : Controller.Request.Form["SessionTimeOut"].ToInt();
            }

            // Under Windows authentication each password-policy setting gets a fixed value
            // whatever the form holds: 0 for the day and lockout counts, false for the flags, and
            // 6 for MinimumLetters.
            config.ForceNewPasswordInDays = GeminiApp.Config.IsWindowsAuthentication ? 0 : Controller.Request.Form["ForceNewPasswordInDays"].ToInt();
            config.PreventPasswordReuse = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["PreventPasswordReuse"].ToBool();
            config.AccountLockoutThreshold = GeminiApp.Config.IsWindowsAuthentication ? 0 : Controller.Request.Form["AccountLockoutThreshold"].ToInt();
            config.EnforcePasswordPolicy = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["EnforcePasswordPolicy"].ToBool();
            config.MinimumLetters = GeminiApp.Config.IsWindowsAuthentication ? 6 : Controller.Request.Form["MinimumLetters"].ToInt();
            config.NumberRequired = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["NumberRequired"].ToBool();
            config.UppercaseRequired = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["UppercaseRequired"].ToBool();
            config.LowercaseRequired = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["LowercaseRequired"].ToBool();
            config.SymbolRequired = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["SymbolRequired"].ToBool();

            // Only the enable flags are forced off under Windows authentication. The Google and
            // Auth0 ids, secrets and domain are still taken from the form.
            config.EnableGoogleIntegration = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["EnableGoogleIntegration"].ToBool();
            config.GoogleClientId = Controller.Request.Form["GoogleClientId"];
            config.GoogleClientSecret = Controller.Request.Form["GoogleClientSecret"];

            config.EnableAuth0Integration = GeminiApp.Config.IsWindowsAuthentication ? false : Controller.Request.Form["EnableAuth0Integration"].ToBool();
            config.Auth0ClientId = Controller.Request.Form["Auth0ClientId"];
            // The form key is Auth0ClientSecretId, like the model property, while the setting is
            // Auth0ClientSecret.
            config.Auth0ClientSecret = Controller.Request.Form["Auth0ClientSecretId"];
            config.Auth0Domain = Controller.Request.Form["Auth0Domain"];

            config.NoPortalWorkspaceMgmt = Controller.Request.Form["NoPortalWorkspaceMgmt"].ToBool();
            config.Enable2FA = Controller.Request.Form["Enable2FA"].ToBool();

            // The returned object replaces config, so any change BeforeUpdated makes is what gets
            // persisted.
            config = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, config, configOld);

            // One ConfigurationItem is reused for every setting. Each block must set both
            // SettingId and SettingValue before Update, or the previous value would be written
            // under the new id.
            Solvalix.Gemini.Commons.System.ConfigurationItem item = new Solvalix.Gemini.Commons.System.ConfigurationItem();

            item.SettingId = GeminiConfigurationOption.AllowAnonymousAccess.ToString();
            // Booleans and numbers are stored as strings through ToString, so a checked box
            // becomes the string True.
            item.SettingValue = config.AllowAnonymousAccess.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.ShowUserRegistrationLink.ToString();
            item.SettingValue = config.ShowUserRegistrationLink.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.ResetPasswordSubject.ToString();
            item.SettingValue = config.ResetPasswordSubject;
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.ResetPasswordMessage.ToString();
            item.SettingValue = config.ResetPasswordMessage;
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.NewUserResetPassword.ToString();
            item.SettingValue = config.NewUserResetPassword.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.DefaultNewUserGlobalGroups.ToString();
            item.SettingValue = config.DefaultNewUserGlobalGroups;
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.HelpDeskWelcomeTitle.ToString();
            item.SettingValue = config.HelpDeskWelcomeTitle;
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.HelpDeskWelcomeMessage.ToString();
            item.SettingValue = config.HelpDeskWelcomeMessage;
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.HelpDeskModeGroup.ToString();
            item.SettingValue = config.HelpDeskModeGroup.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.EnableOpenId.ToString();
            item.SettingValue = config.EnableOpenId.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.EnableFacebookIntegration.ToString();
            item.SettingValue = config.EnableFacebookIntegration.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.FacebookAppId.ToString();
            item.SettingValue = config.FacebookAppId;
            configBus.Update(item);

            // Uses the same test as the form read above. The timeout is stored only when
            // web.config leaves it empty or Windows authentication is on, and in the latter case 0
            // is stored.
            if (ConfigurationManager.AppSettings["gemini.sessiontimeout"].IsEmpty() || GeminiApp.Config.IsWindowsAuthentication)
            {
                item.SettingId = GeminiConfigurationOption.SessionTimeOut.ToString();
                item.SettingValue = config.SessionTimeOut.ToString();
                configBus.Update(item);
            }

            item.SettingId = GeminiConfigurationOption.ForceNewPasswordInDays.ToString();
            item.SettingValue = config.ForceNewPasswordInDays.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.PreventPasswordReuse.ToString();
            item.SettingValue = config.PreventPasswordReuse.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.AccountLockoutThreshold.ToString();
            item.SettingValue = config.AccountLockoutThreshold.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.EnforcePasswordPolicy.ToString();
            item.SettingValue = config.EnforcePasswordPolicy.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.MinimumLetters.ToString();
            item.SettingValue = config.MinimumLetters.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.NumberRequired.ToString();
            item.SettingValue = config.NumberRequired.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.UppercaseRequired.ToString();
            item.SettingValue = config.UppercaseRequired.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.LowercaseRequired.ToString();
            item.SettingValue = config.LowercaseRequired.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.SymbolRequired.ToString();
            item.SettingValue = config.SymbolRequired.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.EnableGoogleIntegration.ToString();
            item.SettingValue = config.EnableGoogleIntegration.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.GoogleClientId.ToString();
            item.SettingValue = config.GoogleClientId.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.GoogleClientSecret.ToString();
            item.SettingValue = config.GoogleClientSecret.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.EnableAuth0Integration.ToString();
            item.SettingValue = config.EnableAuth0Integration.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.Auth0ClientId.ToString();
            item.SettingValue = config.Auth0ClientId.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.Auth0ClientSecret.ToString();
            item.SettingValue = config.Auth0ClientSecret.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.Auth0Domain.ToString();
            item.SettingValue = config.Auth0Domain.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.NoPortalWorkspaceMgmt.ToString();
            item.SettingValue = config.NoPortalWorkspaceMgmt.ToString();
            configBus.Update(item);

            item.SettingId = GeminiConfigurationOption.Enable2FA.ToString();
            item.SettingValue = config.Enable2FA.ToString();
            configBus.Update(item);


            // Refreshes the application configuration only after every setting is written, so it
            // holds the values just stored.
            GeminiApp.RefreshConfig(config);

            // Listeners run after the refresh and receive the saving user, the new config and
            // configOld.
            GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, config, configOld);

            return string.Empty;
        }
    }
}
