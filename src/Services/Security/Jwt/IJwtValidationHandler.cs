/*
 * Handles JWT validation for the tokens that CanValidateToken accepts, yielding the username
 * through an out parameter.
 */
using SelteRo.Common2.Model.Security.Jwt;

namespace SelteRo.Common2.Services.Security.Jwt
{
    public interface IJwtValidationHandler
    {
        bool CanValidateToken(string token);
        bool ValidateToken(string token, TokenValidationParameters validationParameters, out string username);
    }
}
