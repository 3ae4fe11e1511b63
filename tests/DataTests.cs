/*
 * Exercises services resolved from the global container against the process-wide in-memory tables.
 * These are the database service (save, criteria lookup, ordering, top count, counting, deletion,
 * scale settings), the credential store, the licensing service and the persistent cache. Each test
 * keys its rows with a fresh Unique value, so tests sharing the same tables never see each other's
 * rows and need no cleanup between them. A test resolves its service through Get, writes rows,
 * then checks what a follow-up query returns.
 */
using System;
using System.Linq;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using PlantAnApp.Licensing.Model;
using SelteRo.Common;
using SelteRo.Common.CredentialStore;
using SelteRo.Common.Dnn.Jobs;
using SelteRo.Common.Licensing.v3;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Attributes;
using SelteRo.Common.Orm.ActiveTable.Restrictions;
using SelteRo.Common.Orm.ScaleConfig;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model.Dnn.Users;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Db;
using SelteRo.Common2.Services.Licensing.v1;
using SelteRo.Common2.Services.Security;
using Xunit;

namespace SelteRo.Common2.Tests
{
    // One class: the in-memory tables are shared by the whole process.
    [Collection("Site")]
    public class DataTests
    {
        /// <summary>
        /// Resolves from the root provider on every call; no test keeps a service between facts.
        /// </summary>
        private static T Get<T>() => GlobalContainer.RootProvider.Resolve<T>();

        /// <summary>
        /// Appends a GUID in format "N", 32 hex digits without hyphens, so Unique("sso") yields
        /// "sso" plus 32 hex digits and names differ across tests and runs.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Minimal active-table entity used to check that saves and deletes through the
        /// ActiveTableBase overload are driven by the primary key.
        /// </summary>
        [Table("Notes")]
        public class Note : ActiveTableBase<Note>
        {
            /// <summary>
            /// The test reads NoteId after the first save and reuses it to address the same row, so
            /// the save must fill it in.
            /// </summary>
            [PrimaryKey(true)]
            public int NoteId { get; set; }

            [Field]
            public string Text { get; set; }
        }

        /// <summary>
        /// Builds an unsaved row whose id starts at -1; the token "t" plus the user id tells which
        /// row a lookup returned, e.g. user 7 gives "t7".
        /// </summary>
        private static UserAuthentication Auth(int userId, string type) =>
            new UserAuthentication { UserAuthenticationId = -1, UserId = userId, AuthenticationType = type, AuthenticationToken = "t" + userId };

        [Fact]
        public void Db_row_is_saved_found_by_property_counted_and_deleted()
        {
            var db = Get<IDbService>();
            var type = Unique("sso");
            var row = Auth(7, type);
            db.Save(row);
            // Save writes the generated key back onto the same object, which is why the row's own
            // id is checked.
            Assert.True(row.UserAuthenticationId > 0);

            // Both criteria must match, so only the row with this test's unique type is found.
            var found = db.GetOneByProperty<UserAuthentication>(null, new Eq("UserId", 7), new Eq("AuthenticationType", type));
            Assert.Equal("t7", found.AuthenticationToken);
            Assert.Equal(1, db.Count<UserAuthentication>(new Eq("AuthenticationType", type)));

            db.Delete(found);
            Assert.Equal(0, db.Count<UserAuthentication>(new Eq("AuthenticationType", type)));

            // A module's own row posted back as a new object with its stored key replaces that row; an object with only the key deletes it.
            var note = new Note { Text = Unique("first") };
            // The cast selects the Save overload for ActiveTableBase entities.
            db.Save((ActiveTableBase<Note>)note);
            db.Save((ActiveTableBase<Note>)new Note { NoteId = note.NoteId, Text = "posted" });
            Assert.Equal("posted", db.GetAllByProperty<Note>(null, null, new Eq("NoteId", note.NoteId)).Single().Text);
            db.Delete((ActiveTableBase<Note>)new Note { NoteId = note.NoteId });
            Assert.Equal(0, db.Count<Note>(new Eq("NoteId", note.NoteId)));
        }

