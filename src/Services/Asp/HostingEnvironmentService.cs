/*
 * Maps a virtual path to a physical server path by delegating to ASP.NET's HostingEnvironment.
 */
using System;
using System.Web.Hosting;

namespace SelteRo.Common2.Services.Asp
{
    public class HostingEnvironmentService : IHostingEnvironmentService
    {
        public string MapPath(string virtualPath)  
        {
            return HostingEnvironment.MapPath(virtualPath);
        }
    }
}
