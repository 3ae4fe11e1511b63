/*
 * Validates a token by handing it to the first registered validation handler that says it can read
 * it. It logs which path was taken and returns the username that the handler reports.
 */
using SelteRo.Common2.Services.Logging;
using SelteRo.Common2.Model.Security.Jwt;
using System.Linq;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.Security.Jwt
{
    public class JwtValidator: IJwtValidator
    {
        private readonly ILogger logger;
        private readonly IServiceResolver resolver;

        public JwtValidator(ILogger logger, IServiceResolver resolver)
        {
            this.logger = logger;
            this.resolver = resolver;
        }

        public bool ValidateToken(string token, TokenValidationParameters validationParameters, out string username)
        {
            var handlers = resolver.ResolveMany<IJwtValidationHandler>(false);
            // Handlers are asked in the order the resolver returns them, and only the first
            // willing one validates, even if a later one would accept the token.
            var handler = handlers.FirstOrDefault(h => h.CanValidateToken(token));

            if (handler == null)
            {
                this.logger.Debug(() => "No handler found for provided token.");
                username = null;
                return false;
            }

            this.logger.Debug(() => "Validating token with handler " + handler.GetType().FullName + ".");

            // On rejection, username holds whatever the handler assigned to it.
            if (!handler.ValidateToken(token, validationParameters, out username))
            {
                this.logger.Debug(() => "Token was invalid.");
                return false;
            }

            return true;
        }
    }
}
