/*
 * Reports whether an API method's call limit is reached, either for a user's roles or for an
 * access key.
 */
using SelteRo.Common2.Model.ApiEndpoint;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IApiEndpointThrottlingService
    {
        bool LimitReachedByUserRole(IApiMethod method, int userId);

        bool LimitReachedByAccessKey(IApiMethod method, int accessKeyId);
    }
}
