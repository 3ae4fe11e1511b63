// Stand-in for the DNN host's own part at application start and per request (what DNN's application
// class and its request handling do): builds the site's service provider from the IDnnStartup classes,
// maps the IServiceRouteMapper routes, sets Web API's dependency resolver, and opens a service scope
// per request with the request's portal settings and user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Dispatcher;
using DotNetNuke.Abstractions;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common;
using DotNetNuke.DependencyInjection;
using DotNetNuke.Data;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.DependencyInjection;
using DotNetNuke.Web.Api;
using Microsoft.Extensions.DependencyInjection;

namespace DotNetNuke.Hosting
{
    /// <summary>The site's application class (Global.asax inherits it).</summary>
    public class HostApplication : HttpApplication
    {
        private static readonly object StartLock = new object();
        private static bool started;

        protected void Application_Start(object sender, EventArgs e)
        {
            Start(HttpRuntime.AppDomainAppPath);
        }

        /// <summary>DNN's application start: once per application domain.</summary>
        public static void Start(string applicationMapPath)
        {
            lock (StartLock)
            {
                if (started) return;
                started = true;
                Globals.ApplicationMapPath = applicationMapPath;
                // The upgrade status is fixed at None in this stub. DNN works it out at start by
                // comparing the database's version with the application's.
                Globals.Status = Globals.UpgradeStatus.None;
                InMemorySite.Seed();

                var services = new ServiceCollection();
                services.AddSingleton<IApplicationInfo, Application.Application>();
                services.AddSingleton<IApplicationStatusInfo>(p => new Application.ApplicationStatusInfo(p.GetService<IApplicationInfo>()));
                services.AddSingleton<INavigationManager, NavigationManager>();
                services.AddSingleton<IHostSettingsService, HostSettingsService>();
                services.AddSingleton<IScopeAccessor, ScopeAccessor>();
                services.AddSingleton<IPortalAliasService, PortalAliasController>();

                foreach (var startup in Implementations<IDnnStartup>())
                    startup.ConfigureServices(services);
                Globals.DependencyProvider = services.BuildServiceProvider();

                var configuration = GlobalConfiguration.Configuration;
                var mapRoute = new MapRoute();
                foreach (var mapper in Implementations<IServiceRouteMapper>())
                    mapper.RegisterRoutes(mapRoute);
                configuration.Services.Replace(typeof(IHttpControllerSelector), new NamespaceControllerSelector(configuration));
                configuration.DependencyResolver = new ScopeDependencyResolver(Globals.DependencyProvider);
                configuration.EnsureInitialized();
            }
        }

        private static IEnumerable<T> Implementations<T>()
        {
            var assemblies = HostingEnvironment.IsHosted
                ? BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                : AppDomain.CurrentDomain.GetAssemblies();
            return assemblies.SelectMany(SafeTypes)
                .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (T)Activator.CreateInstance(t)).ToList();
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }
    }

    /// <summary>DNN's per-request part: a service scope, the portal settings and the user of the request.</summary>
    public class RequestScopeModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += (s, e) => BeginRequest(((HttpApplication)s).Context);
            application.EndRequest += (s, e) => EndRequest(((HttpApplication)s).Context);
        }

        public static void BeginRequest(HttpContext context)
        {
            context.Items[typeof(IServiceScope)] = Globals.DependencyProvider.CreateScope();
            var url = context.Request.Url;
            // Only the host name is matched here, first with its port and then without. DNN also
            // matches aliases that carry a path after the host, as child portals use.
            var alias = PortalAliasController.Instance.GetPortalAlias(url.IsDefaultPort ? url.Host : url.Host + ":" + url.Port)
                ?? PortalAliasController.Instance.GetPortalAlias(url.Host);
            if (alias != null)
                context.Items["PortalSettings"] = new PortalSettings(-1, alias);
            // The request's user is always the anonymous one (UserID -1) in this stub. DNN loads
            // the signed-in user from the request's authentication cookie.
            context.Items["UserInfo"] = new UserInfo { UserID = -1, PortalID = alias?.PortalID ?? 0 };
        }

        public static void EndRequest(HttpContext context)
        {
            (context.Items[typeof(IServiceScope)] as IServiceScope)?.Dispose();
            context.Items.Remove(typeof(IServiceScope));
        }

        public void Dispose()
        {
        }
    }

    internal class ScopeAccessor : IScopeAccessor
    {
        public IServiceScope GetScope() => HttpContext.Current?.Items[typeof(IServiceScope)] as IServiceScope;
    }

    /// <summary>Maps a module's routes under API/{folder}/ and DesktopModules/{folder}/API/.</summary>
    internal class MapRoute : IMapRoute
    {
        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            var routes = new List<Route>();
            foreach (var prefix in new[] { "API/" + moduleFolderName, "DesktopModules/" + moduleFolderName + "/API" })
            {
                // Only these two prefixes are mapped. DNN also maps each route again under the
                // leading path segments of portal aliases, so child portals reach it.
                var route = RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName + "-" + prefix, prefix + "/" + url);
                route.DataTokens = new RouteValueDictionary { { "namespaces", namespaces } };
                routes.Add(route);
            }
            return routes;
        }
    }

    /// <summary>Takes a route's controller only from the namespaces the route names.</summary>
    internal class NamespaceControllerSelector : DefaultHttpControllerSelector
    {
        private readonly HttpConfiguration configuration;

        public NamespaceControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            this.configuration = configuration;
        }

        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var routeData = request.GetRouteData();
            if (routeData?.Route?.DataTokens == null || !routeData.Route.DataTokens.TryGetValue("namespaces", out var value))
                return base.SelectController(request);
            var namespaces = (string[])value;
            var name = GetControllerName(request) + ControllerSuffix;
            var types = configuration.Services.GetHttpControllerTypeResolver().GetControllerTypes(configuration.Services.GetAssembliesResolver());
            var type = types.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && namespaces.Contains(t.Namespace));
            if (type == null)
                throw new HttpResponseException(request.CreateResponse(HttpStatusCode.NotFound));
            return new HttpControllerDescriptor(configuration, GetControllerName(request), type);
        }
    }

    /// <summary>Web API over the site's provider: a request's scope is the one the request module opened.</summary>
    internal class ScopeDependencyResolver : IDependencyResolver
    {
        private readonly IServiceProvider provider;

        public ScopeDependencyResolver(IServiceProvider provider)
        {
            this.provider = provider;
        }

        public object GetService(Type serviceType) => provider.GetService(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => provider.GetServices(serviceType);

        public IDependencyScope BeginScope()
        {
            return HttpContext.Current?.Items[typeof(IServiceScope)] is IServiceScope scope
                ? new Scope(scope, false)
                : new Scope(provider.CreateScope(), true);
        }

        public void Dispose()
        {
        }

        private class Scope : IDependencyScope
        {
            private readonly IServiceScope scope;
            private readonly bool owned;

            public Scope(IServiceScope scope, bool owned)
            {
                this.scope = scope;
                this.owned = owned;
            }

            public object GetService(Type serviceType) => scope.ServiceProvider.GetService(serviceType);

            public IEnumerable<object> GetServices(Type serviceType) => scope.ServiceProvider.GetServices(serviceType);

            public void Dispose()
            {
                if (owned) scope.Dispose();
            }
        }
    }
}
