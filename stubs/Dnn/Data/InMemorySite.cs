// Stand-in for the DNN site's database: everything the stand-in's controllers store, held in memory and seeded with what a new site has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Installer.Packages;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;

namespace DotNetNuke.Data
{
    public static class InMemorySite
    {
        internal static readonly object Sync = new object();
        private static int lastId;

        internal static List<PortalInfo> Portals = new List<PortalInfo>();
        internal static Dictionary<int, Dictionary<string, string>> PortalSettings = new Dictionary<int, Dictionary<string, string>>();
        internal static List<PortalAliasInfo> PortalAliases = new List<PortalAliasInfo>();
        internal static List<UserInfo> Users = new List<UserInfo>();
        internal static Dictionary<int, string> Passwords = new Dictionary<int, string>();
        internal static List<ProfilePropertyDefinition> ProfileDefinitions = new List<ProfilePropertyDefinition>();
        internal static List<RoleInfo> Roles = new List<RoleInfo>();
        internal static List<RoleGroupInfo> RoleGroups = new List<RoleGroupInfo>();
        internal static List<TabInfo> Tabs = new List<TabInfo>();
        internal static List<ModuleInfo> Modules = new List<ModuleInfo>();
        internal static List<DesktopModuleInfo> DesktopModules = new List<DesktopModuleInfo>();
        internal static List<PortalDesktopModuleInfo> PortalDesktopModules = new List<PortalDesktopModuleInfo>();
        internal static List<ModuleDefinitionInfo> ModuleDefinitions = new List<ModuleDefinitionInfo>();
        internal static List<PermissionInfo> Permissions = new List<PermissionInfo>();
        internal static List<DesktopModulePermissionInfo> DesktopModulePermissions = new List<DesktopModulePermissionInfo>();
        internal static List<ListEntryInfo> ListEntries = new List<ListEntryInfo>();
        internal static List<PackageInfo> Packages = new List<PackageInfo>();
        internal static List<ScheduleItem> Schedule = new List<ScheduleItem>();
        internal static List<ServerInfo> Servers = new List<ServerInfo>();
        internal static List<LogInfo> Logs = new List<LogInfo>();
        internal static List<LogTypeInfo> LogTypes = new List<LogTypeInfo>();
        internal static List<FolderMappingInfo> FolderMappings = new List<FolderMappingInfo>();
        internal static List<FolderInfo> Folders = new List<FolderInfo>();
        internal static List<Services.FileSystem.FileInfo> Files = new List<Services.FileSystem.FileInfo>();
        internal static Dictionary<string, string> GlobalResources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static InMemorySite()
        {
            Seed();
        }

        /// <summary>A new id (ids of added records are unique across all kinds of records).</summary>
        internal static int NextId() => Interlocked.Increment(ref lastId);