        [Fact]
        public void Db_honours_criteria_order_top_and_keys()
        {
            var db = Get<IDbService>();
            var type = Unique("sso");
            // Saved out of order (8, 9, 7) so that the descending sort, not insertion order, must
            // put 9 before 8.
            foreach (var user in new[] { 8, 9, 7 })
                db.Save(Auth(user, type));

            // Ordering string, then a top count of 2: of users 9, 8 and 7 sorted descending, only
            // 9 and 8 come back.
            var top = db.GetAllByProperty<UserAuthentication>("UserId DESC", 2, new Eq("AuthenticationType", type));
            Assert.Equal(new[] { 9, 8 }, top.Select(r => r.UserId));
            // The criterion spells UserID in a different case than the property and is still
            // expected to match user 7.
            Assert.Equal(7, db.GetOneByProperty<UserAuthentication>(null, new Eq("UserID", 7), new Eq("AuthenticationType", type)).UserId);

            // Saving a loaded row updates it in place: the count stays at 3 and a lookup by its
            // key returns the new token.
            var changed = top[0];
            changed.AuthenticationToken = "new";
            db.Save(changed);
            Assert.Equal(3, db.Count<UserAuthentication>(new Eq("AuthenticationType", type)));
            Assert.Equal("new", db.GetOneByProperty<UserAuthentication>(null, new Eq("UserAuthenticationId", changed.UserAuthenticationId)).AuthenticationToken);

            // Removes every row matching the criterion in one call.
            db.DeleteAllByProperty<UserAuthentication>(new Eq("AuthenticationType", type));
            Assert.Empty(db.GetAllByProperty<UserAuthentication>(null, null, new Eq("AuthenticationType", type)));
        }

        [Fact]
        public void Db_settings_save_replaces_one_setting_by_name()
        {
            var db = Get<IDbService>();
            // Settings table named uniquely, so the stored set starts empty.
            var config = new ScaleDbConfig(Unique("Settings"));
            db.Save(config, new ISetting[] { new Setting<int> { Name = "Size", Value = 1 }, new Setting<string> { Name = "Mode", Value = "a" } });
            // Saving one setting named "size" replaces only the stored "Size", matched without
            // regard to case: two settings remain and size holds 2.
            db.Save(config, new Setting<int> { Name = "size", Value = 2 });

            // Names are lower-cased as keys because which spelling, Size or size, ends up stored
            // is not what the test checks.
            var stored = db.GetFromDb(config).ToDictionary(s => s.Name.ToLower(), s => s.ValueObj);
            Assert.Equal(2, stored.Count);
            Assert.Equal(2, stored["size"]);
        }

        [Fact]
        public void Credential_store_saves_and_reads_types_groups_and_entries()
        {
            var store = Get<ICredentialStoreService>();
            IPortalSettings portal = new PortalSettings(0);
            var typeName = Unique("smtp");
            // Item unwraps the result object that AddType returns.
            var type = store.AddType(typeName).Item;
            Assert.Equal(type.Id, store.GetTypeByName(typeName).Item.Id);

            var group = store.AddGroup(new Group { TypeId = type.Id, PortalId = 0, Name = "main" });
            Assert.Equal(group.Id, store.GetGroup(typeName, "main").Item.Id);

            var saved = store.SaveEntry(portal, new CredentialEntry { GroupId = group.Id, Title = "Mail", CreatedBy = 0 }, new SettingsDictionary { ["Password"] = "secret" });
            var entry = store.GetEntry(saved.Id).Item;
            Assert.Equal("Mail", entry.Title);
            // CreatedBy was set to 0 on save, yet the read-back entry is expected to hold null.
            Assert.Null(entry.CreatedBy);
            // The value saved as "Password" is found under "password", with "" as the default.
            Assert.Equal("secret", entry.GetValues().GetValue("password", ""));
            Assert.Equal(new[] { saved.Id }, store.GetGroupEntries(group.Id).Select(e => e.Id));

            // A missing group gives a result with Success false, whereas listing the entries of a
            // missing group throws ArgumentException.
            Assert.False(store.GetGroup(typeName, "missing").Success);
            Assert.Throws<ArgumentException>(() => store.GetGroupEntries(typeName, "missing"));
        }

