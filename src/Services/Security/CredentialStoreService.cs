/*
 * Serves the credential store: type definitions, entry saves and deletes, and group creation go to
 * the static CredentialController and CredentialManager, while lookups of entries, types and
 * groups query through the injected IDbService. Lookups return CredentialGetResult, whose Success
 * means an item was found; saves return CredentialSaveResult, whose Success means the id isn't the
 * type's default. Group lookup by name adds a missing type first, so it can write to the database.
 */
using SelteRo.Common;
using SelteRo.Common.CredentialStore;
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Abstractions.Portals;
using System.Linq;
using SelteRo.Common2.Services.Db;
using SelteRo.Common.CredentialStore.UI;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Restrictions;

namespace SelteRo.Common2.Services.Security
{
    public class CredentialStoreService : Common2.Services.Security.ICredentialStoreService
    {
        private readonly IDbService dbService;

        public CredentialStoreService(IDbService dbService)
        {
            // A null dbService fails at construction rather than at the first lookup.
            this.dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
        }

        public Dictionary<string, CredentialTypeDefinition> GetAllTypeDefinitions()
        {
            return CredentialManager.CredentialTypeDefs;
        }

        public CredentialTypeDefinition GetTypeDefinition(string typeName)
        {
            return CredentialController.GetCredentialTypeDef(typeName);
        }

        public CredentialGetResult<CredentialEntry> GetEntry(Guid credentialId)
        {
            // A missing entry leaves Item null, so Success is false.
            var res = this.dbService.GetOneByProperty<CredentialEntry>(null, new Eq("Id", credentialId));

            return new CredentialGetResult<CredentialEntry>
            {
                Item = res
            };
        }

        /// <summary>
        /// Casts and forwards to the IPortalSettings overload, so both share its checks.
        /// </summary>
        public CredentialSaveResult<System.Guid> SaveEntry(PortalSettings portalSettings, CredentialEntry entry, SettingsDictionary entryData)
            => this.SaveEntry((IPortalSettings)portalSettings, entry, entryData);

