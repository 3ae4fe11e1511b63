using SelteRo.Common2.Model.Dnn.Users;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Reads and writes entries in DNN's UserAuthentication table for external login types.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Insert a new entry in the UserAuthentication table
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="authenticationType"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        int AddUserAuthentication(int userId, string authenticationType, string authenticationToken);

        /// <summary>
        /// Gets user authentication information
        /// </summary>
        /// <param name="authenticationType"></param>
        /// <param name="userId"></param>
        /// <returns></returns>

        UserAuthentication GetUserAuthenticationInfo(string authenticationType, int userId);

        /// <summary>
        /// Gets user authentication information
        /// </summary>
        /// <param name="authenticationType"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>

        UserAuthentication GetUserAuthenticationInfo(string authenticationType, string authenticationToken);

        /// <summary>
        /// Updates the user authentication entry
        /// </summary>
        /// <param name="userAuthentication"></param>
        /// <param name="updatedAuthenticationType"></param>
        /// <param name="updatedAuthenticationToken"></param>
        void UpdateUserAuthentication(UserAuthentication userAuthentication, string updatedAuthenticationType, string updatedAuthenticationToken);

        /// <summary>
        /// Sets the authentication type for the current login; it changes no stored entries.
        /// </summary>
        void SetAuthenticationType(string authenticationType);
    }
}
