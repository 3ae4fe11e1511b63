// Stand-in for DryIoc's web, MVC and Web API integration (SelteRo.DryIoc.Web/.Mvc/.WebApi): the web-request scope in HttpContext.Items, controller scanning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SelteRo.DryIoc.Web
{
    /// <summary>Keeps the current scope in the context items under one fixed key, so every container made with it shares the scope.</summary>
    internal sealed class HttpContextScopeContext : IScopeContext
    {
        private const string CurrentScopeKey = "SelteRo.DryIoc.Web.CurrentScope";
        private readonly Func<IDictionary> getContextItems;

        public HttpContextScopeContext(Func<IDictionary> getContextItems = null)
        {
            this.getContextItems = getContextItems ?? (() => HttpContext.Current?.Items);
        }

        public IScope GetCurrentOrDefault() => getContextItems()?[CurrentScopeKey] as IScope;

        public IScope SetCurrent(Func<IScope, IScope> changeCurrentScope)
        {
            var items = getContextItems() ?? throw new ContainerException(Error.NoCurrentScope, "No HttpContext items to keep the web request scope in.", null);
            var scope = changeCurrentScope(items[CurrentScopeKey] as IScope);
            if (scope == null)
                items.Remove(CurrentScopeKey);
            else
                items[CurrentScopeKey] = scope;
            return scope;
        }
    }

    public static class DryIocWeb
    {
        public static IContainer WithHttpContextScopeContext(this IContainer container, Func<IDictionary> getContextItems = null) =>
            container.With(container.Rules, new HttpContextScopeContext(getContextItems), RegistrySharing.CloneAndDropCache, container.SingletonScope);
    }

    /// <summary>Opens the web-request scope at BeginRequest and disposes it at EndRequest; scopes opened within it nest.</summary>
    public class HttpContextScopeContextRequestHandler : IHttpModule
    {
        public virtual void Init(HttpApplication context)
        {
            context.BeginRequest += OnBeginRequest;
            context.EndRequest += (sender, e) => TeardownScopeContext(null);
        }

        public virtual void OnBeginRequest(object sender, EventArgs eventArgs) => SetupScopeContext(null);

        public virtual void Dispose()
        {
        }

        public IScope GetScope(Func<IDictionary> getContextItems) => new HttpContextScopeContext(getContextItems).GetCurrentOrDefault();

        public void SetupScopeContext(Func<IDictionary> getContextItems) =>
            new HttpContextScopeContext(getContextItems).SetCurrent(parent => new Scope(parent));

        /// <summary>Disposes the current scope and makes its parent current again; never throws.</summary>
        public void TeardownScopeContext(Func<IDictionary> getContextItems)
        {
            try
            {
                new HttpContextScopeContext(getContextItems).SetCurrent(scope =>
                {
                    try
                    {
                        scope?.Dispose();
                    }
                    catch
                    {
                        // a failing disposable must not break the end of the request
                    }
                    return (scope as Scope)?.Parent;
                });
            }
            catch
            {
                // no context items: nothing to tear down
            }
        }
    }
}

namespace SelteRo.DryIoc.Mvc
{
    public static class DryIocMvc
    {
        /// <summary>The site's referenced assemblies; outside a hosted site, the loaded ones.</summary>
        public static IEnumerable<Assembly> GetReferencedAssemblies() =>
            HostingEnvironment.IsHosted ? BuildManager.GetReferencedAssemblies().Cast<Assembly>() : AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>A concrete class implementing System.Web.Mvc.IController.</summary>
        public static bool IsController(Type type) =>
            type.IsClass && !type.IsAbstract && type.GetInterfaces().Any(i => i.FullName == "System.Web.Mvc.IController");

        /// <summary>The concrete classes of the assembly, those that load when some do not.</summary>
        public static IEnumerable<Type> SafeGetImplementationTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            catch
            {
                types = new Type[0];
            }
            return types.Where(t => t != null && t.IsClass && !t.IsAbstract);
        }

        public static void RegisterMvcControllers(IContainer container, IEnumerable<Assembly> assemblies, IReuse controllerReuse, IfAlreadyRegistered ifAlreadyRegistered)
        {
            foreach (var type in assemblies.SelectMany(SafeGetImplementationTypes).Where(IsController))
                container.Register(type, type, controllerReuse, null, Setup.With(trackDisposableTransient: true), ifAlreadyRegistered);
        }

        /// <summary>The stand-in's MVC integration writes no log, so it keeps no logger factory.</summary>
        public static void CreateMvcLogger(Func<object> createLoggerFactory)
        {
        }
    }
}

namespace SelteRo.DryIoc.WebApi
{
    public static class DryIocWebApi
    {
        /// <summary>A concrete class implementing IHttpController.</summary>
        public static bool IsController(Type type) =>
            type.IsClass && !type.IsAbstract && typeof(IHttpController).IsAssignableFrom(type);

        /// <summary>Registers the controllers (from the assemblies, else those the configuration finds) per web request.</summary>
        public static void RegisterWebApiControllers(IContainer container, HttpConfiguration config, Func<Type, bool> controllerTypesFilter,
            IEnumerable<Assembly> assemblies, IfAlreadyRegistered ifAlreadyRegistered)
        {
            var types = assemblies != null
                ? assemblies.SelectMany(Mvc.DryIocMvc.SafeGetImplementationTypes).Where(IsController)
                : config.Services.GetHttpControllerTypeResolver().GetControllerTypes(config.Services.GetAssembliesResolver());
            foreach (var type in types.Where(t => controllerTypesFilter == null || controllerTypesFilter(t)))
                container.Register(type, type, Reuse.InWebRequest, null, null, ifAlreadyRegistered);
        }
    }
}