        /// <summary>
        /// Resets the site to what a new site has: portal 0 served at the alias, the host super user and the portal's
        /// administrator (with passwords nobody knows), the built-in and portal roles, a home page holding a module,
        /// permission definitions, lists, log types, a package, a scheduled task, this server, the folder mappings and the portal's
        /// root folder with the folders and files found under its home directory, the built-in en-US texts (system messages). The host calls it at start.
        /// </summary>
        public static void Seed(string httpAlias = "127.0.0.1")
        {
            lock (Sync)
            {
                // Each reset restarts the counter, so records added later get ids from 101 up,
                // taken from one counter shared by every kind of record, while the seeded records
                // keep fixed ids below that; in DNN's SQL Server database each table numbers its
                // own rows with its own identity column.
                lastId = 100;
                foreach (var list in new System.Collections.IList[] { Portals, PortalAliases, Users, ProfileDefinitions, Roles, RoleGroups, Tabs, Modules,
                    DesktopModules, PortalDesktopModules, ModuleDefinitions, Permissions, DesktopModulePermissions, ListEntries, Packages, Schedule, Servers, Logs, LogTypes,
                    FolderMappings, Folders, Files })
                    list.Clear();
                PortalSettings.Clear();
                Passwords.Clear();

                SeedHost();
                Portals.Add(new PortalInfo
                {
                    PortalID = 0, PortalName = "My Website", HomeDirectory = "Portals/0/", HomeTabId = 1, CultureCode = "en-US", DefaultLanguage = "en-US",
                    AdministratorRoleName = "Administrators", AdministratorRoleId = 0, RegisteredRoleName = "Registered Users", AdministratorId = 2
                });
                PortalSettings[0] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["DefaultLanguage"] = "en-US", ["SSLEnabled"] = "False" };
                PortalAliases.Add(new PortalAliasInfo { PortalAliasID = 1, PortalID = 0, HTTPAlias = httpAlias, IsPrimary = true });

                Roles.AddRange(new[]
                {
                    new RoleInfo { RoleID = -1, RoleName = "All Users" }, new RoleInfo { RoleID = -2, RoleName = "Superusers" },
                    new RoleInfo { RoleID = -3, RoleName = "Unauthenticated Users" }, new RoleInfo { RoleID = -4, RoleName = "None" },
                    new RoleInfo { RoleID = 0, PortalID = 0, RoleName = "Administrators" }, new RoleInfo { RoleID = 1, PortalID = 0, RoleName = "Registered Users" },
                    new RoleInfo { RoleID = 2, PortalID = 0, RoleName = "Subscribers" }
                });
                RoleGroups.Add(new RoleGroupInfo { RoleGroupID = 1, PortalID = 0, RoleGroupName = "Site Roles" });

                ProfileDefinitions.Add(new ProfilePropertyDefinition { PropertyDefinitionId = 1, PortalId = 0, PropertyName = "PreferredLocale", PropertyCategory = "Preferences", DataType = 349, Length = 50 });
                AddUser(1, -1, "host", "host@example.com", true);
                AddUser(2, 0, "admin", "admin@example.com", false, "Administrators", "Registered Users");

                Permissions.AddRange(new[]
                {
                    Permission(1, "SYSTEM_FOLDER", "READ"), Permission(2, "SYSTEM_FOLDER", "WRITE"), Permission(3, "SYSTEM_FOLDER", "BROWSE"),
                    Permission(4, "SYSTEM_TAB", "VIEW"), Permission(5, "SYSTEM_TAB", "EDIT"),
                    Permission(6, "SYSTEM_MODULE_DEFINITION", "VIEW"), Permission(7, "SYSTEM_MODULE_DEFINITION", "EDIT"),
                    Permission(8, "SYSTEM_DESKTOPMODULE", "DEPLOY")
                });

                var home = new TabInfo { TabID = 1, PortalID = 0, TabName = "Home", Title = "Home", ParentId = -1, Level = 0, TabPath = "//Home", TabOrder = 1 };
                home.TabPermissions.Add(new TabPermissionInfo(Permissions[3]) { TabID = 1, RoleID = -1, RoleName = "All Users", AllowAccess = true });
                home.TabPermissions.Add(new TabPermissionInfo(Permissions[4]) { TabID = 1, RoleID = 0, RoleName = "Administrators", AllowAccess = true });
                Tabs.Add(home);

                DesktopModules.Add(new DesktopModuleInfo { DesktopModuleID = 1, PackageID = 1, ModuleName = "DNN_HTML", FriendlyName = "HTML", FolderName = "HTML", Version = "9.11.0" });
                PortalDesktopModules.Add(new PortalDesktopModuleInfo { PortalDesktopModuleID = 1, PortalID = 0, DesktopModuleID = 1, FriendlyName = "HTML" });
                DesktopModulePermissions.Add(new DesktopModulePermissionInfo(Permissions[7]) { DesktopModulePermissionID = 1, PortalDesktopModuleID = 1, RoleID = 0, RoleName = "Administrators", AllowAccess = true });
                ModuleDefinitions.Add(new ModuleDefinitionInfo { ModuleDefID = 1, DesktopModuleID = 1, FriendlyName = "Text/HTML" });
                var module = new ModuleInfo { ModuleID = 1, TabModuleID = 1, TabID = 1, PortalID = 0, ModuleDefID = 1, DesktopModuleID = 1, ModuleTitle = "Welcome", PaneName = "ContentPane", ModuleOrder = 1 };
                module.ModulePermissions.Add(new ModulePermissionInfo(Permissions[5]) { ModuleID = 1, PortalID = 0, RoleID = -1, RoleName = "All Users", AllowAccess = true });
                module.ModulePermissions.Add(new ModulePermissionInfo(Permissions[6]) { ModuleID = 1, PortalID = 0, RoleID = 0, RoleName = "Administrators", AllowAccess = true });
                Modules.Add(module);

                ListEntries.AddRange(new[]
                {
                    new ListEntryInfo { EntryID = 1, ListName = "Country", Value = "US", Text = "United States" },
                    new ListEntryInfo { EntryID = 2, ListName = "Country", Value = "CA", Text = "Canada" },
                    new ListEntryInfo { EntryID = 3, ListName = "Region", Value = "CA", Text = "California", ParentKey = "Country.US" },
                    new ListEntryInfo { EntryID = 4, ListName = "Region", Value = "NY", Text = "New York", ParentKey = "Country.US" },
                    new ListEntryInfo { EntryID = 5, ListName = "Region", Value = "WA", Text = "Washington", ParentKey = "Country.US" }
                });

                LogTypes.AddRange(new[]
                {
                    LogType("GENERAL_EXCEPTION", "General Exception", "GeneralExceptionClass"), LogType("MODULE_LOAD_EXCEPTION", "Module Load Exception", "ModuleLoadExceptionClass"),
                    LogType("PAGE_LOAD_EXCEPTION", "Page Load Exception", "PageLoadExceptionClass"), LogType("ADMIN_ALERT", "Administrator Alert", "AdminAlert"),
                    LogType("HOST_ALERT", "Host Alert", "HostAlert"), LogType("MODULE_CREATED", "Module Created", "OperationSuccess"),
                    LogType("USER_CREATED", "User Created", "OperationSuccess"), LogType("LOGIN_SUCCESS", "Login Success", "OperationSuccess"),
                    LogType("LOGIN_FAILURE", "Login Failure", "SecurityException")
                });

                Packages.Add(new PackageInfo { PackageID = 1, Name = "DNN_HTML", FriendlyName = "HTML", Version = new Version(9, 11, 0) });
                Schedule.Add(new ScheduleItem { ScheduleID = 1, TypeFullName = "DotNetNuke.Services.Log.EventLog.PurgeLogBuffer, DOTNETNUKE", FriendlyName = "Purge Log Buffer" });
                Servers.Add(new ServerInfo { ServerName = Globals.ServerName, IISAppName = Globals.IISAppName, Url = httpAlias });
                SeedFiles();
                SeedResources();
            }
        }

