/*
 * Carries the username and password submitted for a token-based login.
 */
namespace SelteRo.Common2.Model
{
    public class JwtLoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
