/*
 * Tests the log4net-backed logging services. Each test instance gets a folder of its own under the
 * fixture's site, holding a copy of the example log4net file, and Globals.ApplicationMapPath
 * points there. Config edits and the per-logger log folders therefore land in that folder, and
 * Dispose points the path back at the shared site. ReadLog gathers the written lines either from a
 * logger's folder or from the root log that the site file names.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DotNetNuke.Common;
using SelteRo.Common.Logging;
using SelteRo.Common2.Constants;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Logging;
using Xunit;
using SiteExceptions = DotNetNuke.Services.Exceptions.Exceptions;

namespace SelteRo.Common2.Tests
{
    [Collection("Site")]
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique per instance, and xUnit creates a new instance for each
        /// test.
        /// </summary>
        private readonly string site = Path.Combine(SiteFixture.Site, "logging-" + Guid.NewGuid().ToString("N"));
        private readonly ILoggerFactory factory = GlobalContainer.RootProvider.Resolve<ILoggerFactory>();

        // A site folder of its own (the started site's is set back after the test) with the example site's log4net file.
        public LoggingTests()
        {
            // The folder must exist before the config file is copied into it. The map path is set
            // before any factory call, so logger config and folders resolve under this folder.
            Directory.CreateDirectory(site);
            Globals.ApplicationMapPath = site;
            File.Copy(Path.Combine(SiteFixture.Example, "DotNetNuke.log4net.config"), Path.Combine(site, "DotNetNuke.log4net.config"));
        }

        public void Dispose()
        {
            Globals.ApplicationMapPath = SiteFixture.Site;
            // An IOException during cleanup is swallowed so that a failed delete does not fail the
            // test.
            try { Directory.Delete(site, true); } catch (IOException) { }
        }

        /// <summary>A logger's own folder under the site's logs; with none, the site file's root log.</summary>
        private string ReadLog(params string[] folder)
        {
            // With no arguments this reads the fixture's RootLogs. Otherwise it appends the
            // segments to the site's log folder. For example, ("SelteRo", "SelteRo.J22") gives
            // <site>/portals/_default/logs/SelteRo/SelteRo.J22.
            var path = folder.Length == 0 ? SiteFixture.RootLogs : Path.Combine(new[] { site, "portals", "_default", "logs" }.Concat(folder).ToArray());
            // Concatenates every matching file in the folder. Each file is opened with
            // FileShare.ReadWrite so it can be read while the logger still holds it for writing.
            return string.Concat(Directory.GetFiles(path, "*.log.resources").Select(f =>
            {
                using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
        }

        [Fact]
        public void J22_logger_writes_at_its_product_level_set_in_the_config_file()
        {
            // Returns true and writes a logger element with additivity="false" into the copied
            // config, which the next line checks.
            Assert.True(factory.CreateOrUpdateProductLoggerLevel("SelteRo.J22", eLogLevel.Info));
            Assert.Contains("<logger name=\"SelteRo.J22\" additivity=\"false\">", File.ReadAllText(Path.Combine(site, "DotNetNuke.log4net.config")));

            var logger = factory.CreateLogger("SelteRo.J22");
            var built = false;
            logger.Info("shown");
            // The message is passed as a lambda. At level Info the Debug lambda is never run, so
            // built stays false and "hidden" never reaches the file.
            logger.Debug(() => { built = true; return "hidden"; });

            Assert.False(built);
            Assert.Equal(eLogLevel.Info, logger.GetLoggerLevel());
            var log = ReadLog("SelteRo", "SelteRo.J22");
            Assert.Contains("SelteRo.J22 - shown", log);
            Assert.DoesNotContain("hidden", log);
            // The library's own lines from the start, through the site's log4net file.
            Assert.Contains("[INFO] SelteRo.Common2 - Created IContainer for ExternalRootContainerAdapter.", ReadLog());
        }

        [Fact]
        public void Parent_appender_and_system_updates_loggers_write_to_their_folders()
        {
            // With useParentAppender the Warn line goes to the root site log rather than to a
            // folder of its own, as the first assertion below shows.
            Assert.True(factory.CreateOrUpdateProductLoggerLevel("SelteRo.Shared", eLogLevel.Warn, useParentAppender: true));
            factory.CreateLogger("SelteRo.Shared").Warn("to the site log");
            factory.CreateSystemUpdatesLogger("App").Info("upgraded");

            Assert.Contains("[WARN] SelteRo.Shared - to the site log", ReadLog());
            Assert.Contains("SystemUpdatesLogs.App - upgraded", ReadLog("SelteRo", Global.SystemUpdatesLogger));
            // The system-updates logger writes only to its own folder, not to the root log.
            Assert.DoesNotContain("upgraded", ReadLog());
        }

        [Fact]
        public void Exceptions_go_to_the_site_log_unless_disabled_or_file_only()
        {
            var configuration = GlobalContainer.RootProvider.Resolve<ILoggingConfiguration>();
            // Sets the level of SelteRo.Errors to Error so that the Error calls below are written
            // to its file.
            configuration.UpdateLevelAndAppenders("SelteRo.Errors", "Error");
            var logged = new Exception("logged");
            var fileOnly = new Exception("file only");
            var disabled = new Exception("disabled");

            // Error with an exception also records the exception in the site's exception log
            // (SiteExceptions.Logged). LogErrorToFileOnly writes only the file.
            factory.CreateLogger("SelteRo.Errors").Error("first", logged);
            factory.CreateLogger("SelteRo.Errors").LogErrorToFileOnly(() => "second", fileOnly);
            // The factory the start hands to MVC, with the site's exception log disabled.
            new Log4NetLoggerFactory(configuration, true).CreateLogger("SelteRo.Errors").Error(() => "third", disabled);

            // Reads the shared Logged collection under a lock on that collection.
            lock (SiteExceptions.Logged)
            {
                Assert.Contains(logged, SiteExceptions.Logged);
                Assert.DoesNotContain(fileOnly, SiteExceptions.Logged);
                Assert.DoesNotContain(disabled, SiteExceptions.Logged);
            }
            // All three messages reach the file, including the two that were kept out of the site
            // exception log.
            var log = ReadLog("SelteRo", "SelteRo.Errors");
            Assert.Contains("first", log);
            Assert.Contains("second", log);
            Assert.Contains("third", log);
        }

        [Fact]
        public void Performance_logger_follows_stop_and_restart_even_below_its_level()
        {
            // Sets the performance logger's level to Debug. Trace is then below the level and not
            // written, but its stopwatch instruction still takes effect.
            factory.CreateOrUpdateProductLoggerLevel(Global.GetPerfCounterLoggerName("Timing"), eLogLevel.Debug);
            var perf = factory.CreatePerformanceLogger("Timing");

            perf.Debug(() => "idle");
            perf.Trace(() => "not written", eStopwatchInstruction.Start);
            Thread.Sleep(100);
            perf.Debug(() => "stopped", eStopwatchInstruction.Stop);
            Thread.Sleep(100);
            perf.Info(() => "still", eStopwatchInstruction.Restart);
            perf.Warn(() => "after");

            var log = ReadLog("SelteRo", Global.GetPerfCounterLoggerName("Timing"));
            // Ms pulls N out of "[N ms] message". Traced: "idle" shows 0 before any start. The
            // Trace call starts the stopwatch, and about 100 ms later "stopped" shows at least 90.
            // After another 100 ms "still" shows the same value because the watch was stopped, and
            // then restarts it. "after" follows at once, so it shows less than "stopped".
            long Ms(string message) => long.Parse(Regex.Match(log, $@"\[(\d+) ms\] {message}").Groups[1].Value);
            Assert.Equal(0, Ms("idle"));
            Assert.DoesNotContain("not written", log);
            Assert.True(Ms("stopped") >= 90);
            Assert.Equal(Ms("stopped"), Ms("still"));
            Assert.True(Ms("after") < Ms("stopped"));
        }
    }
}
