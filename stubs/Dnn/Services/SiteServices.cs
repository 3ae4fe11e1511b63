// Stand-in for DNN's scheduler, installed packages, caching provider and load exceptions, over the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Host;
using DotNetNuke.Framework;

namespace DotNetNuke.Services.Scheduling
{
    public class ScheduleItem
    {
        public int ScheduleID { get; set; } = -1;
        public string TypeFullName { get; set; }
        public string FriendlyName { get; set; }
    }

    public class ScheduleHistoryItem : ScheduleItem
    {
        public ScheduleHistoryItem() { }

        public ScheduleHistoryItem(ScheduleItem item)
        {
            ScheduleID = item.ScheduleID;
            TypeFullName = item.TypeFullName;
            FriendlyName = item.FriendlyName;
        }

        public bool Succeeded { get; set; }
        public string LogNotes { get; private set; } = "";

        public void AddLogNote(string notes) => LogNotes += notes;
    }

    /// <summary>The base of scheduled tasks: the scheduler creates one per run and calls DoWork.</summary>
    public abstract class SchedulerClient
    {
        protected SchedulerClient() { }

        protected SchedulerClient(ScheduleHistoryItem scheduleHistoryItem)
        {
            ScheduleHistoryItem = scheduleHistoryItem;
        }

        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();
    }

    public class SchedulingProvider
    {
        private static readonly SchedulingProvider Provider = new SchedulingProvider();

        /// <summary>
        /// Always returns the one instance made on the line above. DNN instead returns the
        /// scheduling provider configured for the site.
        /// </summary>
        public static SchedulingProvider Instance() => Provider;

        public virtual ArrayList GetSchedule() => new ArrayList(InMemorySite.Schedule.ToList());

        public virtual int AddSchedule(ScheduleItem scheduleItem)
        {
            lock (InMemorySite.Sync)
            {
                scheduleItem.ScheduleID = InMemorySite.NextId();
                InMemorySite.Schedule.Add(scheduleItem);
                return scheduleItem.ScheduleID;
            }
        }
    }
}

namespace DotNetNuke.Services.Installer.Packages
{
    public class PackageInfo
    {
        public int PackageID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public Version Version { get; set; } = new Version(0, 0, 0);
    }

    public interface IPackageController
    {
        PackageInfo GetExtensionPackage(int portalId, Func<PackageInfo, bool> predicate);
        IList<PackageInfo> GetExtensionPackages(int portalId, Func<PackageInfo, bool> predicate);
    }

    public class PackageController : ServiceLocator<IPackageController, PackageController>, IPackageController
    {
        public PackageInfo GetExtensionPackage(int portalId, Func<PackageInfo, bool> predicate) => GetExtensionPackages(portalId, predicate).FirstOrDefault();

        /// <summary>The packages installed for the portal (-1: the host's) that match.</summary>
        public IList<PackageInfo> GetExtensionPackages(int portalId, Func<PackageInfo, bool> predicate) =>
            InMemorySite.Packages.ToList().Where(p => p.PortalID == portalId).Where(predicate).ToList();
    }
}

namespace DotNetNuke.Services.Cache
{
    public class CachingProvider
    {
        private static readonly CachingProvider Provider = new CachingProvider();

        public static CachingProvider Instance() => Provider;

        /// <summary>The key the site's cache stores an item under.</summary>
        public static string GetCacheKey(string CacheKey) => "DNN_" + CacheKey;

        /// <summary>A web farm is more than one enabled server.</summary>
        public bool IsWebFarm() => ServerController.GetEnabledServers().Count() > 1;
    }
}

namespace DotNetNuke.Services.Exceptions
{
    public class ModuleLoadException : Exception
    {
        public ModuleLoadException() { }
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception inner) : base(message, inner) { }
    }

    public class PageLoadException : Exception
    {
        public PageLoadException() { }
        public PageLoadException(string message) : base(message) { }
        public PageLoadException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace DotNetNuke.Entities.Host
{
    public class ServerInfo
    {
        public string ServerName { get; set; }
        public string IISAppName { get; set; }
        public string Url { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ServerController
    {
        public static IEnumerable<ServerInfo> GetEnabledServers() => InMemorySite.Servers.ToList().Where(s => s.Enabled);

        public static string GetServerName(ServerInfo webServer) => webServer.ServerName;

        public static string GetExecutingServerName() => Common.Globals.ServerName;

        /// <summary>The stand-in keeps no server cache: nothing to clear.</summary>
        public static void ClearCachedServers()
        {
        }
    }
}

namespace DotNetNuke.Services.Authentication
{
    public class AuthenticationController
    {
        /// <summary>Remembers the way the user signed in, in the response's "authentication" cookie.</summary>
        public static void SetAuthenticationType(string authenticationType)
        {
            System.Web.HttpContext.Current?.Response.Cookies.Set(new System.Web.HttpCookie("authentication", authenticationType));
        }
    }
}
