// Stand-in for DNN's client resource management and ClientDependency's settings: scripts and style sheets queued on a page as include controls.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace DotNetNuke.Web.Client
{
    public class FileOrder
    {
        public enum Js { jQuery = 5, jQueryMigrate = 6, jQueryUI = 10, DnnXml = 15, DefaultPriority = 100 }

        public enum Css { DefaultCss = 5, ModuleCss = 10, SkinCss = 15, ContainerCss = 25, PortalCss = 35, DefaultPriority = 100 }
    }
}

namespace DotNetNuke.Web.Client.Providers
{
    public class DnnBodyProvider
    {
    }
}

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    public class ClientResourceInclude : Control
    {
        public string ForceProvider { get; set; }
        public int Priority { get; set; }
        public string FilePath { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string HtmlAttributesAsString { get; set; }
    }

    public class DnnJsInclude : ClientResourceInclude
    {
    }

    public class DnnCssInclude : ClientResourceInclude
    {
    }

    /// <summary>Queues includes under the page's "ClientResourceIncludes" control (pages without one get none).</summary>
    public class ClientResourceManager
    {
        public static void RegisterScript(Page page, string filePath) => RegisterScript(page, filePath, FileOrder.Js.DefaultPriority);

        public static void RegisterScript(Page page, string filePath, FileOrder.Js priority) => RegisterScript(page, filePath, (int)priority, "DnnBodyProvider");

        public static void RegisterScript(Page page, string filePath, FileOrder.Js priority, string provider) => RegisterScript(page, filePath, (int)priority, provider);

        public static void RegisterScript(Page page, string filePath, int priority, string provider) =>
            Add(page, new DnnJsInclude { FilePath = filePath, Priority = priority, ForceProvider = provider });

        public static void RegisterStyleSheet(Page page, string filePath) => RegisterStyleSheet(page, filePath, FileOrder.Css.DefaultPriority);

        public static void RegisterStyleSheet(Page page, string filePath, FileOrder.Css priority) => RegisterStyleSheet(page, filePath, (int)priority);

        public static void RegisterStyleSheet(Page page, string filePath, int priority) =>
            Add(page, new DnnCssInclude { FilePath = filePath, Priority = priority, ForceProvider = "DnnPageHeaderProvider" });

        /// <summary>The stand-in does not check files on disk, so it keeps no file-exists cache to clear.</summary>
        public static void ClearFileExistsCache(string path)
        {
        }

        private static void Add(Page page, ClientResourceInclude include) => page.FindControl("ClientResourceIncludes")?.Controls.Add(include);
    }
}

namespace ClientDependency.Core
{
    public enum ClientDependencyType { Javascript, Css }
}

namespace ClientDependency.Core.CompositeFiles
{
    public class CompositeFileMap
    {
    }
}

namespace ClientDependency.Core.CompositeFiles.Providers
{
    public class BaseCompositeFileProcessingProvider
    {
        public string PathBasedUrlFormat { get; set; } = "{dependencyId}/{version}/{type}";
    }

    /// <summary>No composite files are made here (the stand-in combines no client files), so none is found.</summary>
    public class BaseFileMapProvider
    {
        public virtual CompositeFileMap GetCompositeFile(string fileKey, int version, string compression) => null;
    }
}

namespace ClientDependency.Core.Config
{
    using ClientDependency.Core.CompositeFiles.Providers;

    public class ClientDependencySettings
    {
        /// <summary>
        /// The settings are built lazily from the defaults set below. ClientDependency reads them
        /// from the clientDependency section of the web.config instead.
        /// </summary>
        private static readonly Lazy<ClientDependencySettings> Settings = new Lazy<ClientDependencySettings>(() => new ClientDependencySettings());

        public static ClientDependencySettings Instance => Settings.Value;

        public string CompositeFileHandlerPath { get; set; } = "~/DependencyHandler.axd";
        public BaseCompositeFileProcessingProvider DefaultCompositeFileProcessingProvider { get; set; } = new BaseCompositeFileProcessingProvider();
        public BaseFileMapProvider DefaultFileMapProvider { get; set; } = new BaseFileMapProvider();
    }
}

namespace DotNetNuke.Web.Api
{
    /// <summary>Maps a module's Web API routes.</summary>
    public interface IMapRoute
    {
        IList<System.Web.Routing.Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }

    /// <summary>Implemented by modules that add Web API routes.</summary>
    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }
}
