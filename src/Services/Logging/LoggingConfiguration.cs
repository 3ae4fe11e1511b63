/*
 * Reads the site's log4net XML, changes one logger entry, writes the file back and reloads log4net
 * from it. Each public change holds a static lock over the whole load-edit-save, so two edits in
 * this process don't overwrite each other's file. When the file is absent, editing starts from an
 * empty log4net root and saving creates the file.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Common;
using log4net;
using log4net.Config;

namespace SelteRo.Common2.Services.Logging
{
    /// <summary>
    /// Edits the site's log4net file (~/DotNetNuke.log4net.config) and reconfigures log4net from it,
    /// so a changed level takes effect at once. A logger's own appender is a daily rolling file under
    /// portals/_default/logs/SelteRo/&lt;logger name&gt;/, named *.log.resources as DNN names its logs.
    /// </summary>
    public class LoggingConfiguration : ILoggingConfiguration
    {
        private static readonly object fileLock = new object();

        public string GetConfigFilePath()
        {
            return Path.Combine(Globals.ApplicationMapPath, "DotNetNuke.log4net.config");
        }

        /// <summary>
        /// A logger already in the file is left as it is.
        /// </summary>
        public void AddLoggerToConfiguration(string loggerName, string level)
        {
            lock (fileLock)
            {
                var doc = Load();
                // Matching is by name only; when the logger exists, nothing is saved and log4net
                // isn't reloaded.
                if (FindLogger(doc, loggerName) == null)
                {
                    SetLevelAndAppenders(doc, loggerName, level, true);
                    Save(doc);
                }
            }
        }

        public void UpdateLevelAndAppenders(string loggerName, string level, bool withOwnAppender = true)
        {
            lock (fileLock)
            {
                var doc = Load();
                SetLevelAndAppenders(doc, loggerName, level, withOwnAppender);
                Save(doc);
            }
        }

        private void SetLevelAndAppenders(XDocument doc, string loggerName, string level, bool withOwnAppender)
        {
            var log4netElement = doc.Root;
            var logger = FindLogger(doc, loggerName);
            if (logger == null)
            {
                // A new logger goes before the root element when there is one, otherwise at the
                // end.
                logger = new XElement("logger", new XAttribute("name", loggerName));
                var root = log4netElement.Element("root");
                if (root != null)
                {
                    root.AddBeforeSelf(logger);
                }
                else
                {
                    log4netElement.Add(logger);
                }
            }

            // Level and appender-refs are replaced, not merged, and additivity is cleared, so
            // without an own appender the logger writes through its ancestors' appenders at the
            // new level.
            logger.Elements("level").Remove();
            logger.AddFirst(new XElement("level", new XAttribute("value", level)));
            logger.Elements("appender-ref").Remove();
            logger.Attribute("additivity")?.Remove();

            if (!withOwnAppender)
            {
                return;
            }

            // An earlier appender of the same name is removed first, so repeated updates leave
            // just one. Logger X gets XAppender, and additivity false keeps its entries out of the
            // ancestors' appenders.
            var appenderName = loggerName + "Appender";
            log4netElement.Elements("appender").Where(a => (string)a.Attribute("name") == appenderName).Remove();
            log4netElement.AddFirst(CreateRollingFileAppender(appenderName, loggerName));
            logger.Add(new XElement("appender-ref", new XAttribute("ref", appenderName)));
            logger.SetAttributeValue("additivity", "false");
        }

        private static XElement CreateRollingFileAppender(string appenderName, string loggerName)
        {
            // The file value ends in a separator and staticLogFileName is false, so each file's
            // name comes from the date pattern plus .log.resources; MinimalLock holds the file
            // only while writing.
            var folder = Path.Combine(Globals.ApplicationMapPath, "portals", "_default", "logs", "SelteRo", loggerName) + Path.DirectorySeparatorChar;

            return new XElement("appender",
                new XAttribute("name", appenderName),
                new XAttribute("type", "log4net.Appender.RollingFileAppender"),
                Param("file", folder),
                Param("datePattern", "yyyy.MM.dd'.log.resources'"),
                Param("rollingStyle", "Date"),
                Param("staticLogFileName", "false"),
                Param("appendToFile", "true"),
                new XElement("lockingModel", new XAttribute("type", "log4net.Appender.FileAppender+MinimalLock")),
                new XElement("layout",
                    new XAttribute("type", "log4net.Layout.PatternLayout"),
                    Param("conversionPattern", "%date [%thread][%level] %logger - %message%newline")));
        }

        private static XElement Param(string name, string value) => new XElement(name, new XAttribute("value", value));

        private static XElement FindLogger(XDocument doc, string loggerName)
        {
            return doc.Root.Elements("logger").FirstOrDefault(l => (string)l.Attribute("name") == loggerName);
        }

        private XDocument Load()
        {
            var path = GetConfigFilePath();
            return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("log4net"));
        }

        private void Save(XDocument doc)
        {
            var path = GetConfigFilePath();
            doc.Save(path);
            // Reconfigures this assembly's repository from the file just saved.
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(LoggingConfiguration).Assembly), new FileInfo(path));
        }
    }
}
