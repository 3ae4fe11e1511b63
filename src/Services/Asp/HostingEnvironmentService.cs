using System;
using System.Web.Hosting;

namespace SelteRo.Common2.Services.Asp
{
    public class HostingEnvironmentService : IHostingEnvironmentService
    {
        /// <summary>
        /// Instance wrapper over the static HostingEnvironment.MapPath, so callers can depend on an
        /// interface.
        /// </summary>
        public System.String MapPath(System.String virtualPath)  
        {
            return HostingEnvironment.MapPath(virtualPath);
        }
    }
}
