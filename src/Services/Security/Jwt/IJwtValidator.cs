/*
 * Validates a JWT against the given parameters, returning the username through an out parameter.
 */
using SelteRo.Common2.Model.Security.Jwt;

namespace SelteRo.Common2.Services.Security.Jwt
{
    public interface IJwtValidator
    {
        bool ValidateToken(string token, TokenValidationParameters validationParameters, out string username);
    }
}
