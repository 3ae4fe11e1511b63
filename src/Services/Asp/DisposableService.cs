using System;

namespace SelteRo.Common2.Services.Asp
{
    /// <summary>
    /// Base of the services that refuse use once disposed.
    /// </summary>
    public abstract class DisposableService : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            disposed = true;
        }

        protected void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
