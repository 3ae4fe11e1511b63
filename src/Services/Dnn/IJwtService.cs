/*
 * Declares JWT login and token validation, from either a whole HTTP request or just an
 * authorization header value.
 */
using SelteRo.Common2.Model;
using System.Net.Http;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IJwtService
    {
        JwtLoginResult LoginUser(HttpRequestMessage request, JwtLoginRequest loginRequest);

        string ValidateToken(HttpRequestMessage request);

        string ValidateAuthorizationValue(string authorizationValue);
    }
}
