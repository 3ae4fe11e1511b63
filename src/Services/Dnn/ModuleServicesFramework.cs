/*
 * Builds URL roots for one module's web API and MVC endpoints from the site root reported by the
 * services framework loader. The module name is trimmed of leading and trailing slashes, so
 * /Gallery/ becomes Gallery, and a null name throws. The name is appended after API/ or
 * DesktopModules/MVC/ and followed by a slash. The absolute forms resolve the site root against
 * the current portal alias URI.
 */
using System;

namespace SelteRo.Common2.Services.Dnn
{
    public class ModuleServicesFramework : IModuleServicesFramework
    {
        private readonly IPortalService portalService;
        private readonly IServicesFrameworkLoader svcFramework;
        private readonly string moduleName;

        public ModuleServicesFramework(IPortalService portalService, IServicesFrameworkLoader svcFramework, string moduleName)
        {
            this.portalService = portalService ?? throw new ArgumentNullException(nameof(portalService));
            this.svcFramework = svcFramework ?? throw new ArgumentNullException(nameof(svcFramework));
            this.moduleName = moduleName?.Trim('/') ?? throw new ArgumentNullException(nameof(moduleName));
        }

        public string GetMvcRoot()
        {
            return AppendMvcRoot(GetSiteRoot());
        }
        
        public string GetServiceRoot()
        {
            return AppendServiceRoot(GetSiteRoot());
        }

        public string GetAbsoluteServiceRoot()
        {
            return AppendServiceRoot(GetAbsoluteSiteRoot());
        }

        public string GetAbsoluteSiteRoot()
        {
            return new Uri(portalService.GetCurrentPortalAliasUri(), GetSiteRoot()).AbsoluteUri;
        }

        public string GetSiteRoot()
        {
            return svcFramework.GetServiceFrameworkRoot();
        }

        /// <summary>
        /// Plain concatenation adds no separator, so the base URL must already end with a slash.
        /// </summary>
        private string AppendServiceRoot(string baseUrl)
        {
            return baseUrl + "API/" + moduleName + "/";
        }
        
        private string AppendMvcRoot(string baseUrl)
        {
            return baseUrl + "DesktopModules/MVC/" + moduleName + "/";
        }
    }
}
