/*
 * Variant of the base endpoint-method service whose ExportMethod override throws
 * NotImplementedException for every method passed in.
 */
using System;
using SelteRo.Common2.Model.ApiEndpoint;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public class NullApiEndpointMethodService: BaseApiEndpointMethodService
    {
        public override object ExportMethod(IApiMethod method)
        {
            throw new NotImplementedException();
        }
    }
}
