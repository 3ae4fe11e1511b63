using System;

namespace SelteRo.Common2.Services.Threading
{
    /// <summary>
    /// Runs code in the background on an interval, by id, until it returns false or is cancelled.
    /// </summary>
    public interface IRunOnIntervalService
    {
        void Run(object intervalId, Func<bool> code, TimeSpan interval);
        void Cancel(object intervalId);
    }
}
