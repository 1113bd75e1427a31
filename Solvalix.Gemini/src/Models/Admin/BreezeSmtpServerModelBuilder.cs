/*
 * Backs the admin pages that manage Breeze outgoing SMTP servers and match expressions. Each is
 * handled by a model builder that lists records, edits single properties, renders add and edit
 * forms, saves posted form data and deletes. Server saves encrypt the password and the OAuth
 * client secret with SecretsHelper before storing them. Once a server is stored, an OAuth server
 * that still has Id 0, whose OAuth settings changed or that has no token store gets an
 * authorization URL back. Any other server is sent a test message and returns a Message and Id
 * pair. Deleting a server first detaches every mailbox that uses it.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Mailer.OAuth;
using System;
using System.Web.Mvc;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class BreezeSmtpServerModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Lists every stored SMTP server for the overview page.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            return new BreezeSmtpServerModel
            {
                SmtpServers = Controller.GeminiContext.EnquirySmtpServers.GetAll()
            };
        }

        /// <summary>
        /// Looks the server up by id and returns the named property through the base class
        /// GetValue.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            var server = Controller.GeminiContext.EnquirySmtpServers.Get(id);

            return GetValue(server, property);
        }

        /// <summary>
        /// Applies one inline edit through SetValue and persists it with the manager. The value
        /// returned is read from the object that Update gives back, not from the object that was
        /// edited.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            var server = Controller.GeminiContext.EnquirySmtpServers.Get(id);

            SetValue(server, property, value);

            var updated = Controller.SmtpServerManager.Update(server);

            return GetValue(updated, property);
        }

        /// <summary>
        /// Returns one of three shapes: an empty string is not among them. An OAuth authorization
        /// URL string comes back when a token must be obtained. Otherwise an object with Message
        /// and Id comes back, where an empty Message means the test send succeeded.
        /// </summary>
        public override object SaveData()
        {
            var id = Controller.Request["id"].ToInt();

            EnquirySmtpServer server;
            EnquirySmtpServer old = null;

            if (id == 0)
            {
                //create new
                server = new EnquirySmtpServer();
                // A new server always gets the posted password encrypted, even when it is empty.
                server.Password = SecretsHelper.Encrypt(Controller.Request["Password"], SecretsHelper.EncryptionKey);
            }
            else
            {
                //update an existing one
                server = Controller.SmtpServerManager.Get(id);
                // The stored copy is loaded separately from the instance being edited, so
                // OAuthTokenManager.HasChanged can compare the saved settings with the posted
                // ones.
                old = Controller.GeminiContext.EnquirySmtpServers.Get(id);
                // The password is encrypted again only when the posted value differs from the
                // stored one. A form that posts back the stored, already-encrypted value unchanged
                // leaves it as it is instead of encrypting it twice.
                if (Controller.Request["Password"] != server.Password)
                {
                    server.Password = SecretsHelper.Encrypt(Controller.Request["Password"], SecretsHelper.EncryptionKey);
                }
            }

            server.Name = Controller.Request["Name"];
            server.Server = Controller.Request["Server"];
            server.ServerPort = Controller.Request["ServerPort"].ToInt();
            // Enum.Parse throws if the posted text is missing or names no member, so the form must
            // send AuthMode, EncodingType and SslMode on every save.
            server.AuthMode = (SmtpAuthenticationMode)Enum.Parse(typeof(SmtpAuthenticationMode), Controller.Request["AuthMode"]);
            server.Username = Controller.Request["Username"];
            server.EncodingType = (SmtpEncodingType)Enum.Parse(typeof(SmtpEncodingType), Controller.Request["EncodingType"]);
            server.UseSsl = Controller.Request["UseSsl"].ToBool();
            server.SslMode = (SmtpSslMode)Enum.Parse(typeof(SmtpSslMode), Controller.Request["SslMode"]);
            // The OAuth fields are overwritten only in OAuth mode; for other modes their stored
            // values are left untouched.
            if (server.AuthMode == SmtpAuthenticationMode.OAuth)
            {
                server.ClientId = Controller.Request["ClientId"];
                server.TenantId = Controller.Request["TenantId"];
                server.OAuthProvider = Controller.Request["OAuthProvider"];
                string clientSecret = Controller.Request["ClientSecret"];
                // The literal "NO_CHANGE" keeps the existing encrypted client secret, so the real
                // secret never has to be sent back to the form.
                if (clientSecret != "NO_CHANGE")
                {
                    server.ClientSecret = SecretsHelper.Encrypt(clientSecret, SecretsHelper.EncryptionKey);
                }
                server.OAuthProvider = Controller.Request["OauthProvider"];
                server.Scopes = Controller.Request["Scopes"];
            }

            // The server is stored before the OAuth or test step, so both work against the saved
            // record.
            if (id == 0)
            {
                Controller.SmtpServerManager.Create(server);
            }
            else
            {
                Controller.SmtpServerManager.Update(server);
            }

            // OAuth servers skip the test send when a fresh token is needed, and the user is given
            // the provider's authorization URL instead.
            if (server.AuthMode == SmtpAuthenticationMode.OAuth
                && (server.Id == 0 || OAuthTokenManager.HasChanged(old, server) || server.TokenStore == null))
            {
                try
                {
                    // Clear existing token store, if any.
                    if (server.TokenStore != null)
                    {
                        // The cleared token store is persisted right away, so the stored record
                        // holds no old token even if creating the provider below throws.
                        server.TokenStore = null;
                        Controller.SmtpServerManager.Update(server);
                    }
                    OAuthTokenManager oAuthTokenManager = new OAuthTokenManager(GeminiApp.Config.Url);
                    ITokenProvider provider = oAuthTokenManager.Create(server, null);
                    return provider.GetAuthorizationUrl();
                }
                catch (Exception ex)
                {
                    // Failures come back in the same Message and Id shape as a failed test send,
                    // so the caller can show both the same way.
                    return new { Message = ex.Message, Id = server.Id };
                }
            }

            string message = string.Empty;
            var configManager = GeminiApp.Container.Resolve<IConfiguration>();
            var configuration = configManager.Get();
            // Sends a test message to the current user's own address through this server. On
            // failure, the out parameter carries the error text returned as Message.
            var response = BreezeHelper.SendVerbose(configuration, server, "Test Message From Breeze", "This is a test message from Breeze SMTP Server: " + server.Name, Controller.UserContext.User.Entity.Email, Controller.UserContext.User.Entity.Fullname, false, out message);
            if (response)
            {
                return new { Message = string.Empty, Id = server.Id };
            }
            else
            {
                return new { Message = message, Id = server.Id };
            }
        }

        /// <summary>
        /// Builds the dropdown sources shared by Editor and Add from each enum's values. The OAuth
        /// providers list uses the Key and Value of the supported providers.
        /// </summary>
        private BreezeSmtpServerEditModel GetEditModel()
        {
            BreezeSmtpServerEditModel model = new BreezeSmtpServerEditModel();
            model.AuthModes = new SelectList(Enum.GetValues(typeof(SmtpAuthenticationMode)), SmtpAuthenticationMode.Login);
            model.EncodingTypes = new SelectList(Enum.GetValues(typeof(SmtpEncodingType)), SmtpEncodingType.Base64);
            model.SslModes = new SelectList(Enum.GetValues(typeof(SmtpSslMode)), SmtpEncodingType.Base64);
            model.OAuthProviders = new SelectList(OAuthTokenManager.GetSupportedProviders(), "Key", "Value");

            return model;
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();
            BreezeSmtpServerEditModel model = GetEditModel();
            // The server is read from the GeminiContext store by the posted Id.
            model.SmtpServer = Controller.GeminiContext.EnquirySmtpServers.Get(id);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/SmtpServer.cshtml", model);
        }

        public override string Add()
        {
            // A new server object is what the editor shows for a server that is not stored yet.
            var smtpServer = new EnquirySmtpServer();
            BreezeSmtpServerEditModel model = GetEditModel();
            model.SmtpServer = smtpServer;

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/SmtpServer.cshtml", model);
        }

        public override string DeleteMessage(int id)
        {
            var server = Controller.SmtpServerManager.Get(id);

            // Finds the mailboxes that send through this server, so the confirmation can warn that
            // they will stop replying.
            var mailboxes = Controller.GeminiContext.EnquiryMailboxes.GetBySmtpServerId(id);
            if (mailboxes.Count > 0)
            {
                System.Text.StringBuilder mailList = new System.Text.StringBuilder();
                foreach (var mb in mailboxes)
                {
                    mailList.Append("&nbsp;&nbsp;&nbsp;");
                    mailList.Append(mb.Name);
                    mailList.Append("<br />");
                }

                // The mailbox names are built as HTML, each indented with non-breaking spaces and
                // ended by a line break. The format puts the list ({1}) before the server name
                // ({0}); for mailboxes Sales and Support it lists both, then asks to delete the
                // server.
                return string.Format("Note that the following mailboxes will no longer respond to enquiries:<br/>{1}<br/> Delete {0}?", server.Name, mailList.ToString());
            }


            return string.Format("Delete {0}?", server.Name);
        }

        public override string DeleteAction(int id)
        {
            var server = Controller.SmtpServerManager.Get(id);

            var mailboxes = Controller.GeminiContext.EnquiryMailboxes.GetBySmtpServerId(id);
            // Each mailbox update is persisted before the server is deleted, so no mailbox is left
            // referring to the removed id.
            foreach (var mb in mailboxes)
            {
                //blank id so return path will be default
                mb.SmtpServerId = null;
                Controller.MailboxManager.Update(mb);
            }

            // Deletes by the Id of the loaded server, not by the id passed in.
            Controller.SmtpServerManager.Delete(server.Id);

            return string.Empty;
        }
    }

    public class BreezeMatchExpressionModel : BaseAdminModel
    {
        /// <summary>
        /// A public field rather than a property, filled by GetModel with all stored expressions.
        /// </summary>
        public System.Collections.Generic.List<MatchExpression> Expressions;
    }

    public class BreezeMatchExpressionEditModel : BaseAdminModel
    {
        public MatchExpression Expression { get; set; }
        public SelectList Projects { get; set; }
    }


    /// <summary>
    /// Follows the same list, inline edit, form and delete pattern as the SMTP builder, but stores
    /// plain fields with no secrets and no test step.
    /// </summary>
    public class BreezeMatchExpressionModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            return new BreezeMatchExpressionModel
            {
                Expressions = Controller.GeminiContext.MatchExpressions.GetAll()
            };
        }

        public override string GetProperty(int id, string property)
        {
            var expression = Controller.GeminiContext.MatchExpressions.Get(id);

            return GetValue(expression, property);
        }

        /// <summary>
        /// Writes one property through SetValue, persists it with the manager, and returns the
        /// value from the object that Update gives back.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            var expression = Controller.GeminiContext.MatchExpressions.Get(id);

            SetValue(expression, property, value);

            var updated = Controller.MatchExpressionManager.Update(expression);

            return GetValue(updated, property);
        }

        public override object SaveData()
        {
            // An id of 0 creates a new expression; any other id loads that expression through the
            // manager to update it.
            var id = Controller.Request["id"].ToInt();

            MatchExpression expression;

            if (id == 0)
            {
                //create new
                expression = new MatchExpression();
            }
            else
            {
                //update an existing one
                expression = Controller.MatchExpressionManager.Get(id);
            }

            // Only Name, Expression and ReplaceValue are taken from the form; other fields keep
            // their loaded or default values.
            expression.Name = Controller.Request["Name"];
            expression.Expression = Controller.Request["Expression"];
            expression.ReplaceValue = Controller.Request["ReplaceValue"];

            if (id == 0)
            {
                Controller.MatchExpressionManager.Create(expression);
            }
            else
            {
                Controller.MatchExpressionManager.Update(expression);
            }

            // Always returns an empty string, since there is no test step to report.
            return string.Empty;
        }

        public override string Editor()
        {
            var id = Controller.Request["Id"].ToInt();
            BreezeMatchExpressionEditModel model = new BreezeMatchExpressionEditModel();
            // The expression is read from the GeminiContext store by the posted Id.
            model.Expression = Controller.GeminiContext.MatchExpressions.Get(id);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/MatchExpression.cshtml", model);
        }

        public override string Add()
        {
            // A new, empty expression is what the add form shows.
            var expression = new MatchExpression();
            BreezeMatchExpressionEditModel model = new BreezeMatchExpressionEditModel();
            model.Expression = expression;

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/MatchExpression.cshtml", model);
        }

        public override string DeleteMessage(int id)
        {
            var expression = Controller.MatchExpressionManager.Get(id);

            // Builds the confirmation text from the expression's name.
            return string.Format("Delete {0}?", expression.Name);
        }

        public override string DeleteAction(int id)
        {
            var expression = Controller.MatchExpressionManager.Get(id);
            // Deletes by the Id of the loaded expression, not by the id passed in.
            Controller.MatchExpressionManager.Delete(expression.Id);

            return string.Empty;
        }
    }
}
