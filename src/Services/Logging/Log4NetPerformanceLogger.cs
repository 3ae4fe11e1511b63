/*
 * Timed logging over a Log4NetLogger: every level method goes through one Write that applies the
 * stopwatch instruction, reads the elapsed time and hands a prefixed lazy message to the inner
 * logger's level check. The stopwatch is the only state and is shared across calls, so elapsed
 * time accumulates until a Reset or Restart; Dispose stops it.
 */
using System;
using System.Diagnostics;
using log4net.Core;

namespace SelteRo.Common2.Services.Logging
{
    /// <summary>
    /// Prefixes each entry with the stopwatch's elapsed milliseconds. Start and Stop are applied
    /// before the entry is written; Reset and Restart after it, so the entry carries the time they end.
    /// The stopwatch follows the instructions whether or not the level is enabled.
    /// </summary>
    public class Log4NetPerformanceLogger : IPerformanceLogger
    {
        private readonly Log4NetLogger logger;
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// With startNow false the prefix reads 0 ms until a call passes Start or Restart.
        /// </summary>
        public Log4NetPerformanceLogger(Log4NetLogger logger, bool startNow)
        {
            this.logger = logger;
            if (startNow)
            {
                stopwatch.Start();
            }
        }

        public void Trace(Func<string> lazyMessage) => Write(Level.Trace, lazyMessage, null, eStopwatchInstruction.Continue);
        public void Trace(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction) => Write(Level.Trace, lazyMessage, null, stopwatchInstruction);
        public void Debug(Func<string> lazyMessage) => Write(Level.Debug, lazyMessage, null, eStopwatchInstruction.Continue);
        public void Debug(Func<string> lazyMessage, Exception ex) => Write(Level.Debug, lazyMessage, ex, eStopwatchInstruction.Continue);
        public void Debug(Func<string> lazyMessage, Exception ex, eStopwatchInstruction stopwatchInstruction) => Write(Level.Debug, lazyMessage, ex, stopwatchInstruction);
        public void Debug(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction) => Write(Level.Debug, lazyMessage, null, stopwatchInstruction);
        public void Info(Func<string> lazyMessage) => Write(Level.Info, lazyMessage, null, eStopwatchInstruction.Continue);
        public void Info(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction) => Write(Level.Info, lazyMessage, null, stopwatchInstruction);
        public void Warn(Func<string> lazyMessage) => Write(Level.Warn, lazyMessage, null, eStopwatchInstruction.Continue);
        public void Warn(Func<string> lazyMessage, eStopwatchInstruction stopwatchInstruction) => Write(Level.Warn, lazyMessage, null, stopwatchInstruction);

        public void Dispose()
        {
            stopwatch.Stop();
        }

        private void Write(Level level, Func<string> lazyMessage, Exception ex, eStopwatchInstruction instruction)
        {
            if (instruction == eStopwatchInstruction.Start)
            {
                stopwatch.Start();
            }
            else if (instruction == eStopwatchInstruction.Stop)
            {
                stopwatch.Stop();
            }

            // Elapsed is captured now rather than inside the lambda, so the logged value is the
            // time of this call even though the message is built later. Example: after 120 ms
            // running, Reset logs "[120 ms] ..." and then zeroes and stops the stopwatch, which
            // stays at 0 until a Start or Restart; Restart instead zeroes it and keeps it running.
            var elapsed = stopwatch.ElapsedMilliseconds;
            logger.Write(level, () => $"[{elapsed} ms] {lazyMessage()}", ex);

            switch (instruction)
            {
                case eStopwatchInstruction.Reset:
                    stopwatch.Reset();
                    break;
                case eStopwatchInstruction.Restart:
                    stopwatch.Restart();
                    break;
            }
        }
    }
}
