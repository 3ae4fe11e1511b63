/*
 * Runs caller-supplied code repeatedly on a background loop for each interval id. A loop stops on
 * cancellation, when its code returns false, or when the hosting environment or AppDomain shuts
 * down. Each id maps to an IntervalInfo in a concurrent dictionary: Run adds the entry and starts
 * its long-running task, Cancel removes it and signals its token, and Stop cancels every entry
 * present. An id can be run again after it has been cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Threading
{
    public class RunOnIntervalService: IRunOnIntervalService, IRegisteredObject
    {
        private readonly ILogger logger;

        /// <summary>
        /// Pairs a loop's task with its own cancellation source, created along with the info, so
        /// cancelling one id never touches another.
        /// </summary>
        private class IntervalInfo
        {
            public Task Task { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
        }

        private object _lockCreation = new object();

        private ConcurrentDictionary<object, IntervalInfo> _runOnInterval = new ConcurrentDictionary<object, IntervalInfo>();

        public RunOnIntervalService(ILogger logger)
        {
            // Both the unload event and the hosting registration lead to Stop, so Stop can run
            // more than once; a later call finds no entries left to cancel.
            AppDomain.CurrentDomain.DomainUnload += (sender, args) => {
                this.Stop(true);
            };

            // Register this with the hosting environment.
            // Allows us to get the Stop method called when IIS AppPool is restarted.
            HostingEnvironment.RegisterObject(this);

            this.logger = logger;
        }

        public void Stop(bool immediate)
        {
            this.logger.Info(() => $"[Common2.RunOnIntervalService] AppDomain unload called. Stopping background tasks.");
            // Keys are snapshotted first, since each Cancel removes its entry while the walk is in
            // progress.
            foreach (var intervalId in _runOnInterval.Keys.ToList())
            {
                this.logger.Info(() => $"[Common2.RunOnIntervalService] Stopping background task with id {intervalId}");
                this.Cancel(intervalId);
                this.logger.Info(() => $"[Common2.RunOnIntervalService] > Stopped background task with id {intervalId}");
            }

            HostingEnvironment.UnregisterObject(this);
            this.logger.Debug(() => "[Common2.RunOnIntervalService] Called: HostingEnvironment.UnregisterObject(this); ");
        }

        /// <summary>
        /// Running an id that already exists reuses the existing entry, so the new code and
        /// interval are ignored until that id is cancelled.
        /// </summary>
        public void Run(object intervalId, Func<bool> code, TimeSpan interval)
        {
            // The lock stops two concurrent Runs with one id from both starting a loop.
            lock (_lockCreation) _runOnInterval.GetOrAdd(intervalId, intervalIdKey =>
            {
                var info = new IntervalInfo();
                // The token passed to StartNew keeps a loop from starting if its source is
                // cancelled before the task is scheduled.
                info.Task = Task.Factory.StartNew(() =>
                {
                    while (!info.CancellationTokenSource.IsCancellationRequested)
                    {
                        // The wait comes before the code, so the first call happens one interval
                        // after Run, and cancelling during the wait wakes the loop at once and
                        // ends it. With a 5-minute interval, calls come at about 5, 10 and 15
                        // minutes, plus each call's run time.
                        if (info.CancellationTokenSource.Token.WaitHandle.WaitOne(interval))
                            break;
                        try
                        {
                            // Returning false removes this id and disposes its source; the break
                            // right after keeps the loop from reading that disposed source.
                            if (!code())
                            {
                                this.Cancel(intervalIdKey);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            // The wrapped exception leaves the loop and faults its task, but the
                            // entry stays in the dictionary, so Run with this id does nothing
                            // until Cancel is called.
                            throw new Exception($"[Interval {intervalIdKey}] Error caught in RunOnIntervalService.Run code() function. Note that at this point the application pool will crash. You should catch all exceptions in code() function and handle them there.", e);
                        }
                    }
                }, info.CancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return info;
            });
        }

        public void Cancel(object intervalId)
        {
            // TryRemove hands the info to only one caller, so the source is cancelled and disposed
            // once; an unknown id does nothing.
            if (_runOnInterval.TryRemove(intervalId, out var info))
            {
                try
                {
                    info.CancellationTokenSource.Cancel();
                    info.CancellationTokenSource.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
