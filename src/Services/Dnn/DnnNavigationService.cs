/*
 * Wraps the DNN INavigationManager given at construction so it can serve both as this program's
 * INavigationService and as an INavigationManager itself. Every NavigateURL overload hands its
 * arguments unchanged to the wrapped manager and returns the URL string that manager builds. One
 * overload first routes through another overload of this class. Apart from the wrapped manager no
 * state is kept, so the class behaves exactly as that manager does.
 */
using System;
using DotNetNuke.Abstractions;
using DotNetNuke.Abstractions.Portals;

namespace SelteRo.Common2.Services.Dnn
{
    internal class DnnNavigationService : INavigationService, INavigationManager
    {
        /// <summary>
        /// This manager builds every URL. It is not checked for null here, so a null manager only
        /// fails once a NavigateURL overload is called.
        /// </summary>
        private readonly INavigationManager navigationManager;

        public DnnNavigationService(INavigationManager navigationManager)
        {
            this.navigationManager = navigationManager;
        }
        public string NavigateURL()
        {
            return navigationManager.NavigateURL();
        }

        public string NavigateURL(int tabID)
        {
            return navigationManager.NavigateURL(tabID);
        }

        public string NavigateURL(int tabID, bool isSuperTab)
        {
            return navigationManager.NavigateURL(tabID, isSuperTab);
        }

        public string NavigateURL(string controlKey)
        {
            return navigationManager.NavigateURL(controlKey);
        }

        /// <summary>
        /// The params array reaches the wrapped manager as given; a call with no extra parameters
        /// passes an empty array.
        /// </summary>
        public string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(controlKey, additionalParameters);
        }

        public string NavigateURL(int tabID, string controlKey)
        {
            return navigationManager.NavigateURL(tabID, controlKey);
        }

        public string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(tabID, controlKey, additionalParameters);
        }

        public string NavigateURL(int tabID, IPortalSettings settings)
        {
            // Fills in an empty control key and an empty parameter array, then goes through the
            // four-argument overload below, so both overloads end in the same manager call.
            return NavigateURL(tabID, settings, String.Empty, Array.Empty<string>());
        }

        public string NavigateURL(int tabID, IPortalSettings settings, string controlKey, params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(tabID, settings, controlKey, additionalParameters);
        }

        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(tabID, isSuperTab, settings, controlKey, additionalParameters);
        }

        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(tabID, isSuperTab, settings, controlKey, language, additionalParameters);
        }

        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, string pageName,
            params string[] additionalParameters)
        {
            return navigationManager.NavigateURL(tabID, isSuperTab, settings, controlKey, language, pageName, additionalParameters);
        }
    }
}
