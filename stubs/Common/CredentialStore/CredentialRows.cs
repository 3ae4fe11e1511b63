// Stand-in for the maker's credential store rows (SelteRo.Common.CredentialStore): credential types, groups of a portal, and entries whose values are stored encrypted.
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using Newtonsoft.Json;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Attributes;

namespace SelteRo.Common.CredentialStore
{
    /// <summary>What an app declares about a kind of credential (the fields its entries hold).</summary>
    public class CredentialTypeDefinition
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public List<string> Fields { get; set; } = new List<string>();
    }

    [Table("SelteRo_CredentialTypes")]
    public class CredentialType : ActiveTableBase<CredentialType>
    {
        [PrimaryKey(true)]
        public int Id { get; set; }

        [Field]
        public string Name { get; set; }
    }

    [Table("SelteRo_CredentialGroups")]
    public class Group : ActiveTableBase<Group>
    {
        [PrimaryKey(true)]
        public int Id { get; set; }

        [Field]
        public int TypeId { get; set; }

        [Field]
        public int PortalId { get; set; }

        [Field]
        public string Name { get; set; }
    }

    [Table("SelteRo_CredentialEntries")]
    public class CredentialEntry : ActiveTableBase<CredentialEntry>
    {
        [PrimaryKey(false)]
        public Guid Id { get; set; }

        [Field]
        public int GroupId { get; set; }

        [Field]
        public string Title { get; set; }

        [Field]
        public string Description { get; set; }

        /// <summary>The entry's values as JSON, encrypted with the host's key.</summary>
        [Field]
        public string Data { get; set; }

        [Field]
        public int? CreatedBy { get; set; }

        [Field]
        public DateTime CreatedOnDate { get; set; }

        [Field]
        public int? LastModifiedBy { get; set; }

        [Field]
        public DateTime LastModifiedOnDate { get; set; }

        public SettingsDictionary GetValues()
        {
            if (string.IsNullOrEmpty(Data))
                return new SettingsDictionary();
            var json = FIPSCompliant.DecryptAES(Data, Host.GUID, Id.ToString("N"));
            return JsonUtil.DeserializeObject<SettingsDictionary>(json, new DeserializationOptions { ObjectToSettingsDictionary = true }) ?? new SettingsDictionary();
        }

        public void SetValues(SettingsDictionary values)
        {
            Data = FIPSCompliant.EncryptAES(JsonConvert.SerializeObject(values ?? new SettingsDictionary()), Host.GUID, Id.ToString("N"));
        }
    }

    public class EntrySaveResult
    {
        public Guid entryId { get; set; }
    }
}

namespace SelteRo.Common.CredentialStore.UI
{
    public static class CredentialManager
    {
        /// <summary>The credential types apps declare, by name.</summary>
        public static Dictionary<string, CredentialTypeDefinition> CredentialTypeDefs { get; } =
            new Dictionary<string, CredentialTypeDefinition>(StringComparer.OrdinalIgnoreCase);
    }
}
