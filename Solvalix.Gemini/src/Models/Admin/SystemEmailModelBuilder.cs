/*
 * Loads and saves the outbound email settings page, and after a save it either sends a test
 * message or starts an OAuth2 sign-in. GetModel copies the SMTP, alert and OAuth settings from the
 * current configuration into SystemEmailModel and builds fixed lists for authentication mode, SSL
 * protocol and encoding. It passes the SMTP password and OAuth client secret to the page only in
 * encrypted form. SaveData merges the posted form into a configuration read from storage, passes
 * it through BeforeUpdated, writes each setting with SaveItem, refreshes the live configuration
 * and raises AfterUpdated. Its return value is either an OAuth authorization URL or the message
 * from a test send.
 */
namespace Solvalix.Gemini.Models.Admin
{
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Mailer.OAuth;
using Unity;

public class SystemEmailModelBuilder : BaseAdminModelBuilder
{
    public override BaseAdminModel GetModel()
    {
        var model = new SystemEmailModel();

        var config = this.Controller.Config;

        model.SmtpServer = config.SMTPServer;
        model.SmtpPort = config.SMTPServerPort;
        model.PopBeforeSend = config.SMTPPOPBeforeSMTP.ToBool();
        model.AuthenticationUsername = config.SMTPAuthenticationUsername;
        // The form posts this encrypted text back when the field is left untouched, and SaveData
        // compares against the same encryption to detect that case; a null password is encrypted
        // as empty text.
        model.AuthenticationPassword = SecretsHelper.Encrypt(config.SMTPAuthenticationPassword ?? string.Empty, SecretsHelper.EncryptionKey);
        model.Ssl = config.SMTPUseSSL.ToBool();

        model.AlertsEnabled = config.EmailAlertsEnabled;
        model.EmailCreator = config.AutoAlertForIssueCreator;
        model.EmailResource = config.AutoAlertForIssueResource;

        model.DisplayName = config.SMTPFromDisplayName;
        model.From = config.SMTPFromEmailAddress;

        model.OAuthProviders = new SelectList(OAuthTokenManager.GetSupportedProviders(), "Key", "Value");
        model.OAuthProvider = config.SmtpOAuthProvider;
        model.TenantId = config.SmtpOAuthTenantId;
        model.ClientId = config.SmtpOAuthClientId;
        // This uses the same round trip as the password, except that an empty secret is shown as
        // empty instead of being encrypted.
        model.ClientSecret = string.IsNullOrEmpty(config.SmtpOAuthClientSecret) ? string.Empty : SecretsHelper.Encrypt(config.SmtpOAuthClientSecret, SecretsHelper.EncryptionKey);
        model.DiscoveryUrl = config.SmtpOAuthDiscoveryUrl;
        model.Scopes = config.SmtpOAuthScopes;

        var items = new Dictionary<string, string>();
        // The keys are enum names stored as SMTPAuthenticationMode, and the labels are only
        // display text, so SSL shows as "Auto" and ActiveDirectory as "Windows NTLM".
        items.Add(GeminiConfigurationOptionSslAuthenticationMode.SSL.ToString(), "Auto");
        items.Add(GeminiConfigurationOptionSslAuthenticationMode.POP.ToString(), "None");
        items.Add(GeminiConfigurationOptionSslAuthenticationMode.ActiveDirectory.ToString(), "Windows NTLM");
        items.Add(GeminiConfigurationOptionSslAuthenticationMode.OAuth2.ToString(), "OAuth2");
        model.AuthenticationMode = new SelectList(items, "Key","Value",config.SMTPAuthenticationMode);

        items = new Dictionary<string, string>();
        items.Add(GeminiConfigurationOptionSslProtocol.Auto.ToString(), "Auto");
        items.Add(GeminiConfigurationOptionSslProtocol.Ssl2.ToString(), "Ssl2");
        items.Add(GeminiConfigurationOptionSslProtocol.Ssl3.ToString(), "Ssl3");
        items.Add(GeminiConfigurationOptionSslProtocol.TLS1.ToString(), "Tls1");
        items.Add(GeminiConfigurationOptionSslProtocol.Tls11.ToString(), "Tls1.1");
        items.Add(GeminiConfigurationOptionSslProtocol.Tls12.ToString(), "Tls1.2");
        items.Add(GeminiConfigurationOptionSslProtocol.TLSAUTO.ToString(), "Tls Auto");
        model.SslProtocol = new SelectList(items, "Key","Value",config.SMTPSSLMode);

        items = new Dictionary<string, string>();
        items.Add(GeminiConfigurationOptionEncodingType.ASCII.ToString(), "ASCII");
        items.Add(GeminiConfigurationOptionEncodingType.Default.ToString(), "Default");
        items.Add(GeminiConfigurationOptionEncodingType.Unicode.ToString(), "Unicode");
        items.Add(GeminiConfigurationOptionEncodingType.UTF7.ToString(), "UTF7");
        items.Add(GeminiConfigurationOptionEncodingType.UTF8.ToString(), "UTF8");
        model.Encoding = new SelectList(items, "Key","Value",config.SMTPEncodingType);

        // The OAuth request flag selects the success note; without it Message stays empty.
        model.Message = this.Controller.Request["OAuth"].ToBool() ? "OAuth authentication succeeded, test email sent" : string.Empty;
        return model;
    }

