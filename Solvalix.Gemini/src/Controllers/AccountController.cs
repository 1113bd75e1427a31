/*
 * Handles sign-in, sign-out, registration, password reset, forced password change, one-time-code
 * checks, third-party sign-in (ADFS over WS-Federation, OpenID, Google OAuth2, Facebook profile
 * posts, Auth0), user pictures and the personal dashboard. Most sign-in paths turn a LoginResult
 * from UserManager into a redirect or a view; the regular, new-password and one-time-code posts
 * share RegularNext, which uses NextUrl to choose the landing page. Session values carry state
 * between requests: "force-password-user" and "mfa-user" name the user a later post may act for,
 * and "googlecode" holds the Google state number. HttpSessionManager flags (ADFSLogoutEvent,
 * SkipADFSAuth) decide whether the login page hands off to the ADFS identity provider.
 */
using GemBox.Spreadsheet;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using log4net;
using Newtonsoft.Json;
using Auth0;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OpenId;
using DotNetOpenAuth.OpenId.Extensions.SimpleRegistration;
using DotNetOpenAuth.OpenId.RelyingParty;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;
using System.Net;
using System.IdentityModel.Services;
using System.Security.Cryptography;
using Solvalix.Gemini.Caching;
using System.Security.Claims;
using Solvalix.Gemini;
using Solvalix.Foundation.Utility.Helpers;
using AuthenticationHelper = Solvalix.Gemini.Infrastructure.Helpers.AuthenticationHelper;

namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// Request validation is off for every action here, so posted passwords and profile fields
    /// containing markup characters reach the actions as typed; GetPicture sets its own
    /// OutputCache, which takes the place of this no-store setting for that action.
    /// </summary>
    [OutputCache(Duration = 0, Location = OutputCacheLocation.None, NoStore = false)] // DO NOT CACHE PAGE
    [ValidateInput(false)]
    public class AccountController : BaseViewController
    {
        /// <summary>
        /// Every user-facing form in this controller starts from this model, so the password rules
        /// text is always on the page.
        /// </summary>
        private UserModel GetUserModel()
        {
            UserModel model = GetModel<UserModel>();
            // An empty candidate with true gives the policy description; Register calls the same
            // method with the real password and false and treats any non-empty result as the error
            // to show.
            model.PasswordRules = UserManager.GetGeminiPasswordPolicy(string.Empty, true);
            return model;
        }

        /// <summary>
        /// The POST Password action copies this into the view when it has a value, and it then wins
        /// over the error returned by CheckUpdatePassword.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Clears the forms-authentication cookie first, then does the extra sign-out for the
        /// identity type; a Federation identity that arrived through ADFS ends here with the
        /// federated sign-out, and every other case returns to the login page.
        /// </summary>
        public ActionResult Logout()
        {            
            FormsAuthentication.SignOut();

            if (User.Identity.AuthenticationType == "Federation" && GeminiWSFederationAuthenticationModule.ArrivedWithADFS())
            {
                // The flag makes the next ForceGeminiLogin call return false whatever the referrer
                // is, and that call then removes it.
                HttpSessionManager.Set(true, SessionKey.ADFSLogoutEvent);

                ADFSLogOut();

                // ADFSLogOut has already handed the response to the federated sign-out, so no
                // further redirect is written.
                return new EmptyResult();
            }

            // Auth0 sign-ins live in the session-authentication cookie that Auth0Login creates,
            // which the forms sign-out above does not remove.
            if (User.Identity.AuthenticationType == "Auth0")
            {
                FederatedAuthentication.SessionAuthenticationModule.SignOut();
            }

            return RedirectToAction("Login");
        }

        /* Login */
		[HttpGet]
        public ActionResult Login()
        {
            // Checks run in a fixed order: an already signed-in user is sent on, Windows
            // authentication may redirect to register or 403, ADFS may be started, any Federation
            // identity is signed out, and anonymous access may skip the form.
            var model = GetUserModel();

            model.HasSidebar = false;
            // Request[] reads the query string as well as the form; OpenIdLogon passes the
            // self-registration message this way, and it is shown as the error on the form.
            model.ErrorMessage = Request["message"];
            model.ReturnUrl = Request["returnurl"];

            // True only when the path itself names account/login. A request that reaches this
            // action under another path with anonymous access allowed is sent on as user -1
            // instead of seeing the form.
            var local = Request.Url.LocalPath.ToLower().Contains("account/login");

            if (IsAuthenticated)
            {
                // NextUrl also honours a local "returnurl" from the request before falling back to
                // the user's cards.
                return Redirect(NextUrl(CurrentUser.Entity.Id));
            }

            // Under Windows authentication there is no password to collect; if neither branch
            // returns, the login view is still rendered below.
            if (Config.IsWindowsAuthentication)
            {
                if (Config.ShowUserRegistrationLink)
                    return Redirect("~/account/register");

                if (!Config.AllowAnonymousAccess)
                    return Redirect("~/403");
            }
            else
            {
                // ADFS is tried only when it is enabled with metadata configured, the user is not
                // already a Federation identity, and the request came over HTTPS. ADFSLogin's
                // outcome is not returned, so the method carries on to the checks below.
                if (GeminiApp.Config.ADFSEnabled && GeminiApp.Config.ADFSFederationMetadata != string.Empty && User.Identity.AuthenticationType != "Federation" && Request.Url.Scheme == Uri.UriSchemeHttps)
                {
                    ADFSLogin();
                }
            }

            // A Federation identity that gets this far is signed out of ADFS before the form or
            // the anonymous redirect is produced.
            if (User.Identity.AuthenticationType == "Federation")
            {
                ADFSLogOut();
            }

            // Both conditions are needed: visiting account/login directly always shows the form,
            // even when anonymous visitors are allowed.
            if (!local && UserContext.Config.AllowAnonymousAccess)
            {
                return Redirect(NextUrl(-1));
            }

            return View(model);
        }

        /// <summary>
        /// Regular username and password sign-in; the outcome is turned into a page by RegularNext.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Login(string returnUrl)
        {
            // Carries the typed username and the client address into AuthenticateRegular; the out
            // argument then replaces it with the stored user.
            var user = ScrapeRegularSigninUser();

            var username = Request.Form["Username"];
            var password = Request.Form["regular-password"];
            var rememberMe = Request.Form["rememberMe"].ToBool();

            // An empty username or password re-renders the form without calling authentication, so
            // RegularNext records no attempt.
            if (username.IsEmpty() || password.IsEmpty())
            {
                var view = GetUserModel();

                view.User = user;
                view.ReturnUrl = returnUrl;
                view.HasSidebar = false;

                return View(view);
            }

            // Opens the base controller's transaction before the manager calls that may write
            // login data.
            BeginTransaction();

            // The out user can come back null on failure; RegularNext then falls back to the
            // scraped form values for the view.
            var result = UserManager.AuthenticateRegular(user.IpLastLogin, user.Username, password, out user);

            return RegularNext(user, result, returnUrl, rememberMe);
        }

        /// <summary>
        /// Returns true only when ADFS is fully configured (enabled, site Url and metadata set), no
        /// logout was flagged, and the browser's referrer has the same authority and path as the
        /// identity provider's issuer. For example, a referrer on the issuer's host and path with
        /// any query string matches, because the query is not compared.
        /// </summary>
        public bool ForceGeminiLogin()
        {
            bool value = false;

            bool ADFSLogoutEvent = HttpSessionManager.Get(SessionKey.ADFSLogoutEvent, false);

            // I know that I'm forcing an app login - now I need to go through the same procedure that app login does to be assured I don't redirect to ADFS
            if (GeminiApp.Config.ADFSEnabled && GeminiApp.Config.Url != string.Empty && GeminiApp.Config.ADFSFederationMetadata != string.Empty && !ADFSLogoutEvent && Request.UrlReferrer != null)
            {
                // Throws if the configured Issuer is not an absolute URI.
                Uri issuer = new Uri(FederatedAuthentication.WSFederationAuthenticationModule.Issuer);

                if (issuer.Authority + issuer.AbsolutePath == Request.UrlReferrer.Authority + Request.UrlReferrer.AbsolutePath)
                {
                    value = true;
                }
            }
            // Removed on every call, so a logout flag affects a single check only.
            HttpSessionManager.Remove(SessionKey.ADFSLogoutEvent);

            return value;
        }
        /// <summary>
        /// Deletes the local session-token cookie and signs out of the session module before
        /// sending the browser to the issuer's sign-out, with the Realm given as the address to
        /// return to.
        /// </summary>
        public void ADFSLogOut()
        {
            FederatedAuthentication.SessionAuthenticationModule.DeleteSessionTokenCookie();

            FederatedAuthentication.SessionAuthenticationModule.SignOut();

            WSFederationAuthenticationModule ADFSFederation = FederatedAuthentication.WSFederationAuthenticationModule;

            WSFederationAuthenticationModule.FederatedSignOut(new Uri(ADFSFederation.Issuer), new Uri(ADFSFederation.Realm));
        }        
        /// <summary>
        /// Redirects to the identity provider only when the configured module is the custom
        /// GeminiWSFederationAuthenticationModule, it initialised from config without error,
        /// SkipADFSAuth is not set, and ForceGeminiLogin returns false. The &amp;&amp; chain
        /// short-circuits, so ForceGeminiLogin, and with it the removal of the logout flag, runs
        /// only when the earlier conditions all pass.
        /// </summary>
        public void ADFSLogin()
        {
            GeminiWSFederationAuthenticationModule geminiWSFederationAuthenticationModule = null;

            if (FederatedAuthentication.WSFederationAuthenticationModule != null)
            {
                // The as-cast yields null when the configured module is another type, which turns
                // the hand-off off.
                geminiWSFederationAuthenticationModule = FederatedAuthentication.WSFederationAuthenticationModule as GeminiWSFederationAuthenticationModule;
            }

            bool SkipADFSAuth = HttpSessionManager.Get(SessionKey.SkipADFSAuth, false);

            // initFromConfig => is module error => off, skip ADFS => Not in when ADFS handed off to Gemini.
            if (geminiWSFederationAuthenticationModule != null && !geminiWSFederationAuthenticationModule.ErrorWhenInitFromConfig && !SkipADFSAuth && !ForceGeminiLogin())
            {
                // The current URL is passed as the return address so the provider sends the
                // browser back to the page that started sign-in.
                FederatedAuthentication.WSFederationAuthenticationModule.RedirectToIdentityProvider("ADFSLoginPageSignInSubmit", Request.Url.ToString(), true);
            }
        }
        
        /// <summary>
        /// Handles the emailed reset link. The decrypted "z" value must look like
        /// "&lt;userId&gt;_&lt;secret&gt;"; for example "42_xyz" gives user 42, and "xyz" is
        /// decrypted again with that user's salt to get the temporary password.
        /// </summary>
        [HttpGet]
        public ActionResult ResetPassword(string z)
        {
            BeginTransaction();

            var param = z;

            // A value that fails to decrypt with the shared key sends the visitor to the login
            // page.
            try  { param = SecretsHelper.Decrypt(param, SecretsHelper.EncryptionKey); }
            catch(Exception e) { return RedirectToAction("Login"); }            

            if (!param.HasValue())
                return RedirectToAction("Login");

            var index = param.IndexOf('_');

            if (index == -1)
                return RedirectToAction("Login");

            // A result of 0 from ToInt is rejected by the check below.
            var userId = param.Substring(0, index).ToInt();

            if (userId == 0)
                return RedirectToAction("Login");

            // Everything after the first underscore is kept, including any further underscores.
            param = param.Substring(index + 1);

            var user = UserManager.Get(userId);

            if (user == null || user.Entity.IsNew)
                return RedirectToAction("Login");

            // ApplySecrets runs on the entity before its settings are read for the salt used next.
            UserManager.ApplySecrets(user.Entity);

            var password = SecretsHelper.Decrypt(param, user.GetSettings().Salt);

            User userAuthenticated = null;

            // Only Success and RequiresProfileMatched sign the user in; every other result,
            // RequiresProfile included, goes back to login.
            var result = UserManager.AuthenticateReset(Request.ServerVariables["REMOTE_ADDR"], user.Entity.Username, password, out userAuthenticated);

            switch (result)
            {
                case LoginResult.Success:
                case LoginResult.RequiresProfileMatched:
                    AuthenticationHelper.LogIn(userAuthenticated, true);
                    // Lets the POST Password action accept this user id while the new password is
                    // chosen.
                    Session["force-password-user"] = userAuthenticated.Id;
                    return RedirectToAction("Password");                    
            }

            return RedirectToAction("Login");
        }
        
        /// <summary>
        /// Sends the reset email for the address and always returns the same redirect, whatever
        /// address was posted.
        /// </summary>
        [HttpPost]
        public ActionResult ForgotPassword(string email)
        {
            BeginTransaction();

            UserManager.ResetPassword(email);

            return RedirectToAction("Login");
        }

        [HttpGet]
        public ActionResult Password()
        {
            // Id -1 is the id Login passes to NextUrl for anonymous visitors, so it counts as not
            // signed in.
            if (CurrentUser == null || CurrentUser.Entity.Id == -1)
                return RedirectToAction("Login");

            var model = GetUserModel();

            model.User = CurrentUser.Entity;
            model.HasSidebar = false;

            var message = UserManager.GetGeminiPasswordPolicy("", true);
            // With an enforced policy the word "Password" is removed from the text; for example
            // "Password must be 8 characters" becomes " must be 8 characters".
            model.Message = GeminiApp.Config.EnforcePasswordPolicy ? message.Replace("Password", "") : message;

            return View("ForceNewPassword", model);
        }

        /// <summary>
        /// Saves a forced or chosen new password and signs in again with it.
        /// </summary>
        [HttpPost]
        public ActionResult Password(User user, string returnUrl)
        {
            var pendingPasswordUserId = Session["force-password-user"] as int?;

            // Allowed when the signed-in user is the posted user, or when the session holds the
            // posted id. For example, posting id 7 while not signed in works with 7 in the session
            // and redirects to the site URL with 5 there.
            if ((!IsAuthenticated || CurrentUser == null || CurrentUser.Entity.Id != user.Id) && pendingPasswordUserId != user.Id)
            {
                return Redirect(GeminiApp.Config.Url);
            }

            var userDto = UserManager.Get(user.Id);

            if (userDto == null)
            {
                return Redirect(GeminiApp.Config.Url);
            }

            var password = Request.Form["the-password"];
            var confirm = Request.Form["confirm-password"];

            string errorResource;
            // Runs before the empty and match checks below and returns the user to save plus any
            // error resource text.
            userDto = UserManager.CheckUpdatePassword("", password, confirm, userDto, out errorResource, false);

            // Any failure re-renders the ForceNewPassword view with the policy text and the error.
            if (password.IsEmpty() || confirm.IsEmpty() || !password.Equals(confirm) || errorResource.HasValue())
            {
                var view = GetUserModel();

				view.User = user;

				var message = UserManager.GetGeminiPasswordPolicy("", true);
				view.Message = GeminiApp.Config.EnforcePasswordPolicy ? message.Replace("Password", "") : message;

				if (ErrorMessage.HasValue())
				{
				    view.ErrorMessage = ErrorMessage;
				}

				// The error from CheckUpdatePassword is shown only when ErrorMessage has not
				// already filled the field.
				if (errorResource.HasValue() && view.ErrorMessage.IsEmpty())
				{
				    view.ErrorMessage = errorResource;
				}

				view.HasSidebar = false;

                return View("ForceNewPassword", view);
            }

            UserManager.Update(userDto.Entity);

            // Cleared before re-authenticating, so a later post for this user needs a signed-in
            // session for the same id.
            Session.Remove("force-password-user");

            // Signs in with the new password, always as remember-me, and the out parameter
            // replaces the posted user.
            var result = UserManager.AuthenticateRegular(userDto.Entity.IpLastLogin, userDto.Entity.Username, password, out user);

            return RegularNext(user, result, returnUrl, true);
        }
        /// <summary>
        /// Checks the one-time code for a user whose password was already accepted.
        /// </summary>
        [HttpPost]
        public ActionResult MultiFactorAuth(int id, string returnUrl, string onetimepasswordcode, bool rememberMe)
        {
            // Set by RegularNext on the Require2FA path; with no value in the session the
            // comparison fails and the visitor is sent to the site URL.
            var pendingMfaUserId = Session["mfa-user"] as int?;

            if (pendingMfaUserId != id)
            {
                return Redirect(GeminiApp.Config.Url);
            }

            var userDto = UserManager.Get(id);

            if (userDto == null)
            {
                return Redirect(GeminiApp.Config.Url);
            }

            string errorResource;
            // The code is checked against the secret stored in the user's settings.
            var otpIsValid = UserManager.CheckOnetimePasswordCode(userDto.GetSettings().MFASecret, onetimepasswordcode, out errorResource);

            // On a failed code the session key is kept, so the user can retry from the same page.
            if (!otpIsValid || errorResource.HasValue())
            {
                var view = GetUserModel();


                view.User = userDto.Entity;

                string message = "One Time Pass Code Did Not Match - Please try again";
                view.Message = message;

                if (errorResource.HasValue())
                {
                    view.ErrorMessage = errorResource;
                }

                view.HasSidebar = false;
                return View("MultifactorAuthentication", view);
            }
            Session.Remove("mfa-user");
            // Passes Success, so RegularNext signs the user in and picks the landing page as for a
            // password login.
            return RegularNext(userDto.Entity, LoginResult.Success, returnUrl, rememberMe);
        }

        /// <summary>
        /// Cached for 300 seconds per id on server and client; DoNotFetchImage is not part of the
        /// cache key, so calls with and without it for one id share an entry.
        /// </summary>
        [OutputCache(Duration = 300, VaryByParam = "id", Location = OutputCacheLocation.ServerAndClient)]
        public FileContentResult GetPicture(int id, int? DoNotFetchImage)
        {
            var user = UserManager.Get(id);
            var settings = user.GetSettings();

            // Only when DoNotFetchImage is present (any value) and no picture is stored is a
            // 64-pixel Gravatar fetched by trimmed, lowercased email and saved; any error there is
            // ignored and the default image below is used.
            if (DoNotFetchImage.HasValue)
            {
                if (settings.Picture == null)
                {
                    try
                    {
                        var picture = ImageHelper.GetGravatar(user.Entity.Email.Trim().ToLowerInvariant(), 64);
                        if (picture != null)
                        {
                            settings = SavePicture(user.Entity.Id, picture);
                        }
                    }
                    catch { }
                }
            }

            if (settings.Picture != null)
            {
                // Stored bytes are sent as JPEG whatever format they were saved in.
                return new FileContentResult(settings.Picture, "image/jpeg");
            }
            else
            {
                // Fallback image: copies the top-left 40x40 pixel region of the gravatars.png
                // sprite into a new bitmap and returns it as PNG.
                using (var fs = new MemoryStream(System.IO.File.ReadAllBytes(Server.MapPath("~/assets/images/gravatars.png"))))
                {
                    using (Image i = Image.FromStream(fs))
                    {
                        int width = 40;
                        int height = 40;
                        Bitmap bitmap = new Bitmap(width, height);
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            // SourceCopy writes source pixels, alpha included, straight over the
                            // blank bitmap.
                            graphics.CompositingMode = CompositingMode.SourceCopy;
                            graphics.CompositingQuality = CompositingQuality.HighSpeed;
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(i, 0, 0, new Rectangle(0, 0, 40, 40), GraphicsUnit.Pixel);

                            using (var stream = new MemoryStream())
                            {
                                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                // ToArray copies the bytes before the stream is disposed.
                                return File(stream.ToArray(), "image/png");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the user, stores the bytes in its settings and returns those settings so the
        /// caller can serve the picture without another fetch.
        /// </summary>
        private UserSettings SavePicture(int userId, byte[] picture)
        {
            var user = UserManager.Get(userId);
            var settings = user.GetSettings();
            settings.Picture = picture;
            UserManager.UpdateSettings(user.Entity.Id, settings);
            return settings;
        }

        public ActionResult Dashboard()
        {
            // A status code left in the session is applied once and then removed; for example
            // "404" makes this page return status 404, and TrySkipIisCustomErrors keeps IIS from
            // replacing the body. A value that converts to 0 is left in place.
            var errorCode = HttpSessionManager.Get<string>(SessionKey.ErrorCode, null);

            if (errorCode != null && !errorCode.IsEmpty() && errorCode.ToInt() != 0)
            {
                Response.StatusCode = errorCode.ToInt();
                Response.TrySkipIisCustomErrors = true;
                HttpSessionManager.Remove(SessionKey.ErrorCode);
            }

            var model = GetModel<PersonalDashboardModel>(new HeaderTextItem(GetResource(ResourceKeys.Dashboard)));
            
            model.HasSidebar = CurrentCard.IsExisting;

            // One count variable serves three calls; each total is copied right after its call,
            // before the next call overwrites it.
            int count;

            // Each list takes up to 100 issues starting at offset 0 for the current user's system
            // filter.
            model.Assigned.AddRange(IssueManager.GetFiltered(new IssuesFilter { SystemFilter = IssuesFilter.SystemFilterTypes.Assigned }, 0, 100, out count));
            model.AssignedCount = count;

            model.Following.AddRange(IssueManager.GetFiltered(new IssuesFilter { SystemFilter = IssuesFilter.SystemFilterTypes.Following }, 0, 100, out count));
            model.FollowingCount = count;

            model.Created.AddRange(IssueManager.GetFiltered(new IssuesFilter { SystemFilter = IssuesFilter.SystemFilterTypes.Created }, 0, 100, out count));
            model.CreatedCount = count;

            // The label picker lists "All" with id 0 first, then the labels used by active
            // projects sorted by name, then label -3 when any active project has no label.
            var allLabels = ProjectLabelManager.GetAll();
            
            var customLabels = new List<ProjectLabelDto>();
            var all = new ProjectLabelDto();
            all.Entity.Id = 0;
            all.Entity.Name = GetResource(ResourceKeys.All);
            customLabels.Add(all);
            
            var projects = ProjectManager.GetActive();
            var projectLabels = new List<ProjectLabelDto>();
            var hasNoLabel = false;
            foreach (var project in projects)
            {
                // Example: active projects with labels 5, 5 and none add label 5 once and set
                // hasNoLabel, giving the list All, label 5, label -3.
                if (project.Entity.LabelId.GetValueOrDefault() != 0 && projectLabels.Find(l => l.Entity.Id == project.Entity.LabelId.Value) == null)
                {
                    projectLabels.Add(allLabels.Find(l => l.Entity.Id == project.Entity.LabelId.Value));
                }
                else if (project.Entity.LabelId.GetValueOrDefault() == 0 && projectLabels.Find(l => l.Entity.Id == -3) == null)
                {
                    hasNoLabel = true;
                }
            }

            if (projectLabels.Count > 0)
            {                
                // Sorted by name with culture-sensitive CompareTo.
                projectLabels.Sort((x, y) => x.Entity.Name.CompareTo(y.Entity.Name));
                customLabels.AddRange(projectLabels);
            }

            if (hasNoLabel)
            {
                customLabels.Add(allLabels.Find(l => l.Entity.Id == -3));
            }

            // The value comes from "Entity.Id" and the text from "Entity.Name"; 0 preselects
            // "All".
            model.AllLabels = new SelectList(customLabels, "Entity.Id", "Entity.Name", 0);
            
            // A stored picture means the view uses the picture URL rather than the plain
            // placeholder.
            if (CurrentUser.GetSettings().Picture == null)
                model.UseGravatar = false;
            else
                model.UseGravatar = true;

            // A user with no active projects gets the empty-state dashboard.
            model.EmptyState = projects.Count == 0;

            if (HasQueryStringKey("manage-alerts"))
            {
                model.ManageAlerts = true;
            }

            return View(model);
        }

        /// <summary>
        /// Shows the registration form when registration is switched on, or when the "id" parameter
        /// equals the licence id even if it is off.
        /// </summary>
        [HttpGet]
        public ActionResult Register()
        {
            var id = Request["id"];

            var accessIdentified = id.HasValue() && id == GeminiApp.GeminiLicense.Id;

            // GoAway is the base controller's refusal result.
            if (!accessIdentified && !Config.ShowUserRegistrationLink) return GoAway(null);

            var model = GetUserModel();
            model.HasSidebar = false;

            return View(model);
        }

        /// <summary>
        /// Creates a self-registered account. Unlike the GET, there is no licence-id bypass here:
        /// the registration setting alone decides.
        /// </summary>
        [HttpPost]
        public ActionResult Register(User user)
        {
            if (!Config.ShowUserRegistrationLink)
                return GoAway(null);

            // A null user renders the view with no model.
            if (user == null)
                return View();

            var model = new UserModel();
            model.User = user;
            model.HasSidebar = false;

            if (!user.IsValidForCreate())
                return View(model);

            // Under Windows authentication the username is the signed-in Windows name; otherwise
            // it is the email, so duplicates are checked by email.
            if (Config.IsWindowsAuthentication)
            {
                user.Username = User.Identity.Name;
            }
            else
            {
                user.Username = user.Email;
            }

            var existingUser = UserManager.Get(user.Username);

            if (existingUser != null)
            {
                model.ErrorMessage = GetResource(ResourceKeys.UserAlreadyExists);

                return View(model);
            }

            if (!Config.IsWindowsAuthentication)
            {
                // A mismatch re-renders the form with no message.
                var password = Request["regular-password"];
                var confirmPassword = Request["confirmpassword"];

                if (password != confirmPassword)
                    return View(model);

                // With false the method checks the real password and returns an error text, empty
                // when the password passes.
                var geminiPasswordError = UserManager.GetGeminiPasswordPolicy(password, false);

                if (!string.IsNullOrEmpty(geminiPasswordError))
                {
                    model.ErrorMessage = geminiPasswordError;
                    return View(model);
                }

                // Only the hashed bytes are kept on the entity.
                user.Password = BytesHelper.GetHashedBytes(password);
            }

            user.Language = UserManager.GeminiContext.Config.DefaultCultureName;
            user.Culture = UserManager.GeminiContext.Config.DefaultCulture;

            BeginTransaction();

            // The returned user replaces existingUser, which was null here, and its settings feed
            // the password date below.
            existingUser = UserManager.Create(user);

            // Needed to set password change date
            if (!Config.IsWindowsAuthentication)
            {
                var userSettingsEntity = existingUser.GetSettings();
                // Date only, no time of day.
                userSettingsEntity.PasswordChangedOn = DateTime.Today;
                // The settings are written back as JSON on the posted user entity and saved with
                // Update.
                user.Settings = userSettingsEntity.ToJson();
                UserManager.Update(user);
            }

            return RedirectToAction("login");
        }

        /// <summary>
        /// Starts or finishes an OpenID sign-in, or starts Google OAuth2 when the form field "site"
        /// is "google".
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [ValidateInput(false)]
        public ActionResult OpenIdLogon(string returnUrl)
        {
            var site = Request.Form["site"];

            if (site == "google")
            {
                // Four random bytes made non-negative; for example bytes reading as -5 become
                // 2147483643 after the mask with int.MaxValue.
                var stateBytes = new byte[4];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(stateBytes);
                }
                var state = BitConverter.ToInt32(stateBytes, 0) & int.MaxValue;
                // OAuthResponse compares the returned state with this session value.
                Session.Add("googlecode", state);

                // The state sent is the number, an encoded space and the return URL; OAuthResponse
                // splits on that space, so "755 /projects" gives state 755 and return URL
                // "/projects".
                return Redirect(
                    string.Format(
                        "https://accounts.google.com/o/oauth2/auth?client_id={0}&response_type={1}&scope=openid%20email&redirect_uri={2}&state={3}%20{4}&openid.realm={5}",
                        GeminiContext.Config.GoogleClientId, "code", UserContext.Url + "account/oauth2", state, returnUrl, UserContext.Url));
            }
            else
            {
                var openIdRP = new OpenIdRelyingParty();
                // DotNetOpenAuth returns null when the request is not a provider response, so the
                // first pass builds a request and the provider's callback arrives on a later pass.
                var response = openIdRP.GetResponse();

                if (response == null)
                {
                    var url = Request.Form["openid-provider"];
                    Identifier id;
                    if (Identifier.TryParse(url, out id))
                    {
                        try
                        {
                            var req = openIdRP.CreateRequest(Request.Form["openid-provider"]);
                            // Email is demanded; full name and nickname are asked for if the
                            // provider has them.
                            var fields = new ClaimsRequest
                            {
                                Email = DemandLevel.Require,
                                FullName = DemandLevel.Request,
                                Nickname = DemandLevel.Request
                            };
                            req.AddExtension(fields);

                            // Sends the browser to the provider.
                            return req.RedirectingResponse.AsActionResult();
                        }
                        catch (ProtocolException ex)
                        {
                            LogException(ex);

                            return RedirectToAction("login", "Account");
                        }
                    }
                    else
                    {
                        return RedirectToAction("login", "Account");
                    }
                }

                switch (response.Status)
                {
                    case AuthenticationStatus.Authenticated:
                        // The claimed identifier is the key the user is matched on.
                        var openId = (string) response.ClaimedIdentifier;

                        var ip = Request.ServerVariables["REMOTE_ADDR"];

                        var email = string.Empty;
                        var fullname = string.Empty;
                        var nickname = string.Empty;

                        // Without the registration extension, email and names stay empty strings.
                        var sregResponse = response.GetExtension<ClaimsResponse>();
                        if (sregResponse != null)
                        {
                            email = sregResponse.Email;
                            fullname = sregResponse.FullName;
                            nickname = sregResponse.Nickname;
                        }

                        User user = null;

                        var result = LoginResult.Unknown;
                        BeginTransaction();

                        // Matches or creates the user from the claimed id; the result decides the
                        // redirect below.
                        result = UserManager.AuthenticateOpenId(ip, openId, email, fullname, nickname, out user);

                        switch (result)
                        {
                            case LoginResult.Success:
                                HttpSessionManager.Set(true, SessionKey.FirstLogin);
                                AuthenticationHelper.LogIn(user, true);
                                // A return URL is followed only when it is local to this site.
                                if (returnUrl.HasValue() && Url.IsLocalUrl(returnUrl))
                                {
                                    return Redirect(returnUrl);
                                }
                                break;
                            case LoginResult.RequiresProfile:
                            case LoginResult.RequiresProfileMatched:
                                HttpSessionManager.Set(true, SessionKey.FirstLogin);
                                AuthenticationHelper.LogIn(user, true);
                                return RedirectToAction("UserProfile", "Account");
                            case LoginResult.UserNotFound:
                                // Login GET shows this "message" value as the form error.
                                return RedirectToAction("Login", new RouteValueDictionary { { "message", GetResource(ResourceKeys.SelfRegistrationRestricted) } });
                            case LoginResult.UserInactive:
                                return RedirectToAction("Login");
                        }

                        // Reached on Success without a local return URL.
                        return Redirect(NextUrl(user.Id));

                    case AuthenticationStatus.Canceled:
                        return RedirectToAction("Login");

                    case AuthenticationStatus.Failed:
                        return RedirectToAction("Login");
                }
            }

            // Statuses other than the three above end with an empty response.
            return new EmptyResult();
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [ValidateInput(false)]
        public ActionResult LoginWait()
        {
            var model = GetUserModel();

            return View(model);
        }

        /// <summary>
        /// Facebook sign-in from the profile fields the browser posts.
        /// </summary>
        [ValidateInput(false)]
        [AcceptVerbs( HttpVerbs.Post)]
        public ContentResult RegisterFB(object o)
        {
            var id = Request.Form["user[id]"];
            var name = Request.Form["user[name]"];
            var firstname = Request.Form["user[first_name]"];
            var lastname = Request.Form["user[last_name]"];
            var link = Request.Form["user[link]"];
            var email = Request.Form["user[email]"];
            var locale = Request.Form["user[locale]"];
            var verified = Request.Form["user[verified]"];
            var updated = Request.Form["user[updated_time]"];


            // The profile is the browser's word, not checked with Facebook: it signs in only where Facebook sign-in is on
            if (Config.EnableFacebookIntegration && verified.HasValue() && verified.ToBool())
            {
                User user = null;

                var result = LoginResult.Unknown;
                BeginTransaction();

                var ip = Request.ServerVariables["REMOTE_ADDR"];

                // The profile link is the identifier the user is matched on; this overload also
                // takes the display name.
                result = UserManager.AuthenticateOpenId(ip, link, email, firstname, lastname, name, out user);

                switch (result)
                {
                    case LoginResult.Success:
                        HttpSessionManager.Set(true, SessionKey.FirstLogin);
                        AuthenticationHelper.LogIn(user, true);
                        return Json(new JsonResponse { Success = true, Message = "" });

                    case LoginResult.RequiresProfile:
                    case LoginResult.RequiresProfileMatched:
                        AuthenticationHelper.LogIn(user, true);
                        // "Missing" tells the page the profile needs completing; FirstLogin is not
                        // set on this path.
                        return Json(new JsonResponse { Success = true, Message = "Missing" });

                    case LoginResult.UserNotFound:
                        return JsonError("User not found");

                }
            }

            // Every other result, and any post when the integration is off or not verified, ends
            // here.
            return JsonError("Invalid data");
        }

        /// <summary>
        /// Google OAuth2 callback: checks the state, swaps the code for tokens, reads the profile,
        /// matches the user and signs in.
        /// </summary>
        public ActionResult OAuthResponse(string code, string state)
        {
            var states = state.Split(' ');
            var returnedState = states[0]; //state is appended with the original return url e.g state 755 http://localhost/account/oauth2
            // A return URL containing spaces splits into more than two parts and is dropped.
            var returnUrl = states.Length == 2 ? states[1] : string.Empty;
            
            // The state must equal the number OpenIdLogon stored in the session.
            if (code.HasValue() && returnedState == Session["googlecode"].ToString())
            {
                var clientId = GeminiContext.Config.GoogleClientId;
                var clientSecret = GeminiContext.Config.GoogleClientSecret;
                var redirectUri = UserContext.Url + "account/oauth2";

                TokenResponse token = null;

                // Authorization-code grant body; the redirect URI must equal the one sent in
                // OpenIdLogon.
                var post = string.Format("code={0}&client_id={1}&client_secret={2}&redirect_uri={3}&grant_type=authorization_code", code, clientId, clientSecret, redirectUri);

                var encoding = new UTF8Encoding();
                byte[] postBytes = encoding.GetBytes(post);

                var request = (HttpWebRequest)WebRequest.Create("https://accounts.google.com/o/oauth2/token");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    // Send the data.
                    stream.Write(postBytes, 0, postBytes.Length);
                    stream.Close();

                    // Read inside the request-stream block; HttpWebRequest throws for most error
                    // statuses, so the OK check covers successful replies.
                    var response = request.GetResponse();

                    if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            // Parsed into TokenResponse; a null or empty access token leads to the
                            // login redirect.
                            token = reader.ReadToEnd().FromJson<TokenResponse>();

                            reader.Close();
                        }
                    }

                    stream.Close();
                    response.Close();
                }

                if (token != null && !string.IsNullOrEmpty(token.access_token))
                {
                    // Reads the claims from the id_token payload; null if it cannot be decoded.
                    var json = DecodeOpenIdToken(token.id_token);

                    // The userinfo endpoint gets the access token as a query parameter.
                    var infoUrl = String.Format("https://www.googleapis.com/oauth2/v1/userinfo?access_token={0}", token.access_token);

                    var user = new GoogleUser();

                    var infoRequest = (HttpWebRequest)WebRequest.Create(infoUrl);
                    var infoResponse = (HttpWebResponse)infoRequest.GetResponse();
                    if (infoResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream infoStream = infoResponse.GetResponseStream())
                        {
                            Encoding infoEnconding = Encoding.GetEncoding("utf-8");
                            using (StreamReader infoReader = new StreamReader(infoStream, infoEnconding))
                            {
                                user = infoReader.ReadToEnd().FromJson<GoogleUser>();

                                if (user != null)
                                {
                                    // Looks the user up by the "sub" claim; failing that, by the
                                    // "openid_id" claim, and a user found that way has its stored
                                    // OpenId changed to "sub" so later sign-ins match directly.
                                    User entity = UserManager.GetOpenIdUser(json.sub);
                                    if (entity == null)
                                    {
                                        entity = UserManager.GetOpenIdUser(json.openid_id);

                                        if (entity != null)
                                        {
                                            entity.OpenId = json.sub;

                                            UserManager.Update(entity);
                                        }
                                    }

                                    var ip = Request.ServerVariables["REMOTE_ADDR"];

                                    User identity = null;

                                    // Signs in by "sub", with the email, name and given name from
                                    // the userinfo reply.
                                    var result = UserManager.AuthenticateOpenId(ip, json.sub, user.email, user.name, user.given_name, out identity);

                                    switch (result)
                                    {
                                        case LoginResult.Success:
                                            HttpSessionManager.Set(true, SessionKey.FirstLogin);
                                            AuthenticationHelper.LogIn(identity, true);
                                            if (returnUrl.HasValue() && Url.IsLocalUrl(returnUrl))
                                            {
                                                return Redirect(returnUrl);
                                            }
                                            // Success without a local return URL leaves the switch
                                            // and ends at the Login redirect, where the GET
                                            // action's IsAuthenticated check takes over.
                                            break;
                                        case LoginResult.RequiresProfile:
                                        case LoginResult.RequiresProfileMatched:
                                            HttpSessionManager.Set(true, SessionKey.FirstLogin);
                                            AuthenticationHelper.LogIn(identity, true);
                                            return RedirectToAction("UserProfile", "Account");

                                        case LoginResult.UserNotFound:
                                            return RedirectToAction("Login"); //Registration of new user from a google account is disabled

                                        case LoginResult.UserInactive:
                                            return RedirectToAction("Login");
                                    }
                                }

                                infoResponse.Close();

                                infoReader.Close();
                            }
                        }
                    }
                }
            }
            return RedirectToAction("Login");
        }

        /// <summary>
        /// A JWT has three dot-separated parts; the middle part is the base64url JSON payload. Any
        /// failure (null token, missing part, bad encoding, bad JSON) returns null.
        /// </summary>
        public OpenIdToken DecodeOpenIdToken(string token)
        {
            OpenIdToken result = null;

            try
            {
                var split = token.Split(new char[] { '.' });
                var decodedData = split[1];
                var tokenStr = Encoding.UTF8.GetString(Base64UrlDecode(decodedData));
                
                result = tokenStr.FromJson<OpenIdToken>();
                
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Maps the URL-safe alphabet back to standard base64 and restores padding; for example a
        /// 10-character input (10 % 4 = 2) gets "==". A length with remainder 1 cannot be valid and
        /// throws.
        /// </summary>
        private static byte[] Base64UrlDecode(string input)
        {
            var output = input;
            output = output.Replace('-', '+'); // 62nd char of encoding
            output = output.Replace('_', '/'); // 63rd char of encoding
            switch (output.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 2: output += "=="; break; // Two pad chars
                case 3: output += "="; break; // One pad char
                default:
                    throw new System.Exception("Illegal base64url string!");
            }
            var converted = Convert.FromBase64String(output); // Standard base64 decoder
            return converted;
        }

        /// <summary>
        /// Runs one request with RestSharp and returns the response only on 200. Otherwise it logs
        /// and throws an exception type chosen by status: 403 gives ApplicationException, 404
        /// FileNotFoundException, 401 UnauthorizedAccessException, and any other status a plain
        /// Exception, each with the response body as its message.
        /// </summary>
        public IRestResponse GetResponse(string url, RestSharp.Method method)
        {
            RestClient client = new RestClient(url);

            var request = new RestRequest(method);

            IRestResponse response = client.Execute(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response;
            }
            else
            {
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    GeminiApp.LogException(new ApplicationException(response.Content) { Source = SourceControlProvider.bitbucket.ToString() }, false);

                    throw new ApplicationException(response.Content);
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    GeminiApp.LogException(new FileNotFoundException(response.Content) { Source = SourceControlProvider.stash.ToString() }, false);

                    throw new FileNotFoundException(response.Content);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    GeminiApp.LogException(new UnauthorizedAccessException(response.Content) { Source = SourceControlProvider.bitbucket.ToString() }, false);

                    throw new UnauthorizedAccessException(response.Content);
                }
            }
            GeminiApp.LogException(new Exception(response.Content) { Source = SourceControlProvider.stash.ToString() }, false);
            throw new Exception(response.Content);
        }

        private string NextUrl(int userId)
        {
            NavigationCard navigationCard = NavigationCardsManager.GetDefaultCard();

            if (userId == -1)
            {
                if (Config.DefaultWorkspaceId != null)
                {
                    navigationCard = NavigationCardsManager.GetDefaultWorkspace();
                }
                return HttpHelper.GetWebsiteUrl(navigationCard.Url);
            }

            var returnUrl = Request["returnurl"];

            // Only a local return URL is followed.
            if (returnUrl.HasValue() && Url.IsLocalUrl(returnUrl))
            {
                return returnUrl;
            }

            var cards = NavigationCardsManager.RemoveSystemCards(NavigationCardsManager.GetUser(userId, true));

            if (cards.IsNotEmpty())
            {
                return HttpHelper.GetWebsiteUrl(cards[0].GetCardUrl());
            }
            if (GeminiApp.Config.DefaultWorkspaceId != null)
            {
                var workspace = NavigationCardsManager.GetDefaultWorkspace();
                return HttpHelper.GetWebsiteUrl(workspace.GetCardUrl());
            }
            if (navigationCard.Url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {
                return HttpHelper.GetWebsiteUrl("dashboard");
            }

            return HttpHelper.GetWebsiteUrl(navigationCard.GetCardUrl());
        }

        /// <summary>
        /// Builds a user from the posted username, never null, and the client address; used before
        /// authentication and as the view fallback.
        /// </summary>
        private User ScrapeRegularSigninUser()
        {
            return new User
            {
                Username = FormHelper.GetNonNullValue(Request.Form["Username"]),
                IpLastLogin = Request.ServerVariables["REMOTE_ADDR"]
            };
        }

        /// <summary>
        /// Turns a LoginResult into the next page, signing in where the result allows. The view
        /// model is filled first because several results re-show the login, new-password or
        /// one-time-code view with what was posted.
        /// </summary>
        private ActionResult RegularNext(User user, LoginResult result, string returnUrl, bool rememberMe)
        {
            var view = GetUserModel();
            view.User = user ?? ScrapeRegularSigninUser();
            view.ReturnUrl = returnUrl;
            view.RememberMe = rememberMe;

            string routeUrl;

            switch (result)
            {

                case LoginResult.Success:
                    // With two-factor sign-in enabled and no secret stored yet, TempData marks the
                    // next request with "mfa".
                    if (Config.Enable2FA && ! UserManager.Get(user.Id).GetSettings().MFASecret.HasValue())
                    {
                        TempData.Add("mfa", true);
                    }
                    AuthenticationHelper.LogIn(user, rememberMe);

                    HttpSessionManager.Set(true, SessionKey.FirstLogin);
                    // Success passes "reset", while PasswordMismatch and UserNotFound pass "save".
                    UserManager.SaveLoginAttempt(view.User, "reset");
                    if (returnUrl.HasValue() && Url.IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }
                    break;
                case LoginResult.RequiresProfile:
                case LoginResult.RequiresProfileMatched:
                    AuthenticationHelper.LogIn(user, rememberMe);
                    // Example: "/dashboard" becomes "/dashboard?profile=1", and "/x?a=1" becomes
                    // "/x?a=1&profile=1".
                    routeUrl = NextUrl(user.Id);
                    if (routeUrl.Contains("?"))
                        routeUrl += "&profile=1";
                    else
                        routeUrl += "?profile=1";

                    return Redirect(routeUrl);

                case LoginResult.HasOpenId:

                    view.ErrorMessage = GetResource(ResourceKeys.TryOpenId);

                    return View("Login", view);

                case LoginResult.PasswordMismatch:
                    view.ErrorMessage = GetResource(ResourceKeys.InvalidCredentials);
                    UserManager.SaveLoginAttempt(view.User, "save");
                    return View("Login", view);

                case LoginResult.UserNotFound:

                    view.ErrorMessage = GetResource(ResourceKeys.InvalidCredentials);
                    UserManager.SaveLoginAttempt(view.User, "save");
                    return View("Login", view);

                case LoginResult.ForceNewPassword:
                    // Lets the POST Password action accept this user id when the new password is
                    // submitted.
                    Session["force-password-user"] = view.User.Id;
                    view.Message = UserManager.GetGeminiPasswordPolicy("", true);
                    return View("ForceNewPassword", view);                    

                // No attempt is recorded for a locked account.
                case LoginResult.AccountLocked:

                    view.ErrorMessage = GetResource(ResourceKeys.AccountLockedError);
                    return View("Login", view);
                    
                case LoginResult.Require2FA:
                    
                    // Only a user with a stored secret gets the code page, with the id kept for
                    // MultiFactorAuth; without one the switch falls through to the final redirect.
                    if (UserManager.Get(user.Id).GetSettings().MFASecret.HasValue())
                    {
                        Session["mfa-user"] = user.Id;
                        return View("MultifactorAuthentication", view);
                    }
                    break;
            }
            // Reached by Success without a local return URL, by Require2FA without a secret, and
            // by results not listed above.
            return Redirect(NextUrl(user.Id));
        }


        /// <summary>
        /// Auth0 callback: swaps the query-string code for tokens with the current URL as redirect
        /// URI, stores the profile as session claims, then matches the user by email.
        /// </summary>
        [HttpGet]
        public void Auth0Login()
        {
            var client = new Auth0Client(GeminiApp.Config.Auth0Domain, GeminiApp.Config.Auth0ClientId, GeminiApp.Config.Auth0ClientSecret);

            var tokenResult = client.ExchangeAuthorizationCodePerAccessToken(Request.QueryString["code"], Request.Url.ToString());

            var userProfile = client.GetUserInfo(tokenResult);

            // These claims go into the session-authentication cookie; user_id falls back to
            // SUserId when UserId is null.
            var evidence = new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("name", userProfile.Name ?? string.Empty),
                new KeyValuePair<string, object>("email", userProfile.Email ?? string.Empty),
                new KeyValuePair<string, object>("family_name", userProfile.FamilyName ?? string.Empty),
                new KeyValuePair<string, object>("gender", userProfile.Gender ?? string.Empty),
                new KeyValuePair<string, object>("given_name", userProfile.GivenName??string.Empty),
                new KeyValuePair<string, object>("nickname", userProfile.Nickname??string.Empty),
                new KeyValuePair<string, object>("picture", userProfile.Picture ?? string.Empty),
                new KeyValuePair<string, object>("user_id", userProfile.UserId ?? userProfile.SUserId),
                new KeyValuePair<string, object>("id_token", tokenResult.IdToken ?? string.Empty),
                new KeyValuePair<string, object>("access_token", tokenResult.AccessToken ?? string.Empty),
            };
            // Created before the user lookup, so an unknown user holds this cookie until the
            // SignOut below.
            FederatedAuthentication.SessionAuthenticationModule.CreateSessionCookie(evidence);

            User user = null;
            
            user = GeminiContext.Users.GetByEmail(userProfile.Email, true); //Our sign-up is based on this field

            if (user == null)
            {
                // The third-party IDP has signed in with the user that doesn't exist in Gemini!
                // Check if Gemini admin allows Self-Registration.

                if (GeminiContext.Config.ShowUserRegistrationLink)
                {
                    // To sign up new users we need to decide first-/lastname/nickname

                    var fullname = (userProfile.GivenName ?? string.Empty) + ' ' + (userProfile.FamilyName ?? string.Empty);
                    // With both name parts missing the join is a single space, which is turned
                    // into an empty name.
                    if (fullname == " ")
                    {
                        fullname = string.Empty;
                    }
                    // Self-registration keys the new user on the Auth0 user id.
                    var result = UserManager.AuthenticateOpenId(Request.ServerVariables["REMOTE_ADDR"], userProfile.UserId ?? userProfile.SUserId, userProfile.Email, fullname, userProfile.Nickname, out user);

                    switch (result)
                    {
                        case LoginResult.Success:

                            Response.Redirect(NextUrl(user.Id));
                            return;

                        case LoginResult.RequiresProfile:
                        case LoginResult.RequiresProfileMatched:

                            HttpSessionManager.Set(true, SessionKey.FirstLogin);
                            // New users still needing a profile land on the dashboard with
                            // FirstLogin set.
                            Response.Redirect("~/dashboard");
                            return;
                    }
                }

                // Reached when self-registration is off or the result is not one of those above:
                // logs the email, removes the session cookie and returns to login.
                LogException(string.Format("Auth0 user: {0} does not exist in Gemini users!", userProfile.Email), string.Format("Auth0 user: {0} does not exist in Gemini users!", userProfile.Email), true);
                FederatedAuthentication.SessionAuthenticationModule.SignOut();
                Response.Redirect("~/login");
                return;
            }

            // Known users are signed in through the session cookie created above;
            // AuthenticationHelper.LogIn is not called on this path.
            Response.Redirect(NextUrl(user.Id));
        }
        #region OpenId Token Implementation classes

        /// <summary>
        /// Property names match the JSON claim names so FromJson can fill them from the id_token
        /// payload.
        /// </summary>
        public class OpenIdToken
        {
            public string openid_id { get; set; }
            public string sub { get; set; }
        }

        /// <summary>
        /// Fields of the token endpoint's JSON reply; only access_token and id_token are read here.
        /// </summary>
        public class TokenResponse
        {
            public string access_token { get; set; }
            public string refresh_token { get; set; }
            public string expires_in { get; set; }
            public string token_type { get; set; }
            public string id_token { get; set; }
        }

        /// <summary>
        /// Fields of the userinfo JSON reply; only email, name and given_name are used for sign-in.
        /// </summary>
        public class GoogleUser
        {
            public string id { get; set; }
            public string email { get; set; }
            public bool verified_email { get; set; }
            public string name { get; set; }
            public string given_name { get; set; }
            public string family_name { get; set; }
            public string link { get; set; }
            public string picture { get; set; }
            public string gender { get; set; }
            public string locale { get; set; }
        }

        #endregion
    }
}
