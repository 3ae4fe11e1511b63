/*
 * Registers DNN AJAX anti-forgery and script support on a page by calling members of DNN's
 * internal ServicesFrameworkInternal type through reflection. The request methods and the service
 * root go through the public ServicesFramework instead. Each reflected member is resolved lazily
 * on first use and cached. All of them share one lazily fetched internal instance. If the type, a
 * property or a method cannot be found, the "required" checks yield false and the register
 * delegates do nothing, so registration quietly becomes a no-op.
 */
using DotNetNuke.Framework;
using System;
using System.Reflection;
using System.Web.UI;

namespace SelteRo.Common2.Services.Dnn
{
    public class ServicesFrameworkLoader : ServicesFramework, IServicesFrameworkLoader
    {
        /// <summary>
        /// Holds the value of the internal type's static Instance property, or null when that type
        /// or property is missing; every delegate below reads it.
        /// </summary>
        private readonly Lazy<object> dnnInternalSvcFramework;
        private readonly Lazy<Func<bool>> isAjaxAntiForgerySupportRequired;
        private readonly Lazy<Action<Page>> registerAjaxAntiForgery;

        private readonly Lazy<Func<bool>> isAjaxScriptSupportRequired;
        private readonly Lazy<Action<Page>> registerAjaxScript;

        public ServicesFrameworkLoader()
        {
            dnnInternalSvcFramework = new Lazy<object>(GetInstance);
            isAjaxAntiForgerySupportRequired = new Lazy<Func<bool>>(GetIsAjaxAntiForgerySupportRequired);
            registerAjaxAntiForgery = new Lazy<Action<Page>>(GetRegisterAjaxAntiForgeryMethod);

            isAjaxScriptSupportRequired = new Lazy<Func<bool>>(GetIsAjaxScriptSupportRequired);
            registerAjaxScript = new Lazy<Action<Page>>(GetRegisterAjaxScriptMethod);
        }

        public void RegisterAjaxAntiForgery(Page page)
        {
            if (isAjaxAntiForgerySupportRequired.Value.Invoke())
            {
                registerAjaxAntiForgery.Value.Invoke(page);
            }
            // Runs whether or not anti-forgery was registered, so this method also covers script
            // registration.
            RegisterAjaxScript(page);
        }

        public void RegisterAjaxScript(Page page)
        {
            if (isAjaxScriptSupportRequired.Value.Invoke())
            {
                registerAjaxScript.Value.Invoke(page);
            }
        }

        public void RequestAjaxAntiForgerySupport()
        {
            ServiceLocator<IServicesFramework, ServicesFramework>.Instance.RequestAjaxAntiForgerySupport();
        }

        public void RequestAjaxScriptSupport()
        {
            ServiceLocator<IServicesFramework, ServicesFramework>.Instance.RequestAjaxScriptSupport();
        }

        public string GetServiceFrameworkRoot()
        {
            return ServicesFramework.GetServiceFrameworkRoot();
        }

        private object GetInstance()
        {
            // Resolves the type by assembly-qualified name; the null-conditional chain yields null
            // if either the type or its public static Instance property is not found.
            return Type.GetType("DotNetNuke.Framework.ServicesFrameworkInternal, DotNetNuke")?.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)?.GetValue(null);
        }

        private Func<bool> GetIsAjaxAntiForgerySupportRequired()
        {
            var property = dnnInternalSvcFramework.Value?.GetType()?.GetProperty("IsAjaxAntiForgerySupportRequired");
            // The property is resolved once, but the returned delegate reads it on every call; a
            // missing property or a null value counts as false.
            return () => (bool?) property?.GetValue(dnnInternalSvcFramework.Value) ?? false;
        }

        private Action<Page> GetRegisterAjaxAntiForgeryMethod()
        {
            var method = dnnInternalSvcFramework.Value?.GetType()?.GetMethod("RegisterAjaxAntiForgery", new Type[] { typeof(Page) });
            // GetMethod selects the overload taking exactly one Page; if none exists, the
            // null-conditional call does nothing.
            return (page) => method?.Invoke(dnnInternalSvcFramework.Value, new Page[] { page });
        }

        private Func<bool> GetIsAjaxScriptSupportRequired()
        {
            var property = dnnInternalSvcFramework.Value?.GetType()?.GetProperty("IsAjaxScriptSupportRequired");
            return () => (bool?) property?.GetValue(dnnInternalSvcFramework.Value) ?? false;
        }

        private Action<Page> GetRegisterAjaxScriptMethod()
        {
            var method = dnnInternalSvcFramework.Value?.GetType()?.GetMethod("RegisterAjaxScript", new Type[] { typeof(Page) });
            return (page) => method?.Invoke(dnnInternalSvcFramework.Value, new Page[] { page });
        }
    }
}
