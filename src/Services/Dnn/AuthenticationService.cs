/*
 * Stores and reads user authentication records through the injected database service; each record
 * holds a user id, an authentication type and a token. Adding works once per user and type: if a
 * record already exists, its id is returned and no second row is saved. Updating loads the stored
 * record by id first and throws if it is absent. Lookups go by user and type, by token and type,
 * or privately by id. SetAuthenticationType passes straight through to DNN's
 * AuthenticationController.
 */
using System;
using SelteRo.Common2.Model.Dnn.Users;
using SelteRo.Common.Orm.ActiveTable.Restrictions;
using SelteRo.Common2.Services.Db;
using DotNetNuke.Services.Authentication;

namespace SelteRo.Common2.Services.Dnn
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IDbService dbService;

        public AuthenticationService(IDbService dbService)
        {
            this.dbService = dbService;
        }

        public int AddUserAuthentication(int userId, string authenticationType, string authenticationToken)
        {
            // If a record already exists for this user and type, its id is returned and the
            // supplied token is not written, so the stored token stays as it was.
            var userAuthentication = GetUserAuthenticationInfo(authenticationType, userId);
            if (userAuthentication != null)
            {
                return userAuthentication.UserAuthenticationId;
            }

            // Id -1 marks the object as new; the id returned below is read from the object after
            // Save.
            userAuthentication = new UserAuthentication
                {
                    UserAuthenticationId = -1,
                    UserId = userId,
                    AuthenticationType = authenticationType,
                    AuthenticationToken = authenticationToken
                };

            dbService.Save(userAuthentication);
            return userAuthentication.UserAuthenticationId;
        }

        public void UpdateUserAuthentication(UserAuthentication userAuthentication, string updatedAuthenticationType, string updatedAuthenticationToken)
        {
            // Only the id of the passed object is used; its other fields are ignored, and the
            // stored copy is modified and saved instead.
            var authentication = GetUserAuthenticationInfo(userAuthentication.UserAuthenticationId);
            if (authentication == null)
            {
                throw new ArgumentException("Could not find the provided record in the system.", "userAuthentication");
            }

            authentication.AuthenticationType = updatedAuthenticationType;
            authentication.AuthenticationToken = updatedAuthenticationToken;

            dbService.Save(authentication);
        }

        public UserAuthentication GetUserAuthenticationInfo(string authenticationType, int userId)
        {
            // Both restrictions must match; AddUserAuthentication treats a null result as "no
            // record for this user and type".
            return dbService.GetOneByProperty<UserAuthentication>(null, new Eq("UserId", userId), new Eq("AuthenticationType", authenticationType));
        }

        public UserAuthentication GetUserAuthenticationInfo(string authenticationType, string authenticationToken)
        {
            return dbService.GetOneByProperty<UserAuthentication>(null, new Eq("AuthenticationToken", authenticationToken), new Eq("AuthenticationType", authenticationType));
        }

        public void SetAuthenticationType(string authenticationType)
        {
            AuthenticationController.SetAuthenticationType(authenticationType);
        }

        private UserAuthentication GetUserAuthenticationInfo(int userAuthenticationId)
        {
            return dbService.GetOneByProperty<UserAuthentication>(null, new Eq("UserAuthenticationId", userAuthenticationId));
        }
    }
}
