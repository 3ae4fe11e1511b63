/*
 * Creates loggers by category, including child, performance and system-update loggers, and adjusts
 * a product logger's level at runtime.
 */
using System;
using SelteRo.Common.Logging;

namespace SelteRo.Common2.Services.Logging
{
    public interface ILoggerFactory
    {
        ILogger CreateLogger(string category);

        ILogger CreateChildLogger(string category);

        /// <summary>
        /// EditorBrowsable Never hides this from IntelliSense, on top of the compiler warning that
        /// Obsolete raises.
        /// </summary>
        [Obsolete("Use the 'CreatePerformanceLogger' method instead which adds a stopwatch cron to each log.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        ILogger CreatePerfLogger(string category);

        IPerformanceLogger CreatePerformanceLogger(string category, bool startNow = false);

        bool CreateOrUpdateProductLoggerLevel(string category, eLogLevel level, bool useParentAppender = false);

        ILogger CreateSystemUpdatesLogger(string category);
    }
}
