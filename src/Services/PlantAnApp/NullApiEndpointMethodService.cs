using System;
using SelteRo.Common2.Model.ApiEndpoint;
using PlantAnApp.Lib.Orm.ActiveTable;
using PlantAnApp.Lib.Orm.ActiveTable.Restrictions;
using PlantAnApp.Lib.Orm.Db;

namespace SelteRo.Common2.Services.PlantAnApp
{
    /// <summary>
    /// Endpoint method service for which export always throws NotImplementedException.
    /// </summary>
    public class NullApiEndpointMethodService: BaseApiEndpointMethodService
    {
        public override object ExportMethod(IApiMethod method)
        {
            throw new NotImplementedException();
        }
    }
}
