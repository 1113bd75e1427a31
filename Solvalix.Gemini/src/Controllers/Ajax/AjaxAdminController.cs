/*
 * Serves the admin area's AJAX requests, and every action returns JSON, plain content or a file.
 * Template actions export, duplicate, reload and delete project templates, working with zip files
 * under app_data\templates and the cached template list. Generic tab actions turn a tab and subTab
 * pair into a model builder found by reflection and hand the work to it, and that builder also
 * decides access. The remaining actions read alert email templates, show and save the logo
 * setting, and store per-app permission lists. Request data flows in through route values, the
 * form and uploaded files, and the session records the last admin tab the user viewed.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Unity;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Request validation is off so that form posts holding markup reach these actions, and a zero
    /// duration with no cache location keeps responses from being cached.
    /// </summary>
    [ValidateInput(false), OutputCache(Duration = 0, Location = System.Web.UI.OutputCacheLocation.None, NoStore = false)]
    public class AjaxAdminController : BaseAjaxController
    {
        /// <summary>
        /// Only global admins may export. The template is written into a zip in memory and streamed
        /// back, named after its template key.
        /// </summary>
        public ActionResult ExportTemplate(int templateId)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            InstalledProjectTemplate template = ProjectTemplateManager.Get(templateId);
            
            var exporter = new ProjectTemplateExporter(GeminiContext);

            // The two nulls leave the template's own key and name in place, where
            // DuplicateTemplate passes new ones.
            ZipFile zip = exporter.SaveTemplate(templateId,null,null);
            
            MemoryStream memoryStream = new MemoryStream();

            zip.Save(memoryStream);

            // Saving leaves the stream positioned at its end, so it must be rewound or the file
            // result would send no bytes.
            memoryStream.Seek(0, SeekOrigin.Begin);
            
            return File(memoryStream, "application/zip", template.TemplateKey+".zip");
        }

        /// <summary>
        /// Deletion happens only when no project uses the template. Otherwise a JSON failure with a
        /// message comes back and nothing is removed.
        /// </summary>
        public ActionResult DeleteTemplate(int templateId)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            InstalledProjectTemplate template = GeminiContext.ProjectTemplates.Get(templateId);

            List<ProjectDto> projects = ProjectManager.GetAll().FindAll(p => p.Template.Id == templateId);

            if (projects.Count == 0)
            {
                // The transaction opens before the database delete. The file removals below are
                // not part of it.
                BeginTransaction();
                ProjectTemplateManager.Delete(templateId);

                try
                {
                    // This removes the unpacked template folder, the template zip and the
                    // template's meta image folder, all under the application base directory. Any
                    // exception from them is swallowed, so the action still reports success.
                    System.IO.Directory.Delete(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data\\templates\\", template.TemplateKey), true);
                    System.IO.File.Delete(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data\\templates\\", template.TemplateKey + ".zip"));

                    System.IO.Directory.Delete(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets\\images\\meta\\", template.TemplateKey), true);
                    
                }

                catch { }
            }
            else
            {
                return Json(new JsonResponse { Success = false, Message = "Template is in use by one or more projects", Result = string.Empty });
            }

            return JsonSuccess("");
        }
        /// <summary>
        /// Returns the rendered duplicate dialog as HTML inside the JSON result, for the client to
        /// show before it posts to DuplicateTemplate.
        /// </summary>
        public ActionResult DuplicateTemplatePopup()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }
            
            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = RenderPartialViewToString("~/Views/Admin/Menu/Templates/Editors/DuplicateTemplate.cshtml") } });
        }

        /// <summary>
        /// The new key comes from the "template-key" form field and the display name from
        /// "template-name". The result is the new template's id as a string, or an empty string
        /// when nothing was created, and it is still returned as success.
        /// </summary>
        public ActionResult DuplicateTemplate(int templateId)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            string key = Request.Form["template-key"];
            string name = Request.Form["template-name"];
            Regex r = new Regex("^[a-zA-Z0-9]*$");
            string id = string.Empty;

            // A key passes only if it is non-empty, not already used by any template and made
            // solely of ASCII letters and digits. For example "Scrum2" passes, while "my-key"
            // fails the regex. The regex alone would accept an empty key, so HasValue is what
            // rejects it.
            if (key.HasValue() && !GeminiContext.ProjectTemplates.GetAll().Exists(p => p.TemplateKey == key) && r.IsMatch(key))
            {
                var exporter = new ProjectTemplateExporter(GeminiContext);

                ZipFile zip = exporter.SaveTemplate(templateId, key, name);

                // The copy is written as a zip under the new key into app_data\templates, the
                // folder that DeleteTemplate later cleans up for that key.
                zip.Save(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data\\templates\\", key + ".zip"));

                //re-load templates
                var importer = new ProjectTemplateImporter(GeminiContext);
                importer.LoadTemplates();

                // Meta data is invalidated after the reload so that cached lookups see the new
                // template's data.
                Cache.Meta.Invalidate();

                // The new template's id is found by its key in the cached template list. If the
                // lookup finds nothing, the empty id is returned.
                InstalledProjectTemplate itemp = Cache.ProjectTemplates.Find(t => t.TemplateKey == key);
                
                if (itemp != null)
                {
                    id = itemp.Id.ToString();
                }
                
                Singleton<ScriptManager>.ReInitialize();
            }

            return JsonSuccess(id);
            
        }

        /// <summary>
        /// Re-runs the template import and then invalidates cached meta data, the same refresh that
        /// DuplicateTemplate does after writing a zip.
        /// </summary>
        public ActionResult LoadTemplates()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            var importer = new ProjectTemplateImporter(GeminiContext);
            importer.LoadTemplates();

            Cache.Meta.Invalidate();

            return JsonSuccess("");
        }

        /// <summary>
        /// The comparison ignores case, so "apps" and "APPS" both count. A null tab compares as
        /// less than "Apps" and gives false.
        /// </summary>
        public bool IsApp(string tab)
        {
            return String.Compare(tab, "Apps", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// For the Apps tab the menu is built by hand: two fixed entries for event and timer apps,
        /// then one entry per app that has global configuration. Any other tab renders the partial
        /// view named after the tab.
        /// </summary>
        public ActionResult GetSubMenu(string tab)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }
            string menu = string.Empty;

            if (IsApp(tab)) {

                var menuBuilder = new StringBuilder("<div data-tab='Plugins' class='selected'>Event Apps</div><div data-tab='Timer' class='normal'>Timer Apps</div>");

                string cssClass = "normal";
                
                var appControllers = AppManager.Instance.GetGlobalConfigApps();

                foreach (BaseAppController appController in appControllers)
                {
                    // Each app entry uses the app's guid as its data-tab, and that value comes
                    // back as subTab in GetPage.
                    menuBuilder.AppendFormat("<div data-tab='{0}' class='{2}'>{1}</div>", appController.AppGuid, appController.AppName, cssClass);
                    cssClass = "normal";
                }   

                menu = menuBuilder.ToString();
            }
            else
            {
                menu = RenderPartialViewToString(String.Format("~/Views/Admin/Menu/{0}.cshtml", tab));
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Menu = menu} });
        }

        /// <summary>
        /// Within the Apps tab, any subTab other than Plugins or Timer is taken as an app guid, and
        /// that app renders its own settings page. Every other case builds a model through
        /// GetPageModel and renders the view at Admin/Menu/{tab}/{subTab}.
        /// </summary>
        public ActionResult GetPage(string tab, string subTab)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }
            string page = string.Empty;

            bool isAppTab = IsApp(tab);

            if (isAppTab && String.Compare("Plugins", subTab, StringComparison.InvariantCultureIgnoreCase) != 0 && String.Compare("Timer", subTab, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                page = AppManager.Instance.GetGlobalConfig(this, subTab);
            }
            else
            {
                BaseAdminModel model = GetPageModel(tab, subTab);
                page = RenderPartialViewToString(String.Format("~/Views/Admin/Menu/{0}/{1}.cshtml", tab, subTab), model);
                
            }
            
            // The tab, the subTab and the request's "template" value go into the session after
            // each page load, so the configure screen can return to the last place viewed.
            HttpSessionManager.Set(tab, SessionKey.ConfigureTab);
            HttpSessionManager.Set(subTab, SessionKey.ConfigureSubTab);
            HttpSessionManager.Set(Request["template"], SessionKey.ConfigureTemplate);
            

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Page = page} });
        }

        /// <summary>
        /// Only global admins may resequence. The builder picked by tab and subTab does the
        /// reordering, and its return value is the message.
        /// </summary>
        public ActionResult Resequence(string tab, string subTab)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = builder.Resequence() } });
        }

        /// <summary>
        /// From here on, access is decided by the builder's CanAccess rather than by the global
        /// admin check used above, so each builder sets its own rule.
        /// </summary>
        public ActionResult Editor(string tab, string subTab)
        {
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = builder.Editor() } });
        }

        /// <summary>
        /// When access is denied this action answers with GoAway rather than JSON, since the
        /// response is a file download. The builder supplies the bytes, the file name and the
        /// content type.
        /// </summary>
        public ActionResult Download(string tab, string subTab, int id)
        {
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return GoAway();
            }
            
            string contentType;
            string name;

            byte[] file = builder.Download(id, out name, out contentType);

            return File(file, contentType, name);
        }

        public ActionResult Add(string tab, string subTab)
        {
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }
            // An exception from the builder is logged and returned as a failed JSON response
            // carrying the exception's message.
            try
            {
                return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = builder.Add() } });
            }
            catch(Exception ex)
            {
                GeminiApp.LogException(ex, true, "");

                return Json(new JsonResponse { Success = false, Message = ex.Message, Result = string.Empty });
            }
        }

        public ActionResult SaveData(string tab, string subTab)
        {
            // The transaction is started before the builder is created and before the access
            // check, so it is already open when permission is refused.
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = builder.SaveData() });
        }

        public ActionResult DeleteMessage(string tab, string subTab, int id)
        {
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = builder.DeleteMessage(id) });
        }

        public ActionResult DeleteForm(string tab, string subTab, int id)
        {
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = builder.DeleteForm(id) } });
        }

        public ActionResult DeleteAction(string tab, string subTab, int id)
        {
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = builder.DeleteAction(id) });
        }

        public ActionResult SaveProperty(string tab, string subTab, int? id, string property, string value)
        {
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            // A missing id becomes 0 before being passed on to the builder.
            if (!id.HasValue)
            {
                id = 0;
            }

            // The builder's string is returned as raw content instead of being wrapped in a
            // JsonResponse.
            return Content(builder.SaveProperty(id.Value, property, value));
        }

        public ActionResult GetProperty(string tab, string subTab, int? id, string property)
        {
            BeginTransaction();
            IAdminModelBuilder builder = GetBuilder(tab, subTab);

            if (!builder.CanAccess())
            {
                return JsonNoPermissions();
            }

            // As in SaveProperty, a null id is passed to the builder as 0.
            if (!id.HasValue)
            {
                id = 0;
            }

            return Content(builder.GetProperty(id.Value, property));
        }

        #region Private Functions

        /// <summary>
        /// Constructs a model using [TabSubTabModelBuilder], e.g. AdminStatusModelBuilder
        /// </summary>
        BaseAdminModel GetPageModel(string tab, string subTab)
        {
            // The builder's GetModel result is returned as it is, and GetPage renders it into the
            // subTab's view.
            IAdminModelBuilder builder = GetBuilder(tab, subTab);
            
            BaseAdminModel model = builder.GetModel();

            return model;
        }

        IAdminModelBuilder GetBuilder(string tab, string subTab)
        {
            // The class name is made by joining tab and subTab. For example, tab "Admin" and
            // subTab "Status" give Solvalix.Gemini.Models.Admin.AdminStatusModelBuilder.
            string className = String.Format("Solvalix.Gemini.Models.Admin.{0}{1}ModelBuilder", tab, subTab);

            // The type is created from the executing assembly by name. A name with no matching
            // type makes CreateInstance throw, and a type that does not implement
            // IAdminModelBuilder makes the cast throw.
            IAdminModelBuilder builder = (IAdminModelBuilder)Activator.CreateInstance(Assembly.GetExecutingAssembly().FullName, className).Unwrap();
            // The builder gets this controller so that it can render views and read the current
            // request and user.
            builder.Controller = this;
            return builder;
        }

        string GetView(string tab, string viewname)
        {
            return String.Format("~/Views/Admin/Menu/{0}/Editors/{1}.cshtml", tab, viewname);
        }

        #endregion

        #region Email Templates

        /// <summary>
        /// The template HTML is read from App_data\notifications. A missing file, or any exception
        /// along the way, leaves the message empty, and the action still reports success.
        /// </summary>
        public ActionResult GetEmailTemplate(AlertTemplateType alertType)
        {
            string message = string.Empty;            
            string path = AppDomain.CurrentDomain.BaseDirectory + @"App_data\notifications";
            string templatePath = string.Empty;
            try
            {
                // The file is named after the type's first declared name ("Created", not an alias such as
                // "IssueCreated" that ToString may give for the same number).
                templatePath = path + "\\" + Array.Find(typeof(AlertTemplateType).GetFields(BindingFlags.Public | BindingFlags.Static), f => f.GetValue(null).Equals(alertType)).Name + ".html";

                if (System.IO.File.Exists(templatePath))
                {
                    using (StreamReader sr = new StreamReader(templatePath))
                    {
                        message = sr.ReadToEnd();                        
                    }
                }
            }
            catch (Exception)
            {
            }

            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = message } });
        }

        #endregion

        #region Logo

        /// <summary>
        /// The stored logo setting maps to one of three kinds: an empty value means None,
        /// "gemini.png" in any case means Gemini, and any other value means Custom. This is the
        /// reverse of the mapping in SaveLogoBox.
        /// </summary>
        public ActionResult GetLogoBox()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            LogoModel model = new LogoModel();

            if (Config.Logo.IsEmpty())
            {
                model.Type = LogoModel.LogoType.None;
            }
            else if (Config.Logo.Equals("gemini.png", StringComparison.InvariantCultureIgnoreCase))
            {
                model.Type = LogoModel.LogoType.Gemini;
            }
            else
            {
                model.Type = LogoModel.LogoType.Custom;
            }
            
            return Json(new JsonResponse { Success = true, Message = "", Result = new { Message = RenderPartialViewToString("~/Views/Admin/Logo.cshtml", model) } });
        }

        public ActionResult SaveLogoBox(string logo)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            // An empty input becomes "none", which matches neither branch below and so ends up as
            // an empty setting, shown as None by GetLogoBox.
            if (logo.IsEmpty())
            {
                logo = "none";
            }

            if (logo.Equals("gemini", StringComparison.InvariantCultureIgnoreCase))
            {
                logo = "gemini.png";
            }
            else if (logo.Equals("custom", StringComparison.InvariantCultureIgnoreCase))
            {
                // The first uploaded file is saved under assets/images/logo using the attachment's
                // short file name, and that name becomes the stored setting.
                logo = (new BaseAttachment { Name = Request.Files[0].FileName}).ShortFileName;
                Request.Files[0].SaveAs(Server.MapPath("~/assets/images/logo/" + logo));
            }
            else
            {
                logo = string.Empty;
            }

            var config = GeminiApp.Container.Resolve<Solvalix.Gemini.Contracts.IConfiguration>();

            // The configuration is fetched twice, once as the before-state handed to the event
            // dispatcher and once as the item to change.
            var oldConfig = config.Get();

            var item = config.Get();
            
            item.Logo = logo;
            
            // The before-update event receives the item with its new logo. The value persisted
            // below is built from the local logo variable, not from the item the event returns.
            item = GeminiEventDispatcher.Instance.BeforeUpdated(UserContext.User.Entity, item, oldConfig);
            
            var entity = new Solvalix.Gemini.Commons.System.ConfigurationItem
            {
                SettingId = GeminiConfigurationOption.Logo.ToString(),
                SettingValue = logo
            };

            // The new value is persisted first, then copied into the in-memory Config, and only
            // then is the after-update event raised with Config and the old state.
            config.Update(entity);
            
            Config.Logo = logo;
            
            GeminiEventDispatcher.Instance.AfterUpdated(UserContext.User.Entity, Config, oldConfig);
            
            return Json(new JsonResponse { Success = true, Message = "", Result = new { Logo = logo } });
        }

        #endregion

        #region AppSecurity

        /// <summary>
        /// Only global admins may call this. When the app has no permission record, one is created
        /// from the lists given. Otherwise all five lists on the existing record are replaced, so
        /// any list left out of the request is stored as whatever the binder produced for it.
        /// </summary>
        public ActionResult SaveAppPermissions(string appGuid, List<int> projects, List<int> canViewAppGroups, List<int> canCreateAppGroups, List<int> canEditAppGroups, List<int> canDeleteAppGroups)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                return JsonNoPermissions();
            }

            var permission = PermissionSetManager.GetAppPermissions(appGuid);

            if (permission == null)
            {
                PermissionSetManager.CreateAppPermissions(new AppPermissions
                {
                    AppGuid = appGuid,
                    Projects = projects,
                    ViewGroups = canViewAppGroups,
                    CreateGroups = canCreateAppGroups,
                    EditGroups = canEditAppGroups,
                    DeleteGroups = canDeleteAppGroups
                });
            }
            else
            {
                permission.Projects = projects;
                permission.ViewGroups = canViewAppGroups;
                permission.CreateGroups = canCreateAppGroups;
                permission.EditGroups = canEditAppGroups;
                permission.DeleteGroups = canDeleteAppGroups;
                PermissionSetManager.UpdateAppPermissions(permission);
            }

            return JsonSuccess();
        }

        #endregion
    }
}
