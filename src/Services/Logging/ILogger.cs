/*
 * Logging at error, warning, info, trace and debug levels. Most levels accept either a ready
 * string or a Func<string> whose evaluation is left to the logger, and the current level can be
 * read back.
 */
using System;
using System.Runtime.CompilerServices;
using SelteRo.Common.Logging;
using DotNetNuke.Instrumentation;

namespace SelteRo.Common2.Services.Logging
{
    public interface ILogger
    {
        void Error(string message);
        void Error(Func<string> lazyMessage);
        void Error(string message, Exception ex);
        void Error(Func<string> lazyMessage, Exception ex);

        /// <summary>
        /// Error is the only level with a file-only variant, and it takes a lazy message plus an
        /// exception.
        /// </summary>
        void LogErrorToFileOnly(Func<string> lazyMessage, Exception ex);
        /// <summary>
        /// Warn has no string-plus-exception overload, only the lazy form with an exception.
        /// </summary>
        void Warn(string message);
        void Warn(Func<string> lazyMessage);
        void Warn(Func<string> lazyMessage, Exception ex);

        void Info(string message);
        void Info(Func<string> lazyMessage);
        void Info(string message, Exception ex);
        void Info(Func<string> lazyMessage, Exception ex);

        /// <summary>
        /// Trace accepts only a lazy message, with no string or exception overloads.
        /// </summary>
        void Trace(Func<string> lazyMessage);

        void Debug(string message);
        void Debug(Func<string> lazyMessage);
        void Debug(string message, Exception ex);
        void Debug(Func<string> lazyMessage, Exception ex);

        eLogLevel GetLoggerLevel();
    }
}
