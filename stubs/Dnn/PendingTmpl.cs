// Stand-in for the DNN types the templates and the integration need before the full DNN stand-in lands (users, the portal's administrator role, client resources); to be reconciled with it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = -1;
        public string Username { get; set; }
        public string[] Roles { get; set; } = new string[0];

        public bool IsInRole(string role)
        {
            return Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }
    }
}

namespace DotNetNuke.Entities.Portals
{
    public partial class PortalSettings
    {
        public string AdministratorRoleName { get; set; } = "Administrators";
    }
}

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    /// <summary>
    /// Keeps the script and stylesheet files registered on a page, once per path, in the page's
    /// Items (key typeof(ClientResourceManager)), ordered by priority.
    /// </summary>
    public static class ClientResourceManager
    {
        public class RegisteredFile
        {
            public string FilePath { get; set; }
            public int Priority { get; set; }
            public string Provider { get; set; }
            public bool IsStyleSheet { get; set; }
        }

        public static void RegisterScript(Page page, string filePath, int priority, string provider)
        {
            Register(page, new RegisteredFile { FilePath = filePath, Priority = priority, Provider = provider });
        }

        public static void RegisterStyleSheet(Page page, string filePath, int priority)
        {
            Register(page, new RegisteredFile { FilePath = filePath, Priority = priority, IsStyleSheet = true });
        }

        private static void Register(Page page, RegisteredFile file)
        {
            var files = page.Items[typeof(ClientResourceManager)] as List<RegisteredFile> ?? new List<RegisteredFile>();
            if (files.Any(f => string.Equals(f.FilePath, file.FilePath, StringComparison.OrdinalIgnoreCase)))
                return;
            files.Add(file);
            page.Items[typeof(ClientResourceManager)] = files.OrderBy(f => f.Priority).ToList();
        }
    }
}
