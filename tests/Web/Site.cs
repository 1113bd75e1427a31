using System;
using System.Collections.Generic;
using System.Reflection;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// The site's own Unity container, built once as Application_Start builds it (which also sets
    /// GeminiApp.Container for the managers that resolve from it).
    /// </summary>
    internal static class Site
    {
        private static readonly Lazy<IUnityContainer> _container = new Lazy<IUnityContainer>(() =>
            (IUnityContainer)typeof(GeminiApp).GetMethod("GetUnityContainer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new GeminiApp(), null));

        public static IUnityContainer Container
        {
            get { return _container.Value; }
        }
    }

    /// <summary>
    /// Tests that call the site's managers on gemini_test, each manager built for a user as the site builds it.
    /// </summary>
    public abstract class ManagerTests : IDisposable
    {
        protected readonly IGeminiContext _context;

        protected ManagerTests()
        {
            GeminiApp.RefreshConfig(Site.Container.Resolve<IConfiguration>().Get());
            // The site's App_Data/expletive.xml is empty; its reader builds the path with backslashes that only the
            // site's MONO_IOMAP resolves, so the tests give the cache the same empty list.
            GeminiApp.Cache().Expletives.ExpletivesAdd(new List<string>());
            _context = GeminiApp.GeminiContext();
        }

        public void Dispose()
        {
            new SessionManager().CloseSession();
        }

        /// <summary>A manager of the user, built as BaseApiController (and, for the system account, TimerJobManager) builds one.</summary>
        protected T Manager<T>(User entity) where T : BaseManager
        {
            var cache = GeminiApp.Cache();
            var user = GeminiApp.BuildUserContext(entity);
            user.Url = "http://127.0.0.1/";
            user.IsAuthenticated = true;
            var meta = new MetaManager(cache, user, _context);
            user.PermissionsManager = new PermissionsManager(user.User, meta.TypeGetAll(), new PermissionSetManager(meta).GetAll(), new OrganizationManager(meta).GetAll(), GeminiApp.Config.HelpDeskModeGroup, false, true);
            return (T)Activator.CreateInstance(typeof(T), cache, user, _context);
        }
    }
}
