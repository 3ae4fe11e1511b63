/*
 * Drives the file, folder, localization, mail and JWT services of portal 0 in a fresh site folder
 * provided by SiteFolderTest, inside a request faked for the administrator. The constructor starts
 * a request, seeds the in-memory site and puts portal settings and user 2 into HttpContext items
 * for the services to read; tests that send mail, use app texts or read SMTP settings first drop
 * that request through LeaveRequest. Assertions compare service results with files actually
 * written under Portals/0 and with the .eml files mail leaves in the pickup directory. Being in
 * the "Site" collection, these tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Mail;
using PlantAnApp.Actions.Models;
using SelteRo.Common;
using SelteRo.Common.App;
using SelteRo.Common.CredentialStore;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.Dnn.Rename;
using Xunit;

namespace SelteRo.Common2.Tests
{
    /// <summary>Files, folders, texts and mail of portal 0 over a new site in a folder of its own, in a request of the portal's administrator.</summary>
    [Collection("Site")]
    public class DnnFilesMailTests : SiteFolderTest
    {
        /// <summary>
        /// Settings of the faked request, passed explicitly to most file and localization calls.
        /// </summary>
        private readonly PortalSettings settings;
        private readonly IFileService files = GlobalContainer.RootProvider.Resolve<IFileService>();
        /// <summary>
        /// The cast fails with InvalidCastException if anything other than FolderService is
        /// registered for IFolderService.
        /// </summary>
        private readonly FolderService folders = (FolderService)GlobalContainer.RootProvider.Resolve<IFolderService>();
        private readonly IMailService mail = GlobalContainer.RootProvider.Resolve<IMailService>();

        public DnnFilesMailTests()
        {
            // Order matters: a request must exist before its Items are filled, and seeding comes
            // before the alias lookup the settings are built from.
            StartRequest();
            InMemorySite.Seed();
            HttpContext.Current.Items["PortalSettings"] = settings = new PortalSettings(1, new PortalAliasController().GetPortalAlias("127.0.0.1"));
            // User 2 of portal 0 acts as the administrator for permission checks.
            HttpContext.Current.Items["UserInfo"] = UserController.GetUserById(0, 2);
        }

        private static Stream Text(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Physical path under the site's portal home, e.g. Home("Docs", "report.txt") gives
        /// Site/Portals/0/Docs/report.txt with the platform separator.
        /// </summary>
        private string Home(params string[] parts) => Path.Combine(new[] { Site, "Portals", "0" }.Concat(parts).ToArray());

        /// <summary>
        /// Builds a minimal resx body from name/value pairs: Resx("A", "1", "B", "2") gives two
        /// data elements, A=1 and B=2; an odd trailing argument is dropped by the integer division.
        /// </summary>
        private static string Resx(params string[] nameValues) =>
            "<root>" + string.Concat(Enumerable.Range(0, nameValues.Length / 2).Select(i =>
                $"<data name=\"{nameValues[2 * i]}\" xml:space=\"preserve\"><value>{nameValues[2 * i + 1]}</value></data>")) + "</root>";

        /// <summary>Mono's mail client and cache read the configuration, which fails in a request made up without a web host.</summary>
        private void LeaveRequest()
        {
            // Request is cleared after disposal so nothing later touches the disposed request.
            Request.Dispose();
            Request = null;
        }

        /// <summary>
        /// An absent pickup folder means no mail was sent yet, giving an empty array instead of an
        /// exception.
        /// </summary>
        private string[] Mails() => Directory.Exists(Mail.PickupDirectory) ? Directory.GetFiles(Mail.PickupDirectory, "*.eml").Select(File.ReadAllText).ToArray() : new string[0];

        [Fact]
        public void Files_are_written_found_renamed_and_deleted()
        {
            // Docs must exist in portal 0 before files are written into it by name.
            var docs = folders.GetOrCreateFolder(0, "Docs");
            var file = files.WriteFile(settings, "report.txt", "Docs", "Overwrite", Text("one"));
            Assert.Equal("one", File.ReadAllText(Home("Docs", "report.txt")));
            // The same file is found by relative path, by its numeric id as a string, and through
            // GetFile2 by its site-relative path under /Portals/0.
            Assert.Equal(file.FileId, files.GetFile("Docs/report.txt", settings).FileId);
            Assert.Equal("Docs/report.txt", files.GetFile(file.FileId.ToString(), settings).RelativePath);
            Assert.Equal(file.FileId, files.GetFile2("/Portals/0/Docs/report.txt", settings).FileId);
            // A plus sign in the name is kept literally, not read as an encoded space.
            files.WriteFile(settings, "a+b.txt", "Docs", "Overwrite", Text("ab"));
            Assert.Equal("a+b.txt", files.GetFile("Docs/a+b.txt", settings).FileName);
            // With the folder given by id and no conflict mode, writing an existing name yields
            // another file name instead of overwriting.
            Assert.NotEqual("report.txt", files.WriteFile(settings, "report.txt", docs.FolderID.ToString(), null, Text("two")).FileName);

            var options = new RenameOptions { FileName = "report.txt", ParentFolder = docs, Pattern = "_v2" };
            // Local helper reusing one options object, so each call changes only the method and
            // the name.
            string Rename(RenamingMethod method, string name = "report.txt")
            {
                options.RenameMethod = method;
                options.FileName = name;
                return files.RenameFile(options);
            }
            // While report.txt exists, Overwrite keeps the name, PatternRename appends _v2,
            // WindowsRename adds (1) and DateTimeRename appends two 8-digit groups; a free name
            // such as new.txt comes back unchanged.
            Assert.Equal("report.txt", Rename(RenamingMethod.Overwrite));
            Assert.Equal("report_v2.txt", Rename(RenamingMethod.PatternRename));
            Assert.Equal("report (1).txt", Rename(RenamingMethod.WindowsRename));
            Assert.Matches(@"^report-\d{8}-\d{8}\.txt$", Rename(RenamingMethod.DateTimeRename));
            Assert.Equal("new.txt", Rename(RenamingMethod.WindowsRename, "new.txt"));
            // With rep (9) and rep (10) present, WindowsRename of rep.txt is expected to give rep
            // (11), continuing past the highest number rather than taking the free (1).
            files.WriteFile(settings, "rep (9).txt", "Docs", "Overwrite", Text("9"));
            files.WriteFile(settings, "rep (10).txt", "Docs", "Overwrite", Text("10"));
            Assert.Equal("rep (11).txt", Rename(RenamingMethod.WindowsRename, "rep.txt"));
            Assert.Equal("new.txt", Rename(RenamingMethod.DateTimeRename, "new.txt"));
            // The id is encrypted with the portal and host GUIDs, then +, / and = become -, _ and
            // %3d so the value survives in a query string; GetFile must resolve this ticket back
            // to the file.
            var ticket = "/LinkClick.aspx?fileticket=" + FIPSCompliant.EncryptAES(file.FileId.ToString(), settings.GUID.ToString(), Host.GUID).Replace('+', '-').Replace('/', '_').Replace("=", "%3d");
            Assert.Equal(file.FileId, files.GetFile(ticket, settings).FileId);

            // Deleting removes the disk file and the record, after which the ticket no longer
            // resolves.
            Assert.True(files.DeleteFile("Docs/report.txt", settings));
            Assert.False(File.Exists(Home("Docs", "report.txt")));
            Assert.Null(files.GetFile(file.FileId));
            Assert.Null(files.GetFile(ticket, settings));
            // With null settings, GetFile is expected to find the file added under portal id -1.
            FileManager.Instance.AddFile(folders.GetOrCreateFolder(-1, "Images"), "logo.txt", Text("logo"));
            Assert.Equal("logo.txt", files.GetFile("Images/logo.txt", null).FileName);
        }

        [Fact]
        public void Files_outside_the_portal_or_with_bad_names_are_refused()
        {
            folders.GetOrCreateFolder(0, "Docs");
            // Each refusal is checked by its exact message: an unknown folder, a name climbing out
            // with ../, and a path not on the current portal.
            Assert.Equal("Folder Missing could not be found", Assert.Throws<Exception>(() => files.WriteFile(settings, "a.txt", "Missing", null, Text("a"))).Message);
            Assert.Equal("Invalid file name.", Assert.Throws<Exception>(() => files.WriteFile(settings, "../a.txt", "Docs", null, Text("a"))).Message);
            Assert.Equal("File is not on the current portal", Assert.Throws<Exception>(() => files.GetFile2("Nowhere/a.txt", settings)).Message);
            // Write takes a path relative to Site, as the Path.Combine on the next line shows, and
            // puts the file on disk only.
            Write("outside.txt", "x");
            // A physical path outside the portal home is refused and the file stays.
            Assert.False(files.DeleteFile(Path.Combine(Site, "outside.txt"), settings));
            Assert.True(File.Exists(Path.Combine(Site, "outside.txt")));
            // A file on disk inside the portal home is deleted by its physical path even though it
            // was only written to disk; a folder path gives false.
            Write("Portals/0/Docs/unsynced.txt", "x");
            Assert.True(files.DeleteFile(Home("Docs", "unsynced.txt"), settings));
            Assert.False(files.DeleteFile("Docs", settings));
        }

        [Fact]
        public void Folders_are_created_moved_renamed_and_deleted()
        {
            var sub = folders.GetOrCreateFolder(0, "Docs/Sub");
            // Backslashes and a trailing separator resolve to the existing folder instead of
            // creating another.
            Assert.Equal(sub.FolderID, folders.GetOrCreateFolder(0, "Docs\\Sub\\").FolderID);
            Assert.True(folders.FolderExists(0, "Docs/"));
            var archive = folders.CreateFolder(0, "Archive");
            files.WriteFile(settings, "a.txt", "Docs/Sub", null, Text("a"));

            // Folder paths end in a slash, and moving carries the files on disk along.
            Assert.Equal("Archive/Sub/", folders.MoveFolder(sub, archive).FolderPath);
            Assert.True(File.Exists(Home("Archive", "Sub", "a.txt")));
            // RenameFolder takes the current path and only the new last segment.
            Assert.Equal("Archive/Kept/", folders.RenameFolder(0, "Archive/Sub", "Kept").FolderPath);
            Assert.NotNull(files.GetFile("Archive/Kept/a.txt", settings));
            Assert.Single(folders.GetFolders(archive));

            // Deleting Archive recursively removes the directory and its subfolder records.
            Assert.True(folders.DeleteFolder(settings, "Archive", true, false));
            Assert.False(Directory.Exists(Home("Archive")));
            Assert.False(folders.FolderExists(0, "Archive/Kept"));
            var kept = folders.CreateFolder(0, "Kept");
            // Once a folder exists whose path is the digits of Kept's id, that digit string
            // resolves to the numbered folder first: the write and delete below reach it and leave
            // Kept alone.
            var numbered = folders.CreateFolder(0, kept.FolderID.ToString());
            Assert.Equal(numbered.FolderPath + "n.txt", files.WriteFile(settings, "n.txt", kept.FolderID.ToString(), null, Text("n")).RelativePath);
            Assert.True(folders.DeleteFolder(settings, kept.FolderID.ToString(), true, false));
            Assert.True(folders.FolderExists(0, "Kept"));
            Assert.False(folders.FolderExists(0, numbered.FolderPath));
            // Overload without portal settings; once Docs is gone, renaming it throws
            // ArgumentNullException.
            folders.DeleteFolder(0, "Docs", true);
            Assert.Null(folders.GetFolder(0, "Docs"));
            Assert.Throws<ArgumentNullException>(() => folders.RenameFolder(0, "Docs", "Other"));
        }

        [Fact]
        public void Secure_folders_permissions_and_synchronize_follow_the_site_rules()
        {
            // Creating a nested secure folder gives both it and its parent Private the Secure
            // mapping.
            var secure = folders.CreateSecureFolder(0, "Private/Keys");
            var secureMapping = FolderMappingController.Instance.GetFolderMapping(0, "Secure").FolderMappingID;
            Assert.Equal(secureMapping, secure.FolderMappingID);
            Assert.Equal(secureMapping, folders.GetFolder(0, "Private").FolderMappingID);
            var plain = folders.CreateFolder(0, "Plain");
            // An existing plain folder cannot be recreated as secure.
            Assert.Throws<Exception>(() => folders.CreateSecureFolder(0, "Plain"));
            Assert.Equal("Plain/", folders.GetFolder(0, plain.FolderID.ToString()).FolderPath);
            // Maps a site-relative URL of the portal home to the folder path without leading or
            // trailing slash.
            Assert.Equal("Plain", folders.GetPortalMappedFolderPath(settings, "/Portals/0/Plain/"));

            // An empty user replaces the administrator for the permission checks below.
            HttpContext.Current.Items["UserInfo"] = new UserInfo();
            Assert.True(folders.HasPermission(plain, "READ"));
            Assert.False(folders.HasPermission(plain, "WRITE"));
            // A null folder with the third argument true is expected to grant permission.
            Assert.True(folders.HasPermission(null, "WRITE", true));
            Assert.Equal("User has no permission to move this folder", Assert.Throws<Exception>(() => folders.MoveFolder(plain, secure)).Message);
            // Granting to id -1 with "write" in lower case succeeds, while "DELETE" throws
            // KeyNotFoundException.
            folders.AddFolderPermission(plain, -1, "write");
            // The folder is fetched again so the check sees the added permission.
            Assert.True(folders.HasPermission(folders.GetFolder(0, "Plain"), "WRITE"));
            Assert.Throws<KeyNotFoundException>(() => folders.AddFolderPermission(plain, -1, "DELETE"));

            Write("Portals/0/Plain/new.txt", "x");
            Directory.CreateDirectory(Home("Plain", "Inner"));
            // Synchronize reports 2: the new file and the new Inner directory found on disk.
            Assert.Equal(2, folders.Synchronize(0, "Plain"));
            Assert.NotNull(files.GetFile("Plain/new.txt", settings));
            Assert.True(folders.FolderExists(0, "Plain/Inner"));
            Assert.Throws<Exception>(() => folders.Synchronize(0, "Missing/Deeper"));
            // The site root itself is refused with InternalException.
            Assert.Throws<PlantAnApp.Exceptions.InternalException>(() => folders.GetAbsolutePath(settings, Site, true));
        }

        [Fact]
        public void Texts_come_from_resource_files_with_culture_overrides()
        {
            // A ~ path or one with a leading slash works; a path with neither throws
            // ArgumentException.
            const string file = "~/DesktopModules/Shop/App_LocalResources/Shared.resx";
            Write("DesktopModules/Shop/App_LocalResources/Shared.resx", Resx("Greeting.Text", "Hello", "Bye.Text", "Goodbye"));
            Write("DesktopModules/Shop/App_LocalResources/Shared.fr-FR.resx", Resx("Greeting.Text", "Bonjour"));
            var localization = GlobalContainer.RootProvider.Resolve<ILocalizationService>();

            // en-US has no file of its own, so the neutral Hello is used; fr-FR takes Bonjour.
            Assert.Equal("Hello", localization.Localize("Greeting", file, "en-US"));
            Assert.Equal("Bonjour", localization.Localize("Greeting", "/DesktopModules/Shop/App_LocalResources/Shared.resx", "fr-FR"));
            // Bye.Text is absent from the fr-FR file, so the neutral value is used; the key works
            // with or without .Text.
            Assert.Equal("Goodbye", localization.Localize("Bye.Text", file, settings, "fr-FR"));
            // GetLocalization returns the merged texts keyed with the .Text suffix.
            Assert.Equal("Bonjour", localization.GetLocalization(settings, file, "fr-FR")["Greeting.Text"]);
            Assert.StartsWith("There is a problem", localization.Localize("SMTPConfigurationProblem", LocalizationFile.GlobalResourceFile));
            Assert.Throws<ArgumentException>(() => localization.Localize("Greeting", "DesktopModules/Shop/App_LocalResources/Shared.resx", "en-US"));
        }

        /// <summary>
        /// The static instance is shared, so a BasePath set by a test stays for later tests.
        /// </summary>
        public class ShopApp : IApp
        {
            public static ShopApp Instance { get; } = new ShopApp();
            public AppInfo AppInfo { get; } = new AppInfo { Code = "shop", MasterCacheKey = "shop-master" };
        }

        [Fact]
        public void App_texts_nest_dotted_keys_and_take_portal_overrides()
        {
            LeaveRequest();
            ShopApp.Instance.AppInfo.BasePath = Path.Combine(Site, "DesktopModules", "Shop");
            Write("DesktopModules/Shop/App_LocalResources/View.resx", Resx("Title", "Shop", "Title.Hint", "Buy", "Empty", "Nothing"));
            // The override file, named with Portal-0 and the culture, replaces Empty and Title for
            // portal 0 in de-DE.
            Write("DesktopModules/Shop/App_LocalResources/View.Portal-0.de-DE.resx", Resx("Empty", "Nichts", "Title", "Laden"));
#pragma warning disable CS0618 // the app's localization is obsolete, still served
            var localization = GlobalContainer.RootProvider.Resolve<ILocalizationService<ShopApp>>();
            // Arguments are resource name, culture, portal, key, and the default returned when the
            // key is missing.
            Assert.Equal("Nichts", localization.Localize("View", "de-DE", 0, "Empty", "-"));
            Assert.Equal("Nothing", localization.Localize("View", "en-US", 0, "Empty", "-"));
            Assert.Equal("-", localization.Localize("View", "en-US", 0, "Missing", "-"));
            // Dotted keys become nested dictionaries: Title.Hint is Hint under Title, and Title's
            // own value sits under _Value.
            var tree = (IDictionary<string, object>)localization.GetLocalization("View", "en-US", 0);
            var overridden = (IDictionary<string, object>)((IDictionary<string, object>)localization.GetLocalization("View", "de-DE", 0))["Title"];
#pragma warning restore CS0618
            var title = (IDictionary<string, object>)tree["Title"];
            Assert.Equal("Shop", title["_Value"]);
            Assert.Equal("Buy", title["Hint"]);
            // The override replaces Title's own value while the nested Hint still comes from the
            // base file.
            Assert.Equal(("Laden", "Buy"), (overridden["_Value"], overridden["Hint"]));
        }

        [Fact]
        public void System_messages_and_plain_mail_land_in_the_pickup_folder()
        {
            LeaveRequest();
            var admin = UserController.GetUserById(0, 2);
            // The message goes to the administrator from the given sender, with the site name
            // filled into subject and body.
            mail.SendDnnMail(admin, "shop@example.com", MessageType.ProfileUpdated, settings);
            var message = Assert.Single(Mails());
            Assert.Contains("To: admin@example.com", message);
            Assert.Contains("From: shop@example.com", message);
            Assert.Contains("Subject: My Website: profile updated", message);
            Assert.Contains("Dear admin, your profile at My Website was updated.", message);

            // The global resource override changes the subject template and [User:Username] is
            // filled in; without a sender the host address is used.
            Write("App_GlobalResources/GlobalResources.resx", Resx("EMAIL_PASSWORD_UPDATED_SUBJECT.Text", "New password for [User:Username]"));
            mail.SendDnnMail(admin, MessageType.PasswordUpdated, settings);
            Assert.Contains(Mails(), m => m.Contains("Subject: New password for admin") && m.Contains("From: host@example.com"));
            // SendEmail returns an empty string on success and a non-empty message for a bad
            // recipient; an HTML body gives a text/html part.
            Assert.Equal("", Mail.SendEmail("shop@example.com", "buyer@example.com", "Order", "<p>Thanks</p>"));
            Assert.Contains(Mails(), m => m.Contains("To: buyer@example.com") && m.Contains("text/html"));
            Assert.NotEqual("", Mail.SendEmail("shop@example.com", "not an address", "Order", "Thanks"));
        }

        /// <summary>
        /// The client after authentication. Mono's mail client has no ServicePoint (it throws NotImplementedException), which
        /// Authenticate reads right after setting the server, so under Mono the server it chose is what can be checked.
        /// </summary>
        private SmtpClient Authenticated(int? portalId, ActionCredentials credentials = null)
        {
            var client = new SmtpClient();
            try
            {
                // Only under Mono is a NotImplementedException from here swallowed; elsewhere it
                // fails the test.
                mail.Authenticate(client, portalId, credentials);
            }
            catch (NotImplementedException) when (Type.GetType("Mono.Runtime") != null)
            {
            }
            return client;
        }

        [Fact]
        public void Smtp_settings_come_from_the_portal_the_host_or_a_connector_entry()
        {
            LeaveRequest();
            Assert.Equal("127.0.0.1", Authenticated(0).Host);
            Assert.Equal(25, Authenticated(0).Port);

            // A portal server alone is ignored until SMTPmode is P; then host and port are split
            // from "host:port", while portal -1 still gets the host server.
            PortalController.UpdatePortalSetting(0, "SMTPServer", "mail.portal.test:587", true);
            Assert.Equal("127.0.0.1", Authenticated(0).Host);
            PortalController.UpdatePortalSetting(0, "SMTPmode", "P", true);
            Assert.Equal("mail.portal.test", Authenticated(0).Host);
            Assert.Equal(587, Authenticated(0).Port);
            Assert.Equal("127.0.0.1", Authenticated(-1).Host);

            // A connector entry's SMTP value is preferred over the portal settings.
            var entry = new CredentialEntry { Id = Guid.NewGuid(), Title = "Shop SMTP" };
            entry.SetValues(new SettingsDictionary { ["SMTP"] = "smtp.connector.test:2525", ["EnableSSL"] = true, ["Username"] = "box", ["Password"] = "pw" });
            Assert.Equal("smtp.connector.test", Authenticated(0, new ActionCredentials(entry)).Host);
            Assert.Equal(2525, Authenticated(0, new ActionCredentials(entry)).Port);
            // With the title changed to "default smtp" the portal server is used again.
            entry.Title = "default smtp";
            Assert.Equal("mail.portal.test", Authenticated(0, new ActionCredentials(entry)).Host);
        }

        [Fact]
        public void Missing_smtp_server_or_client_is_refused()
        {
            LeaveRequest();
            // Clearing the host server makes Authenticate without a portal throw the SMTP problem
            // text; an entry with no values throws too, and a null client throws
            // ArgumentNullException.
            new HostSettingsService().Update("SMTPServer", "");
            Assert.StartsWith("There is a problem", Assert.Throws<Exception>(() => mail.Authenticate(new SmtpClient(), null)).Message);
            var entry = new CredentialEntry { Id = Guid.NewGuid(), Title = "Empty" };
            entry.SetValues(new SettingsDictionary());
            Assert.Throws<Exception>(() => mail.Authenticate(new SmtpClient(), 0, new ActionCredentials(entry)));
            Assert.Throws<ArgumentNullException>(() => mail.Authenticate(null, 0, null));
        }

        [Fact]
        public void Jwt_login_and_validate_report_the_add_on_is_not_installed()
        {
            var jwt = GlobalContainer.RootProvider.Resolve<IJwtService>();
            // Without the add-on, login returns the error code not_installed while both validation
            // calls throw naming the missing provider.
            Assert.Equal("not_installed", jwt.LoginUser(new HttpRequestMessage(), new JwtLoginRequest { Username = "admin", Password = "x" }).Error);
            Assert.Contains("'DNN JWT Auth Handler' provider is installed", Assert.Throws<Exception>(() => jwt.ValidateToken(new HttpRequestMessage())).Message);
            Assert.Contains("'DNN JWT Auth Handler' provider is installed", Assert.Throws<Exception>(() => jwt.ValidateAuthorizationValue("Bearer x")).Message);
        }
    }
}
