/*
 * Settings that tell token validation whether to check the audience, and which audiences it
 * accepts.
 */
using System.Collections.Generic;

namespace SelteRo.Common2.Model.Security.Jwt
{
    public class TokenValidationParameters
    {
        public bool ValidateAudience { get; set; }
        public List<string> ValidAudiences { get; set; }
    }
}
