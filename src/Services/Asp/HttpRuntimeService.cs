/*
 * Exposes HttpRuntime's application virtual and physical paths and environment-variable lookup
 * through IHttpRuntimeService, plus a check for Azure App Service hosting.
 */
using System;
using System.Web;
using System.Web.Configuration;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpRuntimeService : IHttpRuntimeService
    {
        public string AppDomainAppVirtualPath {
            get { return HttpRuntime.AppDomainAppVirtualPath; }
        }

        public string AppDomainAppPath 
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }

        public bool IsAzureAppService()
        {
            // Detection rests only on WEBSITE_SITE_NAME having a non-empty value, so a null or
            // empty variable means not Azure.
            if (!(string.IsNullOrEmpty(GetEnvironmentVariable("WEBSITE_SITE_NAME"))))
            {
                // This is running on Azure
                return true;
            }

            return false;
        }

        public string GetEnvironmentVariable(string variableName)
        {
            return Environment.GetEnvironmentVariable(variableName);
        }
    }
}
