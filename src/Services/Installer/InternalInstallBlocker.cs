/*
 * Tracks running installs with atomic counter updates; an install counts as in progress while
 * begins outnumber ends, so each begin needs a matching end.
 */
using System.Threading;

namespace SelteRo.Common2.Services.Installer
{
    /// <summary>
    /// Counts the installs under way; safe across threads.
    /// </summary>
    public class InternalInstallBlocker : IInternalInstallBlocker
    {
        private int installsInProgress;

        public void RegisterInstallBegining()
        {
            Interlocked.Increment(ref installsInProgress);
        }

        public void RegisterInstallEnd()
        {
            Interlocked.Decrement(ref installsInProgress);
        }

        public bool IsInstallInProgress()
        {
            return Volatile.Read(ref installsInProgress) > 0;
        }
    }
}
