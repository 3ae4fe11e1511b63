using System;
using System.IO;
using log4net;
using log4net.Config;
using SelteRo.Common.Logging;
using SelteRo.Common2.Constants;

namespace SelteRo.Common2.Services.Logging
{
    /// <summary>
    /// Creates loggers over log4net's default repository. When nothing has configured log4net yet,
    /// it is configured from the site's log4net file. Exceptions given with errors also go to the
    /// site's exception log unless disableDatabaseExceptionLogging is set.
    /// </summary>
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        private readonly ILoggingConfiguration loggingConfiguration;
        private readonly bool disableDatabaseExceptionLogging;

        public Log4NetLoggerFactory(ILoggingConfiguration loggingConfiguration) : this(loggingConfiguration, false)
        {
        }

        public Log4NetLoggerFactory(ILoggingConfiguration loggingConfiguration, bool disableDatabaseExceptionLogging)
        {
            this.loggingConfiguration = loggingConfiguration;
            this.disableDatabaseExceptionLogging = disableDatabaseExceptionLogging;

            var repository = LogManager.GetRepository(typeof(Log4NetLoggerFactory).Assembly);
            var configFile = new FileInfo(loggingConfiguration.GetConfigFilePath());
            if (!repository.Configured && configFile.Exists)
            {
                XmlConfigurator.Configure(repository, configFile);
            }
        }

        public ILogger CreateLogger(string category)
        {
            return CreateLog4NetLogger(category);
        }

        /// <summary>
        /// The child logs beneath "SelteRo.Common2", so it takes that logger's level and appenders
        /// unless it is given its own.
        /// </summary>
        public ILogger CreateChildLogger(string category)
        {
            return CreateLog4NetLogger($"{Global.Common2LoggerCategory}.{category}");
        }

        [Obsolete("Use the 'CreatePerformanceLogger' method instead which adds a stopwatch cron to each log.")]
        public ILogger CreatePerfLogger(string category)
        {
            return CreateLog4NetLogger(Global.GetPerfCounterLoggerName(category));
        }

        public IPerformanceLogger CreatePerformanceLogger(string category, bool startNow = false)
        {
            return new Log4NetPerformanceLogger(CreateLog4NetLogger(Global.GetPerfCounterLoggerName(category)), startNow);
        }

        /// <summary>
        /// Returns false when the configuration file could not be changed; the cause is logged.
        /// </summary>
        public bool CreateOrUpdateProductLoggerLevel(string category, eLogLevel level, bool useParentAppender = false)
        {
            return TryConfigure(() => loggingConfiguration.UpdateLevelAndAppenders(category, level.ToString(), !useParentAppender));
        }

        /// <summary>
        /// Logs beneath "SystemUpdatesLogs", which is added to the configuration at level Info with
        /// its own file when the site has none.
        /// </summary>
        public ILogger CreateSystemUpdatesLogger(string category)
        {
            TryConfigure(() => loggingConfiguration.AddLoggerToConfiguration(Global.SystemUpdatesLogger, eLogLevel.Info.ToString()));
            return CreateLog4NetLogger($"{Global.SystemUpdatesLogger}.{category}");
        }

        private Log4NetLogger CreateLog4NetLogger(string category)
        {
            return new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetLoggerFactory).Assembly, category), disableDatabaseExceptionLogging);
        }

        private bool TryConfigure(Action change)
        {
            try
            {
                change();
                return true;
            }
            catch (Exception ex)
            {
                CreateLogger(Global.Common2LoggerCategory).Error(() => $"Failed to change the logging configuration {loggingConfiguration.GetConfigFilePath()}.", ex);
                return false;
            }
        }
    }
}
