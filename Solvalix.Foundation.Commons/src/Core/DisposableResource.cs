using System;

namespace Solvalix.Foundation.Commons.Core
{
    /// <summary>
    /// Base of objects that hold resources until they are disposed (the site's HTTP modules):
    /// Dispose runs Dispose(true) once.
    /// </summary>
    public abstract class DisposableResource : IDisposable
    {
        protected bool Disposed { get; private set; }

        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Dispose(true);
            Disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases what the object holds; nothing by default.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
