// Stand-in for the maker's SelteRo.Common.Dnn.Jobs.DnnPersisentCacheItem: a persistent cache row whose value is stored encrypted with the host's key.
using System;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using SelteRo.Common.Orm.ActiveTable;
using SelteRo.Common.Orm.ActiveTable.Attributes;

namespace SelteRo.Common.Dnn.Jobs
{
    [Table("SelteRo_PersistentCache")]
    public class DnnPersisentCacheItem : ActiveTableBase<DnnPersisentCacheItem>
    {
        private const string Salt = "SelteRo.PersistentCache";

        [PrimaryKey(true)]
        public int Id { get; set; }

        [Field]
        public string Cachekey { get; set; }

        [Field]
        public DateTimeOffset CreatedOnDate { get; set; }

        [Field]
        public DateTimeOffset LastModifiedDate { get; set; }

        [Field]
        public DateTimeOffset ExpirationDate { get; set; }

        [Field]
        public string Value { get; set; }

        public void EncryptValue()
        {
            if (Value != null)
                Value = FIPSCompliant.EncryptAES(Value, Host.GUID, Salt);
        }

        public void DecryptValue()
        {
            if (Value != null)
                Value = FIPSCompliant.DecryptAES(Value, Host.GUID, Salt);
        }
    }
}