        [Fact]
        public void Credential_store_refuses_duplicates_unknown_types_and_other_portals()
        {
            var store = Get<ICredentialStoreService>();
            IPortalSettings portal = new PortalSettings(0);
            var typeName = Unique("smtp");
            var type = store.AddType(typeName).Item;
            // A duplicate type name throws, while a duplicate group name for the same type and
            // portal below only returns an unsuccessful result.
            Assert.Throws<Exception>(() => store.AddType(typeName));
            // A TypeId that matches no type is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => store.AddGroup(new Group { TypeId = -5, Name = "x" }));

            var group = store.AddGroup(new Group { TypeId = type.Id, PortalId = 0, Name = "main" });
            Assert.False(store.AddGroup(new Group { TypeId = type.Id, PortalId = 0, Name = "main" }).Success);
            // The group belongs to portal 0, so saving into it on behalf of portal 1 is refused.
            Assert.False(store.SaveEntry(new PortalSettings(1) as IPortalSettings, new CredentialEntry { GroupId = group.Id, Title = "x" }, new SettingsDictionary()).Success);

            var id = store.SaveEntry(portal, new CredentialEntry { GroupId = group.Id, Title = "a" }, new SettingsDictionary()).Id;
            // Passing the existing Id updates entry "a" in place, so the group then lists only
            // "b".
            store.SaveEntry(portal, new CredentialEntry { Id = id, GroupId = group.Id, Title = "b" }, new SettingsDictionary());
            Assert.Equal(new[] { "b" }, store.GetGroupEntries(typeName, "main").Select(e => e.Title));

            // Deletion is checked against the portal as well: portal 1 cannot delete portal 0's
            // entry, portal 0 can, and GetEntry then reports failure.
            Assert.False(store.DeleteEntry(new PortalSettings(1) as IPortalSettings, id));
            Assert.True(store.DeleteEntry(portal, id));
            Assert.False(store.GetEntry(id).Success);
        }

        [Fact]
        public void Licensing_grants_nothing_and_refuses_activations()
        {
            var licensing = Get<ILicensingService>();
            var app = new AppInfo { Code = "demo" };
            // In this setup the service grants no features and reports Unlicensed for any app.
            Assert.Empty(licensing.GetLicenseFeatures());
            Assert.Equal(LicenseStatus.Unlicensed, licensing.GetLicenseStatus(app));

            // Activations are refused with InvalidOperationException and the status stays
            // Unlicensed; a null list throws ArgumentNullException instead.
            Assert.Throws<InvalidOperationException>(() => licensing.AddActivations(new[] { new LicenseInfo { ProductCode = "demo", LicenseKey = "KEY" } }));
            Assert.Equal(LicenseStatus.Unlicensed, licensing.GetLicenseStatus(app));
            Assert.Throws<ArgumentNullException>(() => licensing.AddActivations(null));
        }

        public class Item
        {
            public string Name { get; set; }
        }

        [Fact]
        public void Persistent_cache_keeps_encrypted_values_until_they_expire()
        {
            var cache = Get<IPersistentCacheService>();
            var key = Unique("k");
            cache.AddPersistCacheItem(key, new Item { Name = "plain" }, DateTimeOffset.Now.AddHours(1));
            Assert.True(cache.TryGetPersistedItem(key, out Item item));
            Assert.Equal("plain", item.Name);
            // Reads the raw table row by key: its stored Value must not contain the plain text.
            Assert.DoesNotContain("plain", DnnPersisentCacheItem.GetOneByProperty(null, new Eq("Cachekey", key)).Value);

            // Re-adding the key with an expiry already past overwrites it; the read then misses,
            // yet exactly one row remains, so expiry hides the row instead of deleting it and the
            // add does not duplicate it.
            cache.AddPersistCacheItem(key, new Item { Name = "old" }, DateTimeOffset.Now.AddSeconds(-1));
            Assert.False(cache.TryGetPersistedItem(key, out item));
            Assert.Equal(1, DnnPersisentCacheItem.Count(new Eq("Cachekey", key)));
        }

        [Fact]
        public void Persistent_cache_creates_once_until_deleted()
        {
            var cache = Get<IPersistentCacheService>();
            var key = Unique("k");
            var calls = 0;
            // Each call increments calls, so the names n1 and n2 show how many times the factory
            // ran.
            Func<Item> create = () => new Item { Name = "n" + ++calls };
            Assert.Equal("n1", cache.GetOrCreate(key, null, create).Name);
            // The stored n1 comes back without the factory running again.
            Assert.Equal("n1", cache.GetOrCreate(key, null, create).Name);

            cache.DeletePersistedItem(key);
            // After deletion the factory runs a second time, giving n2.
            Assert.Equal("n2", cache.GetOrCreate(key, null, create).Name);
        }
    }
}