        public CredentialSaveResult<System.Guid> SaveEntry(IPortalSettings portalSettings, CredentialEntry entry, SettingsDictionary entryData)
        {
            if (entry is null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            if (entryData is null)
            {
                throw new ArgumentNullException(nameof(entryData));
            }

            // Guid.Empty is passed as an empty id string; any other Id as its Guid text.
            string entryId = "";

            if (entry.Id != System.Guid.Empty)
            {
                entryId = entry.Id.ToString();
            }

            // CreatedBy values below 1, such as 0 or -1, become null on the caller's own entry
            // object, which keeps that change after the call.
            if(entry.CreatedBy != null && entry.CreatedBy < 1)
            {
                entry.CreatedBy = null;
            }

            EntrySaveResult res = CredentialController.SaveEntry(portalSettings, entryData, entry.GroupId.ToString(),
                entry.Title, entryId, null, entry.CreatedBy, null);
            var result = new CredentialSaveResult<System.Guid>();
            // A null controller result gives Guid.Empty, so Success on the returned result is
            // false.
            result.Id = res?.entryId ?? System.Guid.Empty;

            return result;
        }

        public bool DeleteEntry(PortalSettings portalSettings, Guid entryId) => DeleteEntry((IPortalSettings)portalSettings, entryId);

        public bool DeleteEntry(IPortalSettings portalSettings, Guid entryId)
        {
            return CredentialController.DeleteEntry(portalSettings, entryId.ToString());
        }

        public CredentialSaveResult<int> AddGroup(Group group)
        {
            if (group is null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            // The type must already exist here; unlike GetGroup by name, AddGroup doesn't create
            // it.
            var typeResult = this.GetTypeById(group.TypeId);

            if (!typeResult.Success)
            {
                throw new ArgumentException("Could not find the provided credential type.");
            }

            var newGroup = CredentialController.AddGroup(typeResult.Item, group.PortalId, group.Name);

            var result = new CredentialSaveResult<int>();
            // A null controller result maps to 0 (default(int)), which makes Success false on the
            // returned result.
            result.Id = newGroup?.Id ?? default(int);

            return result;
        }

        public CredentialGetResult<CredentialType> GetTypeByName(string typeName)
        {
            var res = this.dbService.GetOneByProperty<CredentialType>(null, new Eq("Name", typeName));

            if (res is null)
            {
                return new CredentialGetResult<CredentialType>();
            }
    
            return new CredentialGetResult<CredentialType>()
            {
                Item = res
            };
        }

        public CredentialGetResult<CredentialType> GetTypeById(int typeId)
        {
            var res = this.dbService.GetOneByProperty<CredentialType>(null, new Eq("Id", typeId));

            if (res is null)
            {
                return new CredentialGetResult<CredentialType>();
            }

            return new CredentialGetResult<CredentialType>()
            {
                Item = res
            };
        }

        /// <summary>
        /// Throws when the name exists; GetGroup calls it only after GetTypeByName found nothing.
        /// </summary>
        public CredentialGetResult<CredentialType> AddType(string typeName)
        {
            var res = this.dbService.GetOneByProperty<CredentialType>(null, new Eq("Name", typeName));

            if (!(res is null))
            {
                throw new Exception($"Credential Type {typeName} already exists in the database.");
            }

            res = new CredentialType()
            {
                Name = typeName
            };

            res.Save();

            return new CredentialGetResult<CredentialType>()
            {
                Item = res
            };
        }

        public CredentialGetResult<Group> GetGroup(string typeName, string groupName)
        {
            var typeResult = this.GetTypeByName(typeName);

            if (!typeResult.Success)
            {
                // Asking for a group of an unknown type adds that type, even when the group itself
                // is then not found.
                typeResult = this.AddType(typeName);
            }

            // Filters by the found type's Id and the group name.
            var res = this.dbService.GetOneByProperty<Group>(null, new Eq("TypeId", typeResult.Item.Id), new Eq("Name", groupName));

            if (res is null)
            {
                return new CredentialGetResult<Group>();
            }

            return new CredentialGetResult<Group>()
            {
                Item = res
            };
        }

        public CredentialGetResult<Group> GetGroup(int groupId)
        {
            var res = this.dbService.GetOneByProperty<Group>(null, new Eq("Id", groupId));

            if (res is null)
            {
                return new CredentialGetResult<Group>();
            }

            return new CredentialGetResult<Group>()
            {
                Item = res
            };
        }

        public List<CredentialEntry> GetGroupEntries(string typeName, string groupName)
        {
            var groupResult = this.GetGroup(typeName, groupName);

            if (!groupResult.Success)
            {
                // Since GetGroup by name creates missing types, this can add a type to the
                // database before throwing.
                throw new ArgumentException("Could not find group with provided name in the provided type.", nameof(groupName));
            }
         
            return this.GetGroupEntriesInternal(groupResult);
        }

        public List<CredentialEntry> GetGroupEntries(int groupId)
        {
            var groupResult = this.GetGroup(groupId);

            if (!groupResult.Success)
            {
                throw new ArgumentException("Could not find group with provided name in the provided type.", nameof(groupId));
            }

            return this.GetGroupEntriesInternal(groupResult);
        }

        private List<CredentialEntry> GetGroupEntriesInternal(CredentialGetResult<Group> groupResult)
        {
            // Reads the entries whose GroupId is the found group's Id.
            var res = this.dbService.GetAllByProperty<CredentialEntry>(null, null, new Eq("GroupId", groupResult.Item.Id));

            return res.ToList();
        }
    }

    public class CredentialSaveResult<T>
    {
        public T Id { get; set; }
        /// <summary>
        /// Compares with default(T): for int, 0 means failure, for Guid, Guid.Empty; Id 42 gives
        /// true.
        /// </summary>
        public bool Success { get => this.Id.Equals(default(T)) == false; }
    }

    public class CredentialGetResult<T> where T : class
    {
        public T Item { get; set; }
        /// <summary>
        /// The no-argument results returned on a miss leave Item null, so Success is false.
        /// </summary>
        public bool Success { get => !(this.Item is null); }
    }
}
