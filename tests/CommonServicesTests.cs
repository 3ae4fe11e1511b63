/*
 * Tests the shared services against a started site: JSON config loading with conditions and id
 * clashes, spec loading, XML-to-JSON config migration, caching with file and key dependencies,
 * interval runs, HTTP GET, file tokens, item data sources and request wrappers. Most services are
 * resolved from GlobalContainer.RootProvider rather than constructed. SiteFolderTest gives each
 * test a fresh folder as DotNetNuke's ApplicationMapPath and restores the started site's path when
 * disposed. ListLogger captures error messages so tests can assert on what a service reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.FileSystem;
using PlantAnApp.Lib.ConfigFolder.Models;
using PlantAnApp.Lists.Models;
using PlantAnApp.Specs;
using SelteRo.Common;
using SelteRo.Common.Actions;
using SelteRo.Common.Conditions;
using SelteRo.Common.Config;
using SelteRo.Common.ItemDataSources;
using SelteRo.Common.Logging;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model.Contracts;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Caching.Item;
using SelteRo.Common2.Services.Config;
using SelteRo.Common2.Services.DataSources;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;
using SelteRo.Common2.Services.Threading;
using SelteRo.Common2.Services.Tokenization;
using Xunit;
using SiteExceptions = DotNetNuke.Services.Exceptions.Exceptions;
using DataSourceDefinition = SelteRo.Common2.Model.DataSources.ItemDataSourceDefinition;
using ValidatorDefinition = SelteRo.Common2.Model.Validation.ValidatorDefinition;

namespace SelteRo.Common2.Tests
{
    /// <summary>Records what is logged.</summary>
    internal class ListLogger : ILogger
    {
        /// <summary>
        /// Collects the text from every Error overload and from LogErrorToFileOnly; exception
        /// arguments are dropped, and the Warn, Info, Trace and Debug overloads record nothing.
        /// </summary>
        public readonly List<string> Errors = new List<string>();
        public void Error(string message) => Errors.Add(message);
        /// <summary>
        /// The lazy message is evaluated immediately, so the stored text is fixed at the time of
        /// the call.
        /// </summary>
        public void Error(Func<string> lazyMessage) => Errors.Add(lazyMessage());
        public void Error(string message, Exception ex) => Errors.Add(message);
        public void Error(Func<string> lazyMessage, Exception ex) => Errors.Add(lazyMessage());
        public void LogErrorToFileOnly(Func<string> lazyMessage, Exception ex) => Errors.Add(lazyMessage());
        public void Warn(string message) { }
        public void Warn(Func<string> lazyMessage) { }
        public void Warn(Func<string> lazyMessage, Exception ex) { }
        public void Info(string message) { }
        public void Info(Func<string> lazyMessage) { }
        public void Info(string message, Exception ex) { }
        public void Info(Func<string> lazyMessage, Exception ex) { }
        public void Trace(Func<string> lazyMessage) { }
        public void Debug(string message) { }
        public void Debug(Func<string> lazyMessage) { }
        public void Debug(string message, Exception ex) { }
        public void Debug(Func<string> lazyMessage, Exception ex) { }
        /// <summary>
        /// Reports eLogLevel.All, regardless of which levels it actually records.
        /// </summary>
        public eLogLevel GetLoggerLevel() => eLogLevel.All;
    }

    /// <summary>A new folder under the started site as the site folder; the started site's folder is set back after the test.</summary>
    public abstract class SiteFolderTest : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) gives each test instance its own folder
        /// under the started site.
        /// </summary>
        protected readonly string Site = Path.Combine(SiteFixture.Site, "test-site-" + Guid.NewGuid().ToString("N"));
        protected SiteFixture.Request Request;

        protected SiteFolderTest()
        {
            // The folder is created before ApplicationMapPath points at it, so code that reads the
            // map path finds an existing directory.
            Directory.CreateDirectory(Site);
            DotNetNuke.Common.Globals.ApplicationMapPath = Site;
        }

        /// <summary>
        /// Resolves relativePath against the test folder, creates any missing parent directories,
        /// overwrites any existing file and returns the full path; for example,
        /// "common/Config/Widgets/a.json" also creates common/Config/Widgets.
        /// </summary>
        protected string Write(string relativePath, string text)
        {
            var path = Path.Combine(Site, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A web request to the site, with this test's folder as the site folder.</summary>
        protected void StartRequest()
        {
            Request = new SiteFixture.Request();
            // Assigned after the request is built, so this test's folder is the map path while the
            // request is in use, whatever the request setup assigned.
            DotNetNuke.Common.Globals.ApplicationMapPath = Site;
        }

        /// <summary>
        /// Request is null unless StartRequest ran; the map path is restored before the folder is
        /// deleted recursively.
        /// </summary>
        public void Dispose()
        {
            Request?.Dispose();
            DotNetNuke.Common.Globals.ApplicationMapPath = SiteFixture.Site;
            Directory.Delete(Site, true);
        }
    }

    /// <summary>
    /// The "Site" xUnit collection keeps these classes from running in parallel with one another,
    /// since they share the global map path and the root container.
    /// </summary>
    [Collection("Site")]
    public class ConfigTests : SiteFolderTest
    {
        /// <summary>
        /// Shortcut for resolving a service from the root container.
        /// </summary>
        private static T Get<T>() => GlobalContainer.RootProvider.Resolve<T>();

        [ConfigFolder("Widgets")]
        public class WidgetDefinition : IConfigDefinition, IConditionedDefinition
        {
            public string Id { get; set; }
            public string TypeStr { get; set; }
            public string FilePath { get; set; }
            public IList<ConditionDefinition> Conditions { get; set; }
        }

        [SpecFolder("Widgets")]
        public class WidgetSpec : ISpec
        {
            public string Id { get; set; }
            public string TypeStr { get; set; }
        }

        /// <summary>A condition holds when its TypeStr is "yes".</summary>
        private class Conditions : IConfigConditionsFactory, IConditionEvaluator
        {
            /// <summary>
            /// Only a condition whose TypeStr is "yes" gets this object, whose Evaluate returns
            /// true; every other TypeStr gets a NullEvaluator, which the test below expects to
            /// exclude the definition.
            /// </summary>
            public IConditionEvaluator GetEvaluator(ConditionDefinition definition) => definition.TypeStr == "yes" ? this : (IConditionEvaluator)new NullEvaluator();
            public IPortalConditionEvaluator GetPortalEvaluator(ConditionDefinition definition) => new NullEvaluator();
            public bool Evaluate() => true;
        }

        [Fact]
        public void Definitions_come_from_common_and_app_folders_with_conditions_and_clashes()
        {
            // The common folder supplies "one", "two", "kept" (condition "yes") and "gone"
            // (condition "no").
            Write(@"common/Config/Widgets/a.json", "[{\"Id\":\"one\",\"TypeStr\":\"common\"},{\"Id\":\"two\"},{\"Id\":\"kept\",\"Conditions\":[{\"TypeStr\":\"yes\"}]},{\"Id\":\"gone\",\"Conditions\":[{\"TypeStr\":\"no\"}]}]");
            // The app folder supplies its own "one" and a "TWO" that differs from the common "two"
            // only in case.
            Write(@"app/Config/Widgets/b.json", "[{\"Id\":\"one\",\"TypeStr\":\"app\"},{\"Id\":\"TWO\"}]");
            // An unparseable file, which is expected to be reported by file name while the other
            // files still load.
            Write(@"app/Config/Widgets/bad.json", "not json");
            var logger = new ListLogger();
            var appInfo = new AppInfo { BasePath = Path.Combine(Site, "app"), CommonPath = Path.Combine(Site, "common"), MasterCacheKey = "test.master" };
            ISimpleConfigService<WidgetDefinition> service = new JsonConfigService<WidgetDefinition>(appInfo, Get<ICacheService>(), Get<IOService>(), new Conditions(), null, logger);

            var definitions = service.GetDefinitions();

            // "gone" is filtered out by its condition; "two" keeps its lowercase key even though
            // the clashing "TWO" was also read.
            Assert.Equal(new[] { "kept", "one", "two" }, definitions.Keys.OrderBy(k => k));
            // Looking up "ONE" shows the keys compare case-insensitively, and the app folder's
            // "one" replaces the common one.
            Assert.Equal("app", definitions["ONE"].TypeStr);
            Assert.Contains(logger.Errors, e => e.Contains("Multiple actions with Id TWO"));
            Assert.Contains(logger.Errors, e => e.Contains("bad.json"));
            // A second call returns the same dictionary instance, so the result is cached.
            Assert.Same(definitions, service.GetDefinitions());
        }

        [Fact]
        public void Spec_service_reads_the_common_config_folder_and_skips_a_bad_file()
        {
            // The spec service reads DesktopModules/SelteRo/Common/Config under the site folder,
            // here pointed at this test's folder.
            Write(@"DesktopModules/SelteRo/Common/Config/Widgets/a.json", "[{\"Id\":\"one\",\"TypeStr\":\"T\"}]");
            Write(@"DesktopModules/SelteRo/Common/Config/Widgets/b.json", "{");
            // SiteExceptions.Logged is locked while its count is read; the count taken before the
            // call lets the test check that exactly one entry (for the broken b.json) was added.
            int Logged() { lock (SiteExceptions.Logged) return SiteExceptions.Logged.Count; }
            var before = Logged();

            var definitions = Get<ISpecsService<WidgetSpec, CommonConfigLocator>>().GetDefinitions();

            Assert.Equal("T", definitions["ONE"].TypeStr);
            Assert.Single(definitions);
            Assert.Equal(before + 1, Logged());
        }

        [Fact]
        public void Xml_config_is_migrated_to_json_with_a_backup()
        {
            var folder = Path.Combine(Site, "Config", "Validators");
            var xml = Write(@"Config/Validators/v.config", "<Validators><Validator><Id>email</Id><TypeStr>Email</TypeStr></Validator></Validators>");
            // An already-migrated ".json.config" file, which GetXmlConfigs is expected to leave
            // out.
            Write(@"Config/Validators/done.json.config", "[]");
            var migrator = Get<IXmlConfigMigrator>();

            Assert.Equal(new[] { xml }, migrator.GetXmlConfigs(folder));
            // Conversion is expected to delete the XML file, copy it into backup_xml_migration and
            // write v.json.config beside it with the same definitions.
            migrator.ConvertXmlConfig<ValidatorDefinition>(xml);

            Assert.False(File.Exists(xml));
            Assert.True(File.Exists(Path.Combine(folder, "backup_xml_migration", "v.config")));
            var json = File.ReadAllText(Path.Combine(folder, "v.json.config"));
            Assert.Equal("email", JsonUtil.DeserializeObject<List<ValidatorDefinition>>(json).Single().Id);
        }
    }

    [Collection("Site")]
    public class CachingTests : SiteFolderTest
    {
        [Fact]
        public void Cached_item_lasts_until_its_file_changes_and_clears_by_prefix()
        {
            var cache = GlobalContainer.RootProvider.Resolve<ICacheService>();
            var file = Write("dep.txt", "1");
            // Each call to make yields a factory whose item depends on dep.txt; the value shows
            // which factory actually ran.
            Func<string, Func<CacheItem<string>>> make = value => () => new CacheItem<string> { Item = value, Deps = new CacheDependency(new[] { file }, null) };

            Assert.Equal("v1", cache.GetOrCreate("test.item", make("v1")));
            // The factory is not run here because "test.item" is still cached, so v1 comes back.
            Assert.Equal("v1", cache.GetOrCreate("test.item", make("v2")));

            File.WriteAllText(file, "2");
            // Moving the write time five seconds ahead makes the change clearly distinct from the
            // first write's timestamp.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddSeconds(5));
            // Eviction is polled for up to ten seconds, every 100 ms; once evicted, the loop's own
            // call stores v2, which is why the next assertion expects v2 rather than v3.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (cache.GetOrCreate("test.item", make("v2")) == "v1" && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            Assert.Equal("v2", cache.GetOrCreate("test.item", make("v3")));

            cache.GetOrCreate("other.item", () => new CacheItem<string> { Item = "kept" });
            // Clear removes keys that start with "test.", so "test.item" is rebuilt while
            // "other.item" survives.
            cache.Clear("test.");
            Assert.Equal("v4", cache.GetOrCreate("test.item", make("v4")));
            Assert.Equal("kept", cache.GetOrCreate("other.item", () => new CacheItem<string> { Item = "new" }));
        }

        [Fact]
        public void Items_depending_on_the_master_key_go_with_it()
        {
            var cache = GlobalContainer.RootProvider.Resolve<ICacheService>();
            var master = cache.DnnMasterCacheKey;
            // The second CacheDependency argument lists cache keys, so this item depends on the
            // master key.
            cache.GetOrCreate("dependent.item", () => new CacheItem<string> { Item = "a", Deps = new CacheDependency(null, new[] { master }) });

            // Clearing the master key is expected to evict every item that depends on it.
            cache.ClearItem(master);

            Assert.Equal("b", cache.GetOrCreate("dependent.item", () => new CacheItem<string> { Item = "b" }));
            // The update function receives the current value, which is 0 when the key is absent: 0
            // + 3 = 3, then 3 + 2 = 5.
            Assert.Equal(3, cache.CreateOrUpdateItem<int>("count.item", current => new CacheItem<int> { Item = current + 3 }));
            Assert.Equal(5, cache.CreateOrUpdateItem<int>("count.item", current => new CacheItem<int> { Item = current + 2 }));
        }
    }

    [Collection("Site")]
    public class IntervalTests
    {
        [Fact]
        public void Code_runs_until_it_returns_false_or_is_cancelled()
        {
            var service = GlobalContainer.RootProvider.Resolve<IRunOnIntervalService>();
            var stopping = 0;
            // The increment returns 1, 2 and then 3, so the code returns true twice and false on
            // the third run, which stops it after exactly three runs.
            service.Run("stopping", () => Interlocked.Increment(ref stopping) < 3, TimeSpan.FromMilliseconds(10));
            var cancelled = 0;
            // This code returns true on every run, so only Cancel stops it.
            service.Run("cancelled", () => Interlocked.Increment(ref cancelled) > 0, TimeSpan.FromMilliseconds(10));

            var deadline = DateTime.UtcNow.AddSeconds(10);
            // Waits for both counters to reach three, giving up after ten seconds.
            while ((Volatile.Read(ref stopping) < 3 || Volatile.Read(ref cancelled) < 3) && DateTime.UtcNow < deadline)
                Thread.Sleep(10);
            service.Cancel("cancelled");
            var afterCancel = Volatile.Read(ref cancelled);
            Thread.Sleep(200);

            Assert.Equal(3, Volatile.Read(ref stopping));
            // After Cancel, at most one further run (one already under way) is allowed during the
            // 200 ms pause.
            Assert.InRange(Volatile.Read(ref cancelled), afterCancel, afterCancel + 1);
        }
    }

    [Collection("Site")]
    public class HttpTests
    {
        [Fact]
        public void Get_reads_a_local_server_and_passes_errors_through()
        {
            // Binding to port 0 makes the OS choose a free port; the listener is stopped again so
            // that HttpListener can take the port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var prefix = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The server answers exactly two requests: "/hello" gets 200 with "hello", and any
                // other path gets 404 with "missing".
                var server = Task.Run(() =>
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        var found = context.Request.Url.AbsolutePath == "/hello";
                        context.Response.StatusCode = found ? 200 : 404;
                        var body = System.Text.Encoding.UTF8.GetBytes(found ? "hello" : "missing");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                var http = GlobalContainer.RootProvider.Resolve<IHttpService>();

                var ok = http.Get(prefix + "hello");
                // Get is expected to return the 404 response with its status and body instead of
                // throwing.
                var missing = http.Get(prefix + "nothing");

                Assert.Equal("hello", http.ReadAsString(ok));
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
                Assert.Equal("missing", http.ReadAsString(missing));
                // Waits up to five seconds for the server loop to finish before the listener is
                // disposed.
                server.Wait(5000);
            }
        }
    }

    [Collection("Site")]
    public class TokenAndDataSourceTests
    {
        private class File5 : IFileInfo
        {
            public int FileId => 5;
            public string FileName => "a.png";
            public string RelativePath => "Images/a.png";
            public int PortalId => 0;
            public string PhysicalPath => @"C:\site\Portals\0\Images\a.png";
        }

        [Fact]
        public void File_tokens_land_in_the_action_context()
        {
            var tokens = GlobalContainer.RootProvider.Resolve<ITokenService>();
            // Three contexts: portal 0 with a home directory, the host portal (-1), and one
            // without portal settings.
            var context = new ActionContext { PortalSettings = new PortalSettings(0) { HomeDirectory = "/Portals/0/" } };
            var host = new ActionContext { PortalSettings = new PortalSettings(-1) };
            var none = new ActionContext();

            // The request supplies the scheme and host that the absolute URL is built from.
            using (new SiteFixture.Request("http://127.0.0.1/page"))
            {
                // Each non-null name receives one value; bracketed names are stored without their
                // brackets, so "[Absolute]" is read back as "absolute" and "[Id]" as "Id".
                tokens.ExpandFileInfoTokens(new File5(), "[Absolute]", "Relative", "Physical", "Link", "[Id]", context);
                tokens.ExpandFileInfoTokens(new File5(), null, "Relative", null, null, host);
                tokens.ExpandFileInfoTokens(new File5(), null, "Relative", null, null, none);
            }

            Assert.Equal("http://127.0.0.1/Portals/0/Images/a.png", context.DataStore["absolute"].ToString());
            Assert.Equal("/Portals/0/Images/a.png", context.DataStore["Relative"].ToString());
            Assert.Equal(@"C:\site\Portals\0\Images\a.png", context.DataStore["Physical"].ToString());
            Assert.Contains("portalid=0", context.DataStore["Link"].ToString());
            // The Id token is stored as a ContextField holding the file id, not as text.
            Assert.Equal(5, ((ContextField)context.DataStore["Id"]).ValueObj);
            // For the host portal, the relative value is a link carrying the URL-encoded
            // "FileID=5", and a null name stores nothing.
            Assert.Contains("link=FileID%3d5", host.DataStore["Relative"].ToString());
            Assert.Null(host.DataStore["Physical"]);
            // A context without portal settings is expected to get the same relative value as the
            // host portal.
            Assert.Equal(host.DataStore["Relative"].ToString(), none.DataStore["Relative"].ToString());

            // The "list" tokenizer joins the values with commas.
            Assert.Equal("a,b", GlobalContainer.RootProvider.Resolve<IParameterTokenizerFactory>().GetTokenizer(new ParameterDefinition { Type = "list" }).Tokenize(new[] { "a", "b" }));
        }

        public class Numbers : IItemDataSource
        {
            public IEnumerable<ListItem> GetItems(AppInfo appInfo, PortalSettings portalSettings, SettingsDictionary settings)
            {
                // Yields settings "count" items (none when the setting is absent); item i has the
                // text prefix + i and the app code as its Id, so count 2 with prefix "n" gives
                // "n1" and "n2".
                return Enumerable.Range(1, settings.GetValue("count", 0)).Select(i => new ListItem(settings.GetValue("prefix", "") + i, i.ToString(), appInfo.Code));
            }
        }

        [Fact]
        public void Items_come_from_the_named_data_source_definition()
        {
            var service = GlobalContainer.RootProvider.Resolve<IDataSourceService>();
            // The assembly-qualified name lets the service load the Numbers type from its TypeStr.
            var definition = new DataSourceDefinition { Id = "numbers", TypeStr = typeof(Numbers).AssemblyQualifiedName };
            definition.Settings["count"] = 2;
            definition.Settings["prefix"] = "n";
            var definitions = new Dictionary<string, SelteRo.Common.ItemDataSources.ItemDataSourceDefinition>(StringComparer.OrdinalIgnoreCase) { ["numbers"] = definition };
            var app = new AppInfo { Code = "app" };

            var items = service.GetItemsFromDatasourceRequestBased(app, definitions, new PortalSettings(0), "numbers").ToList();
            // The passed settings override the definition's count, changing 2 to 3.
            var overridden = service.GetItemsFromDatasourceWithSettingsRequestBased(app, definitions, new PortalSettings(0), "numbers", new SettingsDictionary { ["count"] = 3 });

            Assert.Equal(new[] { "n1", "n2" }, items.Select(i => i.Text));
            Assert.Equal("app", items[0].Id);
            Assert.Equal(3, overridden.Count());
            // An id with no definition yields an empty sequence rather than an exception.
            Assert.Empty(service.GetItemsFromDatasourceRequestBased(app, definitions, new PortalSettings(0), "unknown"));
        }
    }

    [Collection("Site")]
    public class WebRequestTests
    {
        [Fact]
        public void Wrappers_read_the_request_and_refuse_use_after_dispose()
        {
            IHttpContextService service;
            using (new SiteFixture.Request("http://127.0.0.1/page?a=1"))
            {
                // Resolved while the request is open; once the request is disposed, the test
                // expects Request to throw ObjectDisposedException.
                service = GlobalContainer.HttpContextProvider.Resolve<IHttpContextService>();
                Assert.Equal("1", service.Request.QueryString["a"]);
            }

            Assert.Throws<ObjectDisposedException>(() => service.Request);
        }

        [Fact]
        public void Request_cookies_are_added_to_an_outgoing_message_for_a_domain()
        {
            var cookies = new HttpCookieCollection { new HttpCookie("a", "1"), new HttpCookie("b", "2") };
            var message = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/");

            // All cookies are joined into one Cookie header as "name=value" pairs separated by ";
            // ".
            message.AddCookies(cookies, "127.0.0.1");

            Assert.Equal("a=1; b=2", message.Headers.GetValues("Cookie").Single());
            // A blank domain is expected to be refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => message.AddCookies(cookies, " "));

            var container = new CookieContainer();
            container.Add(new Cookie("c", "3", "/", "127.0.0.1"));
            var other = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/");
            // The CookieContainer overload sends the cookies the container holds for the given
            // domain.
            other.AddCookies(container, "127.0.0.1");
            Assert.Equal("c=3", other.Headers.GetValues("Cookie").Single());
        }
    }
}
