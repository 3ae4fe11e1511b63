/*
 * Contract for a credential store organised as types, groups within a type, and entries within a
 * group. Lookups return results wrapped in CredentialGetResult. Saving a group or an entry returns
 * a CredentialSaveResult carrying its key, an int for groups and a Guid for entries.
 */
using System;
using System.Collections.Generic;
using SelteRo.Common.CredentialStore;
using DotNetNuke.Entities.Portals;
using CredentialType = SelteRo.Common.CredentialStore.CredentialType;
using Group = SelteRo.Common.CredentialStore.Group;

namespace SelteRo.Common2.Services.Security
{
    public interface ICredentialStoreService
    {
        Dictionary<string, CredentialTypeDefinition> GetAllTypeDefinitions();

        CredentialTypeDefinition GetTypeDefinition(string typeName);
        CredentialGetResult<CredentialType> GetTypeByName(string typeName);
        CredentialGetResult<CredentialType> GetTypeById(int typeId);

        CredentialGetResult<CredentialType> AddType(string typeName);

        CredentialGetResult<Group> GetGroup(int groupId);
        /// <summary>
        /// A group can be addressed either by its id or by the pair of its type name and its own
        /// name.
        /// </summary>
        CredentialGetResult<Group> GetGroup(string typeName, string groupName);

        CredentialSaveResult<int> AddGroup(Group group);

        CredentialGetResult<CredentialEntry> GetEntry(Guid credentialId);

        /// <summary>
        /// Kept for callers holding the concrete PortalSettings; new code should pass
        /// IPortalSettings to the overload below.
        /// </summary>
        [Obsolete("Use overload with IPortalSettings parameter.")]
        CredentialSaveResult<Guid> SaveEntry(PortalSettings portalSettings, CredentialEntry entry, Common.SettingsDictionary entryData);
        CredentialSaveResult<Guid> SaveEntry(DotNetNuke.Abstractions.Portals.IPortalSettings portalSettings, CredentialEntry entry, Common.SettingsDictionary entryData);
        
        [Obsolete("Use overload with IPortalSettings parameter.")]
        bool DeleteEntry(PortalSettings portalSettings, Guid entryId);
        bool DeleteEntry(DotNetNuke.Abstractions.Portals.IPortalSettings portalSettings, Guid entryId);

        List<CredentialEntry> GetGroupEntries(string typeName, string groupName);
        List<CredentialEntry> GetGroupEntries(int groupId);
    }
}