        private static void SeedFiles()
        {
            FolderMappings.AddRange(new[]
            {
                new FolderMappingInfo { FolderMappingID = 1, PortalID = 0, MappingName = "Standard", FolderProviderType = "StandardFolderProvider" },
                new FolderMappingInfo { FolderMappingID = 2, PortalID = 0, MappingName = "Secure", FolderProviderType = "SecureFolderProvider" },
                new FolderMappingInfo { FolderMappingID = 3, PortalID = 0, MappingName = "Database", FolderProviderType = "DatabaseFolderProvider" },
                new FolderMappingInfo { FolderMappingID = 4, PortalID = -1, MappingName = "Standard", FolderProviderType = "StandardFolderProvider" }
            });
            var root = new FolderInfo { FolderID = 1, PortalID = 0, FolderPath = "", FolderMappingID = 1 };
            foreach (var (permission, roleId, roleName) in new[] { (0, -1, "All Users"), (0, 0, "Administrators"), (1, 0, "Administrators"), (2, 0, "Administrators") })
                root.FolderPermissions.Add(new FolderPermissionInfo(Permissions[permission]) { FolderID = 1, RoleID = roleId, RoleName = roleName, AllowAccess = true });
            Folders.Add(root);
            try
            {
                // The folders and files come from what is on disk under the portal's home
                // directory when the seed runs, not from stored rows, so two seeds over different
                // disk contents give different folder lists and ids.
                new FolderManager().Synchronize(0, "", true, true);
            }
            catch (IOException)
            {
                // The site folder changed while it was read (another site folder was set): what was read stays.
            }
        }

