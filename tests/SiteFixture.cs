using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Hosting;
using SelteRo.Common2.IoC.Web;
using Xunit;

// The tests share static site state (the started container, the site folder): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteRo.Common2.Tests
{
    /// <summary>
    /// One start for the test run, the way the site starts: the host's application start over a copy
    /// of the example site, which calls SelteRoStartup and publishes the container.
    /// </summary>
    public class SiteFixture
    {
        public static readonly string Site = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
        public static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "example"));
        public static readonly string RootLogs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portals", "_default", "logs");

        public SiteFixture()
        {
            CopyFolder(Path.Combine(Example, "DesktopModules"), Path.Combine(Site, "DesktopModules"));
            File.Copy(Path.Combine(Example, "DotNetNuke.log4net.config"), Path.Combine(Site, "DotNetNuke.log4net.config"));
            // The site's log file names a folder relative to the application's folder: here the tests' own.
            if (Directory.Exists(RootLogs)) Directory.Delete(RootLogs, true);
            // A site module's services, defined the way a module defines them.
            File.WriteAllText(Path.Combine(Site, "DesktopModules", "SelteRo", "Common", "Config", "IoCServices", "Tests.json"),
                "[{\"Id\":\"TestEventRegistrar\",\"ServiceType\":\"" + typeof(SelteRo.Common2.Services.Events.IEventRegistrar).AssemblyQualifiedName +
                "\",\"ImplementationType\":\"" + typeof(TestEventRegistrar).AssemblyQualifiedName + "\",\"ServiceKey\":\"tests\",\"Reuse\":\"Singleton\"}]");
            GC.KeepAlive(typeof(SelteRoStartup));
            // The site's application paths, as the web server gives them to the application domain.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", Site + Path.DirectorySeparatorChar);
            HostApplication.Start(Site);
            Globals.ApplicationMapPath = Site;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (var folder in Directory.GetDirectories(from)) CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        /// <summary>A web request to the site, through the host's request module and the library's scope handler.</summary>
        public sealed class Request : IDisposable
        {
            private readonly SelteRoHttpContextScopeContextRequestHandler handler = new SelteRoHttpContextScopeContextRequestHandler();

            public Request(string url = "http://127.0.0.1/")
            {
                Globals.ApplicationMapPath = Site;
                var uri = new Uri(url);
                Context = new HttpContext(new HttpRequest("", uri.GetLeftPart(UriPartial.Path), uri.Query.TrimStart('?')), new HttpResponse(TextWriter.Null));
                HttpContext.Current = Context;
                RequestScopeModule.BeginRequest(Context);
                // The handler reads the request from the application raising BeginRequest.
                var application = new HttpApplication();
                typeof(HttpApplication).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).First(f => f.FieldType == typeof(HttpContext)).SetValue(application, Context);
                handler.OnBeginRequest(application, EventArgs.Empty);
            }

            public HttpContext Context { get; }

            public void Dispose()
            {
                handler.TeardownScopeContext(null);
                RequestScopeModule.EndRequest(Context);
                HttpContext.Current = null;
            }
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
