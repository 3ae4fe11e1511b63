/*
 * Holds the outcome of a token login: the user's id and display name with access and renewal
 * tokens, or an error message.
 */
namespace SelteRo.Common2.Model
{
    public class JwtLoginResult
    {
        public int UserId { get; set; }
        public string DisplayName { get; set; }
        public string AccessToken { get; set; }
        public string RenewalToken { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// True whenever Error is non-empty, so a null or empty Error counts as success.
        /// </summary>
        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(Error);
            }
        }
    }
}