        private static void SeedHost()
        {
            Host.HostPortalID = 0;
            Globals.DataBaseVersion = new Version(9, 11, 0);
            // A new random key on every seed, so a value encrypted before a reset or restart
            // cannot be decrypted with the key that follows; DNN reads its key from the machineKey
            // in web.config, which stays the same across restarts.
            Config.DecryptionKey = RandomHex(24);
            HostSettingsService.Settings.Clear();
            new HostSettingsService().Update(new Dictionary<string, string>
            {
                ["SMTPServer"] = "127.0.0.1:25", ["SMTPAuthentication"] = "0", ["SMTPEnableSSL"] = "N", ["SMTPUsername"] = "", ["SMTPPassword"] = "",
                ["HostEmail"] = "host@example.com", ["ProxyServer"] = "", ["ProxyPort"] = "", ["ProxyUsername"] = "", ["ProxyPassword"] = "",
                ["WebRequestTimeout"] = "10000"
            });
        }

        private static void SeedResources()
        {
            GlobalResources.Clear();
            var messages = new Dictionary<string, string[]>
            {
                ["USER_REGISTRATION_ADMINISTRATOR"] = new[] { "[Portal:PortalName]: new user [User:Username]", "User [User:Username] ([User:Email]) registered at [Portal:PortalName]." },
                ["USER_REGISTRATION_PRIVATE"] = new[] { "[Portal:PortalName]: registration received", "Dear [User:DisplayName], your registration at [Portal:PortalName] awaits approval." },
                ["USER_REGISTRATION_PUBLIC"] = new[] { "[Portal:PortalName]: welcome", "Dear [User:DisplayName], welcome to [Portal:PortalName]. Your user name is [User:Username]." },
                ["USER_REGISTRATION_VERIFIED"] = new[] { "[Portal:PortalName]: verify your account", "Dear [User:DisplayName], verify your account at http://[Portal:URL]/?username=[Custom:0]&verificationcode=[Custom:1]." },
                ["PASSWORD_REMINDER"] = new[] { "[Portal:PortalName]: password reset", "Dear [User:DisplayName], a password reset was asked for your account [User:Username]." },
                ["PROFILE_UPDATED"] = new[] { "[Portal:PortalName]: profile updated", "Dear [User:DisplayName], your profile at [Portal:PortalName] was updated." },
                ["PASSWORD_UPDATED"] = new[] { "[Portal:PortalName]: password changed", "Dear [User:DisplayName], your password at [Portal:PortalName] was changed." },
                ["PASSWORD_REMINDER_USER_ISNOT_APPROVED"] = new[] { "[Portal:PortalName]: account not approved", "Dear [User:DisplayName], your account is not approved yet, so its password cannot be reset." },
                ["USER_AUTHORIZED"] = new[] { "[Portal:PortalName]: account approved", "Dear [User:DisplayName], your account at [Portal:PortalName] was approved." },
                ["USER_UPDATED_OWN_PASSWORD"] = new[] { "[Portal:PortalName]: password updated", "Dear [User:DisplayName], you changed your password at [Portal:PortalName]." }
            };
            foreach (var message in messages)
            {
                GlobalResources["EMAIL_" + message.Key + "_SUBJECT.Text"] = message.Value[0];
                GlobalResources["EMAIL_" + message.Key + "_BODY.Text"] = message.Value[1];
            }
            GlobalResources["SMTPConfigurationProblem.Text"] = "There is a problem with the configuration of your SMTP Server. Mail was not sent.";
        }

        private static void AddUser(int userId, int portalId, string username, string email, bool superUser, params string[] roles)
        {
            var user = new UserInfo { UserID = userId, PortalID = portalId, Username = username, Email = email, DisplayName = username, IsSuperUser = superUser, Roles = roles };
            user.Profile.PreferredLocale = "en-US";
            Users.Add(user);
            Passwords[userId] = UserController.Hash(RandomHex(16));
        }

        private static PermissionInfo Permission(int id, string code, string key) =>
            new PermissionInfo { PermissionID = id, PermissionCode = code, PermissionKey = key };

        private static LogTypeInfo LogType(string key, string name, string cssClass) =>
            new LogTypeInfo { LogTypeKey = key, LogTypeFriendlyName = name, LogTypeCssClass = cssClass };

        private static string RandomHex(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(data);
            return string.Concat(data.Select(b => b.ToString("X2")));
        }
    }
}
