// Stand-in for the maker's SelteRo.Common.CredentialStore.CredentialController: writes groups and entries of the credential store, each group belonging to one portal.
using System;
using DotNetNuke.Abstractions.Portals;
using SelteRo.Common.CredentialStore.UI;
using SelteRo.Common.Orm.ActiveTable.Restrictions;

namespace SelteRo.Common.CredentialStore
{
    public static class CredentialController
    {
        public static CredentialTypeDefinition GetCredentialTypeDef(string typeName)
        {
            return typeName != null && CredentialManager.CredentialTypeDefs.TryGetValue(typeName, out var definition) ? definition : null;
        }

        /// <summary>
        /// Creates (empty entryId) or updates an entry of a group of the portal; null when the group
        /// or the entry is not found in that portal.
        /// </summary>
        public static EntrySaveResult SaveEntry(IPortalSettings portalSettings, SettingsDictionary data, string groupId, string title, string entryId,
            string description, int? createdBy, int? lastModifiedBy)
        {
            if (portalSettings == null)
                throw new ArgumentNullException(nameof(portalSettings));
            if (!int.TryParse(groupId, out var id) || GetGroupInPortal(id, portalSettings) == null)
                return null;

            CredentialEntry entry;
            if (string.IsNullOrEmpty(entryId))
            {
                entry = new CredentialEntry { Id = Guid.NewGuid(), CreatedBy = createdBy, CreatedOnDate = DateTime.Now };
            }
            else
            {
                entry = GetEntryInPortal(entryId, portalSettings);
                if (entry == null)
                    return null;
            }

            entry.GroupId = id;
            entry.Title = title;
            entry.Description = description;
            entry.LastModifiedBy = lastModifiedBy ?? createdBy;
            entry.LastModifiedOnDate = DateTime.Now;
            entry.SetValues(data);
            entry.Save();
            return new EntrySaveResult { entryId = entry.Id };
        }

        /// <summary>Deletes an entry of a group of the portal; false when there is none.</summary>
        public static bool DeleteEntry(IPortalSettings portalSettings, string entryId)
        {
            if (portalSettings == null)
                throw new ArgumentNullException(nameof(portalSettings));
            var entry = GetEntryInPortal(entryId, portalSettings);
            entry?.Delete();
            return entry != null;
        }

        /// <summary>Adds a group of the type to the portal; null when the type already has a group of that name.</summary>
        public static Group AddGroup(CredentialType type, int portalId, string name)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A group name is required.", nameof(name));
            if (Group.GetOneByProperty(null, new Eq("TypeId", type.Id), new Eq("Name", name)) != null)
                return null;

            var group = new Group { TypeId = type.Id, PortalId = portalId, Name = name };
            group.Save();
            return group;
        }

        private static Group GetGroupInPortal(int groupId, IPortalSettings portalSettings)
        {
            return Group.GetOneByProperty(null, new Eq("Id", groupId), new Eq("PortalId", portalSettings.PortalId));
        }

        private static CredentialEntry GetEntryInPortal(string entryId, IPortalSettings portalSettings)
        {
            if (!Guid.TryParse(entryId, out var id))
                return null;
            var entry = CredentialEntry.GetOneByProperty(null, new Eq("Id", id));
            return entry != null && GetGroupInPortal(entry.GroupId, portalSettings) != null ? entry : null;
        }
    }
}
