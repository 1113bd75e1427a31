using System;
using System.Reflection;
using Solvalix.Gemini;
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
}