    public override object SaveData()
    {
        var configuration = GeminiApp.Container.Resolve<Contracts.IConfiguration>();
        var oldConfig = configuration.Get();
        var newConfig = configuration.Get();
        // The stored password is captured before any form value is applied, for the change check
        // further down.
        string oldSecret = oldConfig.SMTPAuthenticationPassword;
        string newSecret = Controller.Request.Form["AuthenticationPassword"];

        newConfig.SMTPServer = Controller.Request.Form["SmtpServer"];
        newConfig.SMTPServerPort = Controller.Request.Form["SmtpPort"];
        // Booleans are stored as their ToString form, "True" or "False".
        newConfig.SMTPPOPBeforeSMTP = Controller.Request.Form["PopBeforeSend"].ToBool().ToString();
        newConfig.SMTPAuthenticationMode = Controller.Request.Form["AuthMode"];
        newConfig.SMTPAuthenticationUsername = Controller.Request.Form["AuthenticationUsername"];
        newConfig.SMTPUseSSL = Controller.Request.Form["Ssl"].ToBool().ToString();
        newConfig.SMTPSSLMode = Controller.Request.Form["SslMode"];
        newConfig.SMTPEncodingType = Controller.Request.Form["EncodingType"];

        // An unchecked HTML checkbox posts no field at all, so a missing value means alerts are
        // switched off.
        if (Controller.Request.Form["AlertsEnabled"] != null)
        {
            newConfig.EmailAlertsEnabled = (Controller.Request.Form["AlertsEnabled"]).ToBool();
        }
        else
        {
            newConfig.EmailAlertsEnabled = false;
        }

        newConfig.AutoAlertForIssueCreator = (Controller.Request.Form["EmailCreator"]).ToBool();
        newConfig.AutoAlertForIssueResource = (Controller.Request.Form["EmailResource"]).ToBool();

        // The ?? fallbacks keep the stored value when a field is absent from the post, unlike the
        // SMTP fields above, which become null when missing.
        newConfig.SMTPFromDisplayName = Controller.Request.Form["DisplayName"] ?? newConfig.SMTPFromDisplayName;
        newConfig.SMTPFromEmailAddress = Controller.Request.Form["From"] ?? newConfig.SMTPFromEmailAddress;

        // Alert types are reset to 0 on every save from this page.
        newConfig.EnabledEmailAlertTypes = 0;

        newConfig.SmtpOAuthProvider = Controller.Request.Form["OAuthProvider"] ?? newConfig.SmtpOAuthProvider;
        newConfig.SmtpOAuthTenantId = Controller.Request.Form["TenantId"] ?? newConfig.SmtpOAuthTenantId;
        newConfig.SmtpOAuthClientId = Controller.Request.Form["ClientId"] ?? newConfig.SmtpOAuthClientId;
        // This is read before any form value touches newConfig, so it is still the stored secret,
        // with null turned into empty text for the comparison below.
        string oldSmtpOAuthClientSecret = newConfig.SmtpOAuthClientSecret ?? string.Empty;
        string newSmtpOAuthClientSecret = Controller.Request.Form["ClientSecret"] ?? string.Empty;
        newConfig.SmtpOAuthScopes = Controller.Request.Form["Scopes"] ?? newConfig.SmtpOAuthScopes;

        // In OAuth2 mode the username is forced to the sender address, replacing whatever
        // AuthenticationUsername posted.
        if (newConfig.SMTPAuthenticationMode == GeminiConfigurationOptionSslAuthenticationMode.OAuth2.ToString())
        {
            newConfig.SMTPAuthenticationUsername = newConfig.SMTPFromEmailAddress;
        }

        // Values saved below come from the hook's result, which may differ from the form.
        newConfig = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, newConfig, oldConfig);

        //save
        SaveItem(GeminiConfigurationOption.EmailServer, newConfig.SMTPServer, configuration);
        SaveItem(GeminiConfigurationOption.EmailServerPort, newConfig.SMTPServerPort, configuration);
        SaveItem(GeminiConfigurationOption.SMTPPOPBeforeSMTP, newConfig.SMTPPOPBeforeSMTP, configuration);
        SaveItem(GeminiConfigurationOption.SMTPAuthMode, newConfig.SMTPAuthenticationMode, configuration);
        SaveItem(GeminiConfigurationOption.EmailUsername, newConfig.SMTPAuthenticationUsername, configuration);

