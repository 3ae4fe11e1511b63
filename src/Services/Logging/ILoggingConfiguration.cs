/*
 * Edits the logging configuration file: adds a logger, reports the file's path, and updates a
 * logger's level and appenders.
 */
namespace SelteRo.Common2.Services.Logging
{
    public interface ILoggingConfiguration
    {
        void AddLoggerToConfiguration(string loggerName, string level);

        string GetConfigFilePath();

        void UpdateLevelAndAppenders(string loggerName, string level, bool withOwnAppender = true);
    }
}
