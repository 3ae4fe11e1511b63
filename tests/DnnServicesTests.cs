/*
 * Checks the site service wrappers from the root container against an in-memory site that is
 * seeded again for every test, since xUnit builds a new instance of the class for each test. The
 * constructor seeds the site and opens a simulated request on the loopback host, with portal
 * settings and a client IP in its items, and only then resolves the portal and user services.
 * StartRequest closes the open request before it starts the next one, so a test can change host
 * partway through, and Dispose closes whichever request is open last. Membership in the "Site"
 * collection makes these tests run one at a time, because they share HttpContext.Current and the
 * container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using DotNetNuke.Abstractions.Logging;
using DotNetNuke.Application;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Scheduling;
using SelteRo.Common;
using SelteRo.Common.Actions;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.IoC;
using Xunit;

namespace SelteRo.Common2.Tests
{
    /// <summary>The site services over a new site, each test in a request of portal 0 (as the host gives it).</summary>
    [Collection("Site")]
    public class DnnServicesTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this and the globals service are
        /// resolved before the site is seeded and before any request exists.
        /// </summary>
        private readonly PortalAliasService aliases = (PortalAliasService)GlobalContainer.RootProvider.Resolve<IPortalAliasServiceWrapper>();
        private readonly PortalService portals;
        private readonly UserService users;
        private readonly DnnGlobalsService globals = (DnnGlobalsService)GlobalContainer.RootProvider.Resolve<IGlobalsService>();
        /// <summary>
        /// The simulated request that is open now: StartRequest replaces it and Dispose closes it.
        /// </summary>
        private SiteFixture.Request request;

        public DnnServicesTests()
        {
            // Seeding comes first because the request set up on the next line looks up the
            // loopback alias in the seeded data.
            InMemorySite.Seed();
            StartRequest("http://127.0.0.1/");
            portals = (PortalService)GlobalContainer.RootProvider.Resolve<IPortalService>();
            users = (UserService)GlobalContainer.RootProvider.Resolve<IUserService>();
        }

        public void Dispose() => request.Dispose();

        /// <summary>
        /// Shortcut for services that only one test needs, resolved from the root container at the
        /// moment the test asks.
        /// </summary>
        private static T Get<T>() => GlobalContainer.RootProvider.Resolve<T>();

        private void StartRequest(string url)
        {
            // Null on the first call from the constructor, so there is nothing to close yet.
            request?.Dispose();
            request = new SiteFixture.Request(url);
            // The settings are built for tab 1, which the tests use as Home, and for the alias the
            // seeded site stores for the loopback host.
            HttpContext.Current.Items["PortalSettings"] = new PortalSettings(1, new PortalAliasController().GetPortalAlias("127.0.0.1"));
            HttpContext.Current.Items["UserIp"] = "127.0.0.1";
        }

        private UserInfo CreateUser(string name)
        {
            // The password set here is the one the login tests later send back.
            var user = new UserInfo { PortalID = 0, Username = name, Email = name + "@example.com", Membership = { Password = "secret123" } };
            // The user is passed by ref so the caller can read the stored user, UserID included,
            // afterwards.
            users.CreateUser(ref user);
            return user;
        }

        [Fact]
        public void Portal_comes_from_the_request_alias_and_keeps_its_settings()
        {
            var shop = new PortalAliasInfo { PortalID = 0, HTTPAlias = "shop.example" };
            aliases.AddPortalAlias(shop);
            // The _aliasid query value names the alias just added. The portal service then takes
            // that alias rather than the one matching the request host.
            StartRequest("http://127.0.0.1/?_aliasid=" + shop.PortalAliasID);

            var portal = portals.GetCurrentPortal(HttpContext.Current);
            Assert.Equal(0, portal.PortalId);
            Assert.Equal("shop.example", portal.PortalAlias.HTTPAlias);
            Assert.Equal(new Uri("http://shop.example"), portals.GetCurrentPortalAliasUri());
            // No alias is stored for this host. The service still reports the request host, while
            // the controller lookup on the next lines still returns the stored alias.
            StartRequest("http://www.shop.example/");
            Assert.Equal("www.shop.example", portals.GetCurrentPortalAliasInfo(0).HTTPAlias);
            Assert.Equal("shop.example", new PortalAliasController().GetPortalAlias("shop.example").HTTPAlias);

            portals.UpdatePortalSetting(0, "AllowRegistration", "true", true);
            Assert.True(portals.GetPortalBooleanSetting(0, "AllowRegistration", false));
            // After one increment the stored setting reads "2".
            portals.IncrementCrmVersion(0);
            Assert.Equal("2", portals.GetPortalSettingsDictionary(0)["CrmVersion"]);
        }

        [Fact]
        public void Unknown_alias_id_fails_and_a_new_primary_alias_wins()
        {
            // Alias id 999 is not in the seeded site. Assert.Throws requires the exact type, so
            // the lookup must throw a plain Exception and not a subclass.
            StartRequest("http://127.0.0.1/?_aliasid=999");
            Assert.Throws<Exception>(() => portals.GetCurrentPortal(HttpContext.Current));
            // Looking up an unknown host gives null instead of throwing, which differs from an
            // unknown alias id.
            Assert.Null(portals.GetCurrentPortal("nowhere.example"));

            Assert.Equal("127.0.0.1", aliases.GetPortalPrimaryAlias(0).HTTPAlias);
            // Adding an alias marked primary replaces the primary alias checked just above.
            aliases.AddPortalAlias(new PortalAliasInfo { PortalID = 0, HTTPAlias = "www.site.example", IsPrimary = true });
            Assert.Equal("www.site.example", portals.GetPortalSettingsWithPrimaryAlias(0).PortalAlias.HTTPAlias);
        }

        [Fact]
        public void Created_user_logs_in_and_is_found()
        {
            var jane = CreateUser("jane");
            // The status starts at failure, so the success assertion below proves that Login wrote
            // it.
            var status = UserLoginStatus.LOGIN_FAILURE;
            Assert.Equal(jane.UserID, users.Login("jane", "secret123", ref status).UserID);
            Assert.Equal(UserLoginStatus.LOGIN_SUCCESS, status);
            Assert.Equal("jane", users.GetCurrentUserInfo().Username);
            // Signing in made jane the current user, and she already holds the role every
            // registered user gets.
            Assert.True(users.GetCurrentUserInfo().IsInRole("Registered Users"));

            // FindOnPortal takes the email address, and FindOnAllPortals takes the user id as
            // text.
            Assert.Equal(jane.UserID, users.FindOnPortal("jane@example.com", 0).UserID);
            Assert.Equal(jane.UserID, users.FindOnAllPortals(jane.UserID.ToString()).UserID);

            // The reset link is built on the Home tab's friendly path, and its token is read back
            // from a fresh lookup of the stored user.
            var reset = users.GeneratePasswordResetUri(jane, new TabController().GetTab(1, 0, false), portals.GetCurrentSettings());
            Assert.StartsWith("http://127.0.0.1/Home/tabid/1/Default.aspx?", reset.AbsoluteUri);
            Assert.Contains("resetToken=" + users.GetUserByName(0, "jane").PasswordResetToken, reset.Query);
        }

        /// <summary>A request from a client at an address, through a proxy that sends a forwarded-for header when it has one.</summary>
        private class ClientRequest : SimpleWorkerRequest
        {
            private readonly string address, forwardedFor;

            /// <summary>
            /// The empty page and query plus a null writer give HttpContext just enough to report a
            /// remote address and headers.
            /// </summary>
            public ClientRequest(string address, string forwardedFor) : base("", "", TextWriter.Null)
            {
                this.address = address;
                this.forwardedFor = forwardedFor;
            }

            public override string GetRemoteAddress() => address;
            /// <summary>
            /// Headers come as name and value pairs, and there are none when no proxy header is
            /// given.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders() => forwardedFor == null ? new string[0][] : new[] { new[] { "X-Forwarded-For", forwardedFor } };
        }

        [Fact]
        public void Login_ip_is_the_client_address_or_the_one_a_local_proxy_adds()
        {
            // Each call replaces HttpContext.Current, so CurrentUserIp reads the new client
            // address and headers.
            string Ip(string address, string forwardedFor)
            {
                HttpContext.Current = new HttpContext(new ClientRequest(address, forwardedFor));
                return users.CurrentUserIp;
            }

            // A direct client's address is used as it is, IPv6 included.
            Assert.Equal("2001:db8::5", Ip("2001:db8::5", null));
            // Behind a loopback proxy, the last entry in the forwarded-for list is used.
            Assert.Equal("198.51.100.7", Ip("127.0.0.1", "203.0.113.9, 198.51.100.7"));
            // When the remote side is not loopback, the forwarded-for header is ignored.
            Assert.Equal("198.51.100.7", Ip("198.51.100.7", "203.0.113.9"));
        }

        [Fact]
        public void Wrong_password_duplicate_name_and_deleted_users_fail()
        {
            var jane = CreateUser("jane");
            // The status starts at success so that the failure assertion proves it was
            // overwritten.
            var status = UserLoginStatus.LOGIN_SUCCESS;
            Assert.Null(users.Login("jane", "wrong-pass", ref status));
            Assert.Equal(UserLoginStatus.LOGIN_FAILURE, status);
            Assert.False(users.ValidateUser(portals.GetCurrentSettings(), "jane", "wrong-pass"));
            // A name that differs only in case counts as a duplicate and is rejected.
            Assert.Throws<ValidationException>(() => CreateUser("JANE"));

            // A hard delete throws until the user has been soft-deleted, as the order of the
            // following steps shows.
            Assert.Throws<Exception>(() => users.HardDeleteUser(jane));
            // Soft-deleting the admin account is refused and returns false.
            Assert.False(users.SoftDeleteUser(users.GetUserByName(0, "admin"), false, false));
            Assert.True(users.SoftDeleteUser(jane, false, false));
            // Once soft-deleted, jane cannot sign in even with the right password.
            Assert.False(users.ValidateUser(portals.GetCurrentSettings(), "jane", "secret123"));
            Assert.True(users.HardDeleteUser(jane));
            Assert.Null(users.GetUserByName(0, "jane"));
        }

        [Fact]
        public void Roles_are_added_found_and_listed()
        {
            var roles = Get<IRoleService>();
            var editorsId = roles.AddRole(new RoleInfo { PortalID = 0, RoleName = "Editors" });
            Assert.Equal(editorsId, roles.GetRole(0, "Editors").RoleID);
            Assert.Equal("Editors", roles.GetRole(0, editorsId.ToString()).RoleName);

            // The list mixes ";", "," and newline as separators, and names with ids. "Nobody" is
            // dropped, and "Editors" given both by name and by id becomes one entry. The result is
            // -3 for unauthenticated users, -1, and the new id.
            var listed = roles.RolesFromList("Editors;-1,Unauthenticated Users\nNobody;" + editorsId, 0).Select(r => r.RoleID).OrderBy(i => i);
            Assert.Equal(new[] { -3, -1, editorsId }, listed);
            // Superuser resolves to the fixed id -2.
            Assert.True(roles.TryGetRoleId(0, "Superuser", out var superId) && superId == -2);
            Assert.False(roles.TryGetRoleId(0, "Nobody", out var none));
            // On a miss the out value is -4, not zero.
            Assert.Equal(-4, none);

            var group = new RoleGroupInfo { PortalID = 0, RoleGroupName = "Staff" };
            roles.AddRoleGroup(group);
            // Role group names are matched without regard to case.
            Assert.Equal(group.RoleGroupID, roles.GetRoleGroup(0, "staff").RoleGroupID);
            // Taking the admin out of Administrators is refused and returns false.
            Assert.False(roles.DeleteUserRole(users.GetUserByName(0, "admin"), roles.GetRole(0, "Administrators"), portals.GetCurrentSettings(), false));
            Assert.Equal("DNN_Roles:0", roles.GetDnnCacheKey(0));
        }

        [Fact]
        public void Pages_are_added_exported_and_deleted_with_their_descendants()
        {
            var tabs = Get<ITabService>();
            var about = new TabInfo { PortalID = 0, TabName = "About Us", ParentId = 1 };
            tabs.AddTab(about);
            var team = new TabInfo { PortalID = 0, TabName = "Team", ParentId = about.TabID };
            tabs.AddTab(team);
            // The path drops the space in "About Us" and builds on the parent's path, with double
            // slashes between segments.
            Assert.Equal("//Home//AboutUs//Team", team.TabPath);
            Assert.Equal(team.TabID, tabs.GetTabByTabPath(0, "//Home//AboutUs//Team", ""));
            // GenerateTabPath uses single slashes, unlike TabPath.
            Assert.Equal("/Home/Contact", tabs.GenerateTabPath(1, "Contact"));
            Assert.Equal("/Home/AboutUs/tabid/" + about.TabID + "/Default.aspx", tabs.GetUrl(about.TabID));

            // Home is exported with its modules, the "tab" node is taken from the export, and it
            // is imported under About Us. The copy keeps Home's name and its single Welcome
            // module.
            var copy = tabs.ImportTab(Globals.GetContent(tabs.ExportTab(new TabController().GetTab(1, 0, false), false, true), "tab"), new TabInfo { ParentId = about.TabID }, 0);
            Assert.Equal("Home", copy.TabName);
            Assert.Equal("Welcome", Get<ITabModulesService>().GetTabModules(copy).Cast<ModuleInfo>().Single().ModuleTitle);

            ((ITabService)tabs).DeleteTab(about.TabID, 0, false);
            // A delete without the cascade flag leaves About Us in place, since it still has Team
            // below it.
            Assert.NotNull(tabs.GetTab(about.TabID, 0, false));
            ((ITabService)tabs).DeleteTab(about.TabID, 0, true);
            // The cascading delete removes About Us together with Team and the imported copy, so
            // Home has no descendants left.
            Assert.Empty(tabs.GetTabsByPortal(0).DescendentsOf(1));
        }

        [Fact]
        public void Page_and_module_permissions_follow_the_user()
        {
            var pages = Get<ITabPermissionService>();
            var modulePermissions = Get<IModulePermissionService>();
            var home = new TabController().GetTab(1, 0, false);
            var module = new ModuleController().GetModule(1, 1, false);
            // An anonymous visitor may view Home and its module but may not manage or edit them.
            Assert.True(pages.CanViewPage(home));
            Assert.False(pages.CanManagePage(home));
            Assert.True(modulePermissions.CanViewModule(module));
            Assert.False(modulePermissions.HasModuleEditAccess(null, "EDIT"));

            // Putting a user into the request items makes the permission services treat the admin
            // as the current user.
            HttpContext.Current.Items["UserInfo"] = users.GetUserByName(0, "admin");
            Assert.True(pages.CanManagePage(home));
            Assert.True(modulePermissions.HasModuleEditAccess(null, "EDIT"));
            Assert.Equal("VIEW", pages.GetTabViewPermission().PermissionKey);
            Assert.Equal("EDIT", modulePermissions.GetModuleEditPermission().PermissionKey);
        }

        [Fact]
        public void Desktop_modules_join_a_portal_with_deploy_permission()
        {
            var desktopModules = Get<IDesktopModuleService>();
            var permissions = Get<IDesktopModulePermissionService>();
            // The module is saved for the whole install but is not yet on any portal, so looking
            // it up by portal gives null.
            var blogId = DesktopModuleController.SaveDesktopModule(new DesktopModuleInfo { ModuleName = "Blog", FriendlyName = "Blog" }, false, false);
            Assert.Null(desktopModules.GetDesktopModuleByModuleName("Blog", 0));

            var portalModuleId = desktopModules.AddDesktopModuleToPortal(0, blogId);
            // Adding the module to the same portal again returns the existing portal module id.
            Assert.Equal(portalModuleId, desktopModules.AddDesktopModuleToPortal(0, blogId));
            // Module names are matched without regard to case.
            Assert.Equal(blogId, desktopModules.GetDesktopModuleByModuleName("blog", 0).DesktopModuleID);
            var deploy = permissions.GetDesktopModulePermissions(portalModuleId);
            // The deploy permission holds for the admin but not for an anonymous visitor.
            Assert.False(permissions.HasDesktopModulePermission(deploy, "DEPLOY"));
            HttpContext.Current.Items["UserInfo"] = users.GetUserByName(0, "admin");
            Assert.True(permissions.HasDesktopModulePermission(deploy, "DEPLOY"));

            ((IDesktopModuleService)desktopModules).DeleteDesktopModule(blogId);
            Assert.False(desktopModules.IsModuleInstalled("Blog"));
            // Deleting Blog leaves the seeded Text/HTML definition with desktop module 1.
            Assert.Equal(1, Get<IModuleDefinitionService>().GetModuleDefinitionByFriendlyName("Text/HTML", 1).DesktopModuleID);
            var framework = new ModuleServicesFrameworkFactory(portals, new ServicesFrameworkLoader()).Create("/Blog/");
            // The service root is the current alias plus "API" and the module path given to
            // Create.
            Assert.Equal("http://127.0.0.1/API/Blog/", framework.GetAbsoluteServiceRoot());
        }

        [Fact]
        public void Event_log_entries_are_read_back_by_type()
        {
            // The entry is logged as user 2, which the log reads back as the admin name.
            Get<IEventLogService>().AddLog(new ModuleController().GetModule(1, 1, false), portals.GetCurrentSettings(), 2, "", EventLogType.MODULE_CREATED);
            var logs = Get<IDnnLogService>();

            var items = logs.GetLogItems("MODULE_CREATED", 10, 0, 0, out var total);
            Assert.Equal(1, total);
            Assert.Equal("Module Created", items[0].LogTypeFriendlyName);
            Assert.Equal("admin", items[0].LogUserName);
            Assert.Contains("<strong>ModuleTitle</strong>:Welcome", items[0].LogProperties);
            // "*" matches every type, and only one entry exists at this point.
            Assert.Single(logs.GetLogItems("*", 10, 0, 0, out _));
            Assert.Empty(logs.GetLogItems("LOGIN_FAILURE", 10, 0, 0, out _));

            DotNetNuke.Services.Exceptions.Exceptions.LogException(new InvalidOperationException("broken <part>"));
            var exception = Assert.Single(logs.GetLogItems("GENERAL_EXCEPTION", 10, 0, 0, out _));
            Assert.Equal("General Exception", exception.LogTypeFriendlyName);
            // The exception message is HTML-encoded inside a pre block.
            Assert.Contains("<strong>Message</strong>:</br><pre>broken &lt;part&gt;</pre>", exception.LogProperties);
        }

        [Fact]
        public void Site_settings_and_lookups()
        {
            Assert.True(globals.IsCommunityEdition());
            // AddHttps puts the https scheme in front of a bare host.
            Assert.Equal("https://site.example", globals.AddHttps("site.example"));
            Assert.Contains("dnnprintmode=true", globals.SetPrintModeOrSkin("http://127.0.0.1/a", true, false).Query);
            // Skin mode sets SkinSrc to the no-skin default, while print mode adds a flag to the
            // query.
            Assert.Equal("[G]Skins/_default/No Skin", HttpUtility.ParseQueryString(globals.SetPrintModeOrSkin("http://127.0.0.1/a", false, true).Query)["SkinSrc"]);
            var host = Get<IHostService>();
            // No proxy is configured in the seeded host settings, so none is returned.
            Assert.Null(host.GetProxySettings());
            Assert.Equal("127.0.0.1:25", host.GetString("SMTPServer"));
            host.Update(new Dictionary<string, string> { ["ProxyServer"] = "127.0.0.1", ["ProxyPort"] = "3128", ["ProxyUsername"] = "p" });
            try
            {
                var proxy = host.GetProxySettings();
                Assert.Equal(("127.0.0.1", 3128, "p"), (proxy.Server, proxy.Port, proxy.Username));
            }
            finally
            {
                // The settings are blanked again in finally so that later tests see no proxy even
                // when the asserts fail.
                host.Update(new Dictionary<string, string> { ["ProxyServer"] = "", ["ProxyPort"] = "", ["ProxyUsername"] = "" });
            }

            // The control key and the mid parameter become path segments of the friendly URL.
            Assert.Equal("/Home/tabid/1/ctl/Edit/mid/5/Default.aspx", Get<INavigationService>().NavigateURL(1, "Edit", "mid=5"));
            var lists = Get<IDnnListService>();
            var context = new ActionContext();
            // Region options depend on the country held in the context's DataStore, and with no
            // country set the lookup throws.
            Assert.Throws<Exception>(() => lists.GetOptions("Region", context).ToList());
            context.DataStore["Country:CountryCode"] = "US";
            Assert.Equal(new[] { "CA", "NY", "WA" }, lists.GetOptions("Region", context).Select(o => o.Value));

            Assert.Equal(2, Get<IPermissionService>().GetPermissionsByTab().Count());
            var scheduler = Get<ISchedulerService>();
            // AddSchedule returns the new schedule id, which the schedule list then contains.
            var id = scheduler.AddSchedule(new ScheduleItem { TypeFullName = "Jobs.Cleanup, Jobs", FriendlyName = "Cleanup" });
            Assert.Contains(scheduler.GetSchedule(), s => s.ScheduleID == id);
            var servers = Get<IServerService>();
            Assert.False(servers.IsWebFarm);
            // The only enabled server is the one running the tests.
            Assert.Equal(servers.GetExecutingServerName(), servers.GetServerName(servers.GetEnabledServers().Single()));
        }
    }
}
