// Stand-in for DNN's DotNetNuke.Framework and DotNetNuke.ComponentModel: service locators, type creation by name, the services framework.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace DotNetNuke.Framework
{
    /// <summary>One shared instance per contract, created on first use.</summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : ServiceLocator<TContract, TSelf>, new()
    {
        /// <summary>
        /// In this stub the instance is created once and cannot be replaced. DNN's ServiceLocator
        /// also lets tests set and clear a testable instance.
        /// </summary>
        private static readonly Lazy<TContract> Created = new Lazy<TContract>(() => (TContract)(object)new TSelf());

        public static TContract Instance => Created.Value;
    }

    public class Reflection
    {
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        /// <summary>Creates an instance of the named type (assembly-qualified, or searched in the loaded assemblies).</summary>
        public static object CreateObject(string typeName, string cacheKey)
        {
            var type = Types.GetOrAdd(string.IsNullOrEmpty(cacheKey) ? typeName ?? "" : cacheKey, _ => FindType(typeName));
            if (type == null)
            {
                Types.TryRemove(string.IsNullOrEmpty(cacheKey) ? typeName ?? "" : cacheKey, out _);
                throw new TypeLoadException("Could not load type '" + typeName + "'.");
            }
            return Activator.CreateInstance(type);
        }

        private static Type FindType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
                return null;
            var type = Type.GetType(typeName, false, true);
            if (type != null)
                return type;
            var name = typeName.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null);
        }
    }

    /// <summary>The site's default page.</summary>
    public class CDefault : Page
    {
    }

    public interface IServicesFramework
    {
        void RequestAjaxAntiForgerySupport();
        void RequestAjaxScriptSupport();
    }

    /// <summary>Requests for the services framework scripts are kept in the request's items.</summary>
    public class ServicesFramework : ServiceLocator<IServicesFramework, ServicesFramework>, IServicesFramework
    {
        internal const string AntiForgeryKey = "dnnsf:antiforgery";
        internal const string ScriptKey = "dnnsf:script";

        public void RequestAjaxAntiForgerySupport()
        {
            RequestAjaxScriptSupport();
            if (HttpContext.Current != null)
                HttpContext.Current.Items[AntiForgeryKey] = true;
        }

        public void RequestAjaxScriptSupport()
        {
            if (HttpContext.Current != null)
                HttpContext.Current.Items[ScriptKey] = true;
        }

        /// <summary>The application root with a trailing slash.</summary>
        public static string GetServiceFrameworkRoot() => Globals.ApplicationPath.TrimEnd('/') + "/";
    }

    public interface IServiceFrameworkInternals
    {
        bool IsAjaxAntiForgerySupportRequired { get; }
        bool IsAjaxScriptSupportRequired { get; }
        void RegisterAjaxAntiForgery(Page page);
        void RegisterAjaxScript(Page page);
    }

    /// <summary>Renders what was requested through <see cref="ServicesFramework"/> onto a page.</summary>
    internal class ServicesFrameworkInternal : ServiceLocator<IServiceFrameworkInternals, ServicesFrameworkInternal>, IServiceFrameworkInternals
    {
        public bool IsAjaxAntiForgerySupportRequired => HttpContext.Current?.Items[ServicesFramework.AntiForgeryKey] is true;

        public bool IsAjaxScriptSupportRequired => HttpContext.Current?.Items[ServicesFramework.ScriptKey] is true;

        /// <summary>
        /// This stub writes a random GUID that is tied to no cookie. DNN renders the ASP.NET
        /// anti-forgery token, which the server then checks.
        /// </summary>
        public void RegisterAjaxAntiForgery(Page page) =>
            page.ClientScript.RegisterHiddenField("__RequestVerificationToken", Guid.NewGuid().ToString("N"));

        public void RegisterAjaxScript(Page page)
        {
            page.ClientScript.RegisterHiddenField("ServicesFrameworkRoot", ServicesFramework.GetServiceFrameworkRoot());
            ClientResourceManager.RegisterScript(page, "~/js/dnn.servicesframework.js");
        }
    }
}

namespace DotNetNuke.Framework.JavaScriptLibraries
{
    public static class CommonJs
    {
        public const string jQuery = "jQuery";
        public const string jQueryUI = "jQuery-UI";
    }

    public static class JavaScript
    {
        /// <summary>Records the library as requested for the current page.</summary>
        public static void RequestRegistration(string jsname)
        {
            if (HttpContext.Current != null)
                HttpContext.Current.Items["jsrequest:" + jsname] = true;
        }
    }
}

namespace DotNetNuke.ComponentModel
{
    /// <summary>One shared instance per contract, created on first use (or registered).</summary>
    public abstract class ComponentBase<TContract, TType> where TType : class, TContract, new()
    {
        private static TContract instance;

        /// <summary>
        /// This stub has no way to register an instance, so Instance is always the one created on
        /// first use. DNN's ComponentBase also offers RegisterInstance.
        /// </summary>
        public static TContract Instance => instance != null ? instance : (instance = new TType());
    }
}

namespace DotNetNuke.Entities
{
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Framework;

    public interface IEventManager
    {
        void OnModuleUpdated(ModuleEventArgs args);
    }

    /// <summary>Relays module events to the site's subscribers.</summary>
    public class EventManager : ServiceLocator<IEventManager, EventManager>, IEventManager
    {
        public event EventHandler<ModuleEventArgs> ModuleUpdated;

        public void OnModuleUpdated(ModuleEventArgs args) => ModuleUpdated?.Invoke(this, args);
    }
}
