/*
 * Adapts the platform's DotNetNuke data provider to IDataProvider, forwarding tab reordering to
 * the provider instance obtained at construction.
 */
using System.Data.SqlClient;
using SelteRo.Common2.Orm;

namespace SelteRo.Common2.Providers.Dnn
{
    public class DnnDataProvider : IDataProvider
    {
        private DotNetNuke.Data.DataProvider dnnProvider;

        public DnnDataProvider()
        {
            dnnProvider = DotNetNuke.Data.DataProvider.Instance();
        }

        public void UpdateTabOrder(int tabId, int tabOrder, int parentId, int lastModifiedByUserID)
        {
            this.dnnProvider.UpdateTabOrder(tabId, tabOrder, parentId, lastModifiedByUserID);            
        }
    }
}
