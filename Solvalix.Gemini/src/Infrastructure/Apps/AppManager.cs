/*
 * Finds packaged extensions ("apps") stored as zip archives in the site's app_data\apps folder,
 * unpacks them, loads their assemblies by reflection and sorts the types it finds into widget
 * lists, MVC and Web API routes, event listeners, enquiry pre/post processors and Quartz timer
 * jobs. All of this runs once, inside the locked first access to Instance: read the connection
 * string, start the scheduler, take out the last route, load the apps, then add a catch-all 404
 * route and schedule the built-in jobs. Later requests call the Caption, Show and Markup methods.
 * Each looks up a stored controller prototype, creates a fresh copy through Create and renders its
 * WidgetResult through TheResult. The scheduling methods all share one scheduler and name jobs by
 * app GUID.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models.Admin;
using Elmah;
using NHibernate.Cfg.ConfigurationSchema;
using Quartz;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Validation;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using System.Web.Routing;
using WebActivatorEx;
using System.Xml;
using Solvalix.Gemini.Extensibility;
using Swashbuckle.Application;
using System.Drawing;
using System.Net.Http.Formatting;
using System.Drawing.Imaging;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure.TimerJobs;
using Unity;
using Unity.Lifetime;
using Ionic.Zip;
using System.Threading;
using Quartz.Impl.Matchers;
using Unity.Resolution;
using Solvalix.Gemini.Commons.System;
using Solvalix.Foundation.Commons;

namespace Solvalix.Gemini.Infrastructure.Apps
{
    /// <summary>
    /// Process-wide registry of loaded apps. As an IRegisteredObject it gets a Stop call from the
    /// hosting environment, and Stop shuts down the scheduler and unregisters the object.
    /// </summary>
    public class AppManager : IRegisteredObject
    {
        /// <summary>
        /// Declared volatile so that the double-checked test in Instance never sees a reference to
        /// an object whose constructor has not finished.
        /// </summary>
        static volatile AppManager _instance;

        /// <summary>
        /// Controller prototypes that LoadApp sorts by AppType: ItemAttribute goes here,
        /// ContentItem goes to the next list. The request methods never render a prototype
        /// directly; they clone it through Create.
        /// </summary>
        List<BaseAppController> _itemPaneAttributeWidgets;
        List<BaseAppController> _itemContentWidgets;

        /// <summary>
        /// Holds every BaseAppController whose AppRequiresConfigScreenAttribute is enabled, plus
        /// every Global app. A Global controller is therefore in both this list and _pageWidgets.
        /// </summary>
        List<BaseAppController> _globalConfigWidgets;
        /// <summary>
        /// One instance per IWidgetImportField type found, with AppId and DebugMode copied from the
        /// owning app's manifest.
        /// </summary>
        List<IWidgetImportField> _importWidgets;

        /// <summary>
        /// Prototypes for AppTypeEnum.Global controllers. PageWidgetsCaption, PageWidgetsContent
        /// and GetPageApp search this list.
        /// </summary>
        List<BaseAppController> _pageWidgets;

        /// <summary>
        /// Listeners returned by GeminiEventDispatcher.LoadPlugins. The two processor lists hold
        /// every processor found; the public getters filter them by the enabled flags in
        /// Config.Plugins when asked.
        /// </summary>
        List<IGeminiListener> _plugins;
        List<IEnquiryPreProcess> _breezePreProcess;
        List<IEnquiryPostProcess> _breezePostProcess;
        /// <summary>
        /// Maps a controller type name, minus any trailing "controller", to its Type.
        /// Dictionary.Add throws on a repeated key, and LoadApp's per-interface catch logs that.
        /// </summary>
        Dictionary<String, Type> _controllers;
        /// <summary>
        /// Parsed manifests, one per AppId. TheResult, ReadTemplate, GetAppUrl and GetAppName
        /// search it to build paths and names.
        /// </summary>
        List<App> _apps;
        /// <summary>
        /// Holds two kinds of string: assembly full names, which CurrentDomain_AssemblyResolve
        /// matches, and dll file names, which LoadApp checks so it does not load the same file
        /// twice.
        /// </summary>
        List<String> _loadedAssemblies;
        /// <summary>
        /// Gets one entry per controller type found, so an assembly with several controllers is
        /// listed more than once.
        /// </summary>
        List<Assembly> _viewAssemblies;
        /// <summary>
        /// Lock object for creating the singleton in Instance.
        /// </summary>
        static object _syncRoot = new Object();
        /// <summary>
        /// Taken from the NHibernate configuration in Instance and given to each IWidget through
        /// SetConnectionString.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// The single Quartz scheduler. Every job key here is an app GUID or a GetAppNavJobKey
        /// value. Stop sets it back to null.
        /// </summary>
        private IScheduler _scheduler;

        internal List<string> _executingTimerApps;
        /// <summary>
        /// One prototype per ITimerJob type. TestTimerApp and RescheduleJob find entries by
        /// AppGuid, and GetTimerApps returns a copy.
        /// </summary>
        private List<ITimerJob> _timerApps;

        /// <summary>
        /// Virtual URL form of the apps folder, used to build browser URLs in GetAppUrl and
        /// GetAppDirectoryUrl.
        /// </summary>
        static readonly string AppDirectoryUrl = "~/app_data/apps/";
        /// <summary>
        /// Path relative to the site root. Joined with BaseDirectory below, and used on its own to
        /// build "~/" template paths.
        /// </summary>
        static readonly string AppsDirectoryRaw = @"app_data\apps\";
        /// <summary>
        /// Absolute path of the apps folder. LoadApps reads zip files from here and LoadApp
        /// extracts each app into a "&lt;PathSafeName&gt;-&lt;AppId&gt;" subfolder of it.
        /// </summary>
        static readonly string AppsDirectory = AppDomain.CurrentDomain.BaseDirectory + AppsDirectoryRaw;
        /// <summary>
        /// Folder of built-in item templates, read by the parameterless-widget ReadTemplate
        /// overload.
        /// </summary>
        static readonly string ViewsDirectory = @"\views\item\Templates\";
        /// <summary>
        /// Target roots for static files copied out of app archives. LoadApp adds the AppId as a
        /// subfolder, e.g. assets\styles\apps\&lt;AppId&gt; for a .css entry.
        /// </summary>
        static readonly string CSSDirectory = AppDomain.CurrentDomain.BaseDirectory + @"assets\styles\apps\";
        static readonly string JSDirectory = AppDomain.CurrentDomain.BaseDirectory + @"assets\scripts\apps\";
        static readonly string ImagesDirectory = AppDomain.CurrentDomain.BaseDirectory + @"assets\images\apps\";
        static readonly string AssetsDirectory = AppDomain.CurrentDomain.BaseDirectory + @"assets\apps\";

        /// <summary>
        /// Prefix for per-card report job keys. GetAppNavJobKey appends "_" and the card id.
        /// </summary>
        public static String AppNavReportGUID = "E65B3B90-56E9-499D-95DB-E721AD342666";

        /// <summary>
        /// Private, so that the only way to get an instance is the Instance property.
        /// </summary>
        AppManager()
        {
            _apps = new List<App>();

            _itemPaneAttributeWidgets = new List<BaseAppController>();
            _itemContentWidgets = new List<BaseAppController>();

            _pageWidgets = new List<BaseAppController>();

            _plugins = new List<IGeminiListener>();
            _breezePostProcess = new List<IEnquiryPostProcess>();
            _breezePreProcess = new List<IEnquiryPreProcess>();

            _globalConfigWidgets = new List<BaseAppController>();
            _importWidgets = new List<IWidgetImportField>();
            _controllers = new Dictionary<String, Type>();
            _loadedAssemblies = new List<String>();
            _viewAssemblies = new List<Assembly>();

            _executingTimerApps = new List<string>();
            _timerApps = new List<ITimerJob>();
        }

        /// <summary>
        /// Goes through _instance rather than this. It is only called from Instance after _instance
        /// has been assigned, and both refer to the same object.
        /// </summary>
        void RegisterAssemblyResolve()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(_instance.CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Called by the runtime when it cannot bind an assembly by name. If the requested full
        /// name was recorded while loading apps, it returns the matching assembly already in the
        /// AppDomain, so types in app dlls loaded with LoadFrom can be bound. An unrecorded name
        /// returns null. A recorded name with no loaded match makes First throw
        /// InvalidOperationException.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var found = _loadedAssemblies.Find(a => a == args.Name);

            if (found != null)
            {
                return AppDomain.CurrentDomain.GetAssemblies().First(a => a.FullName == args.Name);
            }

            return null;
        }

        /// <summary>
        /// Lazily builds and fully sets up the singleton under _syncRoot. The outer null test skips
        /// the lock after setup, and the inner one stops two threads that both passed the outer
        /// test from building it twice.
        /// </summary>
        public static AppManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            // Assigned before setup finishes, so code reached later in this block
                            // that uses _instance gets the object being set up.
                            _instance = new AppManager();

                            // Reads the "hibernate-configuration" section, takes its
                            // connection.connection_string_name property and looks that name up in
                            // the connectionStrings section. If either the section or the name is
                            // missing, an exception is thrown here.
                            _instance._connectionString = ConfigurationManager.ConnectionStrings[((HibernateConfiguration)ConfigurationManager.GetSection("hibernate-configuration")).SessionFactory.Properties["connection.connection_string_name"]].ConnectionString;

                            // Gives the same connection string to SQLService and sets the log
                            // service's logger before any app code runs.
                            SQLService.Instance.ConnectionString = _instance._connectionString;
                            LogService.Logger = GeminiApp.LogManager();

                            // get a reference to the scheduler
                            ISchedulerFactory schedulerFactory = new Quartz.Impl.StdSchedulerFactory();
                            // GetScheduler returns a Task, and .Result blocks until the scheduler
                            // exists. Start lets triggers fire, including the ones added further
                            // down.
                            _instance._scheduler = schedulerFactory.GetScheduler().Result;
                            _instance._scheduler.Start();

                            // In medium trust no app is loaded and the route table is left as it
                            // is. The built-in jobs below are still scheduled.
                            if (!GeminiApp.Config.MediumTrust)
                            {
                                //Here the default MvcRoute is being replaced with empty so that any route could be added
                                //Default route would be pointed to latest created ErrorController
                                RouteBase defaultRoute = RouteTable.Routes[RouteTable.Routes.Count - 1];
                                // The order is what lets app routes match: the last route is
                                // removed first, LoadApps then adds the app routes, and the
                                // catch-all "{*url}" route is added last. Routes are matched in
                                // table order, so a catch-all added earlier would hide every app
                                // route after it.
                                RouteTable.Routes.Remove(defaultRoute);

                                // The resolver has to be in place before LoadApps, because
                                // reflecting over types in LoadFrom-loaded dlls can ask for
                                // assemblies that only the resolver can supply.
                                _instance.RegisterAssemblyResolve();
                                _instance.LoadApps();

                                //Adding 404 route at end so plugin routes work
                                RouteTable.Routes.MapRoute("404-PageNotFound", "{*url}", new { controller = "Error", action = "Error404" });
                            }

                            // Each built-in job is set up in its own try block, so one failure
                            // does not stop the others or the singleton from being created. The
                            // first two blocks discard their exceptions; the report block logs its
                            // exception.
                            try
                            {
                                var data = new JobDataMap();
                                // Every scheduled timer job runs as TimerJobManager. The worker
                                // type it should run is passed in the job data map under "job".
                                data.Add("job", typeof(ProductUpdateWorker));
                                // The job is named by the worker's APPID, so later PauseJob,
                                // ResumeJob or KickTimerApp calls with that id reach this job.
                                var job = JobBuilder.Create(typeof(TimerJobManager)).WithIdentity(ProductUpdateWorker.APPID).UsingJobData(data).Build();

                                // Adds the job with its recurring trigger, built by GetJobTrigger
                                // from the worker's interval settings.
                                _instance._scheduler.ScheduleJob(job, _instance.GetJobTrigger(new ProductUpdateWorker().GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore)));

                                // Adds a second trigger that fires once: repeat count 0, starting
                                // now. The job then runs straight away at startup instead of
                                // waiting a full interval.
                                var trigger = TriggerBuilder.Create().StartNow().WithDailyTimeIntervalSchedule(a =>
                                {
                                    a.WithRepeatCount(0);
                                    a.WithIntervalInSeconds(1);
                                }).ForJob(job).Build();

                                _instance._scheduler.ScheduleJob(trigger);

                            }
                            catch { }

                            try
                            {
                                var data = new JobDataMap();
                                data.Add("job", typeof(WebNodeWorker));
                                // Uses a fixed key and has no one-shot trigger, so its first run
                                // comes at the first firing of the recurring trigger.
                                var job = JobBuilder.Create(typeof(TimerJobManager)).WithIdentity("9382B193-C3F4-4CBF-A2DE-0499FC690091").UsingJobData(data).Build();

                                _instance._scheduler.ScheduleJob(job, _instance.GetJobTrigger(new WebNodeWorker().GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore)));
                            }
                            catch { }

                            try
                            {
                                // Sets up the schedules for navigation-card reports unless the
                                // config flag turns this off. The empty using block disposes the
                                // manager's cache as soon as the schedule setup is done.
                                if (!GeminiApp.Config.StopScheduleReportsOnStartup)
                                {
                                    var manager = GeminiApp.GetManager<NavigationCardsManager>(GeminiApp.GetSystemAccount());
                                    manager.SetUpAppNavSchedule();
                                    using (manager.Cache) { }
                                }
                            }
                            catch (Exception ex)
                            {
                                GeminiApp.LogException(ex);
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Parses an app manifest. The root element must be "app", and guid, name, description, the
        /// three version parts, publisher and released must all be present and non-empty; if any is
        /// missing or empty it returns null. javascript, debug and assets are optional. The
        /// StreamReader is disposed, which also closes the stream passed in.
        /// </summary>
        App ExtractAppManifest(Stream manifest)
        {
            string xml = null;

            using (TextReader reader = new StreamReader(manifest))
            {
                xml = reader.ReadToEnd();
            }

            XmlDocument xmlDocument = new XmlDocument();
            // Malformed XML makes LoadXml throw. The exception leaves LoadApp, and LoadApps logs
            // it and moves on to the next archive.
            xmlDocument.LoadXml(xml);

            var guid = xmlDocument.DocumentElement.SelectSingleNode("/app/guid");
            var name = xmlDocument.DocumentElement.SelectSingleNode("/app/name");
            var description = xmlDocument.DocumentElement.SelectSingleNode("/app/description");
            var majorVersion = xmlDocument.DocumentElement.SelectSingleNode("/app/version-major");
            var minorVersion = xmlDocument.DocumentElement.SelectSingleNode("/app/version-minor");
            var patchVersion = xmlDocument.DocumentElement.SelectSingleNode("/app/version-patch");
            var publisher = xmlDocument.DocumentElement.SelectSingleNode("/app/publisher");
            var released = xmlDocument.DocumentElement.SelectSingleNode("/app/released");
            var javascript = xmlDocument.DocumentElement.SelectSingleNode("/app/javascript");
            var debug = xmlDocument.DocumentElement.SelectSingleNode("/app/debug");
            var assets = xmlDocument.DocumentElement.SelectSingleNode("/app/assets");

            if (guid == null || !guid.InnerText.HasValue())
            {
                return null;
            }

            if (name == null || !name.InnerText.HasValue())
            {
                return null;
            }

            if (description == null || !description.InnerText.HasValue())
            {
                return null;
            }

            if (majorVersion == null || !majorVersion.InnerText.HasValue())
            {
                return null;
            }

            if (minorVersion == null || !minorVersion.InnerText.HasValue())
            {
                return null;
            }

            if (patchVersion == null || !patchVersion.InnerText.HasValue())
            {
                return null;
            }

            if (publisher == null || !publisher.InnerText.HasValue())
            {
                return null;
            }

            if (released == null || !released.InnerText.HasValue())
            {
                return null;
            }

            // The guid text becomes the AppId that every other lookup in this class uses.
            App app = new App(guid.InnerText);

            app.Name = name.InnerText;
            app.Description = description.InnerText;
            // Version parts are stored as integers so LoadApp can compare them as numbers.
            // Compared as text, "10" would sort before "9".
            app.VersionMajor = majorVersion.InnerText.ToInt();
            app.VersionMinor = minorVersion.InnerText.ToInt();
            app.VersionPatch = patchVersion.InnerText.ToInt();
            app.Publisher = publisher.InnerText;
            // released must be an xsd dateTime string; any other form makes XmlConvert throw
            // FormatException.
            app.ReleaseDate = XmlConvert.ToDateTime(released.InnerText, XmlDateTimeSerializationMode.Utc);
            // With no javascript element the app gets an empty file name instead of null.
            app.JavascriptFile = javascript == null ? String.Empty : javascript.InnerText;

            if (debug != null)
            {
                app.Debug = debug.InnerText.ToBool();
            }

            if (assets != null && assets.InnerText.HasValue())
            {
                // Turns the comma list into lower-case extensions that start with a dot. For
                // example, "pdf,.TXT" gives ".pdf" and ".txt", the same form LoadApp checks when
                // it routes extracted files to the assets folder.
                string [] items = assets.InnerText.Split(new char [] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in items)
                {
                    var itemTemp = item;

                    if (!itemTemp.StartsWith("."))
                    {
                        itemTemp = '.' + item;
                    }

                    app.Assets.Add(itemTemp.ToLowerInvariant());
                }
            }

            return app;
        }

        /// <summary>
        /// Installs one app archive. It reads the first ".manifest" entry, decides whether to
        /// extract the archive to disk, clears old prototypes if this AppId was already loaded,
        /// then loads each new top-level dll in the app folder and registers its types. The archive
        /// stays open until the end of the method, so entries can be extracted again.
        /// </summary>
        private void LoadApp(String fileName)
        {
            Stream manifestStream = null;

            using (ZipFile zip = ZipFile.Read(fileName))
            {
                foreach (ZipEntry entry in zip)
                {
                    // The match ignores case and takes the first entry ending in ".manifest",
                    // wherever it sits in the archive.
                    if (entry.FileName.ToLower().EndsWith(".manifest"))
                    {
                        manifestStream = new MemoryStream();
                        entry.Extract(manifestStream);
                        // The stream is rewound so that ExtractAppManifest reads from the start of
                        // the extracted bytes.
                        manifestStream.Seek(0, SeekOrigin.Begin);
                        break;
                    }
                }

                // An archive with no manifest, or with a manifest that fails validation, is
                // skipped without logging.
                if (manifestStream == null)
                {
                    return;
                }

                var app = ExtractAppManifest(manifestStream);

                if (app == null)
                {
                    return;
                }
                // determine if we should extract the contents of the app
                var dynamicPathName = String.Format("{0}{1}-{2}", AppsDirectory, app.PathSafeName, app.AppId);
                // The target folder is "<AppsDirectory><PathSafeName>-<AppId>". Extraction is
                // needed when the app is in debug mode, when that folder has no app.manifest, or
                // when the version in the archive is newer than the one on disk.
                var extractContents = false;

                // if the app is debug mode, or the manifest file doesn't exist
                if (app.Debug || !File.Exists(dynamicPathName + @"\app.manifest"))
                {
                    extractContents = true;
                }
                else // determine if the app being loaded is newer than the one on disk
                {
                    // Compares versions by major, then minor, then patch. For example, disk 2.3.9
                    // against archive 2.4.0: the majors are equal and minor 3 < 4, so the archive
                    // is extracted. Equal or lower versions are not extracted, and neither is
                    // anything when the manifest on disk does not parse.
                    using (var appManifestFile = File.Open(dynamicPathName + @"\app.manifest", FileMode.Open))
                    {
                        var existingApp = ExtractAppManifest(appManifestFile);

                        if (existingApp != null)
                        {
                            if (existingApp.VersionMajor < app.VersionMajor ||
                                (existingApp.VersionMajor == app.VersionMajor && existingApp.VersionMinor < app.VersionMinor) ||
                                (existingApp.VersionMajor == app.VersionMajor && existingApp.VersionMinor == app.VersionMinor && existingApp.VersionPatch < app.VersionPatch))
                            {
                                // application on disk is older than the one we are attempting to load
                                extractContents = true;
                            }
                        }
                    }
                }

                // extract the contents of the app
                if (extractContents)
                {
                    // Every entry is first extracted into the app folder, overwriting older files.
                    // Each non-directory entry is then extracted a second time into one of the
                    // shared asset roots, in a subfolder named by AppId.
                    Directory.CreateDirectory(dynamicPathName);

                    foreach (ZipEntry entry in zip)
                    {
                        entry.Extract(dynamicPathName, ExtractExistingFileAction.OverwriteSilently);

                        if (!entry.IsDirectory)
                        {
                            var ext = FileHelper.GetFileExtension(entry.FileName);
                            var contentType = ContentHelper.GetFileContentType(ext);

                            string extractPath = null;

                            // First match wins: extensions the manifest lists as assets, then
                            // image, JavaScript and CSS content types. For example, with assets
                            // ".pdf", guide.pdf goes to assets\apps\<AppId>. Files that match none
                            // of these stay only in the app folder.
                            if (app.Assets.Contains(ext.ToLowerInvariant()))
                            {
                                extractPath = string.Format(@"{0}{1}", AssetsDirectory, app.AppId);
                            }
                            else if (ContentHelper.IsImageContentType(contentType))
                            {
                                extractPath = string.Format(@"{0}{1}", ImagesDirectory, app.AppId);
                            }
                            else if (ContentHelper.IsJavascriptContentType(contentType))
                            {
                                extractPath = string.Format(@"{0}{1}", JSDirectory, app.AppId);
                            }
                            else if (ContentHelper.IsCssContentType(contentType))
                            {
                                extractPath = string.Format(@"{0}{1}", CSSDirectory, app.AppId);
                            }

                            if (extractPath.HasValue())
                            {
                                if (!Directory.Exists(extractPath))
                                {
                                    Directory.CreateDirectory(extractPath);
                                }

                                entry.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }
                    }
                }

                // When this AppId is already registered, its controller prototypes are removed
                // from the four widget lists so the loop below adds fresh ones. The manifest list
                // still has a single entry, because the add at the end only runs when no match was
                // found.
                var prevApp = _apps.Find(a => a.AppId == app.AppId);

                if (prevApp != null)
                {
                    prevApp = app;
                    _itemPaneAttributeWidgets.RemoveAll(i => i.AppGuid == app.AppId);
                    _itemContentWidgets.RemoveAll(i => i.AppGuid == app.AppId);
                    _pageWidgets.RemoveAll(i => i.AppGuid == app.AppId);
                    _globalConfigWidgets.RemoveAll(i => i.AppGuid == app.AppId);
                }

                var dir = new DirectoryInfo(dynamicPathName);

                // GetFiles with a pattern searches only the top level of the app folder, so dlls
                // in subfolders are not loaded.
                var files = dir.GetFiles("*.dll");

                foreach (var dll in files)
                {
                    // Skips any dll whose file name was recorded earlier. A file name is loaded
                    // once per process, even if a later app ships a file with the same name.
                    if (_loadedAssemblies.Find(a => a == dll.Name) == null)
                    {
                        Assembly assembly = null;

                        try
                        {
                            // BadImageFormatException, for example from a native dll, is skipped
                            // without logging. Any other load failure is logged with the app name,
                            // and the loop moves on to the next dll.
                            assembly = Assembly.LoadFrom(dll.FullName);
                        }
                        catch (BadImageFormatException)
                        {
                            continue;
                        }
                        catch (Exception ex)
                        {
                            GeminiApp.LogException(ex, false, "Error Loading App:" + app.Name);
                            continue;
                        }

                        Boolean loadedAssembly = false;

                        // GetTypes can throw when a type in the dll cannot be loaded. Nothing in
                        // this loop catches that, so it leaves LoadApp and LoadApps logs it for
                        // the archive.
                        var types = assembly.GetTypes();

                        foreach (var type in types)
                        {
                            // IsAbstract is also true for interfaces, so interfaces and abstract
                            // classes are never instantiated.
                            if (type.IsAbstract)
                            {
                                continue;
                            }

                            var interfaces = type.GetInterfaces();

                            // Every interface of the type is checked on its own. A type that
                            // implements several recognized interfaces goes through each matching
                            // branch and is instantiated once per branch.
                            foreach (var intf in interfaces)
                            {
                                // A failure while handling one interface is logged, and the loop
                                // moves on to the type's next interface.
                                try
                                {
                                    IWidget widget = null;

                                    // IWidget
                                    if (intf.Equals(typeof(IWidget)))
                                    {
                                        // Needs a public parameterless constructor. The widget is
                                        // tagged with the AppId, gets a new GUID as ControlId if
                                        // it has none, and defaults to the right-hand position
                                        // with an unknown element. Further down it receives the
                                        // connection string and is added to app.Widgets.
                                        widget = (IWidget)Activator.CreateInstance(type);
                                        widget.AppId = app.AppId;

                                        if (!widget.ControlId.HasValue())
                                        {
                                            widget.ControlId = Guid.NewGuid().ToString();
                                        }

                                        if (widget.Location == null)
                                        {
                                            widget.Location = new WidgetLocation(Position.Right, LocationElement.Unknown);
                                        }
                                    }
                                    else if (intf.Equals(typeof(IController)))
                                    {
                                        // Turns the type name into the controller name, e.g.
                                        // "ReportsController" becomes "Reports". The suffix test
                                        // ignores case.
                                        var name = type.Name;

                                        if (name.ToLower().EndsWith("controller"))
                                        {
                                            name = name.Substring(0, name.Length - "controller".Length);
                                        }

                                        _controllers.Add(name, type);

                                        // Walks the base-class chain until it meets
                                        // BaseAppController or BaseApiAppController, and stops
                                        // there. A controller deriving from neither is only added
                                        // to _controllers.
                                        var ctrlType = type.BaseType;

                                        while (ctrlType != null)
                                        {
                                            // BaseAppController
                                            if (ctrlType.Equals(typeof(BaseAppController)))
                                            {
                                                // This instance becomes the shared prototype. It is
                                                // initialized once with the current user, Gemini
                                                // context and cache, and request methods later clone
                                                // it through Create.
                                                var ctrl = (BaseAppController)Activator.CreateInstance(type);

                                                ctrl.AppDebugMode = app.Debug;
                                                ctrl.AppInitialize(new WidgetArguments(GeminiApp.UserContext(), GeminiApp.GeminiContext(), GeminiApp.Cache(), null));

                                                // Only these three app types are stored as widgets.
                                                // For any other AppType, including Action, the
                                                // controller is used only for routes.
                                                switch (ctrl.AppType)
                                                {
                                                    case AppTypeEnum.ContentItem:
                                                        _itemContentWidgets.Add(ctrl);
                                                        break;

                                                    case AppTypeEnum.ItemAttribute:
                                                        _itemPaneAttributeWidgets.Add(ctrl);
                                                        break;

                                                    case AppTypeEnum.Global:
                                                        _pageWidgets.Add(ctrl);
                                                        break;
                                                }

                                                var globalAttr = type.GetCustomAttributes(typeof(AppRequiresConfigScreenAttribute), true).FirstOrDefault() as AppRequiresConfigScreenAttribute;

                                                // An enabled config-screen attribute or a Global app
                                                // type puts the controller on the global
                                                // configuration list as well.
                                                if ((globalAttr != null && globalAttr.Enabled) || ctrl.AppType == AppTypeEnum.Global)
                                                {
                                                    _globalConfigWidgets.Add(ctrl);
                                                }

                                                // Maps a route for each method marked with a
                                                // non-empty AppUrl. For example, with AppKey
                                                // "timesheet" and Url "save", an Action app gets the
                                                // Web API route "api/apps/timesheet/save". Any other
                                                // app type gets two MVC routes:
                                                // "{container}/{id}/apps/timesheet/save", where id
                                                // is 1 to 10 digits, and "apps/timesheet/save".
                                                foreach (var m in type.GetMethods().Where(m => m.GetCustomAttributes(typeof(AppUrlAttribute), true).Length > 0))
                                                {
                                                    var urlatt = m.GetCustomAttributes(typeof(AppUrlAttribute), true).FirstOrDefault() as AppUrlAttribute;

                                                    if (urlatt != null && urlatt.Url.HasValue())
                                                    {
                                                        if (ctrl.AppType == AppTypeEnum.Action)
                                                        {
                                                            // The controller value is the type name with every
                                                            // "Controller" removed, ignoring case, and the
                                                            // action is the method name.
                                                            RouteTable.Routes.MapHttpRoute(null, "api/apps/" + ctrl.AppKey + '/' + urlatt.Url, new { controller = type.Name.ReplaceIgnoreCase("Controller", String.Empty), action = m.Name });
                                                        }
                                                        else
                                                        {
                                                            RouteTable.Routes.MapRoute(null, "{container}/{id}/apps/" + ctrl.AppKey + '/' + urlatt.Url, new { controller = type.Name.ReplaceIgnoreCase("Controller", String.Empty), action = m.Name }, new { id = @"\d{1,10}" });
                                                            RouteTable.Routes.MapRoute(null, "apps/" + ctrl.AppKey + '/' + urlatt.Url, new { controller = type.Name.ReplaceIgnoreCase("Controller", String.Empty), action = m.Name });
                                                        }
                                                    }
                                                }

                                                // After the attribute routes, the controller can add
                                                // its own routes. The assembly is then recorded as a
                                                // view assembly.
                                                ctrl.RegisterRoutes(RouteTable.Routes);
                                                _viewAssemblies.Add(assembly);

                                                // Ends the base-class walk, so the loop does not go
                                                // on to test further base classes.
                                                break;
                                            }

                                            // BaseApiAppController
                                            else if (ctrlType.Equals(typeof(BaseApiAppController)))
                                            {
                                                // The route key comes from AppAttribute. Without
                                                // that attribute no AppUrl routes are mapped, but
                                                // the controller is still created below so its
                                                // RegisterRoutes can run.
                                                var ctrl2 = type.GetCustomAttributes(typeof(AppAttribute), true).FirstOrDefault() as AppAttribute;

                                                if (ctrl2 != null)
                                                {
                                                    foreach (var m in type.GetMethods().Where(m => m.GetCustomAttributes(typeof(AppUrlAttribute), true).Length > 0))
                                                    {
                                                        var urlatt = m.GetCustomAttributes(typeof(AppUrlAttribute), true).FirstOrDefault() as AppUrlAttribute;

                                                        if (urlatt != null && urlatt.Url.HasValue())
                                                        {
                                                            RouteTable.Routes.MapHttpRoute(null, "api/apps/" + ctrl2.AppKey + '/' + urlatt.Url, new { controller = type.Name.ReplaceIgnoreCase("Controller", String.Empty), action = m.Name });
                                                        }
                                                    }
                                                }

                                                // Made only to run RegisterRoutes; it is not kept in
                                                // any list.
                                                var ctrl = (BaseApiAppController)Activator.CreateInstance(type);

                                                ctrl.AppDebugMode = app.Debug;

                                                ctrl.RegisterRoutes(RouteTable.Routes);
                                                _viewAssemblies.Add(assembly);

                                                break;
                                            }

                                            ctrlType = ctrlType.BaseType;
                                        }
                                    }
                                    else if (intf.Equals(typeof(IHttpController)))
                                    {
                                        // Same naming rule and dictionary as the IController
                                        // branch. A type implementing both interfaces therefore
                                        // makes this Add throw, and the catch logs it.
                                        var name = type.Name;

                                        if (name.ToLower().EndsWith("controller"))
                                        {
                                            name = name.Substring(0, name.Length - "controller".Length);
                                        }

                                        _controllers.Add(name, type);
                                        var ctrlType = type.BaseType;

                                        while (ctrlType != null)
                                        {
                                            // BaseApiAppController
                                            if (ctrlType.Equals(typeof(BaseApiAppController)))
                                            {
                                                // Web API controllers reached here only get their
                                                // AppUrl routes and a view-assembly entry. No
                                                // instance is created, and RegisterRoutes is not
                                                // called.
                                                var ctrl = type.GetCustomAttributes(typeof(AppAttribute), true).FirstOrDefault() as AppAttribute;

                                                if (ctrl != null)
                                                {
                                                    foreach (var m in type.GetMethods().Where(m => m.GetCustomAttributes(typeof(AppUrlAttribute), true).Length > 0))
                                                    {
                                                        var urlatt = m.GetCustomAttributes(typeof(AppUrlAttribute), true).FirstOrDefault() as AppUrlAttribute;

                                                        if (urlatt != null && urlatt.Url.HasValue())
                                                        {
                                                            RouteTable.Routes.MapHttpRoute(null, "api/apps/" + ctrl.AppKey + '/' + urlatt.Url, new { controller = type.Name.ReplaceIgnoreCase("Controller", String.Empty), action = m.Name });
                                                        }
                                                    }
                                                }

                                                _viewAssemblies.Add(assembly);

                                                break;
                                            }

                                            ctrlType = ctrlType.BaseType;
                                        }
                                    }
                                    else if (intf.Equals(typeof(IAppRoutes)))
                                    {
                                        // A type that only contributes routes is created and adds
                                        // them straight to the global route table.
                                        var reg = (IAppRoutes)Activator.CreateInstance(type);
                                        reg.RegisterRoutes(RouteTable.Routes);
                                    }
                                    else if (intf.Equals(typeof(IWidgetImportField)))
                                    {
                                        var importWidget = (IWidgetImportField)Activator.CreateInstance(type);

                                        importWidget.AppId = app.AppId;
                                        importWidget.DebugMode = app.Debug;

                                        _importWidgets.Add(importWidget);
                                    }
                                    else if (intf.Equals(typeof(ITimerJob)))
                                    {
                                        // The instance supplies AppGuid and the interval. The job
                                        // that gets scheduled is a TimerJobManager, with this type
                                        // in its data map under "job".
                                        var job = (ITimerJob)Activator.CreateInstance(type);

                                        var data = new JobDataMap();
                                        data.Add("job", type);

                                        var item = JobBuilder.Create(typeof(TimerJobManager)).WithIdentity(job.AppGuid).UsingJobData(data).Build();

                                        // Config.Plugins maps each job GUID to its enabled flag,
                                        // so both checks below run only for a GUID seen for the
                                        // first time.
                                        bool addToScheduler = true;
                                        bool saveToDb = false;

                                        // built-in jobs are enabled by default
                                        if (!GeminiApp.Config.Plugins.ContainsKey(job.AppGuid))
                                        {
                                            // The five GUIDs listed here are added as enabled the
                                            // first time they are seen.
                                            if (String.Compare(job.AppGuid, "840D6D86-C74A-43D2-8D3A-3CF9985DB1D4", StringComparison.InvariantCultureIgnoreCase) == 0
                                                || String.Compare(job.AppGuid, "4192EAA7-9D09-4E36-97C3-64FCE039EDB4", StringComparison.InvariantCultureIgnoreCase) == 0
                                                || String.Compare(job.AppGuid, "CEF9D547-5106-49D6-8B08-F753AE1E23BF", StringComparison.InvariantCultureIgnoreCase) == 0
                                                || String.Compare(job.AppGuid, "A7B35450-6490-42FA-BC61-4DE9EEA65162", StringComparison.InvariantCultureIgnoreCase) == 0
                                                || String.Compare(job.AppGuid, "9DCCB6BF-9B84-4127-B9FD-644563FA6854", StringComparison.InvariantCultureIgnoreCase) == 0
                                                )
                                            {
                                                GeminiApp.Config.Plugins.Add(job.AppGuid, true);
                                                saveToDb = true;
                                            }
                                        }

                                        // by default, all other plugins are added as disabled
                                        if (!GeminiApp.Config.Plugins.ContainsKey(job.AppGuid))
                                        {
                                            // Any other job seen for the first time is added as
                                            // disabled. After this step the key is always present,
                                            // so the indexer below cannot throw
                                            // KeyNotFoundException.
                                            GeminiApp.Config.Plugins.Add(job.AppGuid, false);
                                            saveToDb = true;
                                        }

                                        if (saveToDb)
                                        {
                                            // Saves the whole Plugins dictionary as JSON under the
                                            // JobControl setting, so new defaults are still there
                                            // after a restart.
                                            var newconfig = new ConfigurationItem { SettingId = GeminiConfigurationOption.JobControl.ToString(), SettingValue = GeminiApp.Config.Plugins.ToJson() };

                                            var con = GeminiApp.Container.Resolve<IConfiguration>();
                                            con.Update(newconfig);
                                        }

                                        // The value is true exactly when the job's flag is false,
                                        // i.e. the job is disabled.
                                        addToScheduler = !GeminiApp.Config.Plugins[job.AppGuid];

                                        // The job is scheduled before it may be paused, because
                                        // PauseJob works on a key the scheduler already has. A
                                        // disabled job is therefore registered but paused, and
                                        // ResumeJob can start it later.
                                        _scheduler.ScheduleJob(item, GetJobTrigger(job.GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore)));

                                        if (addToScheduler)
                                        {
                                            _scheduler.PauseJob(new JobKey(job.AppGuid));
                                        }
                                        else
                                        {
                                            // An enabled job that runs on an interval (empty Cron)
                                            // also gets a one-shot trigger, so it runs at once.
                                            // Cron-driven jobs wait for their first cron time.
                                            var schedule = job.GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore);

                                            if (schedule.Cron.IsEmpty())
                                            {
                                                var trigger = TriggerBuilder.Create().StartNow().WithDailyTimeIntervalSchedule(a =>
                                                {
                                                    a.WithRepeatCount(0);
                                                    a.WithIntervalInSeconds(1);
                                                }).ForJob(item).Build();

                                                _scheduler.ScheduleJob(trigger);
                                            }
                                        }

                                        // The prototype is kept so GetTimerApps, TestTimerApp and
                                        // RescheduleJob can find it by GUID.
                                        _timerApps.Add(job);
                                    }

                                    loadedAssembly = true;

                                    // Runs for every interface that did not throw, recognized or
                                    // not. It records the assembly's full name for
                                    // CurrentDomain_AssemblyResolve.
                                    if (!_loadedAssemblies.Contains(type.Assembly.FullName))
                                    {
                                        _loadedAssemblies.Add(type.Assembly.FullName);
                                    }

                                    // Only the IWidget branch sets widget, so only real widgets
                                    // get the connection string and debug flag and are attached to
                                    // the app.
                                    if (widget != null)
                                    {
                                        widget.SetConnectionString(_connectionString);
                                        widget.DebugMode = app.Debug;
                                        app.Widgets.Add(widget);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GeminiApp.LogException(ex, true, "Error Loading App:" + app.Name);
                                }
                            }
                        }

                        // Second pass over the same types. It picks up event listeners and enquiry
                        // processors by exact interface match through PluginTypeFilter.
                        foreach (var type in assembly.GetTypes())
                        {
                            if (type.IsAbstract)
                            {
                                continue;
                            }

                            if (type.FindInterfaces(PluginTypeFilter, typeof(IGeminiListener)).Length > 0)
                            {
                                // The dispatcher builds the listener. A null result is dropped.
                                IGeminiListener plugin = GeminiEventDispatcher.Instance.LoadPlugins(type);

                                if (plugin != null)
                                {
                                    this._plugins.Add(plugin);
                                }
                            }

                            if (type.FindInterfaces(PluginTypeFilter, typeof(IEnquiryPostProcess)).Length > 0 || type.FindInterfaces(PluginTypeFilter, typeof(IEnquiryPreProcess)).Length > 0)
                            {
                                this.LoadBreezePlugins(type);
                            }

                            // Records the dll file name for the skip check at the top of the loop.
                            // This only happens once the assembly has at least one non-abstract
                            // type.
                            if (!_loadedAssemblies.Contains(dll.Name))
                            {
                                _loadedAssemblies.Add(dll.Name);
                                loadedAssembly = true;
                            }
                        }
                    }
                }

                // The manifest is added only when no earlier load used this AppId.
                if (prevApp == null)
                {
                    _apps.Add(app);
                }
            }
        }

        /// <summary>
        /// Creates an enquiry listener with its parameterless constructor and copies the value of
        /// each App2Attribute on the type: a guid attribute sets AppGuid, a description attribute
        /// sets Description, a name attribute sets Name. If the same kind appears twice, the later
        /// one wins.
        /// </summary>
        IEnquiryListener Create(Type t)
        {
            IEnquiryListener listener = (IEnquiryListener)Activator.CreateInstance(t);

            foreach (App2Attribute attribute in t.GetCustomAttributes(typeof(App2Attribute), true))
            {
                if (attribute is AppGuidAttribute)
                {
                    listener.AppGuid = attribute.Value;
                }
                else if (attribute is AppDescriptionAttribute)
                {
                    listener.Description = attribute.Value;
                }
                else if (attribute is AppNameAttribute)
                {
                    listener.Name = attribute.Value;
                }
            }

            return listener;
        }

        /// <summary>
        /// A type that implements both processor interfaces gets two separate instances, one in
        /// each list.
        /// </summary>
        void LoadBreezePlugins(Type t)
        {
            foreach (Type intf in t.GetInterfaces())
            {
                if (intf == typeof(IEnquiryPostProcess))
                {
                    IEnquiryPostProcess processor = (IEnquiryPostProcess)this.Create(t);
                    this._breezePostProcess.Add(processor);
                }

                if (intf == typeof(IEnquiryPreProcess))
                {
                    IEnquiryPreProcess processor = (IEnquiryPreProcess)this.Create(t);
                    this._breezePreProcess.Add(processor);
                }
            }
        }

        /// <summary>
        /// Returns a copy of every post-processor found, enabled or not, so callers cannot change
        /// the stored list.
        /// </summary>
        internal List<IEnquiryPostProcess> GetAllBreezePostProcessPlugins()
        {
            return new List<IEnquiryPostProcess>(_breezePostProcess);
        }

        /// <summary>
        /// Keeps only the processors whose AppGuid has an entry in Config.Plugins set to true. A
        /// processor with no entry is left out.
        /// </summary>
        public List<IEnquiryPostProcess> GetBreezePostProcessPlugins()
        {
            List<IEnquiryPostProcess> val = new List<IEnquiryPostProcess>(_breezePostProcess);

            val.RemoveAll(p => !GeminiApp.Config.Plugins.ContainsKey(p.AppGuid) || !GeminiApp.Config.Plugins[p.AppGuid]);

            return val;
        }

        internal List<IEnquiryPreProcess> GetAllBreezePreProcessPlugins()
        {
            return new List<IEnquiryPreProcess>(_breezePreProcess);
        }

        /// <summary>
        /// Same filtering as GetBreezePostProcessPlugins, applied to the pre-processors.
        /// </summary>
        public List<IEnquiryPreProcess> GetBreezePreProcessPlugins()
        {
            List<IEnquiryPreProcess> val = new List<IEnquiryPreProcess>(_breezePreProcess);

            val.RemoveAll(p => !GeminiApp.Config.Plugins.ContainsKey(p.AppGuid) || !GeminiApp.Config.Plugins[p.AppGuid]);

            return val;          
        }

        /// <summary>
        /// Filter passed to Type.FindInterfaces. It accepts an interface only when it equals the
        /// given type exactly.
        /// </summary>
        static bool PluginTypeFilter(Type typeObj, Object criteriaObj)
        {
            if (typeObj.Equals(criteriaObj))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Loads every zip at the top level of the apps folder. An archive named SLA.zip, matched
        /// without regard to case, is moved to the end so it loads after all the others. A failure
        /// in one archive is logged with its file name and the rest still load. The outer catch
        /// logs errors from listing the folder, such as a missing directory.
        /// </summary>
        void LoadApps()
        {
            try
            {
                var dir = new DirectoryInfo(AppsDirectory);

                var files = dir.GetFiles("*.zip").ToList();

                var slaApp = files.Find(f => f.Name.Equals("SLA.zip", StringComparison.InvariantCultureIgnoreCase));

                if (slaApp != null)
                {
                    files.Remove(slaApp);
                    files.Add(slaApp);
                }

                foreach (var file in files)
                {
                    try
                    {
                        LoadApp(file.FullName);
                    }
                    catch (SecurityException ex)
                    {
                        GeminiApp.LogException(ex, true, string.Format("Error Loading Apps, {0}", file.Name));
                    }
                    catch (Exception ex)
                    {
                        GeminiApp.LogException(ex, true, string.Format("Error Loading Apps, {0}", file.Name));
                    }
                }
            }
            catch (SecurityException ex)
            {
                GeminiApp.LogException(ex, true, "Error Loading Apps");
            }
            catch (Exception ex)
            {
                GeminiApp.LogException(ex, true, "Error Loading Apps");
            }
        }

        #region Region Tab Widgets

        /// <summary>
        /// Returns the live list, not a copy, so callers share it with this class.
        /// </summary>
        public List<BaseAppController> ItemPaneAttributeWidgetsGet()
        {
            return _itemPaneAttributeWidgets;
        }

        /// <summary>
        /// Finds the item-pane prototype by app and control GUID, clones it with Create and renders
        /// its caption for the issue. It returns null when the prototype is not found, when the
        /// result reports failure (its message is logged) or when Caption throws (logged). Create
        /// runs outside the try, so an exception there goes to the caller.
        /// </summary>
        public String ItemPaneAttributeWidgetsCaption(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, String appGuid, String controlGuid, IssueDto issue)
        {
            var cur = _itemPaneAttributeWidgets.Find(w => (w.AppGuid == appGuid && w.AppControlGuid == controlGuid));

            if (cur == null)
            {
                return null;
            }

            cur = Create(cur, controller);

            try
            {
                var result = cur.Caption(issue);

                if (result.Success)
                {
                    return TheResult(cur, result);
                }
                else
                {
                    GeminiApp.LogException("ItemPaneAttributeWidgetsMarkup", String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);
                }
            }
            catch (Exception ex)
            {
                GeminiApp.LogException(ex, true, String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return null;
        }

        /// <summary>
        /// Builds one view per item-pane widget that the user may see for the issue's project. A
        /// widget that fails is logged and left out, and the others still render.
        /// </summary>
        public List<ViewItemAttribute> ItemPaneAttributeWidgetsMarkup(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, IssueDto issue)
        {
            var views = new List<ViewItemAttribute>(_itemPaneAttributeWidgets.Count);

            foreach (var widget in _itemPaneAttributeWidgets)
            {
                if (userContext.PermissionsManager.CanSeeCustom(ItemAction.View, widget.AppControlGuid, issue.Project, issue))
                {
                    try
                    {
                        var controller2 = Create(widget, controller);
                        var result = controller2.Caption(issue);
                        if (result.Success)
                        {
                            // The Id is "<AppGuid>-<ControlGuid>", and it is also used as the
                            // Attribute key. ScreenOrder comes from the user's permission ordering
                            // for the control.
                            var view = new ViewWidgetItemAttribute
                            {
                                ScreenOrder = userContext.PermissionsManager.GetOrder(ItemAction.View, controller2.AppControlGuid, issue),
                                Title = TheResult(controller2, result),
                                Value = String.Empty,
                                Image = String.Empty,
                                Id = String.Format("{0}-{1}", controller2.AppGuid, controller2.AppControlGuid),
                            };

                            view.Attribute = view.Id;

                            view.AppId = controller2.AppGuid;
                            view.ControlId = controller2.AppControlGuid;

                            views.Add(view);
                        }
                        else
                        {
                            GeminiApp.LogException("ItemPaneAttributeWidgetsMarkup", String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}{2}{3}", controller2.AppGuid, controller2.AppControlGuid, Environment.NewLine, result.Message), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        GeminiApp.LogException(ex, true, String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}", widget.AppGuid, widget.AppControlGuid));
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Renders the pane body of one item-pane widget through Show. It returns an empty string
        /// when the widget is not found or rendering fails.
        /// </summary>
        public String ItemPaneAttributeWidgetsOnShow(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, IssueDto issue, String appId, String controlId, String action, NameValueCollection form)
        {
            var cur = _itemPaneAttributeWidgets.Find(w => (w.AppGuid == appId && w.AppControlGuid == controlId));

            if (cur == null)
            {
                return String.Empty;
            }

            cur = Create(cur, controller);

            try
            {
                var result = cur.Show(issue);

                if (result.Success)
                {
                    return TheResult(cur, result);
                }
                else
                {
                    GeminiApp.LogException("ItemPaneAttributeWidgetsOnShow", String.Format("Error Processing item pane widget button: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);
                }
            }
            catch (Exception ex)
            {
                GeminiApp.LogException(ex, true, String.Format("Error Processing item pane tab widget button: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return String.Empty;
        }

        #endregion Region Tab Widgets

        #region Region Pane Tab Widgets

        /// <summary>
        /// Returns the live list of item-content prototypes.
        /// </summary>
        public List<BaseAppController> ItemContentWidgetsGet()
        {
            return _itemContentWidgets;
        }

        /// <summary>
        /// Like ItemPaneAttributeWidgetsCaption but for item-content widgets. Here Create is inside
        /// the try, so a failure while cloning is logged and null is returned.
        /// </summary>
        public String ItemContentWidgetsCaption(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, String appId, String controlId, IssueDto issue)
        {
            var cur = _itemContentWidgets.Find(w => (w.AppGuid == appId && w.AppControlGuid == controlId));

            if (cur == null)
            {
                return null;
            }

            try
            {
                cur = Create(cur, controller);

                var result = cur.Caption(issue);

                if (result.Success)
                {
                    return TheResult(cur, result);
                }

                GeminiApp.LogException("ItemPaneAttributeWidgetsMarkup", String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);
            }
            catch (Exception ex)
            {
                GeminiApp.LogException(ex, true, String.Format("Error Rendering item pane widget markup: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return null;
        }

        /// <summary>
        /// Builds views for visible item-content widgets. Unlike the item-pane markup method, an
        /// unsuccessful Caption result is dropped without logging. The list's starting capacity
        /// comes from the other widget list's count, which only affects allocation.
        /// </summary>
        public List<ViewWidgetItemContentAttribute> ItemContentWidgetsMarkup(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, IssueDto issue)
        {
            var views = new List<ViewWidgetItemContentAttribute>(_itemPaneAttributeWidgets.Count);

            foreach (var widget in _itemContentWidgets)
            {
                if (userContext.PermissionsManager.CanSeeCustom(ItemAction.View, widget.AppControlGuid, issue.Project, issue))
                {
                    try
                    {
                        // The help-desk check uses the clone, so AppVisibleToPortalUsers is read
                        // from a freshly initialized instance.
                        var controller2 = Create(widget, controller);

                        // if helpdesk user, skip non-helpdesk visible apps
                        if (userContext.PermissionsManager.IsHelpdeskUser() && !controller2.AppVisibleToPortalUsers)
                        {
                            // continue inside the try still moves to the next widget, so for
                            // help-desk users apps not visible to portal users are left out.
                            continue;
                        }

                        var result = controller2.Caption(issue);

                        if (result.Success)
                        {
                            var view = new ViewWidgetItemContentAttribute
                                                        {
                                                            ScreenOrder = userContext.PermissionsManager.GetOrder(ItemAction.View, controller2.AppControlGuid, issue),
                                                            Title = TheResult(controller2, result),
                                                            Value = String.Empty,
                                                            Image = String.Empty,
                                                            Id = String.Format("{0}-{1}", controller2.AppGuid, controller2.AppControlGuid),
                                                        };

                            view.Attribute = view.Id;

                            view.AppId = controller2.AppGuid;
                            view.ControlId = controller2.AppControlGuid;

                            // Unlike item-pane views, content views also carry the result's
                            // buttons and the app's icon.
                            view.Buttons = result.Buttons;
                            view.Icon = controller2.AppIcon;

                            views.Add(view);
                        }
                    }
                    catch (Exception ex)
                    {
                        GeminiApp.LogException(ex, true, String.Format("Error Rendering item pane tab widget markup: App Id: {0}, Control Id: {1}", widget.AppGuid, widget.AppControlGuid));
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Renders the body of one item-content widget. An unsuccessful result is logged and
        /// returns an empty string.
        /// </summary>
        public String ItemContentWidgetsOnShow(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, IssueDto issue, String appId, String controlId)
        {
            var cur = _itemContentWidgets.Find(w => (w.AppGuid == appId && w.AppControlGuid == controlId));

            if (cur == null)
            {
                return String.Empty;
            }

            try
            {

                cur = Create(cur, controller);

                var result = cur.Show(issue);

                if (!result.Success)
                {
                    GeminiApp.LogException("ItemPaneTabWidgetsOnPaneShow", String.Format("Error Rendering item pane tab widget show: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);

                    return String.Empty;
                }

                return TheResult(cur, result);
            }
            catch (Exception ex)
            {
                // In app debug mode the exception text goes back to the page instead of being
                // logged, with line breaks turned into HTML breaks, e.g. "a\r\nb" becomes
                // "a<br/>b".
                if (cur.AppDebugMode)
                {
                    return ex.ToString()
                    .Replace("\r\n", "<br/>")
                    .Replace("\n\r", "<br>")
                    .Replace("\r", "<br/>")
                    .Replace("\n", "<br/>");
                }

                GeminiApp.LogException(ex, true, String.Format("Error Rendering item pane tab widget show: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return String.Empty;
        }

        #endregion Region Pane Tab Widgets

        #region Region Page Widgets

        /// <summary>
        /// Returns the live list of page-widget prototypes.
        /// </summary>
        public List<BaseAppController> PageWidgetsGet()
        {
            return _pageWidgets;
        }

        /// <summary>
        /// With an empty appId the match uses only the control GUID and takes the first page widget
        /// that has it. Page widgets have no issue, so Caption gets null.
        /// </summary>
        public String PageWidgetsCaption(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, ProjectDto project, NavigationCard card, String appId, String controlId)
        {
            var cur = appId.HasValue() ? _pageWidgets.Find(w => (w.AppGuid == appId && w.AppControlGuid == controlId)) : _pageWidgets.Find(w => w.AppControlGuid == controlId);

            if (cur == null)
            {
                return null;
            }

            try
            {
                cur = Create(cur, controller);

                var result = cur.Caption(null);

                if (result.Success)
                {
                    return TheResult(cur, result);
                }

                GeminiApp.LogException("PageWidgetsMarkup", String.Format("Error Rendering page widget markup: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);
            }
            catch (Exception ex)
            {
                GeminiApp.LogException(ex, true, String.Format("Error Rendering page widget markup: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return null;
        }

        /// <summary>
        /// Page-widget counterpart of ItemContentWidgetsOnShow: Show gets a null issue, and in
        /// debug mode the exception text is returned the same way.
        /// </summary>
        public String PageWidgetsContent(BaseController controller, UserContext userContext, IGeminiContext geminiContext, ICacheContainer cache, ProjectDto project, NavigationCard card, String appId, String controlId)
        {
            var cur = appId.HasValue() ? _pageWidgets.Find(w => (w.AppGuid == appId && w.AppControlGuid == controlId)) : _pageWidgets.Find(w => w.AppControlGuid == controlId);

            if (cur == null)
            {
                return String.Empty;
            }

            try
            {
                cur = Create(cur, controller);

                var result = cur.Show(null);

                if (!result.Success)
                {
                    GeminiApp.LogException("PageWidgetsGetContent", String.Format("Error Rendering page widget show: App Id: {0}, Control Id: {1}{2}{3}", cur.AppGuid, cur.AppControlGuid, Environment.NewLine, result.Message), true);

                    return String.Empty;
                }

                return TheResult(cur, result);
            }
            catch (Exception ex)
            {
                if (cur.AppDebugMode)
                {
                    return ex.ToString()
                    .Replace("\r\n", "<br/>")
                    .Replace("\n\r", "<br>")
                    .Replace("\r", "<br/>")
                    .Replace("\n", "<br/>");
                }

                GeminiApp.LogException(ex, true, String.Format("Error Rendering page widget show: App Id: {0}, Control Id: {1}", cur.AppGuid, cur.AppControlGuid));
            }

            return String.Empty;
        }

        #endregion Region Page Widgets

        /// <summary>
        /// Turns a widget result into HTML. When the markup names a template, the partial view at
        /// "~/&lt;app folder&gt;&lt;template name&gt;" is rendered with the template's parameter,
        /// e.g. "~/app_data\apps\&lt;Name&gt;-&lt;AppId&gt;\&lt;template&gt;". Otherwise the
        /// literal Html is returned.
        /// </summary>
        private String TheResult(BaseAppController widget, WidgetResult result)
        {
            if (result.Markup.RequiresRendering())
            {
                var app = _apps.Find(a => a.AppId == widget.AppGuid);

                return BaseController.RenderPartialViewToString(widget, string.Format("~/{0}{1}", GetAppDirectoryRaw(widget.AppGuid, app.PathSafeName), result.Markup.Template.Name), result.Markup.Template.Parameter);
            }

            return result.Markup.Html;
        }

        #region Region Templates

        /// <summary>
        /// The four helpers build the same "&lt;name&gt;-&lt;appId&gt;" folder under different
        /// roots. For example, GetAppDirectoryUrl("X", "Foo") gives "~/app_data/apps/Foo-X/", and
        /// GetAppDirectory gives the absolute form ending in a backslash.
        /// </summary>
        private String GetVirtualAppDirectory(String appId, String name)
        {
            return string.Format(@"~/{0}{1}-{2}\", AppsDirectoryRaw, name, appId);
        }

        private String GetAppDirectory(String appId, String name)
        {
            return string.Format(@"{0}{1}-{2}\", AppsDirectory, name, appId);
        }

        private String GetAppDirectoryRaw(String appId, String name)
        {
            return string.Format(@"{0}{1}-{2}\", AppsDirectoryRaw, name, appId);
        }

        private String GetAppDirectoryUrl(String appId, String name)
        {
            return string.Format(@"{0}{1}-{2}/", AppDirectoryUrl, name, appId);
        }

        /// <summary>
        /// Absolute path of the JavaScript file named in the app's manifest, inside its extracted
        /// folder.
        /// </summary>
        private String BuildJavascriptPath(App app)
        {
            return string.Format(@"{0}\{1}", GetAppDirectory(app.AppId, app.PathSafeName), app.JavascriptFile);
        }

        /// <summary>
        /// Loads the template through the HtmlTemplates cache, keyed by its path relative to the
        /// site root. The debug flag goes to the cache with it.
        /// </summary>
        private String ReadTemplate(IWidget widget, WidgetArguments args, String filename, Boolean debug)
        {
            var app = _apps.Find(a => a.AppId == widget.AppId);

            return args.Cache.HtmlTemplates.Get(string.Format(@"{0}{1}", GetAppDirectoryRaw(widget.AppId, app.PathSafeName), filename), debug);
        }

        private String ReadTemplate(IWidgetGlobalConfig widget, WidgetArguments args, String filename, Boolean debug)
        {
            var app = _apps.Find(a => a.AppId == widget.AppId);

            return args.Cache.HtmlTemplates.Get(string.Format(@"{0}{1}", GetAppDirectoryRaw(widget.AppId, app.PathSafeName), filename), debug);
        }

        /// <summary>
        /// Reads a built-in item template from ViewsDirectory, with debug turned off.
        /// </summary>
        private String ReadTemplate(WidgetArguments args, String filename)
        {
            return args.Cache.HtmlTemplates.Get(ViewsDirectory + filename, false);
        }

        #endregion Region Templates

        /// <summary>
        /// Returns the live controller-name map that LoadApp fills.
        /// </summary>
        public Dictionary<String, Type> Controllers()
        {
            return _controllers;
        }

        #region Region App

        /// <summary>
        /// Builds a virtual URL inside an app's folder and adds a leading slash to file when it has
        /// none. For example, app Foo with id X and file "img/a.png" gives
        /// "~/app_data/apps/Foo-X/img/a.png". An empty file gives the folder with no trailing
        /// slash.
        /// </summary>
        public string GetAppUrl(App app, String file = "")
        {
            if (file.HasValue() && !file.StartsWith("/"))
            {
                file = '/' + file;
            }

            return string.Format("{0}{1}-{2}{3}", AppDirectoryUrl, app.PathSafeName, app.AppId, file);
        }

        /// <summary>
        /// Returns null when no loaded app has the id.
        /// </summary>
        public string GetAppUrl(String appId, String file = "")
        {
            var app = _apps.Find(a => a.AppId == appId);

            if (app == null)
            {
                return null;
            }

            return GetAppUrl(app, file);
        }

        #endregion Region App

        public List<IWidgetImportField> GetImportableApps()
        {
            return _importWidgets;
        }

        public List<BaseAppController> GetGlobalConfigApps()
        {
            return _globalConfigWidgets;
        }

        /// <summary>
        /// Renders an app's admin configuration screen. It clones the first global-config prototype
        /// for the app, renders its Configuration result (an optional model replaces the template
        /// parameter), then wraps that markup in the shared Configuration view together with the
        /// permission pickers. An unknown appGuid gives an empty string.
        /// </summary>
        public String GetGlobalConfig(BaseController controller, String appGuid, Object model = null)
        {
            var cur = _globalConfigWidgets.Find(a => a.AppGuid == appGuid);

            if (cur == null)
            {
                return string.Empty;
            }

            cur = Create(cur, controller);

            var result = cur.Configuration();

            if (model != null)
            {
                result.Markup.Template.Parameter = model;
            }

            var markup = TheResult(cur, result);

            var perms = controller.PermissionSetManager.GetAppPermissions(appGuid);

            // An app with no saved permissions gets an empty AppPermissions, so the pickers below
            // start with nothing selected.
            if (perms == null)
            {
                perms = new AppPermissions();
            }

            var config = new AppsConfig();
            config.AppGuid = cur.AppGuid;
            config.AppControlGuid = cur.AppControlGuid;
            config.AppConfig = markup;

            // Global apps always show the permission pickers. Other apps show them only when they
            // ask for permissions.
            config.RequiresPermissions = cur.AppRequiresPermissions || cur.AppType == AppTypeEnum.Global;

            if (config.RequiresPermissions)
            {
                config.AppName = cur.AppName;

                var projects = controller.ProjectManager.GetActive();

                // The "all projects" pseudo-project is put at index 0 so it is the first choice in
                // the project list.
                projects.Insert(0, controller.ProjectManager.GetAllProjectsProject());

                config.AllProjects = new MultiSelectList(projects, "Entity.Id", "Entity.Name", perms.Projects);

                var projectGroups = controller.ProjectGroupManager.GetAll();

                config.CanViewGroups = new MultiSelectList(projectGroups, "Id", "Name", perms.ViewGroups);

                // Create, edit and delete group pickers are only built for the permission kinds
                // the app asks for. The others stay unset.
                if (cur.AppRequiresCreatePermissions)
                {
                    config.CanCreateGroups = new MultiSelectList(projectGroups, "Id", "Name", perms.CreateGroups);
                }

                if (cur.AppRequiresEditPermissions)
                {
                    config.CanEditGroups = new MultiSelectList(projectGroups, "Id", "Name", perms.EditGroups);
                }

                if (cur.AppRequiresDeletePermissions)
                {
                    config.CanDeleteGroups = new MultiSelectList(projectGroups, "Id", "Name", perms.DeleteGroups);
                }
            }

            return BaseController.RenderPartialViewToString(controller, "~/Views/Admin/Menu/Apps/Configuration.cshtml", config);
        }

        /// <summary>
        /// Returns an empty string, not null, for an unknown app id.
        /// </summary>
        public String GetAppName(String appId)
        {
            var app = _apps.Find(a => a.AppId == appId);

            if (app == null)
            {
                return string.Empty;
            }

            return app.Name;
        }

        /// <summary>
        /// Shuts the scheduler down, waiting for running jobs unless immediate is true, and clears
        /// this node's timer state via ITimerApps. Setting the field to null means a second call
        /// skips this part. The object is then unregistered from the hosting environment.
        /// </summary>
        public void Stop(Boolean immediate)
        {
            if (_scheduler != null)
            {
                _scheduler.Shutdown(!immediate);
                _scheduler = null;
                GeminiApp.Container.Resolve<ITimerApps>().ResetNode(GeminiApp.GUID);
            }

            HostingEnvironment.UnregisterObject(this);
        }

        /// <summary>
        /// For example, card 42 gives "&lt;AppNavReportGUID&gt;_42". The same key names both the
        /// job and its trigger in ScheduleAppNavReport.
        /// </summary>
        public static String GetAppNavJobKey(int cardId)
        {
            return AppNavReportGUID + '_' + cardId;
        }

        /// <summary>
        /// Runs the card's report right away on the calling thread, without the scheduler.
        /// DummyContext carries the card id and the string "1" under "kick".
        /// </summary>
        public void RunAppNavReport(NavigationCard card)
        {
            var job = new AppNavReportTimer();

            var context = new DummyContext();

            var data = new JobDataMap();
            data.Add("id", card.Id);
            data.Add("kick", "1");

            context.MergedJobDataMap = data;

            job.Execute(context);
        }

        public void UnscheduleAppNavReport(NavigationCard card)
        {
            _scheduler.DeleteJob(new JobKey(GetAppNavJobKey(card.Id)));
        }

        /// <summary>
        /// Replaces the card's report schedule with a cron trigger in the user's time zone. It
        /// returns false without scheduling when sending is off or the interval is empty.
        /// </summary>
        public bool ScheduleAppNavReport(UserDto user, NavigationCard card)
        {
            if (!card.CardData.Reports.SendReport || card.CardData.Reports.Interval.IsEmpty())
            {
                return false;
            }

            // The existing job is deleted before the new cron expression is parsed. If the
            // interval is not a valid cron expression, the CronExpression constructor throws and
            // the card is left with no scheduled job.
            String key = GetAppNavJobKey(card.Id);

            // delete if exists
            _scheduler.DeleteJob(new JobKey(key));

            var cron = new CronExpression(card.CardData.Reports.Interval);

            cron.TimeZone = user.TimeZone;
            var schedule = CronScheduleBuilder.CronSchedule(cron).InTimeZone(user.TimeZone);

            var trigger = TriggerBuilder.Create()
              .WithIdentity(key)
              .WithSchedule(schedule)
              .Build();

            var jobData = new JobDataMap();
            jobData.Add("id", card.Id);

            var job = JobBuilder.Create(typeof(AppNavReportTimer)).WithIdentity(key).UsingJobData(jobData).Build();

            _scheduler.ScheduleJob(job, trigger);

            return user != null;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored prototype list.
        /// </summary>
        public List<ITimerJob> GetTimerApps()
        {
            return new List<ITimerJob>(_timerApps);
        }

        /// <summary>
        /// Fires the job named by the app GUID once, right away, with "kick" set to the integer 1
        /// in that firing's data map. The job must already be scheduled under that key.
        /// </summary>
        public void KickTimerApp(string appId)
        {
            var kickData = new Dictionary<string, object>();
            kickData.Add("kick", 1);

            _scheduler.TriggerJob(new JobKey(appId), new JobDataMap((IDictionary<string, object>)kickData));
        }

        /// <summary>
        /// Finds the timer prototype by GUID, ignoring case, and runs its Test method. For an
        /// unknown id, log is empty and the method returns false.
        /// </summary>
        public bool TestTimerApp(string appId, IssueManager issueManager, out string log)
        {
            var job = _timerApps.Find(t => t.AppGuid.Equals(appId, StringComparison.InvariantCultureIgnoreCase));

            log = String.Empty;

            if (job == null)
            {
                return false;
            }

            return job.Test(issueManager, out log);
        }

        /// <summary>
        /// Pause and resume use the app GUID as the Quartz job key that LoadApp and RescheduleJob
        /// assign.
        /// </summary>
        public void PauseJob(string appId)
        {
            _scheduler.PauseJob(new JobKey(appId));
        }

        public void ResumeJob(string appId)
        {
            _scheduler.ResumeJob(new JobKey(appId));
        }

        /// <summary>
        /// Deletes the job and builds it again from a fresh instance of the stored prototype's
        /// type, so changed interval settings take effect. The lookup is case-sensitive here. If no
        /// prototype matches, the job stays deleted.
        /// </summary>
        public void RescheduleJob(string appId)
        {
            // delete it
            _scheduler.DeleteJob(new JobKey(appId));

            var item = _timerApps.Find(j => j.AppGuid == appId);

            if (item == null)
            {
                return;
            }

            Type type = item.GetType();

            var job = (ITimerJob)Activator.CreateInstance(type);

            var data = new JobDataMap();
            data.Add("job", type);

            var detail = JobBuilder.Create(typeof(TimerJobManager)).WithIdentity(job.AppGuid).UsingJobData(data).Build();

            bool addToScheduler = true;

            // Only the first of the five GUIDs that LoadApp enables by default is enabled here.
            // Any other new GUID is added as disabled, and unlike LoadApp, nothing is saved to
            // configuration.
            if (!GeminiApp.Config.Plugins.ContainsKey(job.AppGuid) && String.Compare(job.AppGuid, "840D6D86-C74A-43D2-8D3A-3CF9985DB1D4", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                GeminiApp.Config.Plugins.Add(job.AppGuid, true);
            }
            else if (!GeminiApp.Config.Plugins.ContainsKey(job.AppGuid))
            {
                GeminiApp.Config.Plugins.Add(job.AppGuid, false);
            }

            addToScheduler = !GeminiApp.Config.Plugins[job.AppGuid];

            _scheduler.ScheduleJob(detail, GetJobTrigger(job.GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore)));

            // Same rule as in LoadApp: a disabled job is scheduled and then paused, and an enabled
            // interval job also gets a one-shot trigger so it runs at once.
            if (addToScheduler)
            {
                _scheduler.PauseJob(new JobKey(job.AppGuid));
            }
            else
            {
                var schedule = job.GetInterval(GeminiApp.GeminiContext().GlobalConfigurationWidgetStore);

                if (schedule.Cron.IsEmpty())
                {
                    var trigger = TriggerBuilder.Create().StartNow()
                    .WithDailyTimeIntervalSchedule(a =>
                    {
                        a.WithRepeatCount(0);
                        a.WithIntervalInSeconds(1);
                    })
                    .ForJob(detail).Build();

                    _scheduler.ScheduleJob(trigger);
                }
            }
        }

        /// <summary>
        /// Chooses the trigger by the first positive setting: minutes, then hours, then seconds,
        /// then cron. For example, {IntervalInMinutes = 0, IntervalInHours = 2} repeats every 2
        /// hours. Nullable values compare as false when null, so unset intervals fall through to
        /// cron.
        /// </summary>
        ITrigger GetJobTrigger(TimerJobSchedule timerJobSchedule)
        {
            if (timerJobSchedule.IntervalInMinutes > 0)
            {
                return TriggerBuilder.Create().StartNow()
                                .WithDailyTimeIntervalSchedule(a =>
                                {
                                    a.WithIntervalInMinutes(timerJobSchedule.IntervalInMinutes.Value);
                                })
                                .Build();
            }
            else if (timerJobSchedule.IntervalInHours > 0)
            {
                return TriggerBuilder.Create().StartNow()
                                .WithDailyTimeIntervalSchedule(a =>
                                {
                                    a.WithIntervalInHours(timerJobSchedule.IntervalInHours.Value);
                                })
                                .Build();
            }
            else if (timerJobSchedule.IntervalInSeconds > 0)
            {
                return TriggerBuilder.Create().StartNow()
                                .WithDailyTimeIntervalSchedule(a =>
                                {
                                    a.WithIntervalInSeconds(timerJobSchedule.IntervalInSeconds.Value);
                                })
                                .Build();
            }

            try
            {
                TimeZoneInfo tz = null;
                // A UserId of 0, a missing user or a user without a time zone leaves tz null, and
                // the cron runs in the scheduler's default zone.
                if (timerJobSchedule.UserId != 0)
                {
                    var user = GeminiApp.GeminiContext().Users.Get(timerJobSchedule.UserId);

                    if (user != null)
                    {
                        var userDto = new UserDto(user);
                        tz = userDto.TimeZone;
                    }
                }

                if (tz != null)
                {
                    // The zone is set on both the expression and the schedule builder, so cron
                    // fields such as the hour follow the user's local time.
                    var cron = new CronExpression(timerJobSchedule.Cron);

                    cron.TimeZone = tz;
                    var schedule = CronScheduleBuilder.CronSchedule(cron).InTimeZone(tz);

                    return TriggerBuilder.Create()
                      .WithSchedule(schedule)
                      .Build();
                }

                // Without a user time zone the cron expression is used as given, starting now.
                return TriggerBuilder.Create().StartNow()
                                        .WithCronSchedule(timerJobSchedule.Cron)
                                        .Build();
            }
            catch (Exception ex)
            {
                // An empty or invalid cron expression lands here. The error is logged and the job
                // gets a trigger with no schedule, which Quartz fires a single time, right away.
                GeminiApp.LogException(ex);
                return TriggerBuilder.Create().StartNow()
                                        .Build();
            }
        }
                
        /// <summary>
        /// Assemblies that contain app controllers, duplicates included, in load order.
        /// </summary>
        public IEnumerable<Assembly> GetViewAssemblies()
        {
            return _viewAssemblies;
        }

        public IEnumerable<BaseAppController> GetItemContentApps()
        {
            return _itemContentWidgets;
        }

        /// <summary>
        /// Finds a page app by key and control URL, both compared without regard to case. If either
        /// argument is empty, null is returned before any search.
        /// </summary>
        public BaseAppController GetPageApp(String appKey, String appUrl)
        {
            if (appKey.IsEmpty() || appUrl.IsEmpty())
            {
                return null;
            }

            return _pageWidgets.Find(a => a.AppKey.Equals(appKey, StringComparison.InvariantCultureIgnoreCase) && appUrl.Equals(a.AppControlUrl, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Creates a new instance of the prototype's concrete type with its parameterless
        /// constructor, then reinitializes it with the current request's controller. The request
        /// methods therefore work on their own instance, not on the prototype in the shared lists.
        /// </summary>
        public BaseAppController Create(BaseAppController controller, BaseController context)
        {
            var app = Activator.CreateInstance(controller.GetType()) as BaseAppController;

            app.ReInitialize(context);

            return app;
        }

        public List<IGeminiListener> GetEventApps()
        {
            return _plugins;
        }

        public List<BaseAppController> GetPageAppsVisibleToPortalUsers()
        {
            return _pageWidgets.FindAll(a => a.AppVisibleToPortalUsers);
        }

        #region Dummy Context Class

        /// <summary>
        /// Minimal job context that lets RunAppNavReport call a job's Execute directly. Only
        /// MergedJobDataMap carries data. The get-only properties keep their default values, Get
        /// always returns null, and Put discards what it is given.
        /// </summary>
        public class DummyContext : IJobExecutionContext
        {
            public ICalendar Calendar { get; }

            public object Get(object key)
            {
                return null;
            }

            public string FireInstanceId { get; }

            public DateTimeOffset? FireTimeUtc { get; }

            public IJobDetail JobDetail { get; }

            public IJob JobInstance { get; }

            public TimeSpan JobRunTime { get; }

            public CancellationToken CancellationToken { get; set; }

            public JobDataMap MergedJobDataMap { get; set; }

            public DateTimeOffset? NextFireTimeUtc { get; }

            public DateTimeOffset? PreviousFireTimeUtc { get; }

            /// <summary>
            /// Explicit implementation of the interface's non-nullable FireTimeUtc. It returns the
            /// backing field, which is never assigned, so the value is the default DateTimeOffset.
            /// </summary>
            DateTimeOffset IJobExecutionContext.FireTimeUtc => _fireTimeUtc;

            private DateTimeOffset _fireTimeUtc;

            public void Put(object key, object objectValue)
            {
            }

            public bool Recovering { get; }

            public TriggerKey RecoveringTriggerKey { get; set; }

            public int RefireCount { get; }

            public object Result { get; set; }

            public DateTimeOffset? ScheduledFireTimeUtc { get; }

            public IScheduler Scheduler { get; }

            public ITrigger Trigger { get; }
        }

        #endregion
    }
}
