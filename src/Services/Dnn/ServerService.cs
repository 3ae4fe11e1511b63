/*
 * Exposes DNN's static server controller calls behind an instance interface: enabled servers,
 * server names, and clearing the cached server list. Web-farm mode is read from the caching
 * provider rather than from the server controller.
 */
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Cache;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    public class ServerService : IServerService
    {
        public IEnumerable<ServerInfo> GetEnabledServers()
        {
            return ServerController.GetEnabledServers();
        }

        public string GetServerName(ServerInfo webServer)
        {
            return ServerController.GetServerName(webServer);
        }

        public string GetExecutingServerName()
        {
            return ServerController.GetExecutingServerName();
        }

        public void ClearCachedServers()
        {
            ServerController.ClearCachedServers();
        }

        public bool IsWebFarm
        {
            get { return CachingProvider.Instance().IsWebFarm(); }
        }
    }
}
