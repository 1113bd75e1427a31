/*
 * Connects a Unity container to Web API's dependency resolution. UnityDependencyResolverApi
 * answers for the root container, and each BeginScope returns a UnityDependencyScope around a new
 * child container. Controllers are resolved without a catch, so a failure surfaces. Any other type
 * that fails to resolve gives null, which lets Web API use its own default. Disposing a scope
 * disposes the container it wraps.
 */
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using System.Web.Http.Controllers;
using System;
using Unity;

namespace Solvalix.Gemini.Infrastructure
{
    public class UnityDependencyScope : IDependencyScope
    {
        protected IUnityContainer Container { get; private set; }
        public UnityDependencyScope(IUnityContainer container)
        {
            this.Container = container;
        }

        public object GetService(Type serviceType)
        {
            if (typeof(IHttpController).IsAssignableFrom(serviceType))
            {
                return Container.Resolve(serviceType);
            }
            else
            {
                try
                {
                    return Container.Resolve(serviceType);
                }
                catch
                {
                    return null;
                }
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return Container.ResolveAll(serviceType);
        }

        public void Dispose()
        {
            // The resolver inherits this, so disposing the resolver disposes the root container.
            this.Container.Dispose();
        }

    }

    public class UnityDependencyResolverApi : UnityDependencyScope, IDependencyResolver
    {
        public UnityDependencyResolverApi(IUnityContainer container)
            : base(container)
        {

        }

        public IDependencyScope BeginScope()
        {
            // create a child container when a new scope is created
            IUnityContainer unityChildContainer = Container.CreateChildContainer();
            return new UnityDependencyScope(unityChildContainer);
        }
    }
}
