/*
 * Keeps one object per type T in HttpContext.Current.Items, keyed by T's assembly-qualified name,
 * so a Unity registration lasts for a single web request. GetValue reads from that per-request
 * bag, SetValue writes to it, and RemoveValue and Dispose delete the entry.
 */
using System;
using System.Web;
using Unity.Lifetime;

namespace Solvalix.Gemini.Infrastructure
{
    public class HttpContextLifetimeManager<T> : LifetimeManager, ITypeLifetimeManager, IDisposable where T : new()
    {
        public override object GetValue(ILifetimeContainer container = null)
        {
            if (HttpContext.Current == null)
            {
                // Outside a request nothing is stored: value types get default(T), and reference
                // types get a fresh new T().
                return default(T) != null ? default(T) : new T();
            }
            return HttpContext.Current.Items[typeof(T).AssemblyQualifiedName];
        }

        public override void RemoveValue(ILifetimeContainer container = null)
        {
            HttpContext.Current.Items.Remove(typeof(T).AssemblyQualifiedName);
        }

        public override void SetValue(object newValue, ILifetimeContainer container = null)
        {
            HttpContext.Current.Items[typeof(T).AssemblyQualifiedName] = newValue;
        }

        public void Dispose()
        {
            RemoveValue();
        }

        protected override LifetimeManager OnCreateLifetimeManager()
        {
            // Each registration gets its own new manager of the same closed type.
            return new HttpContextLifetimeManager<T>();
        }
    }
}
