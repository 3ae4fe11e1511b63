/*
 * Extends DNN's IUserController with login, lookup, validation, creation, update, deletion and
 * password-reset helpers. Login comes in a password form that reports its outcome through a ref
 * UserLoginStatus, and four password-less overloads that take either a user object or a username,
 * with or without explicit IPortalSettings. Lookups resolve a user by identifier, username, email
 * or search token, on one portal or across all portals. The file also declares the
 * LocalizationFile enum.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Abstractions.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IUserService: IUserController
    {
        string CurrentUserIp { get; }

        /// <summary>
        /// loginStatus is passed by ref, so the caller must initialize it before the call and reads
        /// the outcome from it afterwards, alongside the returned UserInfo.
        /// </summary>
        UserInfo Login(string username, string password, ref UserLoginStatus loginStatus);

        void LoginWithoutPassword(IPortalSettings portalSettings, IUserInfo user, string userIp,
            bool createPersistentCookie);

        /// <summary>
        /// The username overloads return the UserInfo they worked on, while the overloads taking a
        /// user object return nothing.
        /// </summary>
        UserInfo LoginWithoutPassword(IPortalSettings portalSettings, string username, string userIp,
            bool createPersistentCookie);

        void LoginWithoutPassword(UserInfo user, string userIp, bool createPersistentCookie);

        UserInfo LoginWithoutPassword(string username, string userIp, bool createPersistentCookie);
        
        [System.Obsolete("Use GetUsers method from DnnUserService instead. Marked in 1.26. Not in use in 1.27.")]
        IEnumerable<IUserInfo> GetUsers(int portalId);

        UserInfo GetUser(int portalId, string identifier);

        UserInfo GetUserByName(int portalId, string username);

        UserInfo GetUserByEmail(int portalId, string email);

        UserInfo FindOnPortal(string searchToken, int portalId);

        UserInfo FindOnAllPortals(string searchToken);

        /// <summary>
        /// Two ValidateUser shapes: this one reports a UserValidStatus for an already loaded user,
        /// and the next checks credentials and returns only true or false.
        /// </summary>
        UserValidStatus ValidateUser(UserInfo userInfo, int portalId, bool ignoreExpiring);

        bool ValidateUser(IPortalSettings portalSettings, string username, string password);

        /// <summary>
        /// user is passed by ref, so the caller's reference may be replaced by the call;
        /// registerWithEmail defaults to false.
        /// </summary>
        UserCreateStatus CreateUser(ref UserInfo user, bool registerWithEmail = false);

        string GeneratePassword();

        void UpdateUser(int portalId, UserInfo user);

        void UpdateUserProfile(UserInfo user);

        void InitializeProfile(UserProfile userProfile, int portalId);

        void ChangeUsername(int userId, string username);

        List<UserInfo> GetSuperUsers(bool includeDeleted);
        
        /// <summary>
        /// Patch the resetPasswordEmailTemplate to cover the URL regex, UserId regex, Token regex and Locale regex.
        /// </summary>
        /// <param name="template">Template containing the regex definitions.</param>
        string PatchResetPasswordEmailTemplate(string template, Uri resetUri,
            params string[] additionalTokenRegexes);
        
        /// <summary>
        /// Generate the user reset password uri.
        /// </summary>
        Uri GeneratePasswordResetUri(IUserInfo user, TabInfo resetPasswordTab, IPortalSettings portal);

        /// <summary>
        /// Generate the user reset password uri.
        /// </summary>
        [System.Obsolete("Use overload with IUserInfo and IPortalSettings as parameters. Marked in 1.25. Not in use in 1.25.")]
        Uri GeneratePasswordResetUri(UserInfo user, TabInfo resetPasswordTab, PortalSettings portal);

        bool SoftDeleteUser(UserInfo user, bool notify, bool deleteAdmin);

        bool HardDeleteUser(UserInfo user);

        void CreateStringProperty(int portalId, string name, string category = "Preferences", int length = 1024);
    }
    public enum LocalizationFile
    {
        GlobalResourceFile,
    }
}
