/*
 * Queries DNN web-farm servers: enabled servers, the executing server's name, web-farm status, and
 * clearing the cached server list.
 */
using DotNetNuke.Entities.Host;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IServerService
    {
        IEnumerable<ServerInfo> GetEnabledServers();
        string GetExecutingServerName();
        string GetServerName(ServerInfo webServer);
        bool IsWebFarm { get; }
        void ClearCachedServers();
    }
}