        // A post equal to the encrypted old password means the field was left as GetModel rendered
        // it, so the password is rewritten only on a real change. Storage gets the encrypted new
        // text, while newConfig holds the posted text as is.
        if (newSecret != SecretsHelper.Encrypt(oldSecret, SecretsHelper.EncryptionKey))
        {
            newConfig.SMTPAuthenticationPassword = newSecret;
            SaveItem(GeminiConfigurationOption.EmailPassword, SecretsHelper.Encrypt(newSecret, SecretsHelper.EncryptionKey), configuration);
        }

        SaveItem(GeminiConfigurationOption.SMTPUseSSL, newConfig.SMTPUseSSL, configuration);
        SaveItem(GeminiConfigurationOption.SMTPSSLMode, newConfig.SMTPSSLMode, configuration);
        SaveItem(GeminiConfigurationOption.SMTPEncodingType, newConfig.SMTPEncodingType, configuration);

        SaveItem(GeminiConfigurationOption.EmailAlertsEnabled, newConfig.EmailAlertsEnabled.ToString(), configuration);
        SaveItem(GeminiConfigurationOption.AutoAlertForIssueCreator, newConfig.AutoAlertForIssueCreator.ToString(), configuration);
        SaveItem(GeminiConfigurationOption.AutoAlertForIssueResource, newConfig.AutoAlertForIssueResource.ToString(), configuration);

        SaveItem(GeminiConfigurationOption.EmailSenderName, newConfig.SMTPFromDisplayName, configuration);
        SaveItem(GeminiConfigurationOption.EmailAddress, newConfig.SMTPFromEmailAddress, configuration);

        SaveItem(GeminiConfigurationOption.EnabledEmailAlertTypes, newConfig.EnabledEmailAlertTypes.ToString(), configuration);

        SaveItem(GeminiConfigurationOption.SmtpOAuthProvider, newConfig.SmtpOAuthProvider, configuration);
        SaveItem(GeminiConfigurationOption.SmtpOAuthTenantId, newConfig.SmtpOAuthTenantId, configuration);
        SaveItem(GeminiConfigurationOption.SmtpOAuthClientId, newConfig.SmtpOAuthClientId, configuration);

        // The unchanged-field check works as for the password, but here newConfig itself receives
        // the encrypted secret, and the stored token store is blanked too.
        if (newSmtpOAuthClientSecret != SecretsHelper.Encrypt(oldSmtpOAuthClientSecret, SecretsHelper.EncryptionKey))
        {
            newConfig.SmtpOAuthClientSecret = SecretsHelper.Encrypt(newSmtpOAuthClientSecret, SecretsHelper.EncryptionKey);
            SaveItem(GeminiConfigurationOption.SmtpOAuthClientSecret, newConfig.SmtpOAuthClientSecret, configuration);

            // In case it's changed, reset the token store
            SaveItem(GeminiConfigurationOption.SmtpTokenStore, string.Empty, configuration);
        }

        SaveItem(GeminiConfigurationOption.SmtpOAuthScopes, newConfig.SmtpOAuthScopes, configuration);

        // The refresh comes before AfterUpdated, so the live configuration already holds newConfig
        // when that hook runs.
        GeminiApp.RefreshConfig(newConfig);
        GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, newConfig, oldConfig);

        string message = string.Empty;
        // In OAuth2 mode, if HasChanged reports a difference between the old and new settings, or
        // newConfig holds no token, the method returns the provider's authorization URL and sends
        // no test email.
        if (newConfig.SMTPAuthenticationMode == GeminiConfigurationOptionSslAuthenticationMode.OAuth2.ToString())
        {
            if (OAuthTokenManager.HasChanged(oldConfig, newConfig) || 
            newConfig.SmtpTokenStore == null || newConfig.SmtpTokenStore.Length == 0)
            {
                // The manager is built from GeminiApp.Config.Url, which is read after
                // RefreshConfig has run.
                var manager = new OAuthTokenManager(GeminiApp.Config.Url);
                ITokenProvider tokenProvider = manager.Create(newConfig, null);
                return tokenProvider.GetAuthorizationUrl();
            }
        }

        // Otherwise a test message goes to the current user's address, and the text SendVerbose
        // writes to its out parameter becomes the return value.
        EmailHelper.SendVerbose(newConfig, "Test Message From Gemini", "This is a test message from Gemini.", Controller.UserContext.User.Entity.Email, Controller.UserContext.User.Entity.Fullname, false, out message);
        return message;
    }

    /// <summary>
    /// Wraps one setting as a ConfigurationItem keyed by the enum name and writes it with a single
    /// Update call.
    /// </summary>
    private void SaveItem(GeminiConfigurationOption option, string value, Contracts.IConfiguration configuration)
    {
        var item = new ConfigurationItem() { SettingId = option.ToString(), SettingValue = value };
        configuration.Update(item);
    }
}
}
