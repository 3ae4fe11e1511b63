/*
 * Logs lazily built messages at trace, debug, info and warn levels, each optionally paired with an
 * eStopwatchInstruction; being IDisposable, instances belong in a using block.
 */
using System;

namespace SelteRo.Common2.Services.Logging
{
    public interface IPerformanceLogger : IDisposable
    {
        /// <summary>
        /// Func&lt;string&gt; defers building the message, so its cost is paid only if the
        /// implementation invokes it.
        /// </summary>
        void Trace(Func<string> lazyMessage);
        void Trace(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction);
        void Debug(Func<string> lazyMessage);
        void Debug(Func<string> lazyMessage, Exception ex);
        void Debug(Func<string> lazyMessage, Exception ex, eStopwatchInstruction stopwatchInstruction);
        void Debug(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction);
        void Info(Func<string> lazyMessage);
        void Info(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction);
        void Warn(Func<string> lazyMessage);
        void Warn(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction);
    }

    public enum eStopwatchInstruction
    {
        /// <summary>
        /// Continue is explicitly zero, so a default eStopwatchInstruction value is Continue.
        /// </summary>
        Continue = 0,
        Stop,
        Start,
        Reset,
        Restart,
    }
}
