/*
 * Wraps a log4net core logger behind ILogger: every level method funnels into one of two Write
 * overloads that check the level before calling log4net, and the two Error overloads that take an
 * exception also pass it to DNN's exception logging. The performance logger calls the internal
 * lazy Write directly so its timing prefix is built under the same check.
 */
using System;
using DotNetNuke.Services.Exceptions;
using log4net;
using log4net.Core;
using SelteRo.Common.Logging;

namespace SelteRo.Common2.Services.Logging
{
    /// <summary>
    /// An <see cref="ILogger"/> over one log4net logger. Lazy messages are built only when the level
    /// is enabled; an exception given with an error also goes to the site's exception log unless
    /// database exception logging is disabled.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        /// <summary>
        /// Passed to log4net as the stack boundary so caller location info points at the code that
        /// called this wrapper, not at these methods.
        /// </summary>
        private static readonly Type callerStackBoundary = typeof(Log4NetLogger);

        private readonly log4net.Core.ILogger logger;
        private readonly bool disableDatabaseExceptionLogging;

        public Log4NetLogger(ILog log, bool disableDatabaseExceptionLogging)
        {
            // Keeps the core logger because its IsEnabledFor and Log accept an explicit level and
            // boundary type.
            this.logger = log.Logger;
            this.disableDatabaseExceptionLogging = disableDatabaseExceptionLogging;
        }

        public void Error(string message) => Write(Level.Error, message, null);
        public void Error(Func<string> lazyMessage) => Write(Level.Error, lazyMessage, null);

        public void Error(string message, Exception ex)
        {
            Write(Level.Error, message, ex);
            LogToDatabase(ex);
        }

        public void Error(Func<string> lazyMessage, Exception ex)
        {
            Write(Level.Error, lazyMessage, ex);
            LogToDatabase(ex);
        }

        /// <summary>
        /// Like Error with an exception but without LogToDatabase, so the error reaches only the
        /// log4net appenders.
        /// </summary>
        public void LogErrorToFileOnly(Func<string> lazyMessage, Exception ex) => Write(Level.Error, lazyMessage, ex);

        public void Warn(string message) => Write(Level.Warn, message, null);
        public void Warn(Func<string> lazyMessage) => Write(Level.Warn, lazyMessage, null);
        public void Warn(Func<string> lazyMessage, Exception ex) => Write(Level.Warn, lazyMessage, ex);

        public void Info(string message) => Write(Level.Info, message, null);
        public void Info(Func<string> lazyMessage) => Write(Level.Info, lazyMessage, null);
        public void Info(string message, Exception ex) => Write(Level.Info, message, ex);
        public void Info(Func<string> lazyMessage, Exception ex) => Write(Level.Info, lazyMessage, ex);

        public void Trace(Func<string> lazyMessage) => Write(Level.Trace, lazyMessage, null);

        public void Debug(string message) => Write(Level.Debug, message, null);
        public void Debug(Func<string> lazyMessage) => Write(Level.Debug, lazyMessage, null);
        public void Debug(string message, Exception ex) => Write(Level.Debug, message, ex);
        public void Debug(Func<string> lazyMessage, Exception ex) => Write(Level.Debug, lazyMessage, ex);

        /// <summary>
        /// The level in force for this logger: its own, else the nearest ancestor's.
        /// </summary>
        public eLogLevel GetLoggerLevel()
        {
            // A logger that isn't a hierarchy Logger counts as Level.All. Levels compare by
            // numeric value, so the checks run from highest to lowest: an effective Warn fails
            // Off, Fatal and Error and returns eLogLevel.Warn, and a level between Info and Warn
            // maps to Info.
            var level = (logger as log4net.Repository.Hierarchy.Logger)?.EffectiveLevel ?? Level.All;

            if (level >= Level.Off) return eLogLevel.Off;
            if (level >= Level.Fatal) return eLogLevel.Fatal;
            if (level >= Level.Error) return eLogLevel.Error;
            if (level >= Level.Warn) return eLogLevel.Warn;
            if (level >= Level.Info) return eLogLevel.Info;
            if (level >= Level.Debug) return eLogLevel.Debug;
            if (level >= Level.Trace) return eLogLevel.Trace;
            return eLogLevel.All;
        }

        internal void Write(Level level, Func<string> lazyMessage, Exception ex)
        {
            if (logger.IsEnabledFor(level))
            {
                // lazyMessage runs only here, after the enabled check, so a disabled level builds
                // no string.
                logger.Log(callerStackBoundary, level, lazyMessage(), ex);
            }
        }

        private void Write(Level level, string message, Exception ex)
        {
            if (logger.IsEnabledFor(level))
            {
                logger.Log(callerStackBoundary, level, message, ex);
            }
        }

        private void LogToDatabase(Exception ex)
        {
            // Runs after the log4net write whatever that level check decided; a null exception is
            // skipped.
            if (ex != null && !disableDatabaseExceptionLogging)
            {
                Exceptions.LogException(ex);
            }
        }
    }
}
