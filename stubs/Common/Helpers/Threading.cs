// Stand-in for the maker's threading helpers (PlantAnApp.Lib.Helpers.Threading): lock scopes over ReaderWriterLockSlim.
using System;
using System.Threading;

namespace PlantAnApp.Lib.Helpers.Threading
{
    /// <summary>Holds the read lock from construction until Dispose.</summary>
    public sealed class ReadLock : IDisposable
    {
        private readonly ReaderWriterLockSlim rwLock;

        public ReadLock(ReaderWriterLockSlim rwLock)
        {
            this.rwLock = rwLock;
            rwLock.EnterReadLock();
        }

        public void Dispose() => rwLock.ExitReadLock();
    }

    /// <summary>Holds the write lock from construction until Dispose.</summary>
    public sealed class WriteLock : IDisposable
    {
        private readonly ReaderWriterLockSlim rwLock;

        public WriteLock(ReaderWriterLockSlim rwLock)
        {
            this.rwLock = rwLock;
            rwLock.EnterWriteLock();
        }

        public void Dispose() => rwLock.ExitWriteLock();
    }
}
