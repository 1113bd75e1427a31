/*
 * Adapts a Unity container to ASP.NET MVC's IDependencyResolver. GetService resolves a type only
 * if it is registered, and returns null otherwise or when resolution throws. GetServices returns
 * ResolveAll's result, or an empty list if that throws.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Unity;
using Unity.Resolution;

namespace Solvalix.Gemini.Infrastructure
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        IUnityContainer container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                // Checking registration first keeps unregistered types, which MVC asks for, from
                // being built by Unity.
                if(container.IsRegistered(serviceType))
                   return container.Resolve(serviceType);
               
                return null;
            }
            catch
            {
                return null;
            }
        }
        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return container.ResolveAll(serviceType);
            }
            catch
            {
                return new List<object>();
            }

        }
    }
}
